/*
 * Finds a place name for a coordinate pair. On every call it reads a tab-separated table from
 * minato.data in the program folder, then returns the first entry lying within 14 units on both
 * axes, or an empty string.
 */
using System;
using System.Text;
using System.IO;

using System.Windows.Forms;


namespace dol_speed
{
        static class LocationName
        {
            /// <summary>
            /// Each line needs four tab fields: field 1 is x, field 2 is y and field 3 is the name.
            /// Any other field count makes the whole lookup return empty, and at most 999 lines fit
            /// the arrays.
            /// </summary>
            public static String get_location_name( int x, int y )
            {
                int[] dd_x = new int[999];
                int[] dd_y = new int[999];
                string[] dd_moji = new string[999];

                int dd_pos = -1;
                int i;

                string filePath = Application.StartupPath + @"\minato.data";
                string[] arrLine = File.ReadAllLines(filePath, System.Text.Encoding.GetEncoding("UTF-8") );

                foreach (string line in arrLine)
                {
                        string[] s = line.Split('\t');

                        if (s.Length != 4)
                        {
                            return "";
                        }
                        dd_pos++;
                        dd_x[dd_pos] = int.Parse(s[1]);
                        dd_y[dd_pos] = int.Parse(s[2]);
                        dd_moji[dd_pos] = s[3];
                }
 

                for (i = 0; i <= dd_pos; i++)
                {
                    // Strict comparisons give an open box of ±14: for an entry at (1000, 2000), x
                    // 1014 with y 1986 matches but x 1015 does not. Entries are tried in file
                    // order, so the earlier line wins where boxes overlap.
                    if ( dd_x[i] - 15 < x && x < dd_x[i] + 15 &&
                         dd_y[i] - 15 < y && y < dd_y[i] + 15  )
                    {
                        return dd_moji[i];
                    }
                }
 
                return "";
            }
        }
}
