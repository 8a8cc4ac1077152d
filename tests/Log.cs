using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace dol_speed.Tests
{
    /// <summary>
    /// Builds logs and answers the program's file dialogs as a user would, with xdotool on the
    /// test's X display.
    /// </summary>
    static class Log
    {
        /// <summary>Rows of (first ms, last ms, x, y), entry 0 first.</summary>
        public static LocationData Of(params int[][] rows)
        {
            LocationData ld = new LocationData();
            for (int i = 0; i < rows.Length; i++)
            {
                ld.data_time_ms_1st[i] = rows[i][0];
                ld.data_time_ms_last[i] = rows[i][1];
                ld.data_x[i] = rows[i][2];
                ld.data_y[i] = rows[i][3];
            }
            ld.data_pos = rows.Length - 1;
            ld.data_time_start_ticks = new DateTime(2026, 7, 1, 21, 15, 30, 250).Ticks;
            return ld;
        }

        /// <summary>
        /// Waits in the background for the dialog titled title, then types file_name into it (none
        /// keeps the offered name) and presses Enter. Call it just before the click that opens the
        /// dialog.
        /// </summary>
        public static void AnswerDialog(string title, string file_name)
        {
            new Thread(() =>
            {
                // xdotool cannot match the Japanese title that Mono sets, so the form list is read.
                while (!Shown(title))
                {
                    Thread.Sleep(50);
                }
                Thread.Sleep(500);
                if (file_name != null)
                {
                    Xdotool("type --delay 10 " + file_name);
                }
                Xdotool("key Return");
            }) { IsBackground = true }.Start();
        }

        static bool Shown(string title)
        {
            try
            {
                return Application.OpenForms.Cast<Form>().Any(f => f.Text == title && f.Visible);
            }
            catch (System.InvalidOperationException)
            {
                return false; // the list changed while it was read
            }
        }

        static void Xdotool(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
            }
        }
    }
}
