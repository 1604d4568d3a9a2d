// Stand-in for the colour camera SDK's session (not the SDK itself). Its camera is the picture
// files named in the environment variable CAMERA_FRAMES, joined by the platform's path separator:
// each is scaled to the stream size and they are delivered in turn, round and round, one per
// AcquireFrame, paced to the frame rate asked. Like a device, the camera serves one session at a
// time: from a successful Init until that session's Dispose.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

public class PXCMSenseManager
{
    int width;
    int height;
    float fps;
    PXCMImage[] frames;
    int next;
    long due;
    Stopwatch clock = Stopwatch.StartNew();
    PXCMCapture.Sample sample = new PXCMCapture.Sample();
    PXCMCaptureManager manager = new PXCMCaptureManager();
    static PXCMSenseManager owner;

    public static PXCMSenseManager CreateInstance()
    {
        return new PXCMSenseManager();
    }

    public pxcmStatus EnableStream(PXCMCapture.StreamType type, int width, int height, float fps)
    {
        if (width <= 0 || height <= 0 || fps <= 0) return pxcmStatus.PXCM_STATUS_FAILED;
        this.width = width;
        this.height = height;
        this.fps = fps;
        return pxcmStatus.PXCM_STATUS_NO_ERROR;
    }

    /// <summary>
    /// Fails when another session holds the camera, CAMERA_FRAMES is unset or a file can't be read
    /// as a picture.
    /// </summary>
    public pxcmStatus Init()
    {
        string list = Environment.GetEnvironmentVariable("CAMERA_FRAMES");
        if (owner != null || string.IsNullOrEmpty(list)) return pxcmStatus.PXCM_STATUS_FAILED;
        string[] paths = list.Split(Path.PathSeparator);
        frames = new PXCMImage[paths.Length];
        try
        {
            for (int i = 0; i < paths.Length; i++)
            {
                frames[i] = new PXCMImage(Load(paths[i]));
            }
        }
        catch (Exception)
        {
            return pxcmStatus.PXCM_STATUS_FAILED;
        }
        owner = this;
        return pxcmStatus.PXCM_STATUS_NO_ERROR;
    }

    byte[] Load(string path)
    {
        using (Image picture = Image.FromFile(path))
        using (Bitmap scaled = new Bitmap(picture, width, height))
        {
            byte[] pixels = new byte[width * height * 4];
            BitmapData data = scaled.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            scaled.UnlockBits(data);
            return pixels;
        }
    }

    public PXCMCaptureManager QueryCaptureManager()
    {
        return manager;
    }

    /// <summary>
    /// Waits until the next frame is due at the stream's rate.
    /// </summary>
    public pxcmStatus AcquireFrame(bool ifall)
    {
        long wait = due - clock.ElapsedMilliseconds;
        if (wait > 0) Thread.Sleep((int)wait);
        due = clock.ElapsedMilliseconds + (long)(1000 / fps);
        sample.color = frames[next];
        return pxcmStatus.PXCM_STATUS_NO_ERROR;
    }

    public PXCMCapture.Sample QuerySample()
    {
        return sample;
    }

    public void ReleaseFrame()
    {
        next = (next + 1) % frames.Length;
    }

    /// <summary>
    /// Closes the session and frees the camera for the next one.
    /// </summary>
    public void Dispose()
    {
        if (owner == this) owner = null;
    }
}
