/*
 * Opens a colour camera stream and runs two background loops that share this object's fields. The
 * capture loop copies each frame into XRGB and feeds it to FF, which refreshes the temporal
 * averages avR, avG and avB. The display loop repeatedly reads those averages and derives luma,
 * smoothed centre values and surface normals through SF, plus a per-pixel normalised colour. It
 * then renders the view chosen by Cmd into the frame picture box through DB. Initialize sets
 * everything up before starting the loops, and Dispose stops them by clearing flag.
 */
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace ValreRio.Lib
{
    public class WebCamera
    {
        public int Nx;
        public int Ny;
        public int Nxy;
        public float Fps;
        /// <summary>
        /// Window half-width m and size n, derived the same way as in SpaceFilter.
        /// </summary>
        public int n;
        public int m;
        public int nFIFO;
        public Rectangle Rect;

        /// <summary>
        /// Camera session, plus the sample, image data and status reused by the capture loop.
        /// </summary>
        PXCMSenseManager SM;
        PXCMCapture.Sample sample;
        PXCMImage.ImageData data;
        pxcmStatus ret;

        PictureBox Frame;
        PictureBox Scale;

        public ColorBar CB = new ColorBar();
        public Lighting LT = new Lighting();
        public DisplayBitmap DB = new DisplayBitmap();
        public FrameFIFOFilter FF = new FrameFIFOFilter();
        public SpaceFilter SF = new SpaceFilter();
        public MatchingFilter MF = new MatchingFilter();
        public MatrixRotate MR = new MatrixRotate();

        public byte[] XRGB;
        public double[] avR;
        public double[] avG;
        public double[] avB;
        public double[] avY;

        public double[] R;
        public double[] G;
        public double[] B;

        public TALVONIAVector3[] C;
        public TALVONIAVector3[] Cy;
        public TALVONIAVector3[] Cx;
        public TALVONIAVector3[] Cv;
        public double[] Y;
        public TALVONIAVector3[] V;

        public double[] dBG;
        public double[] dBR;
        public double[] dGR;

        public long[] hR;
        public long[] hG;
        public long[] hB;
        public long[] hY;
        /// <summary>
        /// One bin per byte value.
        /// </summary>
        public const long nHist = 256;
        public long maxhR;
        public long maxhG;
        public long maxhB;
        public long maxhY;

        /// <summary>
        /// View selector read on every display pass; values 0 to 15 render something, and any other
        /// value leaves the last image in place.
        /// </summary>
        public int Cmd;

        Thread captureTask;
        Thread processTask;
        /// <summary>
        /// Loop condition for both threads: set true just before they start and cleared by Dispose.
        /// </summary>
        public bool flag;

        /// <summary>
        /// Returns false if the stream cannot be enabled or the session fails to start. The session
        /// is then disposed and no thread is started, though the filters and picture box were
        /// already set up.
        /// </summary>
        public bool Initialize(
            int sWidth, int sHeight, float sFps,
            PictureBox PB, PictureBox CS,
            int FIFOsize, int nPixels, Rectangle mado)
        {
            Nx = sWidth;
            Ny = sHeight;
            Nxy = Nx * Ny;
            Fps = sFps;

            Frame = PB;
            // Gives the box a blank Nx×Ny image before the first frame arrives.
            Frame.Image = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);

            Scale = CS;

            nFIFO = FIFOsize;
            m = (nPixels - 1) / 2;
            n = 2 * m + 1;
            Rect = mado;

            FF.Initialize(Nx, Ny, FIFOsize);
            SF.Initialize(Nx, Ny, nPixels);
            // m is passed as MatchingFilter's border, the same margin SpaceFilter leaves
            // unwritten, so the residuals skip pixels with no centre value.
            MF.Initialize(Nx, Ny, m, Rect);
            DB.Initialize(Nx, Ny);

            SM = PXCMSenseManager.CreateInstance();
            ret = SM.EnableStream(PXCMCapture.StreamType.STREAM_TYPE_COLOR, Nx, Ny, Fps);
            // Negative status codes are errors; zero and positive ones pass.
            if (ret < pxcmStatus.PXCM_STATUS_NO_ERROR)
            {
                SM.Dispose();
                return false;
            }
            ret = SM.Init();
            if (ret < pxcmStatus.PXCM_STATUS_NO_ERROR)
            {
                SM.Dispose();
                return false;
            }
            SM.QueryCaptureManager().QueryDevice().SetMirrorMode(PXCMCapture.Device.MirrorMode.MIRROR_MODE_DISABLED);

            XRGB = new byte[Nxy * 4];
            for (int i = 0; i < Nxy * 4; i++)
            {
                XRGB[i] = 0;
            }

            avR = new double[Nxy];
            avG = new double[Nxy];
            avB = new double[Nxy];
            avY = new double[Nxy];
            for (int i = 0; i < Nxy; i++)
            {
                avR[i] = 0;
                avG[i] = 0;
                avB[i] = 0;
                avY[i] = 0;
            }

            R = new double[Nxy];
            G = new double[Nxy];
            B = new double[Nxy];
            Y = new double[Nxy];
            for (int i = 0; i < Nxy; i++)
            {
                R[i] = 0;
                G[i] = 0;
                B[i] = 0;
                Y[i] = 0;
            }

            dBG = new double[Nxy];
            dBR = new double[Nxy];
            dGR = new double[Nxy];
            for (int i = 0; i < Nxy; i++)
            {
                dBG[i] = 0;
                dBR[i] = 0;
                dGR[i] = 0;

            }

            C = new TALVONIAVector3[Nxy];
            V = new TALVONIAVector3[Nxy];
            Cx = new TALVONIAVector3[Nxy];
            Cy = new TALVONIAVector3[Nxy];
            Cv = new TALVONIAVector3[Nxy];
            for (int i = 0; i < Nxy; i++)
            {
                C[i].X = 0;
                C[i].Y = 0;
                C[i].Z = 0;

                V[i].X = 0;
                V[i].Y = 0;
                V[i].Z = 0;

                Cx[i].X = 0;
                Cx[i].Y = 0;
                Cx[i].Z = 0;

                Cy[i].X = 0;
                Cy[i].Y = 0;
                Cy[i].Z = 0;

                Cv[i].X = 0;
                Cv[i].Y = 0;
                Cv[i].Z = 0;
            }

            hR = new long[nHist];
            hG = new long[nHist];
            hB = new long[nHist];
            hY = new long[nHist];

            // The unflipped colour bar is shown in the scale box, and its LUT is also handed to LT
            // in view 10.
            CB.Initialize(false);
            Scale.Image = CB.Bmp;
            LT.Initialize();

            // Builds mRy and mRx, which view 15 applies in that order.
            MR.CreateMatrixRotateY(-45.0);
            MR.CreateMatrixRotateX(35.26439);

            // flag must be true before the threads start, or both loops would exit at once.
            flag = true;
            captureTask = new Thread(new ThreadStart(captureProcess));
            captureTask.Start();

            processTask = new Thread(new ThreadStart(displayProcess));
            processTask.Start();

            return true;
        }

        /// <summary>
        /// Blocks until both threads have seen flag go false, then closes the camera session; a
        /// second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (flag)
            {
                flag = false;
                while (captureTask.IsAlive)
                {
                    Thread.Sleep(10);
                }
                captureTask = null;
                while (processTask.IsAlive)
                {
                    Thread.Sleep(10);
                }
                processTask = null;
                // The session is disposed only after both loops have stopped, so neither can still
                // be using it.
                SM.Dispose();
            }
        }

        void captureProcess()
        {
            while (flag)
            {
                // Any exception in a pass is swallowed, and the loop tries again while flag stays
                // true.
                try
                {
                    // Polls with a 1 ms sleep until a frame is ready.
                    while (SM.AcquireFrame(true) != pxcmStatus.PXCM_STATUS_NO_ERROR)
                    {
                        Thread.Sleep(1);
                    }

                    sample = SM.QuerySample();

                    // RGB32 arrives as blue, green, red and unused bytes per pixel, the layout FF
                    // and DisplayBitmap read.
                    ret = sample.color.AcquireAccess(
                        PXCMImage.Access.ACCESS_READ,
                        PXCMImage.PixelFormat.PIXEL_FORMAT_RGB32, out data);

                    if (ret == pxcmStatus.PXCM_STATUS_NO_ERROR)
                    {
                        data.ToByteArray(0, XRGB);
                        FF.LoadFIFO(ref XRGB, ref avR, ref avG, ref avB);
                        // Access to the image is released before the frame itself.
                        sample.color.ReleaseAccess(data);
                    }
                    SM.ReleaseFrame();
                }
                catch
                {
                }
            }
            captureTask.Abort();
        }

        void displayProcess()
        {
            while (flag)
            {
                try
                {
                    Thread.Sleep(1);

                    for (int i = 0; i < Nxy; i++)
                    {
                        // BT.601 luma weights, which sum to 1, so Y stays within 0 to 255.
                        avY[i] = 0.299 * avR[i] + 0.587 * avG[i] + 0.114 * avB[i];
                    }

                    // Only pixels at least m from the edge are rewritten; the border keeps the
                    // zeros set in Initialize.
                    SF.EstimateCenterValueByParaboloidFunction(ref avB, ref B);
                    SF.EstimateCenterValueByParaboloidFunction(ref avG, ref G);
                    SF.EstimateCenterValueByParaboloidFunction(ref avR, ref R);
                    SF.EstimateByParaboloidFunction(ref avY, ref Y, ref V);

                    // Scales Y so its brightest pixel is 255; an all-zero Y stays zero instead of
                    // dividing by zero.
                    double maxY = Y.Max();
                    double M = maxY > 0.0 ? 255.0 / maxY : 0;
                    for (int i = 0; i < Nxy; i++)
                    {
                        Y[i] *= M;
                    }

                    double r, g, b;
                    for (int i = 0; i < Nxy; i++)
                    {
                        r = R[i];
                        g = G[i];
                        b = B[i];

                        // Scales each pixel so its largest channel is 255 and the ratios are kept:
                        // (50, 100, 25) becomes (127.5, 255, 63.75), and black stays black.
                        if (r > g) M = r; else M = g;
                        if (b > M) M = b;
                        if (M > 0.0)
                        {
                            M = 255.0 / M;
                        }
                        else
                        {
                            M = 0;
                        }

                        C[i].X = r * M;
                        C[i].Y = g * M;
                        C[i].Z = b * M;
                    }

                    // Cmd is read once per pass, so a change takes effect on the next pass.
                    switch (Cmd)
                    {

                        // OverAll frame
                        case 0:
                            // Shows the most recent raw frame written by the capture thread.
                            DB.CreateBitmap(ref XRGB, ref Frame);
                            break;

                        // Instant band single
                        case 1:
                            // The second argument picks the channel: 2 red, 1 green, 0 blue, 3
                            // grey.
                            DB.CreateBitmap(ref avR, 2, ref Frame);
                            break;

                        case 2:
                            DB.CreateBitmap(ref avG, 1, ref Frame);
                            break;

                        case 3:
                            DB.CreateBitmap(ref avB, 0, ref Frame);
                            break;

                        case 4:
                            DB.CreateBitmap(ref avY, 3, ref Frame);
                            break;

                        // Center-value single band
                        case 5:
                            DB.CreateBitmap(ref R, 2, ref Frame);
                            break;

                        case 6:
                            DB.CreateBitmap(ref G, 1, ref Frame);
                            break;

                        case 7:
                            DB.CreateBitmap(ref B, 0, ref Frame);
                            break;

                        case 8:
                            DB.CreateBitmap(ref Y, 3, ref Frame);
                            break;

                        // Center-value overall
                        case 9:
                            DB.CreateBitmap(ref C, ref Frame);
                            break;

                        // Revised image
                        case 10:
                            // LT writes straight into DB.XRGB, which the parameterless overload
                            // then shows as it is.
                            LT.PixelShader(Nx, Ny, n, ref V, ref Y, ref CB.LUT, ref DB.XRGB);
                            DB.CreateBitmap(ref Frame);
                            break;

                        // Matching filter
                        case 11:
                            // Residual of red after a linear fit to green, stretched to grey.
                            MF.GetBandDifference(ref R, ref G, ref dGR);
                            DB.CreateBitmap(ref dGR, 3, ref Frame);
                            break;

                        case 12:
                            MF.GetBandDifference(ref R, ref B, ref dBR);
                            DB.CreateBitmap(ref dBR, 3, ref Frame);
                            break;

                        case 13:
                            MF.GetBandDifference(ref G, ref B, ref dBG);
                            DB.CreateBitmap(ref dBG, 3, ref Frame);
                            break;

                        // Histgram
                        case 14:
                            // Only the red band has a histogram view.
                            CreateHistgram(ref R, ref hR, ref maxhR);
                            DB.CreateBitmap(ref hR, ref maxhR, ref Frame, Color.Red);
                            break;

                        case 15:
                            // C goes through mRy, then mRx, then MR.Move with W, and each point is
                            // drawn in its unchanged colour C[i]. W's 300, 300 is the centre of
                            // the 600×600 canvas where CreateColorMap draws its cross.
                            MR.Rotate(ref MR.mRy, ref C, ref Cy);
                            MR.Rotate(ref MR.mRx, ref Cy, ref Cx);

                            TALVONIAVector3 W;
                            W.X = 300.0;
                            W.Y = 300.0;
                            W.Z = 0;
                            MR.Move(W, ref Cx, ref Cv);

                            DB.CreateColorMap(ref C, ref Cv, ref Frame);
                            break;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Counts S into 256 bins by truncation, clamping anything below 0 into bin 0 and above 255
        /// into bin 255. For example, 3.7 goes to bin 3 and 300 to bin 255.
        /// </summary>
        public void CreateHistgram(ref double[] S, ref long[] Hist, ref long maxValue)
        {
            int ofs;
            for (int i = 0; i < Hist.Length; i++) Hist[i] = 0;
            for (int i = 0; i < S.Length; i++)
            {
                ofs = (int)S[i];
                if (ofs < 0) ofs = 0;
                if (ofs > 255) ofs = 255;
                Hist[ofs]++;
            }
            // Bin 0 is cleared before the maximum is taken, so zero-valued pixels such as the
            // unwritten margin do not set the plot's scale.
            Hist[0] = 0;
            maxValue = Hist.Max();
        }
    }
}
