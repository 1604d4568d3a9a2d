// Stand-in for the colour camera SDK's status codes (not the SDK itself): zero is success, a
// negative value is a failure.
public enum pxcmStatus
{
    PXCM_STATUS_FAILED = -1,
    PXCM_STATUS_NO_ERROR = 0,
}
