/*
 * An abstract WinForms form that opens an Accord DirectShow capture device, shows its preview in a
 * VideoSourcePlayer and turns frames into stills. On the capture thread each unpaused frame is
 * copied as the latest software snapshot. A hardware snapshot or a TriggerSnapshot call sends that
 * copy through the subclass PreProcessFrame, then each preprocessor, then conversion to a frozen
 * BitmapSource, and raises NewStill asynchronously for each subscriber. The capture device is a
 * static field, so all instances share it. Initialize(deviceAddress) must run first, and
 * CurrentContextCallback must be set before any still is processed. Resolution and acquire options
 * are stored through DevicePreferences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Accord.Controls;
using Accord.Video;
using Accord.Video.DirectShow;

namespace Dental.Acquisition.Camera
{
    public abstract class BaseVideoSource : Form, IVideoSource
    {
        /// <summary>
        /// Frame rate that FrameRate returns when there is no resolution or reading it throws.
        /// </summary>
        private const int DefaultFrameRate = 25;
        /// <summary>
        /// Static, so every instance shares one device: it is created by Initialize, checked by
        /// CaptureDeviceInitialized and set back to null by TearDown.
        /// </summary>
        public static VideoCaptureDevice _captureDevice;
        /// <summary>
        /// Forced to true whenever the power status is anything other than On.
        /// </summary>
        private bool _isPreviewPaused;
        private CameraPowerStatus _powerStatus;
        /// <summary>
        /// Set on every device frame, paused or not.
        /// </summary>
        protected DateTime LastFrameRecieved;
        /// <summary>
        /// Private copy of the latest unpaused frame. It is disposed when replaced and only read or
        /// written under _softwareSnapshotTriggerLock.
        /// </summary>
        private Bitmap _softwareSnapshotFrame;
        /// <summary>
        /// Keeps the capture thread from replacing and disposing the snapshot frame while
        /// TriggerSnapshot is processing it.
        /// </summary>
        private readonly object _softwareSnapshotTriggerLock = new object();
        private FilterInfoCollection videoDevices;
        /// <summary>
        /// Null means the next timer tick starts a new measurement instead of computing a rate.
        /// </summary>
        private System.Diagnostics.Stopwatch stopWatch = null;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timer;
        private OpenFileDialog openFileDialog;
        public VideoSourcePlayer videoSourcePlayer;
        private Panel mainPanel;

        public abstract IDevicePreferences DevicePreferences { get; }
        public abstract string LicenseComponentName { get; }
        public abstract string DeviceName { get; }
        public abstract string DeviceAddress { get; }
        public abstract BitmapSource DisplayImage { get; }
        public abstract string DisplayName { get; }
        public abstract bool FirstPartyDevice { get; }
        public abstract DeviceTypes DeviceType { get; }

        public event EventHandler<NewFrameEventArgs> NewFrame;

        public event EventHandler<NewFrameEventArgs> NewStill;

        public event EventHandler<ButtonActionEventArgs> ActionEvent;

        public event EventHandler<CameraPowerEventArgs> PowerEvent;

        public event EventHandler<CameraErrorEventArgs> ErrorEvent;

        public event EventHandler<CameraStatusEventArgs> StatusEvent;

        public abstract void Initialize();
        protected abstract void PreProcessFrame(ref Bitmap srcFrame);
        protected abstract IFramePreProcessor[] GetPreprocessors();

        protected bool CaptureDeviceInitialized { get { return _captureDevice != null; } }

        /// <summary>
        /// Setting any status other than On also pauses the preview. Setting On again does not
        /// resume it, so PreviewContinue is still needed.
        /// </summary>
        protected CameraPowerStatus PowerStatus
        {
            get
            {
                return _powerStatus;
            }
            private set
            {
                _powerStatus = value;
                if (!_powerStatus.Equals(CameraPowerStatus.On))
                {
                    _isPreviewPaused = true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stream is paused
        /// </summary>
        /// <remarks>Drivers that do not support this property will always return False</remarks>
        /// <value><c>true</c> if paused; otherwise, <c>false</c>.</value>
        public bool IsPreviewPaused
        {
            get
            {
                return _isPreviewPaused;
            }
            // The requested value is ORed with power being off. While power is not On, asking for
            // false still leaves the preview paused.
            protected set
            {
                _isPreviewPaused = !PowerStatus.Equals(CameraPowerStatus.On) || value;
            }
        }

        /// <summary>
        /// Stored in DevicePreferences under the property's own name, and read as true when nothing
        /// has been stored.
        /// </summary>
        public bool AcquireControlsEnabled
        {
            get
            {
                return DevicePreferences.GetBoolValue("AcquireControlsEnabled", true);
            }
            set
            {
                DevicePreferences.SetBoolValue("AcquireControlsEnabled", value);
            }
        }

        public bool NavigationControlsEnabled
        {
            get
            {
                return DevicePreferences.GetBoolValue("NavigationControlsEnabled", true);
            }
            set
            {
                DevicePreferences.SetBoolValue("NavigationControlsEnabled", value);
            }
        }

        public bool SingleClickAcquire
        {
            get
            {
                return DevicePreferences.GetBoolValue("SingleClickAcquire", true);
            }
            set
            {
                DevicePreferences.SetBoolValue("SingleClickAcquire", value);
            }
        }

        public virtual bool SnapshotCamera
        {
            get { return false; }
        }

        public DeviceCaptureMode CaptureMode{ get; set;}

        /// <summary>
        /// Builds a new list on each read, and an empty one when no device is open.
        /// </summary>
        public List<VideoCapabilities> Capabilities
        {
            get { return _captureDevice?.VideoCapabilities.ToList() ?? new List<VideoCapabilities>(); }
        }

        /// <summary>
        /// Reads the stored rate and size, which default to 30 and 0x0. If the device has no
        /// VideoResolution yet, it takes the capability that matches all three exactly, or else the
        /// last one after a stable sort by width, and writes that choice back to the device. For
        /// example, stored 1280x720@30 with capabilities 640x480@30 and 1280x720@30 picks 1280x720.
        /// The 0x0 defaults match nothing, so the widest is used. The result is null with no device
        /// or no capabilities.
        /// </summary>
        public virtual VideoCapabilities Resolution
        {
            get
            {
                var frameRate = DevicePreferences.GetIntValue("video.framerate", 30);
                var frameWidth = DevicePreferences.GetIntValue("video.framesizewidth", 0);
                var frameHeight = DevicePreferences.GetIntValue("video.framesizeheight", 0);

                var resolution =
                    _captureDevice == null
                        ? null
                        : _captureDevice.VideoResolution != null
                            ? _captureDevice.VideoResolution
                            : (_captureDevice.VideoResolution = Capabilities
                                .FirstOrDefault(cap => cap.FrameSize.Width == frameWidth && cap.FrameSize.Height == frameHeight && cap.AverageFrameRate == frameRate))
                              ??
                              (_captureDevice.VideoResolution =_captureDevice.VideoCapabilities.OrderBy(s => s.FrameSize.Width).LastOrDefault());

                return resolution;
            }
            // Capture must be stopped and fully waited on before the resolution changes. Video and
            // snapshot resolutions are both set to the value, then capture restarts and the choice
            // is stored. A null value is stored as 30, 0 and 0. With no device, nothing changes
            // and nothing is stored.
            set
            {
                if (_captureDevice != null)
                {
                    _captureDevice.SignalToStop();
                    _captureDevice.WaitForStop();
                    _captureDevice.VideoResolution = _captureDevice.SnapshotResolution = value;
                    _captureDevice.Start();

                    DevicePreferences.SetIntValue("video.framerate", _captureDevice.VideoResolution?.AverageFrameRate ?? 30);
                    DevicePreferences.SetIntValue("video.framesizewidth", _captureDevice.VideoResolution?.FrameSize.Width ?? 0);
                    DevicePreferences.SetIntValue("video.framesizeheight", _captureDevice.VideoResolution?.FrameSize.Height ?? 0);
                }
            }
        }

        /// <summary>
        /// Any exception while reading Resolution, including the device access it may do, gives 25
        /// instead.
        /// </summary>
        public int FrameRate
        {
            get
            {
                try
                {
                    return Resolution?.AverageFrameRate ?? DefaultFrameRate;
                }
                catch
                {
                    return DefaultFrameRate;
                }
            }
        }

        /// <summary>
        /// ProcessFrame calls this directly for every still, and its result goes to each
        /// preprocessor and into the event args.
        /// </summary>
        public Func<AcquisitionContext> CurrentContextCallback { get; set; }

        /// <summary>
        /// Has no effect without a device. The Play status is raised even when power being off
        /// keeps the preview paused.
        /// </summary>
        public virtual void PreviewContinue()
        {
            if (CaptureDeviceInitialized)
            {
                IsPreviewPaused = false;
                OnStatusEvent(this, new CameraStatusEventArgs(CameraPlayPauseStatus.Play));
            }
        }

        public virtual void PreviewPause()
        {
            if (CaptureDeviceInitialized)
            {
                IsPreviewPaused = true;
                OnStatusEvent(this, new CameraStatusEventArgs(CameraPlayPauseStatus.Pause));
            }
        }

        /// <summary>
        /// Handlers are removed before stopping, so none run while the capture thread shuts down.
        /// WaitForStop blocks until that thread ends, and the null afterwards makes
        /// CaptureDeviceInitialized false for all instances.
        /// </summary>
        public virtual void TearDown()
        {
            if (CaptureDeviceInitialized)
            {
                _captureDevice.NewFrame -= CaptureDeviceNewFrame;
                _captureDevice.VideoSourceError -= VideoSourceError;
                _captureDevice.SnapshotFrame -= SnapShot;
                _captureDevice.SignalToStop();
                _captureDevice.WaitForStop();
                _captureDevice = null;
            }
        }

        /// <summary>
        /// IntPtr.Zero is passed as the parent window handle. The crossbar page opens only when the
        /// device reports a crossbar.
        /// </summary>
        public void DisplayConfiguration()
        {
            _captureDevice?.DisplayPropertyPage(IntPtr.Zero);

            if (_captureDevice != null && _captureDevice.CheckIfCrossbarAvailable())
            {
                _captureDevice.DisplayCrossbarPropertyPage(IntPtr.Zero);
            }
        }

        /// <summary>
        /// Runs on the capture thread. While the preview is paused, the stored snapshot stays as
        /// the last unpaused frame.
        /// </summary>
        protected void CaptureDeviceNewFrame(object sender, Accord.Video.NewFrameEventArgs eventArgs)
        {
            LastFrameRecieved = DateTime.Now;

            if (!IsPreviewPaused && eventArgs.Frame != null)
            {
                UpdateSoftwareSnapshotFrame(eventArgs.Frame);
            }
        }

        protected virtual void ProcessFastAcquire(NewFrameEventArgs e)
        {
        }

        /// <summary>
        /// InitializeComponent must run first because videoSourcePlayer is created there. Handlers
        /// are attached before Start so the first frames reach them. Reading Resolution also picks
        /// and sets the device's video resolution.
        /// </summary>
        protected void Initialize(string deviceAddress, bool enableSnapshotSupport = false, PixelFormat pixelFormat = PixelFormat.Format24bppRgb)
        {
            InitializeComponent();
            Show();

            _captureDevice = new VideoCaptureDevice(deviceAddress, pixelFormat);
            videoSourcePlayer.VideoSource = _captureDevice;
            _captureDevice.NewFrame += CaptureDeviceNewFrame;
            _captureDevice.VideoSourceError += VideoSourceError;
            _captureDevice.SnapshotFrame += SnapShot;

            _captureDevice.VideoResolution = Resolution;

            // The snapshot resolution is the last capability with the same size as the video, or
            // else the widest one. Snapshots are switched on only if one of these is found. For
            // example, video 1280x720 with snapshot capabilities 640x480 and 1600x1200 gets
            // 1600x1200.
            if (enableSnapshotSupport)
            {
                // Set snapshot capabilities matching the current video frame size
                var desiredSnapshotWidth = Resolution?.FrameSize.Width ?? 0;
                var desiredSnapshotHeight = Resolution?.FrameSize.Height ?? 0;
                _captureDevice.SnapshotResolution = _captureDevice.SnapshotCapabilities.LastOrDefault(cap => cap.FrameSize.Width == desiredSnapshotWidth && cap.FrameSize.Height == desiredSnapshotHeight);
                if (_captureDevice.SnapshotResolution != null)
                {
                    // Enable the device to send snapshot images if the device configuration says the card "has" snapshot support.
                    _captureDevice.ProvideSnapshots = true;
                }
                else
                {
                    // Otherwise, fallback to the largest resolution possible
                    _captureDevice.SnapshotResolution = _captureDevice.SnapshotCapabilities.OrderBy(s => s.FrameSize.Width).LastOrDefault();
                    if (_captureDevice.SnapshotResolution != null)
                    {
                        // Enable the device to send snapshot images if the device configuration says the card "has" snapshot support.
                        _captureDevice.ProvideSnapshots = true;
                    }
                }
            }

            _captureDevice.Start();
            videoSourcePlayer.Start();

            // Ensure both this device and last used device setting is updated
            DevicePreferences.SetStringValue("lastused", DateTime.Now.ToString("yyyyMMdd:HHmmss"));
            DevicePreferences.SetStringValue("devicename", DeviceName);
        }

        /// <summary>
        /// The frame that comes with the hardware snapshot is only checked for null. The still is
        /// made from the stored software frame instead.
        /// </summary>
        private void SnapShot(object sender, Accord.Video.NewFrameEventArgs eventargs)
        {
            if (eventargs.Frame != null)
            {
                TriggerSnapshot();
            }
        }

        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private NewFrameEventArgs ProcessFrame(Bitmap originalFrame)
        {
            var imageAttribs = new Dictionary<string, object>();

            PreProcessFrame(ref originalFrame);

            var acquisitionContext = CurrentContextCallback();

            // Apply image detection processing
            var preprocessors = GetPreprocessors();
            foreach (var preprocessor in preprocessors)
            {
                preprocessor.Process(ref originalFrame, acquisitionContext);
                imageAttribs.Add(preprocessor.Name, preprocessor.Result);
            }

            // *** IMPORTANT *** It is unnecessary to convert a frame capture into a file and then re-read it into memory !! However,
            // this works totally different that dumping the same frame into a file (meaning for the same frame, you will get different images)
            var frameBitmapSource = originalFrame.ToBitmapSourceUsingBitmapSave(ImageFormat.Bmp);

            // Freezing lets the BitmapSource be read from the thread-pool threads that BeginInvoke
            // uses for the handlers. Without it, the bitmap stays tied to the thread that created
            // it.
            frameBitmapSource.Freeze();

            var args = new NewFrameEventArgs(frameBitmapSource, imageAttribs, acquisitionContext);

            // Perform any device specific clean up / additional processing
            AddFramePostProcessStep(args);

            return args;
        }

        /// <summary>
        /// Subclass hook that runs on every still after the args are built. The default does
        /// nothing.
        /// </summary>
        protected virtual void AddFramePostProcessStep(NewFrameEventArgs postProcessArgs)
        {
        }

        /// <summary>
        /// Delegate BeginInvoke supports only a single subscriber, so each subscriber is called
        /// through its own.
        /// </summary>
        protected void OnNewStill(NewFrameEventArgs args)
        {
            // Note - this event is raised on different thread
            foreach (EventHandler<NewFrameEventArgs> handler in NewStill?.GetInvocationList() ?? new Delegate[0]) handler.BeginInvoke(this, args, null, null);
        }

        /// <summary>
        /// Each subscriber is queued on its own thread-pool call. This returns without waiting for
        /// them.
        /// </summary>
        private void OnNewFrameAcquired(NewFrameEventArgs args)
        {
            // Note - this event is raised on different thread
            foreach (EventHandler<NewFrameEventArgs> handler in NewFrame?.GetInvocationList() ?? new Delegate[0]) handler.BeginInvoke(this, args, null, null);
        }

        /// <summary>
        /// The error text only goes to the console and is not raised as ErrorEvent.
        /// </summary>
        private void VideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            Console.WriteLine(eventArgs.Description);
        }

        protected virtual void OnStatusEvent(object sender, CameraStatusEventArgs e)
        {
            StatusEvent?.Invoke(this, e);
        }

        protected virtual void OnActionEvent(object sender, ButtonActionEventArgs e)
        {
            ActionEvent?.Invoke(this, e);
        }

        /// <summary>
        /// The status is updated before the event is raised, so handlers already see the resulting
        /// pause state.
        /// </summary>
        protected virtual void OnPowerEvent(object sender, CameraPowerEventArgs e)
        {
            PowerStatus = e.Status;
            PowerEvent?.Invoke(this, e);
        }

        protected virtual void OnError(object sender, CameraErrorEventArgs e)
        {
            ErrorEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Uses a pixel copy instead of the file-save path that ProcessFrame uses. Freezing lets
        /// the result be shared across threads.
        /// </summary>
        protected BitmapSource CreateDisplayImageFromResourceBitmap(Bitmap srcBitmap)
        {
            var result = srcBitmap.ToBitmapSourceUsingPixelCopy();

            result.Freeze();

            return result;
        }

        /// <summary>
        /// Called from the capture thread. The clone keeps a copy that outlives the device's frame,
        /// and the previous copy is disposed first so only one is held.
        /// </summary>
        private void UpdateSoftwareSnapshotFrame(Bitmap originalFrame)
        {
            lock (_softwareSnapshotTriggerLock)
            {
                _softwareSnapshotFrame?.Dispose();
                _softwareSnapshotFrame = (Bitmap)originalFrame.Clone();
            }
        }

        /// <summary>
        /// Does nothing until an unpaused frame has arrived. The whole of ProcessFrame runs inside
        /// the lock, so the capture thread waits on it for that time. The NewStill handlers
        /// themselves run asynchronously.
        /// </summary>
        public virtual void TriggerSnapshot()
        {
            // For dual/duo camera (with snap shot support), based on the product (inconsistently)
            // the snapshot is taken at the time of soft trigger, or after forced (falling edge)
            // hardware trigger (press snap button)
            lock (_softwareSnapshotTriggerLock)
            {
                if (_softwareSnapshotFrame != null)
                {
                    // Process the single image snapshot - ignoring the current (potential) background image
                    OnNewStill(ProcessFrame(_softwareSnapshotFrame));
                }
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void localVideoCaptureDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            VideoCaptureDeviceForm form = new VideoCaptureDeviceForm();

            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // create video source
                VideoCaptureDevice videoSource = form.VideoDevice;
                // open it
                OpenVideoSource(videoSource);
            }
        }

        private void openVideofileusingDirectShowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // create video source
                FileVideoSource fileSource = new Accord.Video.DirectShow.FileVideoSource(openFileDialog.FileName);

                OpenVideoSource(fileSource);
            }

        }

        private void openJPEGURLToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void openMJPEGURLToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void capture1stDisplayToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Changes only what the preview player shows, not the static capture device. Clearing the
        /// stopwatch makes the next timer tick start a new rate measurement.
        /// </summary>
        private void OpenVideoSource(Accord.Video.IVideoSource source)
        {
            this.Cursor = Cursors.WaitCursor;

            // close previous video source
            CloseCurrentVideoSource();

            // start new video source
            videoSourcePlayer.VideoSource = source;
            videoSourcePlayer.Start();
            stopWatch = null;
            timer.Start();

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Polls up to 30 times at 100 ms, about 3 s in all, then forces Stop if the player is
        /// still running.
        /// </summary>
        private void CloseCurrentVideoSource()
        {
            if (videoSourcePlayer.VideoSource != null)
            {
                videoSourcePlayer.SignalToStop();

                // wait ~ 3 seconds
                for (int i = 0; i < 30; i++)
                {
                    if (!videoSourcePlayer.IsRunning)
                        break;
                    Thread.Sleep(100);
                }

                if (videoSourcePlayer.IsRunning)
                    videoSourcePlayer.Stop();

                videoSourcePlayer.VideoSource = null;
            }
        }

        private void videoSourcePlayer_NewFrame(object sender, ref Bitmap image)
        {
        }

        /// <summary>
        /// On the first tick after a reset it only starts the stopwatch. Later ticks work out
        /// frames per second from the frames reported and the elapsed time, then restart it. For
        /// example, 25 frames over 1000 ms gives 25.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            Accord.Video.IVideoSource videoSource = videoSourcePlayer.VideoSource;

            if (videoSource != null)
            {
                int framesReceived = videoSource.FramesReceived;

                if (stopWatch == null)
                {
                    stopWatch = new Stopwatch();
                    stopWatch.Start();
                }
                else
                {
                    stopWatch.Stop();
                    float fps = 1000.0f * framesReceived / stopWatch.ElapsedMilliseconds;
                    stopWatch.Reset();
                    stopWatch.Start();
                }
            }
        }

        private void BaseVideoSource_Load(object sender, EventArgs e)
        {
        }

        private void BaseVideoSource_Load_1(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only the designer components container is disposed here before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The 1000 ms timer interval sets how often timer_Tick measures the frame rate.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.videoSourcePlayer = new Accord.Controls.VideoSourcePlayer();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "AVI files (*.avi)|*.avi|All files (*.*)|*.*";
            this.openFileDialog.Title = "Opem movie";
            // 
            // videoSourcePlayer
            // 
            this.videoSourcePlayer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.videoSourcePlayer.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.videoSourcePlayer.ForeColor = System.Drawing.Color.White;
            this.videoSourcePlayer.KeepAspectRatio = true;
            this.videoSourcePlayer.Location = new System.Drawing.Point(0, 0);
            this.videoSourcePlayer.Name = "videoSourcePlayer";
            this.videoSourcePlayer.Size = new System.Drawing.Size(430, 320);
            this.videoSourcePlayer.TabIndex = 0;
            this.videoSourcePlayer.VideoSource = null;
            this.videoSourcePlayer.NewFrame += new Accord.Controls.VideoSourcePlayer.NewFrameHandler(this.videoSourcePlayer_NewFrame);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.videoSourcePlayer);
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(432, 322);
            this.mainPanel.TabIndex = 2;
            // 
            // BaseVideoSource
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(426, 322);
            this.Controls.Add(this.mainPanel);
            this.Name = "BaseVideoSource";
            this.Text = "Simple Player";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.BaseVideoSource_Load_1);
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
