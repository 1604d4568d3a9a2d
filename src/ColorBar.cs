/*
 * Builds a 3001-entry colour lookup table from ten linear gradients between fixed named colours
 * and renders it as a 3001×10 strip bitmap. Initialize fills LUT through GenerateColors, then
 * paints each LUT entry as one pixel column of XRGB. It copies XRGB into Bmp in a single block;
 * passing true mirrors the strip left to right.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace ValreRio.Lib
{
    public class ColorBar
    {
        /// <summary>
        /// Tied to nColors so each LUT entry gets exactly one pixel column.
        /// </summary>
        public int ScaleWidth = nColors;
        public int ScaleHeight = 10;
        public const int nColors = 3001;

        public Color[] LUT;
        public Bitmap Bmp;
        public BitmapData BD;
        public Rectangle Rect;
        public byte[] XRGB;

        public bool fRev;

        public void Initialize(bool f)
        {
            fRev = f;
            LUT = new Color[nColors];
            for (int i = 0; i < LUT.Length; i++)
            {
                LUT[i] = Color.FromArgb(0, 0, 0);
            }

            // Adjacent segments share their boundary index, so that index is written twice and the
            // later call wins. Together the ten calls cover every index from 0 to 3000.
            GenerateColors(0, Color.LightGray, 300, Color.Violet);
            GenerateColors(300, Color.Violet, 600, Color.DarkBlue);
            GenerateColors(600, Color.DarkBlue, 900, Color.Blue);
            GenerateColors(900, Color.Blue, 1200, Color.DeepSkyBlue);
            GenerateColors(1200, Color.DeepSkyBlue, 1500, Color.DarkGreen);
            GenerateColors(1500, Color.DarkGreen, 1800, Color.Green);
            GenerateColors(1800, Color.Green, 2100, Color.Yellow);
            GenerateColors(2100, Color.Yellow, 2400, Color.DarkOrange);
            GenerateColors(2400, Color.DarkOrange, 2700, Color.DeepPink);
            GenerateColors(2700, Color.DeepPink, 3000, Color.Red);

            XRGB = new byte[ScaleWidth * ScaleHeight * 4];
            for (int i = 0; i < ScaleWidth; i++)
            {
                byte R = LUT[i].R;
                byte G = LUT[i].G;
                byte B = LUT[i].B;
                for (int j = 0; j < ScaleHeight; j++)
                {
                    // Row-major, four bytes per pixel: column i = 5, row j = 2 gives k = 4 * (5 +
                    // 2 * 3001) = 24028.
                    int k = 4 * (i + j * ScaleWidth);
                    // Format32bppRgb stores each pixel in memory as blue, green, red, then an
                    // unused byte.
                    XRGB[k + 0] = B;
                    XRGB[k + 1] = G;
                    XRGB[k + 2] = R;
                    XRGB[k + 3] = 0;
                }
            }

            Rect = new Rectangle(0, 0, ScaleWidth, ScaleHeight);
            Bmp = new Bitmap(ScaleWidth, ScaleHeight, PixelFormat.Format32bppRgb);
            BD = Bmp.LockBits(Rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            // One copy is enough because a 32-bit row is exactly ScaleWidth * 4 bytes, so the
            // bitmap stride matches the buffer's row length.
            Marshal.Copy(XRGB, 0, BD.Scan0, XRGB.Length);
            Bmp.UnlockBits(BD);
            if (fRev)
            {
                Bmp.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
        }

        private void GenerateColors(int i1, Color C1, int i2, Color C2)
        {
            float O1, R1, G1, B1;
            float OP, RP, GP, BP;

            // Per-index step for each channel; from LightGray (red 211) to Violet (red 238) over
            // 300 entries, red rises by 27 / 300 = 0.09 per entry.
            float k = 1.0f / (i2 - i1);

            O1 = C1.A;
            R1 = C1.R;
            G1 = C1.G;
            B1 = C1.B;
            OP = (C2.A - O1) * k;
            RP = (C2.R - R1) * k;
            GP = (C2.G - G1) * k;
            BP = (C2.B - B1) * k;

            // The end index is inclusive so it also gets a colour; channels are truncated to int,
            // not rounded.
            for (int i = i1; i <= i2; i++)
            {
                LUT[i] = Color.FromArgb((int)O1, (int)R1, (int)G1, (int)B1);
                O1 += OP;
                R1 += RP;
                G1 += GP;
                B1 += BP;
            }
        }
    }
}
