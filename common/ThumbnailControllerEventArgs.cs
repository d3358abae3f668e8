using System;

namespace CaptureCommon
{
    /// <summary>
    /// The image file that a ThumbnailController event is about (null for OnStart and OnEnd).
    /// </summary>
    public class ThumbnailControllerEventArgs : EventArgs
    {
        public string ImageFilename;

        public ThumbnailControllerEventArgs(string imageFilename)
        {
            ImageFilename = imageFilename;
        }
    }
}
