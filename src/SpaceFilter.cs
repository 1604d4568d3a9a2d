/*
 * Fits z = p·g² + q·h² + c by least squares over an n×n window around every pixel at least m from
 * the edge, where g and h are the horizontal and vertical offsets. The fitted c becomes the
 * smoothed centre value. Initialize precomputes window moments and the last row of the inverse
 * normal matrix, so each fit reduces to three window sums. EstimateByParaboloidFunction also takes
 * first-order slopes, which decouple because odd moments over a symmetric window vanish, and
 * stores the unit normal of (−slope x, −slope y, 1). Pixels nearer the edge than m are left as
 * they were.
 */
using System;

namespace ValreRio.Lib
{
    public class SpaceFilter
    {
        public int Nx;
        public int Ny;
        public int n;
        public int m;
        public double Bx;
        public double By;
        public double Bn;

        public double B31;
        public double B32;
        public double B33;

        public void Initialize(int width, int height, int nPixels)
        {

            Nx = width;
            Ny = height;
            // Window size is forced odd: nPixels = 5 gives m = 2 and n = 5, while nPixels = 4
            // gives m = 1 and n = 3.
            m = (nPixels - 1) / 2;
            n = 2 * m + 1;
            double x = 0;
            double y = 0;
            double x2 = 0;
            double y2 = 0;
            double xx = 0;
            double yy = 0;
            double xy = 0;
            for (int w = -m; w <= m; w++)
            {
                for (int v = -m; v <= m; v++)
                {
                    x = v * v;
                    y = w * w;
                    xx += x;
                    x2 += x * x;
                    yy += y;
                    y2 += y * y;
                    xy += x * y;
                }
            }

            Bn = 1.0 / (n * n);
            Bx = 1.0 / xx;
            By = 1.0 / yy;

            // Normal matrix for the terms g², h² and 1: for m = 1 it is [[6,4,6],[4,6,6],[6,6,9]],
            // with determinant 36.
            double r11, r12, r13, r21, r22, r23, r31, r32, r33, dt;
            r11 = x2;
            r12 = xy;
            r13 = xx;

            r21 = xy;
            r22 = y2;
            r23 = yy;

            r31 = xx;
            r32 = yy;
            r33 = n * n;

            dt = 1.0 / (r11 * r22 * r33 + r21 * r32 * r13 + r31 * r12 * r23 - r11 * r32 * r23 - r31 * r22 * r13 - r21 * r12 * r33);
            // Cofactors for the third row of the inverse. For m = 1 they give −1/3, −1/3 and 5/9,
            // so a flat window of value 1 yields −2 − 2 + 5 = 1.
            B31 = dt * (r21 * r32 - r22 * r31);
            B32 = dt * (r12 * r31 - r11 * r32);
            B33 = dt * (r11 * r22 - r12 * r21);
        }

        public void EstimateCenterValueByParaboloidFunction(ref double[] S, ref double[] O)
        {
            {
                double v;
                int i1;
                double x, y, z;
                for (int j = m; j < Ny - m; j++)
                {
                    for (int i = m; i < Nx - m; i++)
                    {
                        i1 = i + Nx * j;
                        x = 0;
                        y = 0;
                        z = 0;
                        for (int h = -m; h <= m; h++)
                        {
                            for (int g = -m; g <= m; g++)
                            {
                                // g walks along the row and h across rows, matching v and w in
                                // Initialize.
                                v = S[i1 + g + Nx * h];
                                y += g * g * v;
                                z += h * h * v;
                                x += v;
                            }
                        }
                        O[i1] = B31 * y + B32 * z + B33 * x;
                    }
                }
            }
        }

        public void EstimateByParaboloidFunction(ref double[] S, ref double[] O, ref TALVONIAVector3[] V)
        {
            {
                double v;
                int i1;
                double x, y, z1, z2, l;
                TALVONIAVector3 N;
                for (int j = m; j < Ny - m; j++)
                {
                    for (int i = m; i < Nx - m; i++)
                    {
                        i1 = i + Nx * j;
                        x = 0;
                        y = 0;
                        z1 = 0;
                        z2 = 0;
                        double z3 = 0;
                        for (int h = -m; h <= m; h++)
                        {
                            for (int g = -m; g <= m; g++)
                            {

                                v = S[i1 + g + Nx * h];
                                y += g * v;
                                z1 += h * v;
                                z2 += g * g * v;
                                z3 += h * h * v;
                                x += v;
                            }
                        }

                        O[i1] = B31 * z2 + B32 * z3 + B33 * x;

                        // The least-squares slope along g is Σg·v / Σg². For m = 1 and a ramp v =
                        // 2g that is 12 / 6 = 2, giving N.X = −2 before normalising.
                        N.X = -Bx * y;
                        N.Y = -By * z1;
                        N.Z = 1.0;
                        l = 1.0 / Math.Sqrt(N.X * N.X + N.Y * N.Y + N.Z * N.Z);

                        V[i1].X = N.X * l;
                        V[i1].Y = N.Y * l;
                        V[i1].Z = N.Z * l;
                    }
                }
            }
        }
    }
}
