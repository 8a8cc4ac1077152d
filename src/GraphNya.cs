/*
 * Builds a 1000×1000 chart and a text summary from a LocationData track. Graph collapses raw x and
 * y samples into runs of equal value and merges runs across -1 gaps. It then stretches each run's
 * estimated start and end into neighbouring blank time in three passes, and flags entries after
 * unfilled gaps as noise. It paints grid lines and run bars straight into locked 24bpp memory,
 * unlocks the bitmap, and then draws GDI+ curves, a spline of the combined magnitude, and text.
 * comSpline_main evaluates one axis's piecewise cubic at requested times, comSpline joins both
 * axes as a Euclidean norm, and com_speed and com_maxspeed difference those values into rates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace dol_speed
{
    class GraphNya
    {
        /// <summary>
        /// Horizontal scale is one pixel column per 200 ms, so the 980 columns right of the left
        /// margin cover 196000 ms; every time-to-column conversion in Graph divides by this.
        /// </summary>
        int ms_per_pixel = 200;
        /// <summary>
        /// Vertical pixels per kyori unit and also the thickness, in rows, of each painted bar;
        /// kyori 20 sits 40 rows above the baseline.
        /// </summary>
        int futosa = 2;
        /// <summary>
        /// Bytes per pixel in Format24bppRgb; pointer offsets are pixel index times this value.
        /// </summary>
        const int PIXEL_TO_BYTE = 3;

        /// <summary>
        /// Row type of cut_data, one run of identical coordinate values; Graph reads and writes
        /// time_1st, time_last and kyori on these rows.
        /// </summary>
        public struct data_type2
        {
            public int time_1st;
            public int time_last;
            public int kyori;
            public int suitei_time_start;   //推定開始時刻
            public int suitei_time_end;     //推定終端時刻
            public int suitei_time_keep;    //推定継続時間（つまりスタートからエンドまでの時間）
            public int suitei_time_nokori_mae;   //推定前余り時間
            public int suitei_time_nokori_ato;   //推定後余り時間
            public bool noise;
        }

        /// <summary>
        /// Returns a new bitmap that the caller owns. ld must hold samples at indexes 0 to data_pos
        /// inclusive, and index 1 is treated as the start coordinate for every offset and for the
        /// text.
        /// </summary>
        public Bitmap Graph(LocationData ld)
        {
            int pixel_x = 1000;//ビットマップのピクセルサイズ（横）
            int pixel_y = 1000;//ビットマップのピクセルサイズ（縦）　原則いじるな。
            int pixel_s = 20;//左の無駄なピクセルの量
            int pixel_t = 14;//一番最後の無駄なピクセルの量
            Bitmap bmp = new Bitmap(pixel_x, pixel_y);//ビットマップを作る
            BitmapData bmp_data = null;
            // Rows 0 and 1 hold x and y runs; each axis can store at most 999 runs after slot 0,
            // so a track with more value changes exceeds the array.
            data_type2[,] cut_data = new data_type2[4, 1000];//不要な空白となる部分をカットした、１次補完用のデータ


            //元データの解析
            List<GraphNyaData>[] moto_data = {new List<GraphNyaData>(),
                                              new List<GraphNyaData>(),
                                              new List<GraphNyaData>(),
                                              new List<GraphNyaData>()
                                             };
            // Index of the last run written per axis. It starts at 0 and is incremented before
            // each write, so runs begin at slot 1 and slot 0 keeps default zeros.
            int[] cut_data_pos = new int[4];
            // Starting at -1 means a leading -1 sample matches and only updates slot 0's time_last
            // instead of opening a run.
            int x_old = -1;
            int y_old = -1;

            for (int p = 0; p <= ld.data_pos; p++)//生データすべてにおいて、一次補完用のデータを作る
            {
                if (x_old == ld.data_x[p])//前回のｘの座標と等しいなら終了時刻だけ更新する
                {
                    cut_data[0, cut_data_pos[0]].time_last = ld.data_time_ms_last[p];
                }
                else
                {
                    cut_data_pos[0]++;

                    if (ld.data_x[p] == -1)
                    {
                        cut_data[0, cut_data_pos[0]].kyori = -1;
                    }
                    else
                    {
                        // Offset from the sample at index 1, not index 0; e.g. data_x 1200 against
                        // 1000 gives 200.
                        cut_data[0, cut_data_pos[0]].kyori = Math.Abs(ld.data_x[p] - ld.data_x[1]);
                    }
                    cut_data[0, cut_data_pos[0]].time_1st = ld.data_time_ms_1st[p];
                    cut_data[0, cut_data_pos[0]].time_last = ld.data_time_ms_last[p];
                    x_old = ld.data_x[p];
                    // An offset above 8000 is folded by 16384: kyori 16000 becomes |16000 − 16384|
                    // = 384. The y branch below has no such folding.
                    if (cut_data[0, cut_data_pos[0]].kyori > 8000)
                    {
                        cut_data[0, cut_data_pos[0]].kyori = Math.Abs(cut_data[0, cut_data_pos[0]].kyori - 16383 - 1);
                    }
                }

                if (y_old == ld.data_y[p])//ｙに対しても
                {
                    cut_data[1, cut_data_pos[1]].time_last = ld.data_time_ms_last[p];
                }
                else
                {
                    cut_data_pos[1]++;

                    if (ld.data_y[p] == -1)
                    {
                        cut_data[1, cut_data_pos[1]].kyori = -1;
                    }
                    else
                    {
                        cut_data[1, cut_data_pos[1]].kyori = Math.Abs(ld.data_y[p] - ld.data_y[1]);
                    }

                    cut_data[1, cut_data_pos[1]].time_1st = ld.data_time_ms_1st[p];
                    cut_data[1, cut_data_pos[1]].time_last = ld.data_time_ms_last[p];
                    y_old = ld.data_y[p];
                }
            }



            // Largest pause per axis, in ms, between a run's time_1st and the previous run's
            // time_last. The first comparison is against slot 0, whose time_last is zero unless a
            // leading -1 sample set it. The value is printed later in seconds.
            double[] sokutei_muda_time = new double[2];
            for (int xy = 0; xy < 2; xy++)//空白時間の最大値を求める
            {
                sokutei_muda_time[xy] = 0;
                for (int p = 1; p <= cut_data_pos[xy]; p++)
                {
                    sokutei_muda_time[xy] = Math.Max(sokutei_muda_time[xy], cut_data[xy, p].time_1st - cut_data[xy, p - 1].time_last);
                }
            }

            //曲線用データの生成


            double[] kaiiki_henkou_time = new double[2];
            // Copies runs into moto_data[xy] and drops -1 runs. Slot 0 is copied first because its
            // kyori is never written and stays 0, so moto_data[xy] already has an entry when a -1
            // run is checked.
            for (int xy = 0; xy < 2; xy++)//indexは0がｘ1がｙ
            {
                kaiiki_henkou_time[xy] = 0;
                int p = 0;
                while (p <= cut_data_pos[xy])
                {
                    int a = cut_data[xy, p].kyori;

                    if (a == -1)//もし-1なら、直前と２個後のデータがくっつくのを確認して連結し、
                                //そうでないなら、-1となった時間の最大値を求め、pを進める
                    {
                        // A -1 run between two equal offsets is bridged: the last kept entry is
                        // extended to the far run's time_last and both runs are skipped. Otherwise
                        // the -1 run's duration counts toward kaiiki_henkou_time.
                        if (moto_data[xy][moto_data[xy].Count - 1].kyori == cut_data[xy, p + 1].kyori)
                        {
                            moto_data[xy][moto_data[xy].Count - 1].time_last = cut_data[xy, p + 1].time_last;
                            p++;
                            p++;
                        }
                        else
                        {
                            kaiiki_henkou_time[xy] = Math.Max(kaiiki_henkou_time[xy], cut_data[xy, p].time_last - cut_data[xy, p].time_1st);
                            p++;
                        }
                    }
                    else
                    {
                        moto_data[xy].Add(new GraphNyaData());
                        moto_data[xy][moto_data[xy].Count - 1].kyori = cut_data[xy, p].kyori;
                        moto_data[xy][moto_data[xy].Count - 1].time_1st = cut_data[xy, p].time_1st;
                        moto_data[xy][moto_data[xy].Count - 1].time_last = cut_data[xy, p].time_last;
                        p++;
                    }
                }

                //↓追加
                if (moto_data[xy].Count == 2)
                {
                    moto_data[xy].Add(new GraphNyaData());
                    moto_data[xy][2].kyori = 0;
                    moto_data[xy][2].time_1st = moto_data[xy][1].time_last;
                    moto_data[xy][2].time_last = moto_data[xy][1].time_last;

                }
            }
            //↑追加



            int[] count = new int[4];

            // count holds the last real index. The blank entry appended next lets the p + 1 reads
            // below run for p up to count without leaving the list.
            count[0] = moto_data[0].Count - 1;
            count[1] = moto_data[1].Count - 1;
            moto_data[0].Add(new GraphNyaData());
            moto_data[1].Add(new GraphNyaData());
            // count2 keeps the same last index for the bar-painting loop, which also walks the
            // copies in moto_data[2] and [3].
            int[] count2 = new int[4];
            count2[0] = count[0];
            count2[1] = count[1];




            //これより曲線データの完成





            for (int xy = 0; xy < 2; xy++)
            {

                // Initial estimate: start and end equal the run's own times, keep is its duration,
                // and the two nokori values are the blank ms before and after. Example: previous
                // end 1000, this run 1200–1500, next start 1900 gives keep 300, mae 200, ato 400.
                for (int p = 1; p <= count[xy]; p++)
                {
                    moto_data[xy][p].suitei_time_start = moto_data[xy][p].time_1st;//推定開始位置のデータを作る
                    moto_data[xy][p].suitei_time_end = moto_data[xy][p].time_last;//推定終了位置のデータを作る
                    moto_data[xy][p].suitei_time_keep = moto_data[xy][p].time_last - moto_data[xy][p].time_1st;//推定時間
                    moto_data[xy][p].suitei_time_nokori_mae = moto_data[xy][p].time_1st - moto_data[xy][p - 1].time_last;      //推定空白時間前
                    moto_data[xy][p].suitei_time_nokori_ato = moto_data[xy][p + 1].time_1st - moto_data[xy][p].time_last;      //推定空白時間後
                    moto_data[xy][p].noise = false;
                }
                // Entry 0 gets a huge keep, so at p = 1 the sum in the first pass's condition is
                // dominated by 99999. In the third pass, entry 1 counts as shorter than entry 0
                // unless it lasts over 99999 ms.
                moto_data[xy][0].suitei_time_keep = 99999;
                // The blank entry appended after count[xy] has time_1st 0, so this gap would come
                // out negative. It is forced to 0.
                moto_data[xy][count[xy]].suitei_time_nokori_ato = 0;
            }

            // Three passes per axis adjust suitei_time_start and suitei_time_end in place. Each
            // move shifts a run edge only into blank time and lowers that run's nokori value and
            // the neighbour's matching one by the same amount, so ato of an entry and mae of the
            // next shrink together.
            for (int xy = 0; xy < 2; xy++)
            {
                //補正アルゴリズム

                //        /---+
                //      /      |
                // 　x/2´     |
                //     /       |
                //    +         |
                //             \|x
                //
                //
                //  「/」の左側の終端より右側の始端が下に来てしまった場合、「＼」のようなイメージで下に繋げることが出来るか、忚答時間を見る。
                //  この場合、左側のデータを右側になるように補正する　記号で置き換えると、「+」が「-」になるように直すということ
                //　　この「\」の忚答時間は 、x、2*x　2*x-x=x
                //  「∫」で忚答時間から除外された部分を「左側の忚答時間」「右側の忚答時間」に加算する




                for (int p = 1; p <= count[xy]; p++)
                {
                    // Clears the flag on entry p + 1, including the appended blank entry at count
                    // + 1 that the setup loop did not reach; the noise loop at the end of this
                    // axis sets flags afresh.
                    moto_data[xy][p + 1].noise = false;

                    // Runs only when the next run is longer and entry p, its blank time and the
                    // previous entry together are at least that long. Example: keep 300 at p, 800
                    // at p + 1, 600 at p − 1, mae 100, ato 200; 300 < 800 and 1000 ≥ 800, so b =
                    // min(500, 200) = 200 and p's end moves 200 ms later.
                    if (moto_data[xy][p].suitei_time_keep < moto_data[xy][p + 1].suitei_time_keep && moto_data[xy][p - 1].suitei_time_keep + moto_data[xy][p].suitei_time_nokori_mae + moto_data[xy][p].suitei_time_nokori_ato >= moto_data[xy][p + 1].suitei_time_keep)//入り組んでいる場合
                    {
                        //①左側鉛直線の推定時間を増やす）
                        int a = moto_data[xy][p + 1].suitei_time_keep - moto_data[xy][p].suitei_time_keep;
                        int b = Math.Min(a, moto_data[xy][p].suitei_time_nokori_ato);
                        moto_data[xy][p].suitei_time_end += b;
                        moto_data[xy][p].suitei_time_keep += b;//増やす
                        moto_data[xy][p].suitei_time_nokori_ato -= b;//空白時間は必ず０
                        moto_data[xy][p + 1].suitei_time_nokori_mae -= b;//右側の空白時間もへらす

                        //②左方向に向かって推定時間を増やす
                        int t = p;
                        bool owarimaru = false;
                        while (owarimaru == false)
                        {
                            t--;

                            if (t == 0)
                            {
                                owarimaru = true;
                            }
                            else
                            {
                                if (moto_data[xy][t].suitei_time_keep < moto_data[xy][p].suitei_time_keep)
                                {
                                    int c = moto_data[xy][p].suitei_time_keep - moto_data[xy][t].suitei_time_keep;
                                    int d = Math.Min(c, moto_data[xy][t].suitei_time_nokori_ato);
                                    moto_data[xy][t].suitei_time_end += d;
                                    moto_data[xy][t].suitei_time_keep += d;//増やす
                                    moto_data[xy][t].suitei_time_nokori_ato -= d;//空白時間は必ず０
                                    moto_data[xy][t + 1].suitei_time_nokori_mae -= d;//右側の空白時間もへらす
                                }
                                else
                                {
                                    owarimaru = true;
                                }
                            }
                        }

                    }
                }


                // Second pass: the same comparison with the next run, but growth goes into the
                // before-gap by moving suitei_time_start earlier. Example: keep 300, next 800, mae
                // 150 gives b = 150, so the start moves 150 ms earlier.
                for (int p = 1; p <= count[xy]; p++)
                {

                    if (moto_data[xy][p].suitei_time_keep < moto_data[xy][p + 1].suitei_time_keep)//try
                    {
                        //①左側→右側が増える場合、推定時間を合わせる（ただし、推定空白時間以下まで。最大hennkoumae）
                        int a = moto_data[xy][p + 1].suitei_time_keep - moto_data[xy][p].suitei_time_keep;
                        int b = Math.Min(a, moto_data[xy][p].suitei_time_nokori_mae);
                        moto_data[xy][p].suitei_time_start -= b;
                        moto_data[xy][p].suitei_time_keep += b;//増やす
                        moto_data[xy][p].suitei_time_nokori_mae -= b;//空白時間は必ず０
                        moto_data[xy][p - 1].suitei_time_nokori_ato -= b;//左側の空白時間もへらす

                        //②左方向にも同じ作業をしていく
                        int t = p;
                        bool owarimaru = false;
                        while (owarimaru == false)
                        {
                            t--;

                            if (t == 0)
                            {
                                owarimaru = true;
                            }
                            else
                            {
                                if (moto_data[xy][t].suitei_time_keep < moto_data[xy][p].suitei_time_keep)
                                {
                                    int c = moto_data[xy][p].suitei_time_keep - moto_data[xy][t].suitei_time_keep;
                                    int d = Math.Min(c, moto_data[xy][t].suitei_time_nokori_mae);
                                    moto_data[xy][t].suitei_time_start -= d;
                                    moto_data[xy][t].suitei_time_keep += d;//増やす
                                    moto_data[xy][t].suitei_time_nokori_mae -= d;//空白時間は必ず０
                                    moto_data[xy][t - 1].suitei_time_nokori_ato -= d;//左側の空白時間もへらす
                                }
                                else
                                {
                                    owarimaru = true;
                                }
                            }
                        }
                    }
                }

                // Third pass handles a run shorter than its predecessor. Example: keep 1000 at p −
                // 1, 200 at p, mae 300 gives b = 300, c = 0, and 1000 > 500, so the start moves
                // 300 ms earlier. If mae were 1000, then b = 800, c = 200, and 1200 > 1000 still
                // extends.
                for (int p = 1; p <= count[xy]; p++)
                {

                    if (moto_data[xy][p].suitei_time_keep < moto_data[xy][p - 1].suitei_time_keep)//try
                    {
                        //③右側から左に向かって座標値を繋げる（ただし、推定空白時間以下まで。最大hennkoumae


                        int a = moto_data[xy][p - 1].suitei_time_keep - moto_data[xy][p].suitei_time_keep;
                        int b = Math.Min(moto_data[xy][p].suitei_time_nokori_mae, a);//繋げる時間（最大繋げる時間は、直前の推定空白時間。）
                        //もし前の空白を繋げきることが出来なければ残りがでてくる。その残りが1msでもでると、間に「∫」が挟まるので、それを除去する
                        //直前の方がながいか、短いかで分岐が違ってくる。長い場合は継続時間を伸ばし（左繋げる）、短い場合は、繋ぎをやめる（左繋げない）
                        int c = moto_data[xy][p].suitei_time_nokori_mae - b;//残り[（繋げる最大値）-（実際に繋げた時間）]
                        if (moto_data[xy][p - 1].suitei_time_keep + c > moto_data[xy][p].suitei_time_keep + b)//直前の方が長い場合は繋げ、そうでなければ何もしない
                        {
                            moto_data[xy][p].suitei_time_start -= b;
                            moto_data[xy][p].suitei_time_keep += b;//増やす
                            moto_data[xy][p].suitei_time_nokori_mae -= b;//空白時間
                            moto_data[xy][p - 1].suitei_time_nokori_ato -= b;//左側の空白時間もへらす
                        }
                    }
                    // Re-checked after the possible left extension: if p is still shorter, it
                    // grows forward into its after-gap. Example: keep 500 against 1000 with ato
                    // 100 adds 100 ms to the end.
                    if (moto_data[xy][p].suitei_time_keep < moto_data[xy][p - 1].suitei_time_keep)
                    {

                        //④左側から右に向かって座標値を繋げる（ただし、推定空白時間以下まで。最大hennkoumae
                        int a = moto_data[xy][p - 1].suitei_time_keep - moto_data[xy][p].suitei_time_keep;
                        int b = Math.Min(moto_data[xy][p].suitei_time_nokori_ato, a);//繋げる時間（最大繋げる時間は、直後の推定空白時間。）
                        moto_data[xy][p].suitei_time_end += b;
                        moto_data[xy][p].suitei_time_keep += b;//増やす
                        moto_data[xy][p].suitei_time_nokori_ato -= b;//空白時間は必ず０
                        moto_data[xy][p + 1].suitei_time_nokori_mae -= b;//右側の空白時間もへらす

                    }
                }
                //入力遅延により空白ができた次のデータはノイズとする
                for (int p = 1; p <= count[xy]; p++)
                {
                    // Any blank time left before entry p marks entry p + 1 as noise, which keeps
                    // it out of the curve points and spline knots later; the flag can land on the
                    // appended blank entry.
                    if (moto_data[xy][p].suitei_time_nokori_mae > 0)
                    {
                        moto_data[xy][p + 1].noise = true;
                    }
                }
            }
            //ここまで処理1はほぼ終わり


            //これより０は変換
            int[] futosa_hosei = new int[4];
            // Fits kyori = a·t² + c through entries 2 and 3 using their estimated start times, and
            // keeps c, the value at t = 0, as a sub-unit offset.
            double[] futosa_hosei_kyori = new double[2];
            for (int xy = 0; xy < 2; xy++)
            {
                double c = 0;
                // With fewer than three real entries, c stays 0.
                if (count[xy] >= 3)
                {
                    double d = (double)moto_data[xy][2].suitei_time_start * moto_data[xy][2].suitei_time_start;
                    double e = (double)moto_data[xy][3].suitei_time_start * moto_data[xy][3].suitei_time_start;
                    // The kyori difference is an integer divided by a double. Example: kyori 1 at
                    // 1000 ms and 2 at 2000 ms gives a = 1 / 3000000 and c = 1 − 1000000 / 3000000
                    // ≈ 0.667, which rounds to 0.67.
                    double a = (moto_data[xy][3].kyori - moto_data[xy][2].kyori) / (e - d);
                    c = moto_data[xy][2].kyori - a * moto_data[xy][2].suitei_time_start * moto_data[xy][2].suitei_time_start;
                }

                c = Math.Round(c, 2);
                // Equal start times with equal kyori give 0/0 = NaN, which is reset to 0. A
                // nonzero difference over zero gives an infinite c that the clamps bring to 0 or
                // 0.99, so the range after this is 0 to 0.99.
                if (double.IsNaN(c))
                {
                    c = 0;
                }
                else if (c < 0)
                {
                    c = 0;
                }
                else if (c > 0.99)
                {
                    c = 0.99;
                }
                futosa_hosei_kyori[xy] = c;
                // The pixel offset is truncated: 0.67 × 2 = 1.34 gives 1, so with futosa 2 it is 0
                // or 1.
                futosa_hosei[xy] = (int)(futosa_hosei_kyori[xy] * futosa);
            }
            // moto_data[2] and [3] copy the x and y entries with the estimated start and end as
            // their times. They keep a blank index 0, so their indexes line up with count2.
            for (int xy = 0; xy < 2; xy++)
            {
                moto_data[xy + 2].Add(new GraphNyaData());

                for (int p = 1; p <= count[xy]; p++)
                {
                    moto_data[xy + 2].Add(new GraphNyaData());
                    moto_data[xy + 2][p].time_1st = moto_data[xy][p].suitei_time_start;
                    moto_data[xy + 2][p].time_last = moto_data[xy][p].suitei_time_end;
                    moto_data[xy + 2][p].kyori = moto_data[xy][p].kyori;
                }
            }
            count2[2] = count2[0];
            count2[3] = count2[1];




            // The copies reuse the offset of their source axis.
            futosa_hosei[2] = futosa_hosei[0];
            futosa_hosei[3] = futosa_hosei[1];


            // A 24bpp row of 1000 pixels is 3000 bytes, a multiple of 4, so the stride has no
            // padding and the y × pixel_x × 3 offsets below match the buffer. The bitmap must be
            // unlocked before any Graphics draws on it.
            bmp_data = bmp.LockBits(
                new Rectangle(0, 0, pixel_x, pixel_y),
                ImageLockMode.ReadWrite,
                PixelFormat.Format24bppRgb
            );

            unsafe
            {
                // Pixels are stored in B, G, R byte order. Painting uses |=, so overlapping lines
                // add bits instead of replacing them.
                byte* destPtr = (byte*)bmp_data.Scan0;


                // Vertical lines every 10000 ms of chart time, i.e. every 50 columns starting at
                // column 20; they cover rows 0 to 985 and leave the bottom margin blank.
                for (int x_hosei = 0; x_hosei < (pixel_x - pixel_s) * ms_per_pixel; x_hosei += 10000)
                {
                    for (int y_hosei = 0; y_hosei < pixel_y - pixel_t; y_hosei++)
                    {
                        //10000ms単位で線を引く
                        int a = (y_hosei * pixel_x + pixel_s + x_hosei / ms_per_pixel) * PIXEL_TO_BYTE;
                        // Multiples of 60000 ms (columns 20, 320, 620 and 920) are drawn brighter.
                        if (x_hosei % 60000 == 0)//60000ms
                        {
                            *(destPtr + a++) |= 192;
                            *(destPtr + a++) |= 192;
                            *(destPtr + a++) |= 192;

                        }
                        else
                        {
                            *(destPtr + a++) |= 0x40;
                            *(destPtr + a++) |= 0x40;
                            *(destPtr + a++) |= 0x40;
                        }
                    }
                }

                // Horizontal lines every 20 kyori units, placed 40 rows apart upward from row 986;
                // y_hosei counts kyori units, not rows.
                for (int y_hosei = 0; y_hosei < (pixel_y - pixel_t) / futosa; y_hosei += 20)
                {
                    for (int x_hosei = pixel_s; x_hosei < pixel_x; x_hosei++)
                    {
                        // The row is the baseline minus units × futosa: 100 units gives row 786,
                        // one of the brighter lines.
                        int a = ((pixel_y - pixel_t - (y_hosei * futosa)) * pixel_x + x_hosei) * PIXEL_TO_BYTE;

                        //20マス目単位で線を引く
                        if (y_hosei % 100 == 0)
                        {
                            *(destPtr + a++) |= 192;
                            *(destPtr + a++) |= 192;
                            *(destPtr + a++) |= 192;
                        }
                        else
                        {
                            *(destPtr + a++) |= 0x40;
                            *(destPtr + a++) |= 0x40;
                            *(destPtr + a++) |= 0x40;
                        }
                    }
                }

                // Paints each entry as a flat bar at its kyori height from time_1st to time_last.
                // Series 0 and 1 are the raw x and y runs, and 2 and 3 are the estimated copies.
                // Index 0 is included and the appended blank entry is not.
                for (int xy = 0; xy < 4; xy++)// 一次補完用の線を引いてしまう
                {
                    for (int p = 0; p <= count2[xy]; p++)// 一次補完用の線を引いてしまう
                    {
                        int yy = 0;
                        int xx = 0;
                        int x_last = 0;
                        int x_1st = 0;
                        int haba = 0;

                        // Example: kyori 10 with offset 1 gives 1000 − 20 − 2 + 1 + 1 − 14 = 966,
                        // and the futosa rows drawn below then cover rows 966 and 967.
                        yy = pixel_y - (moto_data[xy][p].kyori * futosa) - futosa + futosa_hosei[xy] + 1 - pixel_t;
                        xx = ((moto_data[xy][p].time_1st) / ms_per_pixel) + pixel_s;


                        // The upper bound here is pixel_y itself; rows inside the bottom margin
                        // are filtered again in the inner loop.
                        if (0 <= yy && yy <= pixel_y)
                        {

                            int a = (yy * pixel_x + xx) * PIXEL_TO_BYTE;
                            // Width is the difference of the two truncated column indexes, so a
                            // run from 1150 to 1390 ms covers columns 5 to 6, a width of 1; a run
                            // within one column paints nothing.
                            x_last = moto_data[xy][p].time_last / ms_per_pixel;
                            x_1st = moto_data[xy][p].time_1st / ms_per_pixel;
                            haba = x_last - x_1st;
                            //ここまではドットの調整　キロ数、終了時間、開始時間//



                            for (int j = 0; j < futosa; j++)//線を太くする
                            {
                                // Skips rows inside or below the 14-row bottom margin.
                                if (yy + j + pixel_t < pixel_y)
                                {
                                    int k = a + ((j) * pixel_x * PIXEL_TO_BYTE);
                                    byte cl = 0;
                                    // Offset 2 is the red byte and offset 0 the blue byte. Raw
                                    // runs use 128 and estimates use 64, so a raw bar and an
                                    // estimated bar in the same place OR to 192.
                                    switch (xy)
                                    {
                                        case 0:
                                            k += 2; cl = 128; break;
                                        case 1:
                                            k += 0; cl = 128; break;
                                        case 2:
                                            k += 2; cl = 64; break;
                                        case 3:
                                            k += 0; cl = 64; break;
                                    }
                                    haba = Math.Min(haba, pixel_x);


                                    for (int l = 0; l < haba; l++)//時間差がドットで時間差を出す
                                    {
                                        // Writing stops once the column passes the right edge, but
                                        // the loop still runs all haba iterations.
                                        if ((xx + l) < pixel_x)
                                        {
                                            destPtr[k] |= cl;
                                            k += PIXEL_TO_BYTE;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            //bmpをアンロック
            bmp.UnlockBits(bmp_data);
            bmp_data = null;


            //曲線データを羅列する
            for (int xy = 0; xy < 2; xy++)
            {
                //値の線点を確認する
                List<Point> points = new List<Point>();
                //先頭の点を羅列
                if (0 <= futosa_hosei[xy] && futosa_hosei[xy] <= futosa)
                {
                    // The curve starts at the bottom-left corner of the plot, column 20 and row
                    // 986; the range test above holds for every clamped offset.
                    int yy = pixel_y - pixel_t;
                    int xx = 0 / ms_per_pixel + pixel_s;
                    if (0 <= yy && yy <= pixel_y)
                    {
                        points.Add(new Point(xx, yy));
                    }
                }

                //途中の点を羅列
                for (int p = 2; p <= count[xy]; p++)
                {
                    //ノイズ時間以外の時間だけ点を羅列する
                    if (moto_data[xy][p].noise == false)
                    {
                        // Curve points use entries from index 2 on, placed at the estimated start
                        // time and 2 rows up per kyori unit. The offset moves each point down, and
                        // noise entries are left out.
                        int y = pixel_y - (moto_data[xy][p].kyori * futosa) + futosa_hosei[xy] - pixel_t;
                        int x = moto_data[xy][p].suitei_time_start / ms_per_pixel + pixel_s;

                        //範囲内であれば生成する
                        if (0 <= y && y <= pixel_y)
                        {
                            points.Add(new Point(x, y));
                        }
                    }

                }

                //x・y別に色分けして描画
                if (xy == 0)
                {
                    // DrawCurve ignores a list with fewer than two points.
                    DrawCurve(bmp, Pens.Red, points, 0.5f);
                }
                else
                {
                    DrawCurve(bmp, Pens.Blue, points, 0.5f);
                }
            }

            // Knot lists per axis: spline_x holds times in ms and spline_y holds the kyori value
            // minus the fitted offset.
            List<double>[] spline_x = new List<double>[2];
            List<double>[] spline_y = new List<double>[2];
            spline_x[0] = new List<double>();
            spline_x[1] = new List<double>();
            spline_y[0] = new List<double>();
            spline_y[1] = new List<double>();

            for (int xy = 0; xy < 2; xy++)
            {
                // Each axis gets a knot (0, 0) first, so each list has at least one knot and the
                // later last-element reads find one.
                spline_x[xy].Add(0);
                spline_y[xy].Add(0);

                for (int p = 2; p <= count[xy]; p++)//X=秒、　Y=キロを　X、Yリストに格納する
                {
                    //ノイズ時間以外の時間だけ点を羅列する
                    if (moto_data[xy][p].noise == false)
                    {
                        spline_x[xy].Add(moto_data[xy][p].suitei_time_start);
                        spline_y[xy].Add(moto_data[xy][p].kyori - futosa_hosei_kyori[xy]);
                    }

                }
            }

            //ここより最後のスプライン
            {
                // Sampling stops at the earlier of the two axes' last knot times, because
                // comSpline_main returns nothing at or past an axis's last knot.
                double endpoint = Math.Min(spline_x[0][spline_x[0].Count - 1], spline_x[1][spline_x[1].Count - 1]);

                List<double> time_ms_list = new List<double>();
                int p2 = 0;
                // Step table scanned from largest to smallest: the first entry not above p2 is
                // found, and p2 jumps to the entry just before it.
                int[] point_o = { 10000, 6000, 3000, 1000, 600, 300, 100, 60, 30, 10, 6, 3, 1, 0 };

                // Trace: 0 → 1 → 3 → 6 → 10 → 30 → 60 → 100 → 300 → 600 → 1000 → 3000 → 6000 →
                // 10000, then 15000, 20000 and on in 5000 ms steps, while p2 stays at least 1000
                // ms below endpoint.
                while (p2 <= endpoint - 1000)
                {
                    time_ms_list.Add(p2);
                    if (p2 < 10000)
                    {
                        for (int p3 = 0; p3 < point_o.Length; p3++)
                        {
                            if (p2 >= point_o[p3])
                            {
                                p2 = point_o[p3 - 1];
                                break;
                            }
                        }
                    }
                    else
                    {
                        p2 = p2 + 5000;
                    }
                }

                // Adds one last sample 1 ms before the endpoint, so the curve reaches nearly to
                // the end of the shorter axis.
                if (endpoint > 2)
                {
                    time_ms_list.Add(endpoint - 1);
                }

                // Each value is sqrt(x² + y²) of the two axes at that time.
                List<double> spline = comSpline(spline_x, spline_y, time_ms_list);

                List<Point> points = new List<Point>();
                for (int p = 0; p < time_ms_list.Count; p++)
                {
                    if (p == 0 || p < spline.Count)
                    {
                        // The magnitude is scaled by futosa and rounded to a whole row, measured
                        // up from row 986.
                        int sp = Convert.ToInt32(Math.Round(spline[p] * futosa, 0));
                        int yy = pixel_y - sp - pixel_t;
                        int xx = (int)time_ms_list[p] / ms_per_pixel + pixel_s;

                        points.Add(new Point(xx, yy));
                    }




                }
                // The white curve is the combined magnitude over time, drawn over the red and blue
                // axis curves.
                DrawCurve(bmp, Pens.White, points, 0.5f);

            }
            //スプライン補完ここまで
            String moji = "";
            // The text lines are built in order and drawn in one call near the end.
            moji += "測量開始位置：" + ld.data_x[1] + "," + ld.data_y[1] + "\n";
            // Start position with the fitted offsets added, shown with one decimal place.
            moji += "開始位置逆算：" + (ld.data_x[1] + futosa_hosei_kyori[0]).ToString("F1") + "," + (ld.data_y[1] + futosa_hosei_kyori[1]).ToString("F1") + "\n";
            moji += "開始位置港名：" + LocationName.get_location_name(ld.data_x[1], ld.data_y[1]) + "\n";

            int x_goal = 0;
            int y_goal = 0;

            // Scans back from data_pos to index 1 for the last x that is not -1; if every value
            // down to index 1 is -1, the value read at index 1 stays.
            for (int p = ld.data_pos; p > 0; p--)
            {
                x_goal = ld.data_x[p];
                if (x_goal != -1)
                {
                    break;
                }

            }

            for (int p = ld.data_pos; p > 0; p--)
            {

                y_goal = ld.data_y[p];
                if (y_goal != -1)
                {
                    break;
                }
            }
            // Displacement from the index-1 start to the last valid coordinates.
            int x_sa = x_goal - ld.data_x[1];
            int y_sa = y_goal - ld.data_y[1];
            //上下左右をまたがった場合の補正
            if (x_sa > 8000)
            {
                // x is folded into ±8000 by 16384: x_sa 16000 becomes −384, and −16000 becomes
                // 384. y is not folded.
                x_sa = x_sa - 16383 - 1;
            }
            if (x_sa < -8000)
            {
                x_sa = x_sa + 16383 + 1;
            }
            // atan2 gives −180 to 180 degrees. The clock value is (deg + 360) / 360 × 12 + 3,
            // rounded, mod 12, so 0° gives 15 → 3, 90° gives 18 → 6 and −90° gives 12 → 0. The
            // printed angle is then negated.
            double idou_houkou = (Math.Atan2(y_sa, x_sa) * 180 / Math.PI);
            double tokei_houkou = (Math.Round((((idou_houkou + 360) / 360) * 12) + 3, 0)) % 12;
            idou_houkou = -1 * idou_houkou;

            moji += "移動方向　　：" + idou_houkou.ToString("F1") + "°(" + tokei_houkou.ToString("F0") + "時)" + "\n";

            // The start time comes from the stored ticks and is compared with a fixed reference
            // moment.
            DateTime date1 = new DateTime(ld.data_time_start_ticks);
            DateTime date0 = new DateTime(2012, 3, 6, 22, 30, 0);
            TimeSpan ts = date1 - date0;//時間差

            // Elapsed hours are rounded up and taken mod 18. A remainder of 0–8 picks the first
            // label and 9–17 the second, and the remainder mod 9 is shown after it. Example: 20.5
            // hours → 21 → 3 → first label +3.
            int kisetsu_jikan = (int)(Math.Ceiling(ts.TotalHours)) % 18;

            if (kisetsu_jikan / 9 == 0)
            {
                moji += "季節　　　　：冬 +" + (kisetsu_jikan % 9) + "\n";
            }
            else
            {
                moji += "季節　　　　：夏 +" + (kisetsu_jikan % 9) + "\n";
            }

            // The larger of the x and y values, converted from ms to seconds with three decimals.
            moji += "計測空白最大：" + (Math.Max(sokutei_muda_time[0], sokutei_muda_time[1]) / 1000).ToString("F3") + "\n";
            moji += "海域変更最大：" + (Math.Max(kaiiki_henkou_time[0], kaiiki_henkou_time[1]) / 1000).ToString("F3") + "\n";

            // Fixed report times run from 10 s to 180 s. Times at or past the end of the data give
            // a shorter spline list, and those rows print a dash.
            List<double> su_time_ms_list1 = new List<double>(new double[] { 10000, 30000, 60000, 90000, 120000, 150000, 180000 });
            List<double> spline_hosei_list = comSpline(spline_x, spline_y, su_time_ms_list1);

            for (int p = 0; p < su_time_ms_list1.Count; p++)
            {
                if (spline_hosei_list.Count > p)
                {
                    moji += "距離" + toString_1((su_time_ms_list1[p] / 1000), 4) + "秒目：" + spline_hosei_list[p].ToString("F1") + "\n";
                }
                else
                {
                    moji += "距離" + toString_1((su_time_ms_list1[p] / 1000), 4) + "秒目：－\n";
                }
            }


            // Speed with δ = 0, which com_speed turns into ±0.1 ms, so this is a near-instant rate
            // in kyori units per second.
            List<double> sokudo_list = com_speed(spline_x, spline_y, su_time_ms_list1, 0);

            for (int p = 0; p < su_time_ms_list1.Count; p++)
            {
                if (spline_hosei_list.Count > p)
                {
                    moji += "速度" + toString_1((su_time_ms_list1[p] / 1000), 4) + "秒目：" + sokudo_list[p].ToString("F2") + "\n";
                }
                else
                {
                    moji += "速度" + toString_1((su_time_ms_list1[p] / 1000), 4) + "秒目：－\n";
                }
            }

            double max;

            // Maximum over 50 ms samples: first with ±5000 ms (a 10 s window), then with the
            // near-instant ±0.1 ms.
            max = com_maxspeed(spline_x, spline_y, 5000);
            moji += "最高速(10秒)：" + max.ToString("F2") + "\n";
            max = com_maxspeed(spline_x, spline_y, 0);
            moji += "最高速(瞬間)：(" + max.ToString("F2") + ")\n";

            // The font, brush and Graphics are disposed after drawing, but bmp is returned
            // undisposed.
            Font drawFont = new Font("ＭＳ ゴシック", 9);
            Graphics g = Graphics.FromImage(bmp);

            // The text block's top-left corner is at (22, 643), 343 rows above the baseline.
            g.DrawString(moji, drawFont, Brushes.White, pixel_s + 2, pixel_y - pixel_t - 343);

            SolidBrush brush = new SolidBrush(Color.FromArgb(255, 128, 128, 128));
            // Axis labels sit on grid lines: 10 s and 60 s at columns 70 and 320 just below the
            // baseline, and 20 and 100 kyori units 10 rows above rows 946 and 786.
            g.DrawString("10", drawFont, brush, 10000 / ms_per_pixel + pixel_s, pixel_y - pixel_t + 1);
            g.DrawString("60", drawFont, brush, 60000 / ms_per_pixel + pixel_s, pixel_y - pixel_t + 1);

            g.DrawString(" 20", drawFont, brush, 0, pixel_y - pixel_t - 20 * futosa - 10);
            g.DrawString("100", drawFont, brush, 0, pixel_y - pixel_t - 100 * futosa - 10);
            brush.Dispose();
            drawFont.Dispose();
            g.Dispose();


            return bmp;
        }

        /// <summary>
        /// Right-aligns num, rounded to an integer, in length characters by left-padding with four
        /// spaces and keeping the tail: 10 with length 4 gives "  10". length must not exceed the
        /// padded string, and wider numbers lose leading digits.
        /// </summary>
        private String toString_1(double num, int length)
        {
            String moji = "    " + num.ToString("F0");
            moji = moji.Substring(moji.Length - length);

            return moji;
        }

        /// <summary>
        /// Central difference of the combined spline magnitude: values at t − δ and t + δ, their
        /// difference divided by 2δ ms and scaled to per second. Example: δ 5000 with values 10 and
        /// 12 gives 2 / 10000 × 1000 = 0.2.
        /// </summary>
        private List<double> com_speed(List<double>[] points_x, List<double>[] points_y, List<double> com_time_ms_list, double time_ms_plus_minus)
        {
            List<double> speed = new List<double>();

            List<double> new_time_list = new List<double>();
            List<double> new_time_list_end = new List<double>();

            // A δ of 0 would divide by zero, so 0.1 ms is used instead.
            if (time_ms_plus_minus == 0) time_ms_plus_minus = 0.1;
            double start_time_ms = -1 * time_ms_plus_minus;
            double end_time_ms = +time_ms_plus_minus;

            foreach (double time_ms in com_time_ms_list)
            {
                new_time_list.Add(time_ms + start_time_ms);
                new_time_list_end.Add(time_ms + end_time_ms);

            }

            // t−δ and t+δ are requested as two ascending lists, so each comes back as a prefix and
            // index p2 pairs the same time. The t+δ list passes the last knot first, so it is never
            // the longer one.
            List<double> spline = comSpline(points_x, points_y, new_time_list);
            List<double> spline_end = comSpline(points_x, points_y, new_time_list_end);

            for (int p2 = 0; p2 < spline_end.Count; p2++)
            {
                double kyori_sa = spline_end[p2] - spline[p2];
                double sa = end_time_ms - start_time_ms;
                speed.Add(kyori_sa / sa * 1000);
            }
            return speed;
        }

        /// <summary>
        /// Samples every 50 ms from 0 up to the earlier of the two axes' last knot times and
        /// returns the largest speed. Starting max at 0 means the result is never below 0, and an
        /// empty sample set gives 0.
        /// </summary>
        private double com_maxspeed(List<double>[] points_x, List<double>[] points_y, double time_ms_plus_minus)
        {
            double end_ms = Math.Min(points_x[0][points_x[0].Count - 1], points_x[1][points_x[1].Count - 1]);
            List<double> time_ms_list = new List<double>();

            for (int p = 0; p < end_ms; p += 50)
            {
                time_ms_list.Add(p);
            }

            List<double> speed = com_speed(points_x, points_y, time_ms_list, time_ms_plus_minus);
            double max = 0;
            foreach (double d in speed)
            {
                max = Math.Max(max, d);
            }
            return max;
        }






        /// <summary>
        /// Evaluates each axis separately and joins the two results by index into a Euclidean norm.
        /// An index past either axis's result is dropped, so the output can be shorter than
        /// time_ms_list.
        /// </summary>
        private List<double> comSpline(List<double>[] points_x, List<double>[] points_y, List<double> time_ms_list)
        {
            List<double> ret_list1 = new List<double>();
            List<List<double>> ret_list = new List<List<double>>();

            ret_list.Add(comSpline_main(points_x[0], points_y[0], time_ms_list));
            ret_list.Add(comSpline_main(points_x[1], points_y[1], time_ms_list));


            for (int p = 0; p < time_ms_list.Count; p++)
            {
                if (p < ret_list[0].Count && p < ret_list[1].Count)
                {
                    ret_list1.Add(Math.Sqrt(ret_list[0][p] * ret_list[0][p] + ret_list[1][p] * ret_list[1][p]));
                }

            }

            return ret_list1;
        }






        /// <summary>
        /// Evaluates a piecewise cubic through (points_x, points_y) at each requested time.
        /// points_x must be strictly ascending with at most 1000 knots, and fewer than two knots
        /// yields an empty list.
        /// </summary>
        private List<double> comSpline_main(List<double> points_x, List<double> points_y, List<double> time_ms_list)
        {
            List<double> ret_list = new List<double>();
            int count = points_x.Count;

            if (count < 2)
            {
                return ret_list;
            }
            int i;
            double f;

            // The fixed 1000-element work arrays bound the knot count.
            double[] w = new double[1000];
            double[] h = new double[1000];
            double[] A = new double[1000];

            w[0] = 0;

            A[0] = 0;
            // End values of A are zero, so the first and last segments have no curvature term at
            // their outer knots.
            A[count - 1] = 0;

            for (i = 1; i < count; i++)
            {
                // w[i] is the width of interval i and h[i] its slope; equal neighbouring times
                // make w zero and the doubles infinite or NaN.
                w[i] = (points_x[i] - points_x[i - 1]);
                h[i] = (points_y[i] - points_y[i - 1]) / w[i];
            }

            for (i = 1; i < (count - 1); i++)
            {
                // A at each interior knot is the second divided difference over its two
                // neighbours, and it fills the second-derivative slots of the segment formula
                // below. Example: knots (0,0), (1000,10), (2000,40) give h values 0.01 and 0.03,
                // so A = 0.02 / 2000 = 0.00001.
                A[i] = (h[i + 1] - h[i]) / (points_x[i + 1] - points_x[i - 1]);
            }

            foreach (double time_ms in time_ms_list)
            {
                // Finds the first knot later than time_ms and uses the interval ending there. A
                // time before the first knot falls into the first interval, and a time at or past
                // the last knot adds nothing, so results for ascending times form a prefix.
                for (i = 1; i < points_x.Count; i++)
                {

                    if (time_ms < points_x[i])
                    {
                        // At time_ms = points_x[i − 1], terms b and d vanish and a plus c equal
                        // points_y[i − 1], so each segment passes exactly through both of its
                        // knots whatever A holds.
                        double a = (A[i - 1] / (6 * w[i])) * (points_x[i] - time_ms) * (points_x[i] - time_ms) * (points_x[i] - time_ms);
                        double b = (A[i] / (6 * w[i])) * (time_ms - points_x[i - 1]) * (time_ms - points_x[i - 1]) * (time_ms - points_x[i - 1]);
                        double c = ((points_y[i - 1] / w[i]) - ((w[i] * A[i - 1] / 6))) * (points_x[i] - time_ms);
                        double d = ((points_y[i] / w[i]) - ((w[i] * A[i] / 6))) * (time_ms - points_x[i - 1]);

                        f = a + b + c + d;
                        ret_list.Add(f);
                        break;
                    }

                }

            }
            return ret_list;
        }


        /// <summary>
        /// Draws a cardinal curve through the points with the given tension on its own Graphics; it
        /// needs at least two points, and the bitmap must not be locked.
        /// </summary>
        private void DrawCurve(Bitmap bitmap, Pen pen, List<Point> point_list, float tension)
        {
            if (point_list.Count > 1)
            {
                Point[] pointArray = point_list.ToArray();

                Graphics g = Graphics.FromImage(bitmap);
                // HighQuality turns on antialiasing for the curve.
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawCurve(pen, pointArray, tension);
                g.Dispose();
            }
        }
    }

}
