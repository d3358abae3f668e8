// Stand-in for Accord.Video (not served): a video source delivers frames through events on a
// frame thread of its own. The devices are the DirectShow stand-in's (STANDIN_VIDEO_DEVICES).
using System;
using System.Drawing;

namespace Accord.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        /// <summary>The frame; the source owns it and disposes it after the handlers return.</summary>
        public Bitmap Frame { get; }

        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class VideoSourceErrorEventArgs : EventArgs
    {
        public string Description { get; }

        public VideoSourceErrorEventArgs(string description)
        {
            Description = description;
        }
    }

    public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);

    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;

        /// <summary>Frames delivered since the last read of this count.</summary>
        int FramesReceived { get; }
        bool IsRunning { get; }

        void Start();
        void SignalToStop();
        void Stop();
    }
}
