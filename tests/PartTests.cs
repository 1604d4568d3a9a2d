using System;
using System.Drawing;
using ValreRio.Lib;
using Xunit;

namespace ValreRio.Lib.Tests
{
    /// <summary>
    /// The rules that the views rest on, each checked on data small enough to work out by hand.
    /// </summary>
    public class PartTests
    {
        [Fact]
        public void FrameMeanDividesByFramesSeenUntilTheRingIsFull()
        {
            FrameFIFOFilter filter = new FrameFIFOFilter();
            filter.Initialize(1, 1, 3);
            double[] r = new double[1], g = new double[1], b = new double[1];
            double[] means = new double[4];
            for (int k = 0; k < 4; k++)
            {
                byte[] pixel = { 0, 0, (byte)(30 * (k + 1)), 0 };
                filter.LoadFIFO(ref pixel, ref r, ref g, ref b);
                means[k] = r[0];
            }
            // 30, (30+60)/2, (30+60+90)/3, then 30 drops out: (60+90+120)/3.
            Assert.Equal(new double[] { 30, 45, 60, 90 }, means);
        }

        [Fact]
        public void ParaboloidFitGivesCentreValueAndSlopeNormal()
        {
            // z = 7 + 2x² + 3y² + 4x - 5y round the centre of a 5 x 5 picture.
            double[] s = new double[25];
            for (int j = 0; j < 5; j++)
                for (int i = 0; i < 5; i++)
                {
                    int x = i - 2, y = j - 2;
                    s[i + 5 * j] = 7 + 2 * x * x + 3 * y * y + 4 * x - 5 * y;
                }
            SpaceFilter filter = new SpaceFilter();
            filter.Initialize(5, 5, 5);
            double[] centre = new double[25], fitted = new double[25];
            TALVONIAVector3[] normal = new TALVONIAVector3[25];
            filter.EstimateCenterValueByParaboloidFunction(ref s, ref centre);
            filter.EstimateByParaboloidFunction(ref s, ref fitted, ref normal);

            Assert.Equal(7, centre[12], 9);
            Assert.Equal(7, fitted[12], 9);
            double l = Math.Sqrt(42);
            Assert.Equal(-4 / l, normal[12].X, 9);
            Assert.Equal(5 / l, normal[12].Y, 9);
            Assert.Equal(1 / l, normal[12].Z, 9);
        }

        [Fact]
        public void MatchingFilterStretchesTheResidualOfTheLinearFit()
        {
            // A = 2B + 3 + 4y, and B varies along x only, so the fit over the window (rows 1-5, down
            // to the last row) is A = 2B + 15. The residual 4y - 12 runs from -8 (row 1) to 4 (row
            // 4); row 5, in the border, stays 0.
            double[] a = new double[48], b = new double[48], c = new double[48];
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 8; x++)
                {
                    b[x + 8 * y] = 10 + 10 * x;
                    a[x + 8 * y] = 2 * b[x + 8 * y] + 3 + 4 * y;
                }
            MatchingFilter filter = new MatchingFilter();
            filter.Initialize(8, 6, 1, new Rectangle(1, 1, 5, 5));
            filter.GetBandDifference(ref a, ref b, ref c);

            Assert.Equal(0, c[3 + 8 * 1], 6);
            Assert.Equal(85, c[3 + 8 * 2], 6);
            Assert.Equal(170, c[3 + 8 * 3], 6);
            Assert.Equal(255, c[3 + 8 * 4], 6);
            Assert.Equal(0, c[3 + 8 * 5]);
        }

        [Fact]
        public void ShaderClampsDepthToTheColourTable()
        {
            ColorBar bar = new ColorBar();
            bar.Initialize(false);
            Color[] lut = bar.LUT;
            Lighting lighting = new Lighting();
            lighting.Initialize();
            TALVONIAVector3[] normal = new TALVONIAVector3[12];
            for (int i = 0; i < 12; i++) normal[i].Z = 1;
            double[] depth = new double[12];
            depth[4] = 1000;
            depth[7] = -5;
            byte[] xrgb = new byte[48];
            lighting.PixelShader(3, 4, 3, ref normal, ref depth, ref lut, ref xrgb);

            // Past the end: the last entry, red, whose red band is capped at 255; diffuse and
            // specular light 0.375 + 0.021 give 101 in the other bands.
            Assert.Equal(new byte[] { 101, 101, 255 }, new[] { xrgb[16], xrgb[17], xrgb[18] });
            // Below 0: the first entry, light grey 211: 211 * 0.7 / 256 + 0.396 gives 248.
            Assert.Equal(new byte[] { 248, 248, 248 }, new[] { xrgb[28], xrgb[29], xrgb[30] });
        }

        [Fact]
        public void HistogramClampsValuesAndClearsBinZero()
        {
            double[] values = { 0, 0, 0, -3, 5.7, 5, 300 };
            long[] hist = new long[WebCamera.nHist];
            long max = 0;
            new WebCamera().CreateHistgram(ref values, ref hist, ref max);

            Assert.Equal(0, hist[0]);
            Assert.Equal(2, hist[5]);
            Assert.Equal(1, hist[255]);
            Assert.Equal(2, max);
        }
    }
}
