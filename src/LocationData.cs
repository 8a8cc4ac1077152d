/*
 * Keeps a sampled position log in four parallel fixed-size arrays and moves it to and from a
 * UTF-8, tab-separated text file chosen through a file dialog. Each row index holds one run of
 * identical readings: the first and last millisecond offsets from a start time kept as DateTime
 * ticks, plus the x and y values. DataSave writes a header, the start time and rows 0 to data_pos.
 * DataLoad reads those sections back by remembering which header line it last passed.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO;
using System.Windows.Forms;


namespace dol_speed
{
    class GraphNyaData
    {
        public int time_1st;
        public int time_last;
        public int kyori;
        public int suitei_time_start;
        public int suitei_time_end;
        public int suitei_time_keep;
        public int suitei_time_nokori_mae;
        public int suitei_time_nokori_ato;

        public bool noise;
    }

    class LocationData
    {
        /// <summary>
        /// The same index in all four arrays describes one row, so the log holds at most 1000 rows.
        /// </summary>
        public int[] data_time_ms_1st  = new int[1000];
        public int[] data_time_ms_last = new int[1000];
        public int[] data_x            = new int[1000];
        public int[] data_y            = new int[1000];

        /// <summary>
        /// Index of the last filled row, not a count: 0 means one row, and -1 (set by DataLoad
        /// before reading) means none.
        /// </summary>
        public int data_pos;

        /// <summary>
        /// Start of measurement in DateTime ticks; both millisecond columns are offsets from it.
        /// </summary>
        public long data_time_start_ticks;

        /// <summary>
        /// Builds the whole text in memory before asking for a target file. Returns false without
        /// writing unless the dialog is confirmed with OK, and true after writing.
        /// </summary>
        public bool DataSave()
        {
 
            DateTime date_time_start = new DateTime(data_time_start_ticks);
            string save_str = "";

            save_str += "大航海時代オンライン 測量データ\n\n";
            save_str += "計測開始日時:\n";
            save_str += date_time_start.ToString("yyyy/MM/dd HH:mm:ss.fff")+"\n\n";
            save_str += "※timeは計測開始時間をゼロとした経過時間(ミリ秒)\n";
            save_str += "※1行目のデータは 0　0　-1　-1\n";
            save_str += "初回観測time\t最終観測tiem\t測量座標x\t測量座標y\n";
            save_str += "計測データ:\n";
            // The bound is inclusive because data_pos is the last index: with data_pos 2, rows 0,
            // 1 and 2 are written, and with -1 none are.
            for (int i = 0; i <= data_pos; i++)
            {
                save_str +=    this.data_time_ms_1st[i]     + "\t"
                             + this.data_time_ms_last[i]    + "\t"
                             + this.data_x[i]               + "\t"
                             + this.data_y[i]               + "\n";
            }

            string filePath = "";
            filePath += Application.StartupPath;
            filePath += "\\";
            filePath += "dolposi_";
            filePath += date_time_start.ToString("yyyyMMdd_HHmmss");
            filePath += ".txt";

            // Suggests dolposi_ plus the start time as yyyyMMdd_HHmmss in the program folder,
            // which matches the filter DataLoad offers.
            SaveFileDialog fileDialog = new SaveFileDialog();

            fileDialog.FileName = "";
            fileDialog.FileName += Application.StartupPath;
            fileDialog.FileName += "\\";
            fileDialog.FileName += "dolposi_";
            fileDialog.FileName += date_time_start.ToString("yyyyMMdd_HHmmss");
            fileDialog.FileName += ".txt";
            fileDialog.Filter = "測量データファイル(dolposi*.txt)|dolposi*.txt";
            fileDialog.FilterIndex = 1;
            fileDialog.Title = "保存先のファイルを選択してください";
            fileDialog.RestoreDirectory = true;
            fileDialog.OverwritePrompt = true;
            fileDialog.CheckPathExists = true;
            if (fileDialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            filePath = fileDialog.FileName;

            // Passing false replaces any existing file; the dialog's OverwritePrompt has already
            // asked before this point.
            StreamWriter sw = new StreamWriter( filePath , false, System.Text.Encoding.GetEncoding("UTF-8") );
            sw.Write(save_str);
            sw.Close();

            return true;
        }

        /// <summary>
        /// Returns false if the dialog is cancelled, leaving the data unchanged. It also returns
        /// false at the first data line that does not split into exactly four tab fields, keeping
        /// the rows read before it. A non-numeric field makes int.Parse throw, and a file must not
        /// hold more rows than the 1000-slot arrays.
        /// </summary>
        public bool DataLoad()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();

            fileDialog.FileName = "";
            fileDialog.FileName += Application.StartupPath;
            fileDialog.FileName += "\\dolposi_*.txt";

            fileDialog.InitialDirectory = "";
            fileDialog.Filter = "測量データファイル(dolposi*.txt)|dolposi*.txt";
            fileDialog.FilterIndex = 1;
            fileDialog.Title = "開くファイルを選択してください";
            fileDialog.RestoreDirectory = true;
            fileDialog.CheckFileExists = true;
            fileDialog.CheckPathExists = true;

            if (fileDialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            string filePath = fileDialog.FileName;
            string[] arrLine = File.ReadAllLines(filePath, System.Text.Encoding.GetEncoding("UTF-8") );

            // Reset before parsing so the first data row lands at index 0; a file without data
            // rows leaves -1.
            data_pos = -1;

            // Holds the last section header seen, and its value decides how each following line is
            // read.
            string nowmode = "";

            foreach (string line in arrLine)
            {
                // Only the single line right after the start-time header is parsed as a date. The
                // mode then clears, so the blank lines after it match nothing and are skipped.
                if (nowmode == "計測開始日時:")
                {
                    //フランスの形式にする
                    CultureInfo fr_fr = new CultureInfo("fr-FR", false);

                    //フランスの形式で日時変換する
                    DateTime conv_dt = DateTime.Parse(line, fr_fr);

                    data_time_start_ticks = conv_dt.Ticks;
                    nowmode = "";
                }
                else if (nowmode == "計測データ:")
                {
                        // Every line after the data header is treated as a row until the end of
                        // the file, because this mode is never cleared.
                        string[] s = line.Split('\t');

                        if (s.Length != 4)
                        {
                            return false;
                        }
                        data_pos++;
                        data_time_ms_1st[data_pos]  = int.Parse(s[0]);
                        data_time_ms_last[data_pos] = int.Parse(s[1]);
                        data_x[data_pos]            = int.Parse(s[2]);
                        data_y[data_pos]            = int.Parse(s[3]);
                }
                else if (line == "計測開始日時:")
                {
                    nowmode = "計測開始日時:";
                }
                else if (line == "計測データ:")
                {
                    nowmode = "計測データ:";
                }
            }

            return true;
        }
    }
}
