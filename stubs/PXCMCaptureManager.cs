// Stand-in for the colour camera SDK's capture manager (not the SDK itself): hands out the one
// device.
public class PXCMCaptureManager
{
    PXCMCapture.Device device = new PXCMCapture.Device();

    public PXCMCapture.Device QueryDevice()
    {
        return device;
    }
}
