/*
 * Fits DataA ≈ a·DataB + b by least squares over a window rectangle. It writes the residual of
 * DataA from that fit into DataC for every pixel at least Nb from the image edge. It then
 * stretches the residuals to 0..255 using their minimum and maximum inside the window.
 */
namespace ValreRio.Lib
{
    public class MatchingFilter
    {
        public int Nx;
        public int Ny;
        public int Nb;
        public int X0;
        public int Y0;
        public int Nw;
        public int Nh;
        public void Initialize(int width, int height, int blank, System.Drawing.Rectangle R)
        {
            Nx = width;
            Ny = height;
            Nb = blank;
            X0 = R.Left;
            Y0 = R.Top;
            Nw = R.Width;
            Nh = R.Height;
        }

        public void GetBandDifference(ref double[] DataA, ref double[] DataB, ref double[] DataC)
        {
            int x, y, i;
            double v, u, st;

            long m = 0;
            double r00, r01, r10, r11;

            r00 = 0;
            r01 = 0;
            r10 = 0;
            r11 = 0;
            for (y = Y0; y < Y0 + Nh; y++)
            {
                for (x = X0; x < X0 + Nw; x++)
                {
                    i = x + y * Nx;

                    v = DataA[i];
                    u = DataB[i];
                    // Only pixels where both values lie in 2..254 enter the fit, which leaves out
                    // near-black and near-saturated ones.
                    if ((u >= 2) && (v >= 2) && (u <= 254) && (v <= 254))
                    {
                        r11 += u * u;
                        r01 += u;

                        r00 += u * v;
                        r10 += v;

                        m++;
                    }
                }
            }

            // Normal equations with r11 = Σu², r01 = Σu, r00 = Σuv and r10 = Σv: a = (mΣuv − ΣuΣv)
            // / (mΣu² − (Σu)²), and b uses the same denominator.
            double d = 1.0 / (m * r11 - r01 * r01);
            double a = d * (m * r00 - r01 * r10);
            double b = d * (-r01 * r00 + r11 * r10);

            for (i = 0; i < Nx * Ny; i++)
            {
                // Zeroing first leaves the Nb-wide border at 0.
                DataC[i] = 0;
            }

            for (y = Nb; y < Ny - Nb; y++)
            {
                for (x = Nb; x < Nx - Nb; x++)
                {
                    i = x + y * Nx;
                    v = DataA[i];
                    u = DataB[i];
                    DataC[i] = v - (a * u + b);
                }
            }

            double M = -256;
            double m1 = 256;
            for (y = Y0; y < Y0 + Nh; y++)
            {
                for (x = X0; x < X0 + Nw; x++)
                {
                    i = x + y * Nx;
                    st = DataC[i];
                    if (M < st) M = st;
                    if (m1 > st) m1 = st;
                }
            }

            // Example: window residuals from −10 to 30 give st = 6.375, so a residual of 10 maps
            // to 127.5. Values outside the window's range are clamped first.
            st = 255.0 / (M - m1);
            for (y = Nb; y < Ny - Nb; y++)
            {
                for (x = Nb; x < Nx - Nb; x++)
                {
                    i = x + y * Nx;
                    double t = DataC[i];
                    if (t > M) t = M;
                    if (t < m1) t = m1;
                    DataC[i] = (t - m1) * st;
                }
            }
        }
    }
}
