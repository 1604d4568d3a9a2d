/*
 * Turns frame-sized data into Format32bppRgb bitmaps and hands them to a PictureBox. Most
 * overloads first pack their input into the shared XRGB buffer as blue, green, red and unused
 * bytes. They take one plane routed to a chosen channel or to all three as grey, or
 * three-component vectors. They then lock a fresh bitmap, copy XRGB in with one Marshal.Copy and
 * swap it into the box. The histogram and colour-map overloads draw with GDI+ instead, and
 * Initialize sets the Nx, Ny, Rect and XRGB that the frame overloads rely on.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace ValreRio.Lib
{
    /// <summary>
    /// Copies whole frames into 32-bit bitmaps for the picture box; each call allocates a new
    /// Bitmap and disposes the one it replaces there.
    /// </summary>
    public class DisplayBitmap
    {
        public int Nx;
        public int Ny;
        public int Nxy;
        public Bitmap Bmp;
        public BitmapData BD;
        public Rectangle Rect;
        /// <summary>
        /// Staging buffer of 4 * Nxy bytes reused across calls; the parameterless CreateBitmap
        /// shows whatever it holds, so other code can fill it directly.
        /// </summary>
        public byte[] XRGB;

        public void Initialize(int Cx, int Cy)
        {
            Nx = Cx;
            Ny = Cy;
            Nxy = Nx * Ny;
            Rect = new Rectangle(0, 0, Nx, Ny);
            Bmp = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);
            XRGB = new byte[4 * Nxy];
            for (int i = 0; i < Nxy; i++)
            {
                XRGB[i] = 0;
            }
        }

        /// <summary>
        /// Does no conversion: XRGB must already hold a full blue, green, red, unused frame when
        /// this is called.
        /// </summary>
        public void CreateBitmap(ref PictureBox PB)
        {
            Bmp = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);
            BD = Bmp.LockBits(Rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(XRGB, 0, BD.Scan0, XRGB.Length);
            Bmp.UnlockBits(BD);
            // The using expression captures the old image before the assignment, so the old bitmap
            // is disposed after the swap and the new one stays displayed.
            using (PB.Image) PB.Image = Bmp;
        }

        /// <summary>
        /// Buf is copied byte for byte, so it must be in blue, green, red, unused order and hold no
        /// more than 4 * Nxy bytes.
        /// </summary>
        public void CreateBitmap(ref byte[] Buf, ref PictureBox PB)
        {
            Bmp = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);
            BD = Bmp.LockBits(Rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(Buf, 0, BD.Scan0, Buf.Length);
            Bmp.UnlockBits(BD);
            using (PB.Image) PB.Image = Bmp;
        }

        public void CreateBitmap(ref byte[] S, int Ofs, ref PictureBox PB)
        {
            int i, j;
            // Ofs picks the channel in byte order: 0 blue, 1 green, 2 red, and 3 puts the same
            // value in all three for grey. Any other value skips the packing and shows XRGB as the
            // previous call left it.
            switch (Ofs)
            {
                case 0:
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        XRGB[j + 0] = S[i];
                        XRGB[j + 1] = 0;
                        XRGB[j + 2] = 0;
                        XRGB[j + 3] = 0;
                    }
                    break;

                case 1:
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        XRGB[j + 0] = 0;
                        XRGB[j + 1] = S[i];
                        XRGB[j + 2] = 0;
                        XRGB[j + 3] = 0;
                    }
                    break;

                case 2:
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        XRGB[j + 0] = 0;
                        XRGB[j + 1] = 0;
                        XRGB[j + 2] = S[i];
                        XRGB[j + 3] = 0;
                    }
                    break;

                case 3:
                    byte m;
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        m = S[i];
                        XRGB[j + 0] = m;
                        XRGB[j + 1] = m;
                        XRGB[j + 2] = m;
                        XRGB[j + 3] = 0;
                    }
                    break;
            }
            Bmp = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);
            BD = Bmp.LockBits(Rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(XRGB, 0, BD.Scan0, XRGB.Length);
            Bmp.UnlockBits(BD);
            using (PB.Image) PB.Image = Bmp;
        }

        public void CreateBitmap(ref double[] S, int Ofs, ref PictureBox PB)
        {
            int i, j;
            byte m;
            switch (Ofs)
            {
                case 0:
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        // The cast truncates, so 127.9 becomes 127. S is expected within 0 to 255,
                        // since C# leaves out-of-range double-to-byte results unspecified.
                        m = (byte)S[i];
                        XRGB[j + 0] = m;
                        XRGB[j + 1] = 0;
                        XRGB[j + 2] = 0;
                        XRGB[j + 3] = 0;
                    }
                    break;

                case 1:
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        m = (byte)S[i];
                        XRGB[j + 0] = 0;
                        XRGB[j + 1] = m;
                        XRGB[j + 2] = 0;
                        XRGB[j + 3] = 0;
                    }
                    break;

                case 2:
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        m = (byte)S[i];
                        XRGB[j + 0] = 0;
                        XRGB[j + 1] = 0;
                        XRGB[j + 2] = m;
                        XRGB[j + 3] = 0;
                    }
                    break;

                case 3:
                    for (i = 0; i < Nxy; i++)
                    {
                        j = i * 4;
                        m = (byte)S[i];
                        XRGB[j + 0] = m;
                        XRGB[j + 1] = m;
                        XRGB[j + 2] = m;
                        XRGB[j + 3] = 0;
                    }
                    break;
            }
            Bmp = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);
            BD = Bmp.LockBits(Rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(XRGB, 0, BD.Scan0, XRGB.Length);
            Bmp.UnlockBits(BD);
            using (PB.Image) PB.Image = Bmp;
        }

        /// <summary>
        /// Vector X, Y and Z become red, green and blue; Z is written first because of the byte
        /// order. The cast truncates as in the double overload.
        /// </summary>
        public void CreateBitmap(ref TALVONIAVector3[] C, ref PictureBox PB)
        {
            for (int i = 0; i < Nxy; i++)
            {
                int j = i * 4;
                XRGB[j + 0] = (byte)C[i].Z;
                XRGB[j + 1] = (byte)C[i].Y;
                XRGB[j + 2] = (byte)C[i].X;
                XRGB[j + 3] = 0;
            }
            Bmp = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);
            BD = Bmp.LockBits(Rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            Marshal.Copy(XRGB, 0, BD.Scan0, XRGB.Length);
            Bmp.UnlockBits(BD);
            using (PB.Image) PB.Image = Bmp;
        }

        /// <summary>
        /// Plots Hist as a polyline on a blank Nx×Ny bitmap: each bin index is its x pixel, and
        /// counts are scaled so that max reaches the top edge.
        /// </summary>
        public void CreateBitmap(ref long[] Hist, ref long max, ref PictureBox PB, Color c)
        {
            Bmp = new Bitmap(Nx, Ny, PixelFormat.Format32bppRgb);
            using (PB.Image) PB.Image = Bmp;
            // Draws on the bitmap just assigned, since PB.Image now refers to Bmp.
            Graphics g = Graphics.FromImage(PB.Image);

            // Example: with Ny = 480 and max = 1000, a bin of 500 gives z = 0.48 and y = 480 - 240
            // = 240, half height.
            double z = (double)Ny / max;
            Point[] A = new Point[Hist.Length];
            Pen P = new Pen(c, 3.0f);
            for (int i = 0; i < Hist.Length; i++)
            {
                A[i].X = i;
                A[i].Y = (int)(Ny - Hist[i] * z);
            }
            g.DrawLines(P, A);
            P.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Scatter-plots colours: each C[i] becomes one pixel of its own clamped colour at the
        /// position in Cv[i], on a fixed 600×600 canvas independent of Nx and Ny.
        /// </summary>
        public void CreateColorMap(ref TALVONIAVector3[] C, ref TALVONIAVector3[] Cv, ref PictureBox PB)
        {
            Bmp = new Bitmap(600, 600, PixelFormat.Format32bppRgb);
            int i, x, y, r, g, b;

            for (i = 0; i < C.Length; i++)
            {

                r = (int)C[i].X;
                if (r < 0) r = 0;
                if (r > 255) r = 255;
                g = (int)C[i].Y;
                if (g < 0) g = 0;
                if (g > 255) g = 255;
                b = (int)C[i].Z;
                if (b < 0) b = 0;
                if (b > 255) b = 255;

                x = (int)Cv[i].X;
                y = (int)Cv[i].Y;
                // Points off the canvas are dropped; when several land on one pixel, the highest
                // index wins.
                if ((x >= 0) && (x < 600) && (y >= 0) && (y < 600))
                {
                    Bmp.SetPixel(x, y, Color.FromArgb(r, g, b));
                }
            }
            using (PB.Image) PB.Image = Bmp;
            Graphics g1 = Graphics.FromImage(PB.Image);
            Pen p = new Pen(Color.White, 3.0f);
            // The white cross through (300, 300) is drawn after the points, so it covers any that
            // fall on it.
            g1.DrawLine(p, 0, 300, 599, 300);
            g1.DrawLine(p, 300, 0, 300, 599);
            p.Dispose();
            g1.Dispose();
        }
    }
}
