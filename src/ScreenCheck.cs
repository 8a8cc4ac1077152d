/*
 * Reads a coordinate readout from another process's window and logs it over time into a
 * LocationData. ScreenCheckStart resets the log and starts a worker thread running
 * ScreenCheckLoop. That loop re-locates the window every 100 samples and calls GetLocation with a
 * 1 ms sleep between calls. It stops when ScreenCheckStop sets the stop flag or the log is full,
 * then invokes the supplied callback on that thread. GetLocation copies a small strip of the
 * window into a bitmap, checks a fixed byte pattern, decodes nine digit cells and merges the
 * reading into the current row or appends a new one.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;	//DllImport属性を使おう
using System.Threading;

using System.Drawing;
using System.Drawing.Imaging;

namespace dol_speed
{
    class ScreenCheck
    {
		const int SRCCOPY = 0x00CC0020;

		/// <summary>
		/// With an 80-pixel width, the 24-bit locked buffer has 80 * 3 = 240 bytes per row, a
		/// multiple of four, so rows carry no padding.
		/// </summary>
		const int CAPTURE_HEIGHT = 11;
        const int CAPTURE_WIDTH = 80;

        /// <summary>
        /// Pixel indexes counted row by row across the 80-pixel strip: 243 = 3 * 80 + 3 is row 3,
        /// column 3, and 481 = 6 * 80 + 1 is row 6, column 1.
        /// </summary>
        const int CHECK_PIXEL_1 = 243;
        const int CHECK_PIXEL_2 = 321;
        const int CHECK_PIXEL_3 = 324;
        const int CHECK_PIXEL_4 = 402;
        const int CHECK_PIXEL_5 = 481;
        const int PIXEL_TO_BYTE = 3;

        /// <summary>
        /// Turns each pixel index into the offset of its first byte, for example 243 * 3 = 729.
        /// </summary>
        const int CHECK_BYTE_1 = CHECK_PIXEL_1 * PIXEL_TO_BYTE;
        const int CHECK_BYTE_2 = CHECK_PIXEL_2 * PIXEL_TO_BYTE;
        const int CHECK_BYTE_3 = CHECK_PIXEL_3 * PIXEL_TO_BYTE;
        const int CHECK_BYTE_4 = CHECK_PIXEL_4 * PIXEL_TO_BYTE;
        const int CHECK_BYTE_5 = CHECK_PIXEL_5 * PIXEL_TO_BYTE;

        /// <summary>
        /// Ten-bit codes produced by GetLocation's sampling; the switch maps each one to a digit,
        /// and several different codes map to 1 or to 7.
        /// </summary>
        const int MOJI_INT_0 = 422;
        const int MOJI_INT_1 = 532;
        const int MOJI_INT_2 = 357;
        const int MOJI_INT_3 = 361;
        const int MOJI_INT_4 = 618;
        const int MOJI_INT_5 = 405;
        const int MOJI_INT_6 = 410;
        const int MOJI_INT_7 = 276;
        const int MOJI_INT_8 = 426;
        const int MOJI_INT_9 = 425;
        const int MOJI_INT_1_2 = 534;
        const int MOJI_INT_1_3 = 662;
        const int MOJI_INT_1_4 = 664;
        const int MOJI_INT_7_2 = 278;
        const int MOJI_INT_7_3 = 404;
        const int MOJI_INT_7_4 = 406;

        const int X0 = 0;
        const int Y0 = 0;

        /// <summary>
        /// Main window of the found process, or IntPtr.Zero when none is running; Capture reads
        /// through this handle's device context.
        /// </summary>
        public System.IntPtr DolHandle;
        /// <summary>
        /// Top-left corner of the strip in the window's client coordinates, set by CheckDOLProcess.
        /// </summary>
        public int CaptureX;
        public int CaptureY;

        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        };


        //APIの宣言
        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);
        [DllImport("user32.dll")]
        private static extern IntPtr ReleaseDC(IntPtr hwnd, IntPtr hdc);
        [DllImport("gdi32.dll")]
        private static extern int BitBlt(
            IntPtr hDestDC, int x, int y, int nWidth, int nHeight,
            IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);
        [DllImport("user32.dll")]
        private static extern int GetWindowRect(IntPtr hwnd, ref RECT lpRect);
        [DllImport("user32.dll")]
        private static extern int GetClientRect(IntPtr hwnd, ref RECT lpRect);
        [DllImport("user32.dll")]
        private static extern int ClientToScreen(IntPtr hwnd,ref Point lpPoint);

        /// <summary>
        /// Takes the first process with a fixed name and its main window. The client rectangle has
        /// left and top at 0, so the strip is placed 80 pixels in from the right edge and 273
        /// pixels up from the bottom. For example, a 1024x768 client area gives CaptureX 944 and
        /// CaptureY 495.
        /// </summary>
        public bool CheckDOLProcess()
        {
            System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcessesByName("GVOnline.bin");	//GVOnline.bin
            if (0 == ps.Length)
            {
                this.DolHandle = IntPtr.Zero;
                return false;
            }

            DolHandle = ps[0].MainWindowHandle;

            // ディスプレイから取得
            RECT dr = new RECT();
            Point dp = new Point(0,0);

            GetClientRect(this.DolHandle, ref dr);
            ClientToScreen(this.DolHandle, ref dp);

            CaptureX = dr.right - CAPTURE_WIDTH;
            CaptureY = dr.bottom - 273;

            return true;
        }

        //ゲーム画面の一部をキャプチャする
        public void  Capture( ref Bitmap bitmap)
        {
 
			//キャプチャ対象の画面のDCを取得
			IntPtr srcDC = GetDC(this.DolHandle);
			//描画先のGraphicsを作成
			Graphics destGraphics = Graphics.FromImage(bitmap);
			//描画先のGraphicsからDCを取得
			IntPtr destDC = destGraphics.GetHdc();
			//bitmapに画像をコピーする
			BitBlt(destDC, X0, Y0, CAPTURE_WIDTH, CAPTURE_HEIGHT, srcDC, CaptureX, CaptureY, SRCCOPY);
			//後始末
			destGraphics.ReleaseHdc(destDC);
			// Dispose only after ReleaseHdc, since the Graphics cannot be used while its HDC is
			// held.
			destGraphics.Dispose();
			// GetDC must be paired with ReleaseDC on the same window handle.
			ReleaseDC(this.DolHandle, srcDC);
       }

        /// <summary>
        /// Returns true when the fixed pattern matched, whether or not the digits decode. Either
        /// way one sample is logged, so each call moves data_pos forward by at most one.
        /// </summary>
        unsafe public bool GetLocation()
        {
            // A Bitmap created this way is 32-bit ARGB. LockBits with Format24bppRgb then gives a
            // converted 3-byte-per-pixel buffer, which is the layout every byte offset below
            // assumes.
            Bitmap bitmap = new Bitmap(CAPTURE_WIDTH, CAPTURE_HEIGHT);
            BitmapData bitmapData = null;
            bool flag = false;

            Capture(ref bitmap);

            DateTime dt = DateTime.Now;
            // Milliseconds since ScreenCheckStart stored the start ticks; 10,000 ticks make 1 ms.
            int dt_ms = (int)((dt.Ticks - ld.data_time_start_ticks) / System.TimeSpan.TicksPerMillisecond);

            bitmapData = bitmap.LockBits(new Rectangle(X0, Y0, CAPTURE_WIDTH, CAPTURE_HEIGHT),
                    ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // Byte offsets paired one to one with the expected values in cc_data_list; all sixteen
            // must match exactly.
            int[] checkbyte_list = {
                    1797, 1800, 1803,
                    2034, 2037, 2040, 2043, 2046,
                    2277, 2280, 2283, 2286,
                    2514, 2517, 2520, 2523,
            };

            int[] cc_data_list = {
                      0,      0,      0,
                      0,    255,    255,    255,      0,
                      0,      0,    255,      0,
                      0,    255,    255,      0,
            };

            byte* pTop2 = (byte*) bitmapData.Scan0;

            int checkbyte_list_pos = 0;

            // Stops at the first mismatch, so the position equals the list length only when every
            // byte matched.
            for (checkbyte_list_pos = 0; checkbyte_list_pos < checkbyte_list.Length; checkbyte_list_pos++)
            {
                if(pTop2[ checkbyte_list[ checkbyte_list_pos ] ] != cc_data_list[checkbyte_list_pos])
                {
                    break;
                }
            }



            if( checkbyte_list_pos == checkbyte_list.Length)
            { 
                flag = true;

                int mx_0;
                int my_0;
                int moji_int;

                // Byte offsets of nine character cells, 6 pixels apart: five for x, then after a
                // gap, four for y.
                int[] charx = { 8 * PIXEL_TO_BYTE, 14 * PIXEL_TO_BYTE, 20 * PIXEL_TO_BYTE, 26 * PIXEL_TO_BYTE, 32 * PIXEL_TO_BYTE,
                                44 * PIXEL_TO_BYTE, 50 * PIXEL_TO_BYTE, 56 * PIXEL_TO_BYTE, 62 * PIXEL_TO_BYTE };
                int[] mojigazou = { -1, -1, -1, -1, -1, -1, -1, -1, -1 };

                int mojigazou_pos = 0;

                foreach (int cx in charx)
                {
                    // Each cell's code comes from the same five sample bytes shifted by the cell
                    // offset. Each byte sets the higher bit of its pair when it equals 255, the
                    // lower bit when it equals 0, and neither bit for any other value.
                    moji_int = 0;

                    moji_int |= (pTop2[CHECK_BYTE_1 + cx] == 255) ? 0x200 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_1 + cx] == 0) ? 0x100 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_2 + cx] == 255) ? 0x080 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_2 + cx] == 0) ? 0x040 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_3 + cx] == 255) ? 0x020 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_3 + cx] == 0) ? 0x010 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_4 + cx] == 255) ? 0x008 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_4 + cx] == 0) ? 0x004 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_5 + cx] == 255) ? 0x002 : 0;
                    moji_int |= (pTop2[CHECK_BYTE_5 + cx] == 0) ? 0x001 : 0;

                    // An unknown code marks the cell as -1, which the assembly below treats as no
                    // digit.
                    switch (moji_int)
                    {
                        case MOJI_INT_0: mojigazou[mojigazou_pos] = 0; break;
                        case MOJI_INT_1: mojigazou[mojigazou_pos] = 1; break;
                        case MOJI_INT_2: mojigazou[mojigazou_pos] = 2; break;
                        case MOJI_INT_3: mojigazou[mojigazou_pos] = 3; break;
                        case MOJI_INT_4: mojigazou[mojigazou_pos] = 4; break;
                        case MOJI_INT_5: mojigazou[mojigazou_pos] = 5; break;
                        case MOJI_INT_6: mojigazou[mojigazou_pos] = 6; break;
                        case MOJI_INT_7: mojigazou[mojigazou_pos] = 7; break;
                        case MOJI_INT_8: mojigazou[mojigazou_pos] = 8; break;
                        case MOJI_INT_9: mojigazou[mojigazou_pos] = 9; break;
                        case MOJI_INT_1_2: mojigazou[mojigazou_pos] = 1; break;
                        case MOJI_INT_7_2: mojigazou[mojigazou_pos] = 7; break;
                        case MOJI_INT_1_3: mojigazou[mojigazou_pos] = 1; break;
                        case MOJI_INT_7_3: mojigazou[mojigazou_pos] = 7; break;
                        case MOJI_INT_1_4: mojigazou[mojigazou_pos] = 1; break;
                        case MOJI_INT_7_4: mojigazou[mojigazou_pos] = 7; break;
                        default: mojigazou[mojigazou_pos] = -1; break;
                    }
                    mojigazou_pos++;
                }
                mx_0 = 0;
                my_0 = 0;

                // x is built right to left from cell 4 and stops at the first non-digit cell:
                // cells {-1, 1, 2, 3, 4} give 4 + 30 + 200 + 1000 = 1234. If cell 4 is not a
                // digit, x becomes -1.
                if (mojigazou[4] != -1)
                {
                    mx_0 += mojigazou[4];
                    if (mojigazou[3] != -1)
                    {
                        mx_0 += mojigazou[3] * 10;
                        if (mojigazou[2] != -1)
                        {
                            mx_0 += mojigazou[2] * 100;
                            if (mojigazou[1] != -1)
                            {
                                mx_0 += mojigazou[1] * 1000;
                                if (mojigazou[0] != -1)
                                {
                                    mx_0 += mojigazou[0] * 10000;
                                }
                            }
                        }
                    }
                }
                else
                {
                    mx_0 = -1;
                }

                // y uses cells 8 down to 5 the same way, so it has at most four digits; a
                // non-digit cell 8 makes y -1.
                if (mojigazou[8] != -1)
                {
                    my_0 += mojigazou[8];
                    if (mojigazou[7] != -1)
                    {
                        my_0 += mojigazou[7] * 10;
                        if (mojigazou[6] != -1)
                        {
                            my_0 += mojigazou[6] * 100;
                            if (mojigazou[5] != -1)
                            {
                                my_0 += mojigazou[5] * 1000;
                            }
                        }
                    }
                }
                else
                {
                    my_0 = -1;
                }

                // A reading equal to the current row only moves that row's last time forward. Any
                // change starts a new row whose first and last times are both now.
                if (mx_0 == ld.data_x[this.ld.data_pos] && my_0 == ld.data_y[this.ld.data_pos])
                {
                    ld.data_time_ms_last[this.ld.data_pos] = dt_ms;
                }
                else
                {
                    ld.data_pos++;
                    ld.data_time_ms_1st[this.ld.data_pos] = dt_ms;
                    ld.data_time_ms_last[this.ld.data_pos] = dt_ms;
                    ld.data_x[this.ld.data_pos] = mx_0;
                    ld.data_y[this.ld.data_pos] = my_0;
                }
            }
            else
            {
                // A failed pattern check is logged as (-1, -1) under the same merge rule, so a gap
                // appears as its own run between valid positions.
                if ((-1 == ld.data_x[this.ld.data_pos])
                    && (-1 == ld.data_y[this.ld.data_pos]))
                {
                    ld.data_time_ms_last[this.ld.data_pos] = dt_ms;
                }
                else
                {
                    ld.data_pos++;
                    ld.data_time_ms_1st[this.ld.data_pos] = dt_ms;
                    ld.data_time_ms_last[this.ld.data_pos] = dt_ms;
                    ld.data_x[this.ld.data_pos] = -1;
                    ld.data_y[this.ld.data_pos] = -1;
                }
            }

            // The buffer must be unlocked before the bitmap is disposed, and pTop2 is no longer
            // valid after this.
            bitmap.UnlockBits(bitmapData);
            bitmapData = null;
            bitmap.Dispose();

            return flag;
        }

        /// <summary>
        /// Replaced by the LocationData passed to ScreenCheckStart; the worker thread writes into
        /// it while running.
        /// </summary>
        public LocationData ld = new LocationData();

        /// <summary>
        /// Set by ScreenCheckStop and checked by the worker loop between samples.
        /// </summary>
        public bool stop_fg;

        public bool closing_fg;

        public Bitmap bitmap_graph;

        public delegate void ScreenCheckBreakCall();

        private ScreenCheckBreakCall break_call_func;

        /// <summary>
        /// Both loops end once data_pos reaches 999. Each GetLocation call adds at most one row, so
        /// indexes stay inside the 1000-slot arrays.
        /// </summary>
        public void ScreenCheckLoop()
        {
            int i;

            while (this.ld.data_pos < (1000 - 1))
            {
                if ( stop_fg )
                {
                    break;
                }
                CheckDOLProcess();
                for (i = 0; i < 100; i++)
                {
                    GetLocation();

                    if (stop_fg || this.ld.data_pos >= (1000 - 1))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }
            // Runs on the worker thread after the loop ends, whichever condition ended it.
            this.break_call_func();
        }

        /// <summary>
        /// Must run before sampling. It seeds row 0 as (-1, -1) at time 0 with data_pos 0, so
        /// GetLocation always has a current row to compare against, and it records the start ticks
        /// used for every offset. The thread is neither kept nor joined, so completion is reported
        /// only through the callback.
        /// </summary>
        public void ScreenCheckStart(LocationData ld_para, ScreenCheckBreakCall break_call_func_para)
        {
            ld = ld_para;
            break_call_func = break_call_func_para;

            this.stop_fg = false;
            this.closing_fg = false;

            ld.data_pos                   = 0;
            ld.data_x[0]                  = -1;
            ld.data_y[0]                  = -1;
            ld.data_time_ms_1st[0]        = 0;
            ld.data_time_ms_last[0]       = 0;
            ld.data_time_start_ticks      = System.DateTime.Now.Ticks;


            System.Threading.Thread loop_thread = new System.Threading.Thread( new System.Threading.ThreadStart( ScreenCheckLoop ));

            loop_thread.Start();

        }

        /// <summary>
        /// Only sets flags: the worker sees stop_fg after its current sample and then calls the
        /// callback, so this returns before sampling has ended.
        /// </summary>
        public void ScreenCheckStop( bool closing_fg_para)
        {
            this.stop_fg = true;
            this.closing_fg = closing_fg_para;
        }

        private void comSpline(double[] points_x, double[] points_y, double[] time_ms_list, ref double[] ref_y)
        {
        }



	}
}
