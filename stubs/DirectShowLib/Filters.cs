// Stand-in: the filters, pins and filter graph behind the DirectShow classes (Windows' quartz,
// qedit and the capture drivers are not here). A graph connects pins for real, checking media
// types; while it runs, each video device (VideoDevices.cs) pushes frames on a thread of its own
// through tees, decoders and sample grabbers (real RGB24 buffers to BufferCB) to the renderers,
// which paint the latest frame into the window they were given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DirectShowLib.StandIn
{
    static class HResult
    {
        public const int S_OK = 0, S_FALSE = 1;
        public const int E_POINTER = unchecked((int)0x80004003), E_INVALIDARG = unchecked((int)0x80070057),
            E_NOINTERFACE = unchecked((int)0x80004002), E_NOTIMPL = unchecked((int)0x80004001), E_FAIL = unchecked((int)0x80004005),
            E_PROP_ID_UNSUPPORTED = unchecked((int)0x80070490),
            VFW_E_INVALIDMEDIATYPE = unchecked((int)0x80040200), VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204),
            VFW_E_NO_ACCEPTABLE_TYPES = unchecked((int)0x80040207), VFW_E_INVALID_DIRECTION = unchecked((int)0x80040208),
            VFW_E_NOT_CONNECTED = unchecked((int)0x80040209), VFW_E_NOT_IN_GRAPH = unchecked((int)0x8004025F);
    }

    /// <summary>A video format: frames of one subtype and size (RGB24 rows bottom-up, padded to 4 bytes).</summary>
    sealed class VideoFormat
    {
        public readonly Guid SubType;
        public readonly int Width, Height;

        public VideoFormat(Guid subType, int width, int height)
        {
            SubType = subType; Width = width; Height = height;
        }

        /// <summary>
        /// The size is always that of RGB24 pixels, even for an MJPG format. Real MJPEG samples are
        /// compressed and vary in size from frame to frame.
        /// </summary>
        public int ImageSize => ((Width * 3 + 3) & ~3) * Height;

        public VideoFormat AsRgb24() => new VideoFormat(MediaSubType.RGB24, Width, Height);

        /// <summary>Whether a (partly filled) media type asked for by a caller admits this format.</summary>
        public bool Matches(AMMediaType wanted) =>
            wanted == null
            || (wanted.majorType == Guid.Empty || wanted.majorType == MediaType.Video)
            && (wanted.subType == Guid.Empty || wanted.subType == SubType)
            && (wanted.formatType == Guid.Empty || wanted.formatType == FormatType.VideoInfo);

        /// <summary>A media type with a VideoInfoHeader format block in CoTaskMem, as DirectShow hands them out.</summary>
        public AMMediaType ToMediaType()
        {
            var header = new VideoInfoHeader
            {
                SrcRect = new DsRect(), TargetRect = new DsRect(),
                BitRate = ImageSize * 8 * 15, AvgTimePerFrame = 666666,
                BmiHeader = new BitmapInfoHeader
                {
                    Size = 40, Width = Width, Height = Height, Planes = 1, BitCount = 24, ImageSize = ImageSize,
                    Compression = SubType == MediaSubType.MJPG ? 0x47504A4D : 0
                }
            };
            var media = new AMMediaType
            {
                majorType = MediaType.Video, subType = SubType, fixedSizeSamples = true, sampleSize = ImageSize,
                formatType = FormatType.VideoInfo, formatSize = Marshal.SizeOf(typeof(VideoInfoHeader))
            };
            media.formatPtr = Marshal.AllocCoTaskMem(media.formatSize);
            Marshal.StructureToPtr(header, media.formatPtr, false);
            return media;
        }

        public static VideoFormat FromMediaType(AMMediaType media)
        {
            if (media == null || media.formatType != FormatType.VideoInfo || media.formatPtr == IntPtr.Zero) return null;
            var header = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            return new VideoFormat(media.subType == Guid.Empty ? MediaSubType.RGB24 : media.subType, header.BmiHeader.Width, header.BmiHeader.Height);
        }
    }

    class Pin : IPin
    {
        public readonly BaseFilter Owner;
        public readonly string Name;
        public readonly PinDirection Direction;
        public readonly Guid Category;
        public volatile Pin Connected;
        public VideoFormat Format;

        public Pin(BaseFilter owner, string name, PinDirection direction, Guid category = default(Guid))
        {
            Owner = owner; Name = name; Direction = direction; Category = category;
        }

        public int QueryPinInfo(out PinInfo info)
        {
            info = new PinInfo { filter = Owner, dir = Direction, name = Name };
            return HResult.S_OK;
        }

        /// <summary>Hands a frame to the filter of the connected input pin.</summary>
        public void Deliver(Frame frame, double time)
        {
            var peer = Connected;
            peer?.Owner.Receive(peer, frame, time);
        }
    }

    abstract class BaseFilter : IBaseFilter
    {
        public readonly List<Pin> Pins = new List<Pin>();
        public FilterGraphImplementation Graph;
        public string Name = "";
        public volatile FilterState State;

        protected Pin AddPin(string name, PinDirection direction, Guid category = default(Guid))
        {
            var pin = new Pin(this, name, direction, category);
            Pins.Add(pin);
            return pin;
        }

        public int QueryFilterInfo(out FilterInfo info)
        {
            info = new FilterInfo { achName = Name, pGraph = Graph };
            return HResult.S_OK;
        }

        /// <summary>The format an output pin offers now (null while it has none to offer).</summary>
        public virtual VideoFormat Offer(Pin output) => null;

        public virtual bool Accepts(Pin input, VideoFormat format) => false;

        public virtual void Receive(Pin input, Frame frame, double time) { }

        public virtual void SetState(FilterState state) => State = state;
    }

    /// <summary>One input, one output: AVI and MJPEG decompressors, colour converter, YUV transform, sample grabbers.</summary>
    class TransformFilter : BaseFilter
    {
        protected readonly Pin Input, Output;
        readonly Func<VideoFormat, bool> accepts;

        public TransformFilter(Func<VideoFormat, bool> accepts, string input = "XForm In", string output = "XForm Out")
        {
            this.accepts = accepts;
            Input = AddPin(input, PinDirection.Input);
            Output = AddPin(output, PinDirection.Output);
        }

        public static bool Uncompressed(VideoFormat format) => format.SubType != MediaSubType.MJPG;
        public static bool Mjpeg(VideoFormat format) => format.SubType == MediaSubType.MJPG;

        /// <summary>
        /// A transform always offers its input's size as RGB24 and passes each frame on unchanged.
        /// So the MJPEG and AVI decompressors and the colour converter convert nothing here, unlike
        /// the real filters, which decode or convert the samples.
        /// </summary>
        public override VideoFormat Offer(Pin output) => Input.Connected == null ? null : Input.Format.AsRgb24();
        public override bool Accepts(Pin input, VideoFormat format) => accepts(format);
        public override void Receive(Pin input, Frame frame, double time) => Output.Deliver(frame, time);
    }

    sealed class SmartTeeFilter : BaseFilter
    {
        readonly Pin input;

        public SmartTeeFilter()
        {
            input = AddPin("Input", PinDirection.Input);
            AddPin("Capture", PinDirection.Output, PinCategory.Capture);
            AddPin("Preview", PinDirection.Output, PinCategory.Preview);
        }

        public override VideoFormat Offer(Pin output) => input.Connected == null ? null : input.Format;
        /// <summary>
        /// This tee accepts any format and hands every frame, time included, to both Capture and
        /// Preview. The real Smart Tee sends its preview samples without time stamps.
        /// </summary>
        public override bool Accepts(Pin pin, VideoFormat format) => true;

        public override void Receive(Pin pin, Frame frame, double time)
        {
            foreach (var output in Pins.Where(p => p.Direction == PinDirection.Output)) output.Deliver(frame, time);
        }
    }

    /// <summary>The sample grabber: checks the media type set on it and hands each frame to BufferCB.</summary>
    abstract class GrabberFilter : TransformFilter
    {
        AMMediaType wanted;
        protected Func<double, IntPtr, int, int> bufferCallback;

        protected GrabberFilter() : base(null, "Input", "Output") { }

        public int SetMediaType(AMMediaType media)
        {
            if (media == null) return HResult.E_POINTER;
            wanted = new AMMediaType { majorType = media.majorType, subType = media.subType, formatType = media.formatType };
            return HResult.S_OK;
        }

        public int GetConnectedMediaType(AMMediaType media)
        {
            if (media == null) return HResult.E_POINTER;
            if (Input.Connected == null) return HResult.VFW_E_NOT_CONNECTED;
            var connected = Input.Format.ToMediaType();
            foreach (var field in typeof(AMMediaType).GetFields()) field.SetValue(media, field.GetValue(connected));
            return HResult.S_OK;
        }

        /// <summary>Mode 1 (BufferCB) is the one the parts use; SampleCB is not stood in.</summary>
        protected int SetCallback(Func<double, IntPtr, int, int> callback, int mode)
        {
            // Only mode 1 (BufferCB) works. Mode 0, which on Windows routes samples to SampleCB,
            // returns E_NOTIMPL here unless the callback is null.
            if (mode != 1 && callback != null) return HResult.E_NOTIMPL;
            bufferCallback = callback;
            return HResult.S_OK;
        }

        public override VideoFormat Offer(Pin output) => Input.Connected == null ? null : Input.Format;
        public override bool Accepts(Pin input, VideoFormat format) => format.Matches(wanted);

        public override void Receive(Pin input, Frame frame, double time)
        {
            var callback = bufferCallback;
            if (callback != null)
            {
                IntPtr buffer = Marshal.AllocCoTaskMem(frame.Bits.Length);
                try
                {
                    Marshal.Copy(frame.Bits, 0, buffer, frame.Bits.Length);
                    callback(time, buffer, frame.Bits.Length);
                }
                catch (Exception) { /* a callback's failure stays in the callback, as across COM */ }
                finally { Marshal.FreeCoTaskMem(buffer); }
            }
            Output.Deliver(frame, time);
        }
    }

    sealed class SampleGrabberFilter : GrabberFilter, ISampleGrabber
    {
        public int SetCallback(ISampleGrabberCB callback, int mode) => SetCallback(callback == null ? null : (Func<double, IntPtr, int, int>)callback.BufferCB, mode);
    }

    sealed class SampleGrabber2Filter : GrabberFilter, ISampleGrabber2
    {
        public int SetCallback(ISampleGrabber2CB callback, int mode) => SetCallback(callback == null ? null : (Func<double, IntPtr, int, int>)callback.BufferCB, mode);
    }

    /// <summary>
    /// A renderer: keeps the latest frame and paints it into the window it was given, on that
    /// window's UI thread (also on each of its repaints while the graph is not stopped).
    /// </summary>
    abstract class RendererFilter : BaseFilter
    {
        protected volatile Frame Latest;
        protected volatile Control Target;
        protected bool LetterBox, Visible = true;
        Control hooked;
        int scheduled;

        protected Pin FirstInput => Pins[0];

        public override bool Accepts(Pin input, VideoFormat format) => TransformFilter.Uncompressed(format);

        public override void Receive(Pin input, Frame frame, double time)
        {
            Latest = frame;
            Schedule();
        }

        /// <summary>Where the video goes in the target's client area (empty: nowhere).</summary>
        protected abstract Rectangle Destination(Frame frame);

        protected void Schedule()
        {
            var control = Target;
            if (control == null || Interlocked.Exchange(ref scheduled, 1) == 1) return;
            try
            {
                control.BeginInvoke((Action)(() =>
                {
                    scheduled = 0;
                    if (control != Target || control.IsDisposed || State == FilterState.Stopped) return;
                    Hook(control);
                    using (var graphics = control.CreateGraphics()) Paint(graphics);
                }));
            }
            catch (Exception) { scheduled = 0; /* the window has no handle (yet or any more) */ }
        }

        void Hook(Control control)
        {
            if (hooked == control) return;
            Unhook();
            control.Paint += OnPaint;
            hooked = control;
        }

        void Unhook()
        {
            var control = hooked;
            hooked = null;
            if (control == null) return;
            if (control.InvokeRequired && control.IsHandleCreated) control.BeginInvoke((Action)(() => control.Paint -= OnPaint));
            else control.Paint -= OnPaint;
        }

        void OnPaint(object sender, PaintEventArgs e) => Paint(e.Graphics);

        void Paint(Graphics graphics)
        {
            var frame = Latest;
            if (frame == null || !Visible) return;
            Rectangle area = Destination(frame), picture = area;
            if (area.Width <= 0 || area.Height <= 0) return;
            if (LetterBox)
            {
                double scale = Math.Min((double)area.Width / frame.Width, (double)area.Height / frame.Height);
                picture = new Rectangle(0, 0, (int)(frame.Width * scale), (int)(frame.Height * scale));
                picture.Offset(area.X + (area.Width - picture.Width) / 2, area.Y + (area.Height - picture.Height) / 2);
                using (var border = new Region(area))
                {
                    border.Exclude(picture);
                    graphics.FillRegion(Brushes.Black, border);
                }
            }
            lock (frame.Picture) graphics.DrawImage(frame.Picture, picture);
        }

        protected void SetTarget(IntPtr hwnd)
        {
            // Control.FromHandle gives null for a window that is not a Windows Forms control of
            // this program, so video aimed at such a window is never painted. A real renderer
            // draws into any window handle.
            Target = hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd);
            if (hooked != Target) Unhook();
        }

        public override void SetState(FilterState state)
        {
            base.SetState(state);
            if (state == FilterState.Stopped) Unhook();
        }

        public void Removed()
        {
            SetState(FilterState.Stopped);
            Target = null;
        }
    }

    /// <summary>The old video renderer: a video window owned by a window of the program.</summary>
    sealed class VideoRendererFilter : RendererFilter, IVideoWindow, IBasicVideo
    {
        Rectangle? position;

        public VideoRendererFilter() => AddPin("Input", PinDirection.Input);

        /// <summary>
        /// This renderer has no window of its own: it paints straight into the owner's client area,
        /// at the frame's own size unless a position was set. The real video renderer creates a
        /// child video window.
        /// </summary>
        protected override Rectangle Destination(Frame frame) => position ?? new Rectangle(0, 0, frame.Width, frame.Height);

        /// <summary>
        /// The window style and the message drain are accepted and ignored. On Windows they set the
        /// video window's style and forward its mouse and keyboard messages to the drain window.
        /// </summary>
        public int put_WindowStyle(WindowStyle windowStyle) => HResult.S_OK;
        public int put_MessageDrain(IntPtr drain) => HResult.S_OK;

        public int put_Visible(OABool visible)
        {
            Visible = visible != OABool.False;
            Schedule();
            return HResult.S_OK;
        }

        public int put_Owner(IntPtr owner)
        {
            SetTarget(owner);
            Schedule();
            return HResult.S_OK;
        }

        public int SetWindowPosition(int left, int top, int width, int height)
        {
            position = new Rectangle(left, top, width, height);
            Schedule();
            return HResult.S_OK;
        }

        public int get_VideoWidth(out int width)
        {
            var format = FirstInput.Connected == null ? null : FirstInput.Format;
            width = format?.Width ?? 0;
            return format == null ? HResult.VFW_E_NOT_CONNECTED : HResult.S_OK;
        }

        public int get_VideoHeight(out int height)
        {
            var format = FirstInput.Connected == null ? null : FirstInput.Format;
            height = format?.Height ?? 0;
            return format == null ? HResult.VFW_E_NOT_CONNECTED : HResult.S_OK;
        }
    }

    /// <summary>The video mixing renderers (VMR-9 and VMR-7) in windowless mode.</summary>
    abstract class MixingRendererFilter : RendererFilter
    {
        Rectangle destination;
        bool windowless;

        protected MixingRendererFilter() => AddPin("VMR Input0", PinDirection.Input);

        /// <summary>
        /// Outside windowless mode nothing is painted at all, where a real VMR in windowed mode
        /// shows a window of its own.
        /// </summary>
        protected override Rectangle Destination(Frame frame) => windowless ? destination : Rectangle.Empty;

        public int SetNumberOfStreams(int streams)
        {
            if (streams < 1 || streams > 16) return HResult.E_INVALIDARG;
            while (Pins.Count < streams) AddPin("VMR Input" + Pins.Count, PinDirection.Input);
            return HResult.S_OK;
        }

        protected int SetRenderingMode(int mode)
        {
            windowless = mode == (int)VMR9Mode.Windowless;
            return HResult.S_OK;
        }

        protected int SetAspectRatioMode(int mode)
        {
            LetterBox = mode == (int)VMR9AspectRatioMode.LetterBox;
            return HResult.S_OK;
        }

        /// <summary>
        /// The source rectangle is ignored, so the whole frame is always shown. A real VMR crops
        /// the video to that rectangle.
        /// </summary>
        public int SetVideoPosition(DsRect source, DsRect destination)
        {
            if (destination != null) this.destination = destination.ToRectangle();
            Schedule();
            return HResult.S_OK;
        }

        public int SetVideoClippingWindow(IntPtr hwnd)
        {
            SetTarget(hwnd);
            return HResult.S_OK;
        }

        /// <summary>
        /// The device context is ignored. The repaint is queued on the target window's UI thread
        /// rather than drawn into the given DC before the call returns.
        /// </summary>
        public int RepaintVideo(IntPtr hwnd, IntPtr hdc)
        {
            Schedule();
            return HResult.S_OK;
        }

        public int DisplayModeChanged() => HResult.S_OK;

        /// <summary>The current frame as a packed DIB in CoTaskMem: BITMAPINFOHEADER and 32-bit pixels, bottom-up.</summary>
        public int GetCurrentImage(out IntPtr dib)
        {
            dib = IntPtr.Zero;
            var frame = Latest;
            if (frame == null) return HResult.E_FAIL;
            int stride = (frame.Width * 3 + 3) & ~3;
            var bytes = new byte[40 + frame.Width * frame.Height * 4];
            var header = new[] { 40, frame.Width, frame.Height, 1 | 32 << 16, 0, frame.Width * frame.Height * 4, 0, 0, 0, 0 };
            Buffer.BlockCopy(header, 0, bytes, 0, 40);
            for (int y = 0, o = 40; y < frame.Height; y++)
                for (int x = 0, i = y * stride; x < frame.Width; x++, i += 3, o += 4)
                {
                    bytes[o] = frame.Bits[i];
                    bytes[o + 1] = frame.Bits[i + 1];
                    bytes[o + 2] = frame.Bits[i + 2];
                    bytes[o + 3] = 255;
                }
            dib = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, dib, bytes.Length);
            return HResult.S_OK;
        }
    }

    sealed class Vmr9Filter : MixingRendererFilter, IVMRFilterConfig9, IVMRWindowlessControl9
    {
        public int SetRenderingMode(VMR9Mode mode) => SetRenderingMode((int)mode);
        public int SetAspectRatioMode(VMR9AspectRatioMode mode) => SetAspectRatioMode((int)mode);
    }

    sealed class Vmr7Filter : MixingRendererFilter, IVMRFilterConfig, IVMRWindowlessControl
    {
        public int SetRenderingMode(VMRMode mode) => SetRenderingMode((int)mode);
        public int SetAspectRatioMode(VMRAspectRatioMode mode) => SetAspectRatioMode((int)mode);
    }

    /// <summary>A video input device's filter: a Capture and a Still pin, a frame thread while running.</summary>
    sealed class VideoCaptureFilter : BaseFilter, IAMVideoControl, IAMVideoProcAmp, ISpecifyPropertyPages
    {
        public readonly VideoDevice Device;
        readonly DevicePin capture, still;
        volatile bool stillWanted;
        Thread thread;

        public VideoCaptureFilter(VideoDevice device)
        {
            Device = device;
            Name = device.Name;
            Pins.Add(capture = new DevicePin(this, "Capture", PinCategory.Capture));
            Pins.Add(still = new DevicePin(this, "Still", PinCategory.Still));
        }

        public override VideoFormat Offer(Pin output) => ((DevicePin)output).Current;

        public override void SetState(FilterState state)
        {
            base.SetState(state);
            if (state == FilterState.Stopped) stillWanted = false;
            lock (Pins)
            {
                if (state == FilterState.Running && thread == null)
                {
                    thread = new Thread(Stream) { IsBackground = true, Name = "Video device " + Device.Name };
                    thread.Start(thread);
                }
                else if (state != FilterState.Running && thread != null)
                {
                    var running = thread;
                    thread = null;
                    if (running != Thread.CurrentThread) running.Join(500);
                }
            }
        }

        void Stream(object self)
        {
            var clock = Stopwatch.StartNew();
            while (thread == self)
            {
                double time = clock.Elapsed.TotalSeconds;
                if (capture.Connected != null) capture.Deliver(Device.FrameAt(capture.Current), time);
                if (stillWanted)
                {
                    stillWanted = false;
                    if (still.Connected != null) still.Deliver(Device.FrameAt(still.Current), time);
                }
                // Frames are paced by a 66 ms sleep, close to the 15 a second the formats claim,
                // and not by any device clock.
                Thread.Sleep(66);
            }
        }

        /// <summary>A trigger sends one frame out of this filter's Still pin.</summary>
        public int SetMode(IPin pin, VideoControlFlags mode)
        {
            var target = ComServer.Unwrap<DevicePin>(pin);
            if (target != still) return HResult.E_INVALIDARG;
            // A trigger outside the Running state is dropped, and flags other than Trigger change
            // nothing.
            if ((mode & VideoControlFlags.Trigger) != 0 && State == FilterState.Running) stillWanted = true;
            return HResult.S_OK;
        }

        // The white balance is the one property a device offers (0 to 100, 25 at first, Auto or Manual).
        public int GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int defaultValue, out VideoProcAmpFlags flags)
        {
            // The range is the same fixed one for every device. It is written out even for an
            // unsupported property, which still gets E_PROP_ID_UNSUPPORTED.
            min = 0; max = 100; step = 1; defaultValue = 25; flags = VideoProcAmpFlags.Auto | VideoProcAmpFlags.Manual;
            return property == VideoProcAmpProperty.WhiteBalance ? HResult.S_OK : HResult.E_PROP_ID_UNSUPPORTED;
        }

        public int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags)
        {
            value = Device.WhiteBalance; flags = Device.WhiteBalanceFlags;
            return property == VideoProcAmpProperty.WhiteBalance ? HResult.S_OK : HResult.E_PROP_ID_UNSUPPORTED;
        }

        public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags)
        {
            if (property != VideoProcAmpProperty.WhiteBalance) return HResult.E_PROP_ID_UNSUPPORTED;
            if (value < 0 || value > 100 || flags != VideoProcAmpFlags.Auto && flags != VideoProcAmpFlags.Manual) return HResult.E_INVALIDARG;
            Device.WhiteBalance = value;
            Device.WhiteBalanceFlags = flags;
            return HResult.S_OK;
        }

        public int GetPages(out DsCAUUID pages) => DevicePin.OnePage(out pages);
    }

    /// <summary>An output pin of a device: its formats are the device's sizes in RGB24.</summary>
    sealed class DevicePin : Pin, IAMStreamConfig, ISpecifyPropertyPages
    {
        static readonly Guid propertyPage = new Guid("5C2F1E6B-8D3A-4B7F-9E21-0A6D4C8B3F57");
        public VideoFormat Current;

        public DevicePin(VideoCaptureFilter owner, string name, Guid category) : base(owner, name, PinDirection.Output, category)
        {
            Current = Caps[0];
        }

        VideoFormat[] Caps => ((VideoCaptureFilter)Owner).Device.Sizes.Select(s => new VideoFormat(MediaSubType.RGB24, s.Width, s.Height)).ToArray();

        public int SetFormat(AMMediaType media)
        {
            if (media == null) return HResult.E_POINTER;
            var format = VideoFormat.FromMediaType(media);
            var header = format == null ? null : (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            var cap = format == null ? null : Caps.FirstOrDefault(c => c.Width == format.Width && c.Height == format.Height && c.SubType == format.SubType);
            if (cap == null || header.BmiHeader.BitCount != 24 && header.BmiHeader.BitCount != 0) return HResult.VFW_E_INVALIDMEDIATYPE;
            if (Connected != null) return HResult.VFW_E_ALREADY_CONNECTED;
            Current = cap;
            return HResult.S_OK;
        }

        public int GetFormat(out AMMediaType media)
        {
            media = Current.ToMediaType();
            return HResult.S_OK;
        }

        public int GetNumberOfCapabilities(out int count, out int size)
        {
            count = Caps.Length;
            size = 128; // sizeof(VIDEO_STREAM_CONFIG_CAPS)
            return HResult.S_OK;
        }

        public int GetStreamCaps(int index, out AMMediaType media, IntPtr caps)
        {
            media = null;
            if (index < 0 || index >= Caps.Length) return HResult.S_FALSE;
            var format = Caps[index];
            media = format.ToMediaType();
            if (caps != IntPtr.Zero)
            {
                // Only the format type, the sizes and the two frame intervals are written. Every
                // other field of VIDEO_STREAM_CONFIG_CAPS, such as granularities and bit rates,
                // stays zero, where a real driver fills them in.
                Marshal.Copy(new byte[128], 0, caps, 128);
                Marshal.StructureToPtr(FormatType.VideoInfo, caps, false);
                foreach (int offset in new[] { 20, 28, 36, 60, 68 }) // InputSize, crop and output sizes
                {
                    Marshal.WriteInt32(caps, offset, format.Width);
                    Marshal.WriteInt32(caps, offset + 4, format.Height);
                }
                Marshal.WriteInt64(caps, 104, 666666); // frame intervals: 15 frames a second
                Marshal.WriteInt64(caps, 112, 666666);
            }
            return HResult.S_OK;
        }

        public int GetPages(out DsCAUUID pages) => OnePage(out pages);

        /// <summary>One property page (OleCreatePropertyFrame of the native stand-in shows nothing).</summary>
        public static int OnePage(out DsCAUUID pages)
        {
            pages = new DsCAUUID { cElems = 1, pElems = Marshal.AllocCoTaskMem(16) };
            Marshal.StructureToPtr(propertyPage, pages.pElems, false);
            return HResult.S_OK;
        }
    }

    sealed class FilterGraphImplementation : IGraphBuilder, IMediaControl, IVideoWindow, IBasicVideo, IDisposable
    {
        readonly List<BaseFilter> filters = new List<BaseFilter>();
        FilterState state;

        public int AddFilter(IBaseFilter filter, string name)
        {
            var implementation = ComServer.Unwrap<BaseFilter>(filter);
            if (implementation == null) return HResult.E_POINTER;
            lock (filters)
            {
                if (implementation.Graph != null) return implementation.Graph == this ? HResult.S_OK : HResult.E_INVALIDARG;
                implementation.Graph = this;
                implementation.Name = name ?? "";
                filters.Add(implementation);
            }
            implementation.SetState(state);
            return HResult.S_OK;
        }

        public int ConnectDirect(IPin output, IPin input, AMMediaType media) =>
            Connect(ComServer.Unwrap<Pin>(output), ComServer.Unwrap<Pin>(input), media);

        /// <summary>
        /// Connect is the same as ConnectDirect with no media type. It never inserts intermediate
        /// filters, as IGraphBuilder::Connect does on Windows when two pins cannot connect
        /// directly.
        /// </summary>
        public int Connect(IPin output, IPin input) => ConnectDirect(output, input, null);

        int Connect(Pin output, Pin input, AMMediaType media)
        {
            if (output == null || input == null) return HResult.E_POINTER;
            lock (filters)
            {
                if (output.Direction != PinDirection.Output || input.Direction != PinDirection.Input) return HResult.VFW_E_INVALID_DIRECTION;
                if (output.Owner.Graph != this || input.Owner.Graph != this) return HResult.VFW_E_NOT_IN_GRAPH;
                if (output.Connected != null || input.Connected != null) return HResult.VFW_E_ALREADY_CONNECTED;
                var format = output.Owner.Offer(output);
                // Of a requested media type only the major type, subtype and format type are
                // compared. Its format block, and so the frame size, is not checked.
                if (format == null || !format.Matches(media) || !input.Owner.Accepts(input, format)) return HResult.VFW_E_NO_ACCEPTABLE_TYPES;
                output.Format = input.Format = format;
                input.Connected = output;
                output.Connected = input;
            }
            return HResult.S_OK;
        }

        public int Run() => Change(FilterState.Running);
        public int Pause() => Change(FilterState.Paused);
        public int Stop() => Change(FilterState.Stopped);

        /// <summary>
        /// The change is immediate and always succeeds. So GetState never reports an intermediate
        /// state, and its timeout goes unused.
        /// </summary>
        int Change(FilterState to)
        {
            BaseFilter[] all;
            lock (filters)
            {
                state = to;
                all = filters.ToArray();
            }
            foreach (var filter in all) filter.SetState(to);
            return HResult.S_OK;
        }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = state;
            return HResult.S_OK;
        }

        public void DisconnectAll()
        {
            lock (filters)
                foreach (var pin in filters.SelectMany(f => f.Pins))
                {
                    pin.Connected = null;
                    pin.Format = null;
                }
        }

        public void RemoveAll()
        {
            BaseFilter[] all;
            lock (filters)
            {
                all = filters.ToArray();
                filters.Clear();
            }
            foreach (var filter in all)
            {
                filter.SetState(FilterState.Stopped);
                (filter as RendererFilter)?.Removed();
                filter.Graph = null;
                foreach (var pin in filter.Pins)
                {
                    var peer = pin.Connected;
                    if (peer != null) peer.Connected = null;
                    pin.Connected = null;
                }
            }
        }

        /// <summary>Releasing the last reference to a graph stops it and empties it, as on Windows.</summary>
        public void Dispose()
        {
            Stop();
            DisconnectAll();
            RemoveAll();
        }

        // The graph hands IVideoWindow and IBasicVideo on to its video renderer.
        int OnRenderer(Func<VideoRendererFilter, int> call)
        {
            VideoRendererFilter renderer;
            lock (filters) renderer = filters.OfType<VideoRendererFilter>().FirstOrDefault();
            return renderer == null ? HResult.E_NOINTERFACE : call(renderer);
        }

        public int put_WindowStyle(WindowStyle windowStyle) => OnRenderer(r => r.put_WindowStyle(windowStyle));
        public int put_Visible(OABool visible) => OnRenderer(r => r.put_Visible(visible));
        public int put_Owner(IntPtr owner) => OnRenderer(r => r.put_Owner(owner));
        public int put_MessageDrain(IntPtr drain) => OnRenderer(r => r.put_MessageDrain(drain));
        public int SetWindowPosition(int left, int top, int width, int height) => OnRenderer(r => r.SetWindowPosition(left, top, width, height));

        public int get_VideoWidth(out int width)
        {
            int value = 0, hr = OnRenderer(r => r.get_VideoWidth(out value));
            width = value;
            return hr;
        }

        public int get_VideoHeight(out int height)
        {
            int value = 0, hr = OnRenderer(r => r.get_VideoHeight(out value));
            height = value;
            return hr;
        }
    }

    sealed class CaptureGraphBuilder : ICaptureGraphBuilder2
    {
        IGraphBuilder graph;

        public int SetFiltergraph(IGraphBuilder graph)
        {
            if (graph == null) return HResult.E_POINTER;
            this.graph = graph;
            return HResult.S_OK;
        }

        /// <summary>Looks for the interface on the filter, then on its pins of the category (no crossbars here).</summary>
        public int FindInterface(DsGuid category, DsGuid type, IBaseFilter filter, Guid riid, out object found)
        {
            // The media type argument is ignored, and only the filter itself and its own pins are
            // searched. On Windows, FindInterface also looks upstream and downstream through the
            // graph.
            var implementation = ComServer.Unwrap<BaseFilter>(filter);
            found = null;
            if (implementation == null) return HResult.E_POINTER;
            Guid pinCategory = category;
            var candidates = new object[] { implementation }.Concat(implementation.Pins.Where(p => pinCategory == Guid.Empty || p.Category == pinCategory));
            found = candidates.FirstOrDefault(c => c.GetType().GetInterfaces().Any(i => i.IsImport && i.GUID == riid));
            return found == null ? HResult.E_NOINTERFACE : HResult.S_OK;
        }
    }

    /// <summary>The classes of this library that `new` creates, by CLSID.</summary>
    static class Classes
    {
        /// <summary>The YUV Transform filter that the code creates by CLSID (a pass-through here).</summary>
        internal static readonly Guid YUVTransform = new Guid("B7C1E9A2-4D3F-4E8A-9C6B-2F1D0E5A7B34");

        internal static void Register(Dictionary<Guid, Func<object>> classes)
        {
            classes[typeof(FilterGraph).GUID] = () => new FilterGraphImplementation();
            classes[typeof(CaptureGraphBuilder2).GUID] = () => new CaptureGraphBuilder();
            classes[typeof(SmartTee).GUID] = () => new SmartTeeFilter();
            classes[typeof(SampleGrabber).GUID] = () => new SampleGrabberFilter();
            classes[typeof(SampleGrabber2).GUID] = () => new SampleGrabber2Filter();
            classes[typeof(AVIDec).GUID] = () => new TransformFilter(TransformFilter.Uncompressed);
            classes[typeof(MjpegDec).GUID] = () => new TransformFilter(TransformFilter.Mjpeg);
            classes[typeof(Colour).GUID] = () => new TransformFilter(TransformFilter.Uncompressed, "Input");
            classes[YUVTransform] = () => new TransformFilter(format => true);
            classes[typeof(VideoRenderer).GUID] = () => new VideoRendererFilter();
            classes[typeof(VideoRendererDefault).GUID] = () => new Vmr7Filter();
            classes[typeof(VideoMixingRenderer9).GUID] = () => new Vmr9Filter();
        }
    }
}
