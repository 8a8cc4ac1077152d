/*
 * Checks get_location_name against minato.data in the startup folder. A port matches only when
 * both axes are strictly within 15 of it, and appending one unparsable line makes every lookup
 * return empty.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace dol_speed.Tests
{
    public class LocationNameTests
    {
        [Fact]
        public void Port_matches_strictly_within_15_and_any_bad_line_empties_the_lookup()
        {
            // minato.data as shipped: リスボン at (15580, 3130).
            Assert.Equal("リスボン", LocationName.get_location_name(15594, 3116));
            // 15595 − 15580 is exactly 15, which is not strictly within range.
            Assert.Equal("", LocationName.get_location_name(15595, 3130));
            Assert.Equal("", LocationName.get_location_name(15580, 3115));

            string path = Path.Combine(Application.StartupPath, "minato.data");
            string shipped = File.ReadAllText(path);
            try
            {
                File.WriteAllText(path, shipped + "港の一覧\n");
                Assert.Equal("", LocationName.get_location_name(15580, 3130));
            }
            finally
            {
                // Restoring in finally keeps the shipped data intact for other tests.
                File.WriteAllText(path, shipped);
            }
        }
    }
}
