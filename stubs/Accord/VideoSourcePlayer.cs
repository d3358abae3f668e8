// Stand-in for Accord.Controls' VideoSourcePlayer (not served): a control that shows the frames
// of its video source, the newest one drawn to fit (keeping the aspect ratio when asked).
using System;
using System.Drawing;
using System.Windows.Forms;
using Accord.Video;

namespace Accord.Controls
{
    public class VideoSourcePlayer : Control
    {
        IVideoSource videoSource;
        Bitmap currentFrame;
        readonly object frameLock = new object();

        public delegate void NewFrameHandler(object sender, ref Bitmap image);

        /// <summary>Raised on the frame thread with the player's own copy of each frame before it is shown.</summary>
        public event NewFrameHandler NewFrame;

        public VideoSourcePlayer()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public bool KeepAspectRatio { get; set; }

        public IVideoSource VideoSource
        {
            get { return videoSource; }
            set
            {
                if (videoSource != null) videoSource.NewFrame -= VideoSourceNewFrame;
                videoSource = value;
                if (videoSource != null) videoSource.NewFrame += VideoSourceNewFrame;
                lock (frameLock)
                {
                    currentFrame?.Dispose();
                    currentFrame = null;
                }
                Invalidate();
            }
        }

        public bool IsRunning => videoSource != null && videoSource.IsRunning;

        public void Start() => videoSource?.Start();

        public void SignalToStop() => videoSource?.SignalToStop();

        public void Stop() => videoSource?.Stop();

        void VideoSourceNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            var image = (Bitmap)eventArgs.Frame.Clone();
            NewFrame?.Invoke(this, ref image);
            lock (frameLock)
            {
                currentFrame?.Dispose();
                currentFrame = image;
            }
            // Never waits for the window's thread, which may itself be waiting for this source to stop.
            if (IsHandleCreated) BeginInvoke((Action)Invalidate);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            lock (frameLock)
            {
                if (currentFrame == null) return;
                var area = ClientRectangle;
                if (KeepAspectRatio)
                {
                    float scale = Math.Min((float)area.Width / currentFrame.Width, (float)area.Height / currentFrame.Height);
                    var size = new Size((int)(currentFrame.Width * scale), (int)(currentFrame.Height * scale));
                    area = new Rectangle((area.Width - size.Width) / 2, (area.Height - size.Height) / 2, size.Width, size.Height);
                }
                e.Graphics.DrawImage(currentFrame, area);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) VideoSource = null;
            base.Dispose(disposing);
        }
    }
}
