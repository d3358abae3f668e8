// Stand-in for Accord.Video.DirectShow (not served): the video input devices and their capture
// are the DirectShow stand-in's devices (DirectShowLib.StandIn.VideoDevices, named by
// STANDIN_VIDEO_DEVICES). A device runs at 15 frames a second at the chosen size and, when asked
// for snapshots, delivers one still frame for each trigger.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Accord.Video;
using DirectShowLib.StandIn;

namespace Accord.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; }
        public string MonikerString { get; }

        internal FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
    }

    /// <summary>The filters of a category present now (the video input devices; no other category has any here).</summary>
    public class FilterInfoCollection : CollectionBase
    {
        public FilterInfoCollection(Guid category)
        {
            if (category == FilterCategory.VideoInputDevice)
                foreach (var device in VideoDevices.All)
                    InnerList.Add(new FilterInfo(device.Name, device.MonikerString));
        }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; }
        public int AverageFrameRate { get; }

        internal VideoCapabilities(Size frameSize, int averageFrameRate)
        {
            FrameSize = frameSize;
            AverageFrameRate = averageFrameRate;
        }

        public override string ToString() => FrameSize.Width + "x" + FrameSize.Height + " " + AverageFrameRate + " fps";
    }

    public class VideoCaptureDevice : IVideoSource
    {
        const int FrameRate = 15;
        readonly VideoDevice device;
        readonly string deviceMoniker;
        readonly PixelFormat pixelFormat;
        Thread thread;
        volatile bool stopping;
        int framesReceived, triggers;

        public event NewFrameEventHandler NewFrame;
        public event NewFrameEventHandler SnapshotFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;

        public VideoCaptureDevice(string deviceMoniker, PixelFormat pixelFormat)
        {
            this.deviceMoniker = deviceMoniker;
            this.pixelFormat = pixelFormat;
            device = VideoDevices.All.FirstOrDefault(d => d.MonikerString == deviceMoniker);
            VideoCapabilities = device?.Sizes.Select(size => new VideoCapabilities(size, FrameRate)).ToArray() ?? new VideoCapabilities[0];
            SnapshotCapabilities = VideoCapabilities;
        }

        public VideoCapabilities[] VideoCapabilities { get; }
        public VideoCapabilities[] SnapshotCapabilities { get; }

        /// <summary>The size frames are captured at, taken when the device starts (its first capability when none is set).</summary>
        public VideoCapabilities VideoResolution { get; set; }
        public VideoCapabilities SnapshotResolution { get; set; }
        public bool ProvideSnapshots { get; set; }

        public int FramesReceived => Interlocked.Exchange(ref framesReceived, 0);

        public bool IsRunning => thread != null && thread.IsAlive;

        public void Start()
        {
            if (IsRunning) return;
            stopping = false;
            var video = (VideoResolution ?? VideoCapabilities.FirstOrDefault())?.FrameSize;
            var still = (SnapshotResolution ?? SnapshotCapabilities.FirstOrDefault())?.FrameSize;
            bool snapshots = ProvideSnapshots;
            thread = new Thread(() => Run(video, snapshots ? still : null)) { IsBackground = true, Name = "VideoCaptureDevice" };
            thread.Start();
        }

        public void SignalToStop()
        {
            stopping = true;
        }

        public void WaitForStop()
        {
            thread?.Join();
            thread = null;
        }

        public void Stop()
        {
            SignalToStop();
            WaitForStop();
        }

        /// <summary>Asks the still pin for one frame (as the camera's button does); only while snapshots are provided.</summary>
        public void SimulateTrigger()
        {
            Interlocked.Increment(ref triggers);
        }

        public void DisplayPropertyPage(IntPtr parentWindow)
        {
            // The stand-in's devices have no driver page to show.
            if (device == null) throw new ArgumentException("Video source is not specified.");
        }

        /// <summary>The stand-in's devices have no crossbar (no analog inputs to route).</summary>
        public bool CheckIfCrossbarAvailable() => false;

        public void DisplayCrossbarPropertyPage(IntPtr parentWindow)
        {
        }

        void Run(Size? video, Size? still)
        {
            if (device == null || video == null)
            {
                VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs("No video input device " + deviceMoniker));
                return;
            }
            for (var next = DateTime.UtcNow; !stopping; next = next.AddMilliseconds(1000.0 / FrameRate))
            {
                var wait = next - DateTime.UtcNow;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                Deliver(NewFrame, video.Value);
                Interlocked.Increment(ref framesReceived);
                if (still != null && Interlocked.Exchange(ref triggers, 0) > 0)
                    Deliver(SnapshotFrame, still.Value);
            }
        }

        void Deliver(NewFrameEventHandler handlers, Size size)
        {
            using (var frame = device.GetFrame(size))
            using (var converted = pixelFormat == frame.PixelFormat ? null : frame.Clone(new Rectangle(Point.Empty, size), pixelFormat))
                handlers?.Invoke(this, new NewFrameEventArgs(converted ?? frame));
        }
    }

    /// <summary>A video file as a source: the stand-in has no video decoder, so it reports that and delivers nothing.</summary>
    public class FileVideoSource : IVideoSource
    {
        readonly string fileName;

        public event NewFrameEventHandler NewFrame { add { } remove { } }
        public event VideoSourceErrorEventHandler VideoSourceError;

        public FileVideoSource(string fileName)
        {
            this.fileName = fileName;
        }

        public int FramesReceived => 0;
        public bool IsRunning => false;

        public void Start()
        {
            VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs("No video decoder for " + fileName));
        }

        public void SignalToStop() { }
        public void Stop() { }
    }

    /// <summary>Lets the user pick a video input device and its frame size.</summary>
    public class VideoCaptureDeviceForm : Form
    {
        readonly ComboBox devices = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(12, 12, 300, 24) };
        readonly ComboBox sizes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(12, 44, 300, 24) };

        public VideoCaptureDevice VideoDevice { get; private set; }

        public VideoCaptureDeviceForm()
        {
            Text = "Open local video capture device";
            ClientSize = new Size(324, 112);
            var ok = new Button { Text = "OK", Bounds = new Rectangle(156, 78, 75, 24) };
            var cancel = new Button { Text = "Cancel", Bounds = new Rectangle(237, 78, 75, 24), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { devices, sizes, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            devices.Items.AddRange(new FilterInfoCollection(FilterCategory.VideoInputDevice).Cast<FilterInfo>().Select(f => f.Name).ToArray());
            devices.SelectedIndexChanged += (sender, e) =>
            {
                VideoDevice = new VideoCaptureDevice(VideoDevices.All[devices.SelectedIndex].MonikerString, PixelFormat.Format24bppRgb);
                sizes.Items.Clear();
                sizes.Items.AddRange(VideoDevice.VideoCapabilities);
                if (sizes.Items.Count > 0) sizes.SelectedIndex = 0;
            };
            if (devices.Items.Count > 0) devices.SelectedIndex = 0;
            ok.Click += (sender, e) =>
            {
                if (VideoDevice == null) return;
                VideoDevice.VideoResolution = (VideoCapabilities)sizes.SelectedItem;
                DialogResult = DialogResult.OK;
            };
        }
    }
}
