namespace Dental.Acquisition.Camera
{
    /// <summary>
    /// On is the default (0): a source starts powered, so PreviewContinue can clear a pause before
    /// any power event arrives.
    /// </summary>
    public enum CameraPowerStatus
    {
        On = 0,
    }

    public enum CameraPlayPauseStatus
    {
        Play,
        Pause,
    }

    public enum CameraAction
    {
    }

    public enum OrientationMode
    {
    }

    public enum DeviceTypes
    {
    }

    public enum DeviceCaptureMode
    {
    }

    public enum ApplicationEventId
    {
    }
}
