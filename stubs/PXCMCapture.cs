// Stand-in for the colour camera SDK's capture types (not the SDK itself): the stream kind, one
// captured sample and the device, whose mirror mode the picture files have no use for.
public class PXCMCapture
{
    public enum StreamType
    {
        STREAM_TYPE_COLOR,
    }

    public class Sample
    {
        public PXCMImage color;
    }

    public class Device
    {
        public enum MirrorMode
        {
            MIRROR_MODE_DISABLED,
        }

        public pxcmStatus SetMirrorMode(MirrorMode mode)
        {
            return pxcmStatus.PXCM_STATUS_NO_ERROR;
        }
    }
}
