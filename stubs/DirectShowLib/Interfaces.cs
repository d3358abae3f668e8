// Stand-in: the DirectShow interfaces, classes, structures and constants that the capture parts
// use (Windows' DirectShow is not here). Interfaces are declared flat with the members the parts
// call; the stand-in's own COM server (ComServer.cs) builds their vtables from these declarations,
// so the order here is the order of both sides. The GUIDs of Windows' own interfaces and classes
// are Windows' values; ISampleGrabber2, ISampleGrabber2CB and SampleGrabber2 are a second sample
// grabber that the parts use beside the stock one.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [ComImport, Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph { }

    /// <summary>
    /// In DirectShowLib, AddFilter and ConnectDirect belong to IFilterGraph together with several
    /// other methods, and IGraphBuilder's own Connect follows all of them. Here IFilterGraph
    /// declares nothing and IGraphBuilder holds just these three, so their slots are not Windows'
    /// slots.
    /// </summary>
    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder : IFilterGraph
    {
        [PreserveSig] int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int ConnectDirect([In] IPin ppinOut, [In] IPin ppinIn, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int Connect([In] IPin ppinOut, [In] IPin ppinIn);
    }

    /// <summary>
    /// DirectShowLib declares IMediaControl, IVideoWindow and IBasicVideo as dual interfaces, whose
    /// methods follow IDispatch's four slots. Here all three are IUnknown-only, so each of their
    /// methods sits four slots earlier than on Windows.
    /// </summary>
    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
        [PreserveSig] int GetState([In] int msTimeout, [Out] out FilterState pfs);
    }

    [ComImport, Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoWindow
    {
        [PreserveSig] int put_WindowStyle([In] WindowStyle windowStyle);
        [PreserveSig] int put_Visible([In] OABool visible);
        [PreserveSig] int put_Owner([In] IntPtr owner);
        [PreserveSig] int put_MessageDrain([In] IntPtr drain);
        [PreserveSig] int SetWindowPosition([In] int left, [In] int top, [In] int width, [In] int height);
    }

    [ComImport, Guid("56a868b5-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBasicVideo
    {
        [PreserveSig] int get_VideoWidth([Out] out int pVideoWidth);
        [PreserveSig] int get_VideoHeight([Out] out int pVideoHeight);
    }

    /// <summary>
    /// DirectShowLib's IBaseFilter inherits IPersist and IMediaFilter and has QueryFilterInfo after
    /// EnumPins and FindPin; here QueryFilterInfo is its first and only slot.
    /// </summary>
    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int QueryFilterInfo([Out] out FilterInfo pInfo);
    }

    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig] int QueryPinInfo([Out] out PinInfo pInfo);
    }

    [ComImport, Guid("56a8689a-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSample { }

    [ComImport, Guid("93E5A4E0-2D50-11d2-ABFA-00A0C9C6E38D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureGraphBuilder2
    {
        [PreserveSig] int SetFiltergraph([In] IGraphBuilder pfg);
        [PreserveSig] int FindInterface([In, MarshalAs(UnmanagedType.LPStruct)] DsGuid pCategory, [In, MarshalAs(UnmanagedType.LPStruct)] DsGuid pType,
            [In] IBaseFilter pf, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppint);
    }

    [ComImport, Guid("C6E13340-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMStreamConfig
    {
        [PreserveSig] int SetFormat([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int GetFormat([Out, MarshalAs(UnmanagedType.LPStruct)] out AMMediaType pmt);
        [PreserveSig] int GetNumberOfCapabilities([Out] out int piCount, [Out] out int piSize);
        [PreserveSig] int GetStreamCaps([In] int iIndex, [Out, MarshalAs(UnmanagedType.LPStruct)] out AMMediaType ppmt, [In] IntPtr pSCC);
    }

    [ComImport, Guid("C6E13360-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMVideoProcAmp
    {
        [PreserveSig] int GetRange([In] VideoProcAmpProperty Property, [Out] out int pMin, [Out] out int pMax, [Out] out int pSteppingDelta,
            [Out] out int pDefault, [Out] out VideoProcAmpFlags pCapsFlags);
        [PreserveSig] int Set([In] VideoProcAmpProperty Property, [In] int lValue, [In] VideoProcAmpFlags Flags);
        [PreserveSig] int Get([In] VideoProcAmpProperty Property, [Out] out int lValue, [Out] out VideoProcAmpFlags Flags);
    }

    [ComImport, Guid("6a2e0670-28e4-11d0-a18c-00a0c9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMVideoControl
    {
        /// <summary>
        /// DirectShowLib's IAMVideoControl has GetCaps ahead of SetMode and further methods after
        /// it; here SetMode is the first slot.
        /// </summary>
        [PreserveSig] int SetMode([In] IPin pPin, [In] VideoControlFlags Mode);
    }

    [ComImport, Guid("C6E13350-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMAnalogVideoDecoder
    {
        [PreserveSig] int put_TVFormat([In] AnalogVideoStandard lAnalogVideoStandard);
    }

    [ComImport, Guid("C6E13380-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMCrossbar { }

    [ComImport, Guid("D8D715A3-6E5E-11D0-B3F0-00AA003761C5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMVfwCompressDialogs
    {
        [PreserveSig] int ShowDialog([In] VfwCompressDialogs iDialog, [In] IntPtr hwnd);
    }

    [ComImport, Guid("B196B28B-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISpecifyPropertyPages
    {
        [PreserveSig] int GetPages(out DsCAUUID pPages);
    }

    /// <summary>
    /// DirectShowLib's ISampleGrabber puts SetOneShot before SetMediaType and three buffer methods
    /// between GetConnectedMediaType and SetCallback. Here SetCallback directly follows
    /// GetConnectedMediaType, so each of these slots differs from Windows'.
    /// </summary>
    [ComImport, Guid("6B652FFF-11FE-4fce-92AD-0266B5D7C78F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber
    {
        [PreserveSig] int SetMediaType([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int GetConnectedMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    [ComImport, Guid("0579154A-2B53-4994-B0D0-E773148EFF85"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabberCB
    {
        [PreserveSig] int SampleCB(double SampleTime, IMediaSample pSample);
        [PreserveSig] int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    [ComImport, Guid("3E1B3C62-6A0F-4D8B-9C57-2F0A5B1D7E21"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber2
    {
        [PreserveSig] int SetMediaType([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int GetConnectedMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int SetCallback(ISampleGrabber2CB pCallback, int WhichMethodToCallback);
    }

    [ComImport, Guid("7C2D4E85-1B3A-4F60-A8D9-5E6F7A8B9C12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber2CB
    {
        [PreserveSig] int SampleCB(double SampleTime, IMediaSample pSample);
        [PreserveSig] int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    [ComImport, Guid("5a804648-4f66-4867-9c43-4f5c822cf1b8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRFilterConfig9
    {
        [PreserveSig] int SetNumberOfStreams([In] int dwMaxStreams);
        [PreserveSig] int SetRenderingMode([In] VMR9Mode Mode);
    }

    [ComImport, Guid("9e5530c5-7034-48b4-bb46-0b8a6efc8e36"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRFilterConfig
    {
        [PreserveSig] int SetNumberOfStreams([In] int dwMaxStreams);
        [PreserveSig] int SetRenderingMode([In] VMRMode Mode);
    }

    [ComImport, Guid("8f537d09-f85e-4414-b23b-502e54c79927"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRWindowlessControl9
    {
        [PreserveSig] int SetVideoPosition([In, MarshalAs(UnmanagedType.LPStruct)] DsRect lpSRCRect, [In, MarshalAs(UnmanagedType.LPStruct)] DsRect lpDSTRect);
        [PreserveSig] int SetAspectRatioMode([In] VMR9AspectRatioMode AspectRatioMode);
        [PreserveSig] int SetVideoClippingWindow([In] IntPtr hwnd);
        [PreserveSig] int RepaintVideo([In] IntPtr hwnd, [In] IntPtr hdc);
        [PreserveSig] int DisplayModeChanged();
        [PreserveSig] int GetCurrentImage([Out] out IntPtr lpDib);
    }

    [ComImport, Guid("0eb1088c-4dcd-46f0-878f-39dae86a51b7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRWindowlessControl
    {
        [PreserveSig] int SetVideoPosition([In, MarshalAs(UnmanagedType.LPStruct)] DsRect lpSRCRect, [In, MarshalAs(UnmanagedType.LPStruct)] DsRect lpDSTRect);
        [PreserveSig] int SetAspectRatioMode([In] VMRAspectRatioMode AspectRatioMode);
        [PreserveSig] int SetVideoClippingWindow([In] IntPtr hwnd);
        [PreserveSig] int RepaintVideo([In] IntPtr hwnd, [In] IntPtr hdc);
        [PreserveSig] int DisplayModeChanged();
        [PreserveSig] int GetCurrentImage([Out] out IntPtr lpDib);
    }

    // The classes that `new` creates through COM (ole32's CoCreateInstance → ComServer → Classes).
    [ComImport, Guid("e436ebb3-524f-11ce-9f53-0020af0ba770")] public class FilterGraph { }
    [ComImport, Guid("BF87B6E1-8C27-11d0-B3F0-00AA003761C5")] public class CaptureGraphBuilder2 { }
    [ComImport, Guid("cc58e280-8aa1-11d1-b3f1-00aa003761c5")] public class SmartTee { }
    [ComImport, Guid("C1F400A0-3F08-11d3-9F0B-006008039E37")] public class SampleGrabber { }
    [ComImport, Guid("9A4F6E21-3C8B-4D57-B1E0-6F2A8C4D3B90")] public class SampleGrabber2 { }
    [ComImport, Guid("CF49D4E0-1115-11ce-B03A-0020AF0BA770")] public class AVIDec { }
    [ComImport, Guid("301056D0-6DFF-11d2-9EEB-006008039E37")] public class MjpegDec { }
    [ComImport, Guid("1643e180-90f5-11ce-97d5-00aa0055595a")] public class Colour { }
    [ComImport, Guid("70e102b0-5556-11ce-97c0-00aa0055595a")] public class VideoRenderer { }
    [ComImport, Guid("6BC1CFFA-8FC1-4261-AC22-CFB4CC38DB50")] public class VideoRendererDefault { }
    [ComImport, Guid("51b4abf3-748f-4e3b-a276-c828330e926a")] public class VideoMixingRenderer9 { }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string achName;
        [MarshalAs(UnmanagedType.Interface)] public IFilterGraph pGraph;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PinInfo
    {
        [MarshalAs(UnmanagedType.Interface)] public IBaseFilter filter;
        public PinDirection dir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string name;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class DsRect
    {
        public int left, top, right, bottom;

        public DsRect() { }
        public DsRect(int left, int top, int right, int bottom)
        {
            this.left = left; this.top = top; this.right = right; this.bottom = bottom;
        }

        public static DsRect FromRectangle(Rectangle r) => new DsRect(r.Left, r.Top, r.Right, r.Bottom);
        public Rectangle ToRectangle() => Rectangle.FromLTRB(left, top, right, bottom);
    }

    [StructLayout(LayoutKind.Sequential)]
    public class DsGuid
    {
        Guid guid;

        public DsGuid(Guid g) { guid = g; }
        public static implicit operator DsGuid(Guid g) => new DsGuid(g);
        public static implicit operator Guid(DsGuid g) => g == null ? Guid.Empty : g.guid;
    }

    public enum FilterState { Stopped, Paused, Running }
    public enum PinDirection { Input, Output }
    public enum OABool { False = 0, True = -1 }
    public enum AnalogVideoStandard { None = 0, NTSC_M = 1 }
    public enum VideoProcAmpProperty { Brightness, Contrast, Hue, Saturation, Sharpness, Gamma, ColorEnable, WhiteBalance, BacklightCompensation, Gain }
    public enum VMR9Mode { Windowed = 1, Windowless = 2, Renderless = 4 }
    public enum VMRMode { Windowed = 1, Windowless = 2, Renderless = 4 }
    public enum VMR9AspectRatioMode { None, LetterBox }
    public enum VMRAspectRatioMode { None, LetterBox }
    public enum VfwCompressDialogs { Config = 1, About = 2, QueryConfig = 4, QueryAbout = 8 }

    [Flags] public enum VideoProcAmpFlags { None = 0, Auto = 1, Manual = 2 }
    [Flags] public enum VideoControlFlags { None = 0, FlipHorizontal = 1, FlipVertical = 2, ExternalTriggerEnable = 4, Trigger = 8 }
    [Flags] public enum WindowStyle { Child = 0x40000000, ClipSiblings = 0x04000000, ClipChildren = 0x02000000 }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Still = new Guid("fb6c428a-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid MJPG = new Guid("47504A4D-0000-0010-8000-00AA00389B71");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }
}

namespace DirectShowLib.DMO
{
    /// <summary>Holds the namespace that 006 imports (it uses nothing from it).</summary>
    public static class DMOCategory { }
}
