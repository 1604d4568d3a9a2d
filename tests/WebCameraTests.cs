using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ValreRio.Lib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValreRio.Lib.Tests
{
    /// <summary>
    /// Start, stop and each view, through WebCamera as the example joins it: 32 x 24 pictures
    /// written here are the camera stand-in's frames (CAMERA_FRAMES), the FIFO holds 2 frames, the
    /// fit window is 5 x 5 and the matching window is columns 8-24, rows 6-18.
    /// </summary>
    public class WebCameraTests : IDisposable
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        WebCamera camera = new WebCamera();
        PictureBox frame = new PictureBox();
        PictureBox scale = new PictureBox();

        public WebCameraTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            camera.Dispose();
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", null);
            Directory.Delete(folder, true);
        }

        bool Start(params Func<int, int, Color>[] pictures)
        {
            string[] paths = pictures.Select((picture, k) =>
            {
                Bitmap bmp = new Bitmap(32, 24);
                for (int y = 0; y < 24; y++)
                    for (int x = 0; x < 32; x++)
                        bmp.SetPixel(x, y, picture(x, y));
                string path = Path.Combine(folder, k + ".png");
                bmp.Save(path, ImageFormat.Png);
                return path;
            }).ToArray();
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", string.Join(Path.PathSeparator.ToString(), paths));
            return camera.Initialize(32, 24, 30, frame, scale, 2, 5, new Rectangle(8, 6, 17, 13));
        }

        static Func<int, int, Color> Plain(int r, int g, int b)
        {
            return (x, y) => Color.FromArgb(r, g, b);
        }

        static bool Near(Color c, int r, int g, int b)
        {
            return Math.Abs(c.R - r) <= 1 && Math.Abs(c.G - g) <= 1 && Math.Abs(c.B - b) <= 1;
        }

        /// <summary>
        /// Switches to the view and waits until a picture drawn for it passes the check.
        /// </summary>
        void Shows(int cmd, Func<Bitmap, bool> check)
        {
            camera.Cmd = cmd;
            Thread.Sleep(100);
            frame.Image = null;
            DateTime until = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < until)
            {
                try
                {
                    Bitmap shown = (Bitmap)frame.Image;
                    if (shown != null && check(new Bitmap(shown))) return;
                }
                catch (Exception)
                {
                    // The display thread may still be drawing into it.
                }
                Thread.Sleep(20);
            }
            Assert.Fail("view " + cmd + " never showed what it must");
        }

        [Fact]
        public void StartsShowsTheScaleAndStops()
        {
            Assert.True(Start(Plain(100, 50, 20)));
            Bitmap strip = (Bitmap)scale.Image;
            Assert.Equal(new Size(3001, 10), strip.Size);
            Assert.True(Near(strip.GetPixel(0, 5), 211, 211, 211));
            Assert.True(Near(strip.GetPixel(1500, 5), 0, 100, 0));
            Shows(0, shown => Near(shown.GetPixel(5, 5), 100, 50, 20));

            camera.Dispose();
            frame.Image = null;
            Thread.Sleep(200);
            Assert.Null(frame.Image);
            // Dispose closed the session, so the camera opens again.
            WebCamera again = new WebCamera();
            Assert.True(again.Initialize(32, 24, 30, frame, scale, 2, 5, new Rectangle(8, 6, 17, 13)));
            again.Dispose();

            ColorBar flipped = new ColorBar();
            flipped.Initialize(true);
            Assert.True(Near(flipped.Bmp.GetPixel(3000, 5), 211, 211, 211));
            Assert.Equal(strip.GetPixel(3000, 5), flipped.Bmp.GetPixel(0, 5));

            Assert.False(new WebCamera().Initialize(32, 24, 0, frame, scale, 2, 5, new Rectangle(8, 6, 16, 12)));
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", Path.Combine(folder, "none.png"));
            Assert.False(new WebCamera().Initialize(32, 24, 30, frame, scale, 2, 5, new Rectangle(8, 6, 16, 12)));
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", null);
            Assert.False(new WebCamera().Initialize(32, 24, 30, frame, scale, 2, 5, new Rectangle(8, 6, 16, 12)));
        }

        [Fact]
        public void View0ShowsTheFrame()
        {
            Start((x, y) => x < 16 ? Color.FromArgb(200, 30, 60) : Color.FromArgb(10, 150, 250));
            Shows(0, shown => Near(shown.GetPixel(0, 0), 200, 30, 60) && Near(shown.GetPixel(31, 23), 10, 150, 250));
        }

        [Fact]
        public void Views1To4ShowTheMeanOfTheLastFrames()
        {
            // Two frames in turn and a FIFO of 2: the mean is (150, 100, 40), luma 108.11.
            Start(Plain(100, 50, 20), Plain(200, 150, 60));
            Shows(1, shown => Near(shown.GetPixel(0, 0), 150, 0, 0));
            Shows(2, shown => Near(shown.GetPixel(0, 0), 0, 100, 0));
            Shows(3, shown => Near(shown.GetPixel(0, 0), 0, 0, 40));
            Shows(4, shown => Near(shown.GetPixel(0, 0), 108, 108, 108));
        }

        [Fact]
        public void Views5To8ShowTheFittedCentreValues()
        {
            // Ramps along x are fitted exactly; luma is 2.484 * (10 + x), brightest at column 29,
            // the last the 5 x 5 fit writes, so column 16 stretches to 26 / 39 * 255 = 170.
            Start((x, y) => Color.FromArgb(40 + 4 * x, 20 + 2 * x, 10 + x));
            Shows(5, shown => Near(shown.GetPixel(16, 12), 104, 0, 0));
            Shows(6, shown => Near(shown.GetPixel(16, 12), 0, 52, 0));
            Shows(7, shown => Near(shown.GetPixel(16, 12), 0, 0, 26));
            Shows(8, shown => Near(shown.GetPixel(16, 12), 170, 170, 170)
                && Near(shown.GetPixel(29, 12), 255, 255, 255)
                && Near(shown.GetPixel(1, 12), 0, 0, 0));
        }

        [Fact]
        public void View9StretchesEachColourToItsLargestBand()
        {
            Start(Plain(100, 50, 20));
            Shows(9, shown => Near(shown.GetPixel(16, 12), 255, 127, 51));
        }

        [Fact]
        public void View10ShadesTheStretchedLuma()
        {
            // A flat picture: luma 255 reads the table's last entry, red; the normal is (0, 0, 1),
            // facing the camera, so diffuse light 0.65 * 0.577 and the highlight 0.65 * 0.577^5 *
            // 0.5 add 101 to each band and red is capped at 255.
            Start(Plain(100, 50, 20));
            Shows(10, shown => Near(shown.GetPixel(16, 12), 255, 101, 101));
        }

        [Fact]
        public void Views11To13ShowTheMatchingResidual()
        {
            // Over the window, red (a parabola in x) and green (a ramp in y) are each uncorrelated
            // with blue (a ramp in x) and with each other, so every fit is a plain mean: red less
            // its mean 30 + 24 stretches to (x - 16)² * 255 / 64, green to (y - 6) * 255 / 12.
            Start((x, y) => Color.FromArgb(Math.Min(255, 30 + (x - 16) * (x - 16)), 40 + 5 * y, 40 + 4 * x));
            foreach (int cmd in new[] { 11, 12 })
            {
                Shows(cmd, shown => Near(shown.GetPixel(16, 12), 0, 0, 0)
                    && Near(shown.GetPixel(12, 12), 63, 63, 63)
                    && Near(shown.GetPixel(8, 12), 255, 255, 255));
            }
            Shows(13, shown => Near(shown.GetPixel(16, 6), 0, 0, 0)
                && Near(shown.GetPixel(16, 9), 63, 63, 63)
                && Near(shown.GetPixel(16, 18), 255, 255, 255));
        }

        [Fact]
        public void View14DrawsTheRedHistogram()
        {
            // Every fitted red value is 20: one bin, drawn to the top at column 20.
            Start(Plain(20, 50, 100));
            Shows(14, shown => Enumerable.Range(18, 4).Any(x => Near(shown.GetPixel(x, 1), 255, 0, 0))
                && Near(shown.GetPixel(10, 12), 0, 0, 0));
        }

        [Fact]
        public void View15MapsColoursLookingDownTheGreyAxis()
        {
            // (255, 127.5, 51) turned by -45° about Y and 35.26° about X, moved by 300, lands at
            // (444.25, 279.18); black border pixels land on the origin, under the white axes.
            Start(Plain(100, 50, 20));
            Shows(15, shown => shown.Size == new Size(600, 600)
                && Near(shown.GetPixel(444, 279), 255, 127, 51)
                && Near(shown.GetPixel(300, 50), 255, 255, 255)
                && Near(shown.GetPixel(50, 50), 0, 0, 0));
        }
    }
}
