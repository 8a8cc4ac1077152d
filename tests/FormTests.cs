/*
 * UI tests that drive Form1 by clicking its buttons, with Log answering the file dialogs. The test
 * thread is also the form's UI thread. PumpUntil and Pump process its messages so that callbacks
 * the measuring loop posts with BeginInvoke actually run. One test runs a helper program from the
 * startup folder, fed a route file, to supply readings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace dol_speed.Tests
{
    public class FormTests
    {
        static string TempDir()
        {
            // A fresh GUID-named folder per call keeps parallel or repeated tests from sharing
            // files.
            string dir = Path.Combine(Path.GetTempPath(), "dol_speed_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Lets the form's thread handle its messages until done holds or 10 s pass.</summary>
        static void PumpUntil(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The 10 s cap makes a wait that never succeeds end, so the following assert fails
            // instead of hanging.
            while (!done() && sw.ElapsedMilliseconds < 10000)
            {
                // Without this the form's queued messages, including ScreenCheckOwari, would never
                // run, since the test blocks the UI thread.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Waiting longer than 10000 ms is cut off at 10 s by PumpUntil's cap.
            PumpUntil(() => sw.ElapsedMilliseconds >= ms);
        }

        [Fact]
        public void Save_then_load_through_the_dialogs_draws_the_saved_log()
        {
            // The name offered by the save dialog: the start time of the log.
            string file = Path.Combine(Application.StartupPath, "dolposi_20260701_211530.txt");
            // Deleting first ensures the file loaded below is the one this save wrote.
            File.Delete(file);
            LocationData saved = Log.Of(new[] { 0, 40, -1, -1 }, new[] { 50, 900, 15580, 3130 }, new[] { 1000, 1900, 15583, 3128 });
            using (Form1 form = new Form1())
            {
                form.ld = saved;
                form.Show();
                // A null name keeps the dialog's offered name, so the log is saved to file.
                Log.AnswerDialog("保存先のファイルを選択してください", null);
                form.button_save.PerformClick();
            }
            using (Form1 form = new Form1())
            {
                form.Show();
                // The full path is typed into the dialog, since the load dialog is answered
                // independently of the save dialog.
                Log.AnswerDialog("開くファイルを選択してください", file);
                form.button_load.PerformClick();

                Assert.NotNull(form.pictureBox_graph.Image);
                Assert.Equal(saved.data_time_start_ticks, form.ld.data_time_start_ticks);
                Assert.Equal(2, form.ld.data_pos);
                for (int i = 0; i <= 2; i++)
                {
                    Assert.Equal(new[] { saved.data_time_ms_1st[i], saved.data_time_ms_last[i], saved.data_x[i], saved.data_y[i] },
                                 new[] { form.ld.data_time_ms_1st[i], form.ld.data_time_ms_last[i], form.ld.data_x[i], form.ld.data_y[i] });
                }
            }
        }

        [Fact]
        public void Load_of_a_malformed_row_keeps_earlier_rows_and_draws_no_graph()
        {
            string file = Path.Combine(TempDir(), "dolposi_bad.txt");
            // The last row has only three fields. The load is expected to fail after rows 0 and 1
            // have been stored, leaving data_pos at 1 and no image.
            File.WriteAllText(file, "計測開始日時:\n2026/07/01 21:15:30.250\n\n計測データ:\n0\t0\t-1\t-1\n50\t900\t15580\t3130\n1000\t1900\t15583\n");
            using (Form1 form = new Form1())
            {
                form.Show();
                Log.AnswerDialog("開くファイルを選択してください", file);
                form.button_load.PerformClick();

                Assert.Null(form.pictureBox_graph.Image);
                Assert.Equal(1, form.ld.data_pos);
                Assert.Equal(15580, form.ld.data_x[1]);
            }
        }

        [Fact]
        public void Start_and_stop_log_the_game_readout_and_draw_it()
        {
            string route = Path.Combine(TempDir(), "route.txt");
            File.WriteAllText(route, "0 1200 345\n2000 -1 -1\n3000 1203 349\n3600 1206 349\n");
            Process game = Process.Start(Path.Combine(Application.StartupPath, "GVOnline.bin"), route);
            try
            {
                using (Form1 form = new Form1())
                {
                    form.Show();
                    form.button_start.PerformClick();
                    Assert.False(form.button_start.Enabled || form.button_save.Enabled || form.button_load.Enabled);
                    // Gives the loop time to read past the route's last line before stop is
                    // pressed.
                    Pump(4500);
                    form.button_stop.PerformClick();
                    // Stop only requests the end. The graph appears once the posted
                    // ScreenCheckOwari runs inside this pump.
                    PumpUntil(() => form.pictureBox_graph.Image != null);

                    Assert.NotNull(form.pictureBox_graph.Image);
                    Assert.True(form.button_start.Enabled && !form.button_stop.Enabled);
                    string log = "";
                    for (int i = 0; i <= form.ld.data_pos; i++)
                    {
                        log += form.ld.data_x[i] + "," + form.ld.data_y[i] + " ";
                    }
                    // Entry 0 is the placeholder, and the route's "-1 -1" line shows up as a -1,-1
                    // entry between readings.
                    Assert.Equal("-1,-1 1200,345 -1,-1 1203,349 1204,349 1205,349 1206,349 ", log);
                }
            }
            finally
            {
                // Killing in finally keeps the helper process from outliving a failing assert.
                game.Kill();
            }
        }

        [Fact]
        public void Closing_while_measuring_waits_for_the_loop_then_closes()
        {
            Form1 form = new Form1();
            form.Show();
            form.button_start.PerformClick();
            // FormClosing cancels this close because measuring is under way, so the form is not
            // disposed yet.
            form.Close();
            Assert.False(form.IsDisposed);

            // The form disposes itself only after the loop ends and ScreenCheckOwari calls Close
            // again, which is why it is not wrapped in using.
            PumpUntil(() => form.IsDisposed);
            Assert.True(form.IsDisposed);
            // No game runs, so the log holds only the (-1,-1) placeholder.
            Assert.Equal(0, form.ld.data_pos);
            Assert.Equal(-1, form.ld.data_x[0]);
        }
    }
}
