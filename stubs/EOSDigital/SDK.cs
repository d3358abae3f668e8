// Stand-in for the Canon EDSDK wrapper (not served): the SDK's identifiers that the capture
// programs name. See CanonAPI.cs for the camera.
namespace EOSDigital.SDK
{
    public enum PropertyID
    {
        SaveTo,
        Av,
        Tv,
        ISO,
    }

    /// <summary>Where the camera puts a picture it takes.</summary>
    public enum SaveTo
    {
        Camera = 1,
        Host = 2,
        Both = Camera | Host,
    }

    /// <summary>The raw SDK's names; EdsSaveTo has the same values as SaveTo.</summary>
    public static class EDSDK
    {
        public enum EdsSaveTo
        {
            Camera = 1,
            Host = 2,
            Both = Camera | Host,
        }
    }

    public enum StateEventID
    {
        Shutdown,
    }

    public enum ErrorCode
    {
        OK = 0,
        FILE_IO_ERROR = 0x20,
    }
}
