// Stand-in for the colour camera SDK's image (not the SDK itself): one frame of width x height
// pixels, 4 bytes each, byte 0 blue, 1 green, 2 red, 3 unused.
public class PXCMImage
{
    public enum Access
    {
        ACCESS_READ,
    }

    public enum PixelFormat
    {
        PIXEL_FORMAT_RGB32,
    }

    public class ImageData
    {
        internal byte[] pixels;

        public void ToByteArray(int plane, byte[] dst)
        {
            pixels.CopyTo(dst, 0);
        }
    }

    byte[] pixels;

    public PXCMImage(byte[] pixels)
    {
        this.pixels = pixels;
    }

    public pxcmStatus AcquireAccess(Access access, PixelFormat format, out ImageData data)
    {
        data = new ImageData { pixels = pixels };
        return pxcmStatus.PXCM_STATUS_NO_ERROR;
    }

    public void ReleaseAccess(ImageData data)
    {
    }
}
