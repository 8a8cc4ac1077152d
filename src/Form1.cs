/*
 * A form that runs a measurement through ScreenCheck, keeps the resulting log in the LocationData
 * it shares with GraphNya, and shows the graph. Start disables every button but stop and hands ld
 * and a callback to ScreenCheckStart. Stop only asks the loop to end. When the loop ends, the
 * callback moves to the UI thread, re-enables the buttons, and then either closes the form or
 * draws ld. Save and load go through ld directly.
 */
using System;
using System.Windows.Forms;

namespace dol_speed
{
    public partial class Form1 : Form
    {
        ScreenCheck sc = new ScreenCheck();
        /// <summary>
        /// Internal so the tests can swap in a prepared log and read back what was measured or
        /// loaded.
        /// </summary>
        internal LocationData ld = new LocationData();
        GraphNya graph = new GraphNya();

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 計測中は停止ボタンだけを有効にする。
        /// </summary>
        private void SetButtons(bool keisoku_chuu)
        {
            button_start.Enabled = !keisoku_chuu;
            button_stop.Enabled = keisoku_chuu;
            button_save.Enabled = !keisoku_chuu;
            button_load.Enabled = !keisoku_chuu;
        }

        private void button_start_Click(object sender, EventArgs e)
        {
            SetButtons(true);
            sc.ScreenCheckStart(ld, ScreenCheckBreak);
        }

        private void button_stop_Click(object sender, EventArgs e)
        {
            sc.ScreenCheckStop(false);
        }

        private void button_save_Click(object sender, EventArgs e)
        {
            ld.DataSave();
        }

        private void button_load_Click(object sender, EventArgs e)
        {
            if (ld.DataLoad())
            {
                // The image is replaced only when DataLoad reports success, so a failed load
                // leaves the previous graph on screen.
                pictureBox_graph.Image = graph.Graph(ld);
            }
        }

        /// <summary>
        /// 計測ループの終了時に作業スレッドから呼ばれるので、UIスレッドに渡す。
        /// </summary>
        private void ScreenCheckBreak()
        {
            this.BeginInvoke(new MethodInvoker(ScreenCheckOwari));
        }

        private void ScreenCheckOwari()
        {
            // This runs before Close, so button_stop is already disabled when FormClosing fires
            // again and the close is allowed through.
            SetButtons(false);
            if (sc.closing_fg)
            {
                this.Close();
                return;
            }
            pictureBox_graph.Image = graph.Graph(ld);
        }

        /// <summary>
        /// 計測中に閉じられたら、ループの終了を待ってから閉じる。
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // button_stop is enabled only while a measurement runs, so it serves as the
            // "measuring" flag.
            if (button_stop.Enabled)
            {
                e.Cancel = true;
                // The form stays open for now. It is closed later by ScreenCheckOwari, once the
                // loop has ended and sc.closing_fg is set.
                sc.ScreenCheckStop(true);
            }
        }
    }
}
