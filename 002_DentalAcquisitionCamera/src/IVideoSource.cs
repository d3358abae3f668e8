namespace Dental.Acquisition.Camera
{
    /// <summary>
    /// A camera that VideoSourceAuthority keeps while its device is attached.
    /// </summary>
    public interface IVideoSource
    {
        bool FirstPartyDevice { get; }

        void TearDown();
    }

    /// <summary>
    /// Makes the video source of an attached device, or null when the device is not its own.
    /// </summary>
    public interface IVideoSourceFactory
    {
        int PriorityRanking { get; }

        IVideoSource Create(string deviceName, string deviceAddress);

        void CleanUp();
    }

    public interface IVideoSourceAuthority
    {
    }
}
