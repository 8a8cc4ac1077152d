using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Xunit;

namespace dol_speed.Tests
{
    public class GraphNyaTests
    {
        /// <summary>
        /// Rows of column x where the measured (128) and corrected (64) runs of the x axis (red) or
        /// the y axis (blue) both lie.
        /// </summary>
        static int[] RunRows(Bitmap graph, int x, bool blue)
        {
            return Enumerable.Range(0, 1000)
                .Where(y => (blue ? graph.GetPixel(x, y).B : graph.GetPixel(x, y).R) == 192 && graph.GetPixel(x, y).G == 0)
                .ToArray();
        }

        [Fact]
        public void Graph_draws_each_run_at_its_distance_and_the_figures()
        {
            // A ship that waits a minute in port, then moves 50 east and 30 south each minute.
            Bitmap graph = new GraphNya().Graph(Log.Of(
                new[] { 0, 50, -1, -1 },
                new[] { 100, 59900, 15580, 3130 },
                new[] { 60000, 119900, 15630, 3160 },
                new[] { 120000, 180000, 15680, 3190 }));

            Assert.Equal(new Size(1000, 1000), graph.Size);
            // At 105 s (column 545): distance 50 on x, 30 on y, two pixels a unit up from the
            // baseline at row 986, one pixel higher for the fitted start offset.
            Assert.Equal(new[] { 886, 887 }, RunRows(graph, 545, false));
            Assert.Equal(new[] { 926, 927 }, RunRows(graph, 545, true));
            // The figures' first lines, in white, above the curves.
            int white = 0;
            for (int y = 645; y < 700; y++)
            {
                for (int x = 22; x < 220; x++)
                {
                    Color c = graph.GetPixel(x, y);
                    white += c.R > 200 && c.G > 200 && c.B > 200 ? 1 : 0;
                }
            }
            Assert.True(white > 300, white + " white pixels");
        }

        [Fact]
        public void Graph_folds_x_across_the_wrap_and_bridges_a_dropout()
        {
            // x wraps from 16370 to 20 (distance 34, not 16350), and the readout is lost from 90 s
            // to 100 s between two readings of the same place.
            Bitmap graph = new GraphNya().Graph(Log.Of(
                new[] { 0, 50, -1, -1 },
                new[] { 100, 59900, 16370, 3130 },
                new[] { 60000, 89900, 20, 3160 },
                new[] { 90000, 99900, -1, -1 },
                new[] { 100000, 119900, 20, 3160 },
                new[] { 120000, 180000, 70, 3190 }));

            // At 95 s (column 495), inside the dropout, the measured runs go on.
            Assert.Equal(new[] { 918, 919 }, RunRows(graph, 495, false));
            Assert.Equal(new[] { 926, 927 }, RunRows(graph, 495, true));
        }

        [Fact]
        public void Speed_over_10_s_pairs_both_ends_of_the_same_time()
        {
            // 3 east and 4 south a second (5 a second); the x knots end at 20 s, the y knots at 30 s.
            List<double>[] knot_ms = { new List<double>(), new List<double>() };
            List<double>[] kyori = { new List<double>(), new List<double>() };
            for (int s = 0; s <= 30; s++)
            {
                if (s <= 20)
                {
                    knot_ms[0].Add(s * 1000);
                    kyori[0].Add(s * 3);
                }
                knot_ms[1].Add(s * 1000);
                kyori[1].Add(s * 4);
            }
            MethodInfo com_speed = typeof(GraphNya).GetMethod("com_speed", BindingFlags.NonPublic | BindingFlags.Instance);
            List<double> speed = (List<double>)com_speed.Invoke(new GraphNya(),
                new object[] { knot_ms, kyori, new List<double> { 5000, 10000, 15000, 16000 }, 5000.0 });

            // 15 s and 16 s, plus 5 s, are at or past the last x knot, so they have no speed.
            Assert.Equal(new[] { "5.00", "5.00" }, speed.Select(v => v.ToString("F2")));
        }
    }
}
