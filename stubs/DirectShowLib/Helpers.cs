// Stand-in: the helper classes of the DirectShow library that the parts call directly (device
// enumeration, pin search, errors, media types, graph tools), working on the stand-in's own
// filters: the COM objects the caller hands in are unwrapped to the stand-in's implementations,
// and what goes back out is wrapped as a COM object again.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib.StandIn;

namespace DirectShowLib
{
    public class DsDevice : IDisposable
    {
        readonly VideoDevice device;
        IMoniker moniker;

        DsDevice(VideoDevice device) => this.device = device;

        public string Name => device.Name;
        public string DevicePath => device.MonikerString;

        /// <summary>The device's moniker; BindToObject gives a new filter of the device.</summary>
        public IMoniker Mon => moniker ?? (moniker = (IMoniker)ComServer.Wrap(new DeviceMoniker(device)));

        /// <summary>
        /// Only the video input category yields devices in this stub, and any other category gives
        /// an empty array; the library instead lists the devices of whatever category it is given
        /// through the system device enumerator.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid FilterCategory) =>
            FilterCategory == DirectShowLib.FilterCategory.VideoInputDevice ? VideoDevices.All.Select(d => new DsDevice(d)).ToArray() : new DsDevice[0];

        public void Dispose()
        {
            if (moniker != null) Marshal.ReleaseComObject(moniker);
            moniker = null;
        }
    }

    public static class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex) => Find(vSource, p => p.Direction == vDir, iIndex);
        public static IPin ByName(IBaseFilter vSource, string vPinName) => Find(vSource, p => p.Name == vPinName, 0);
        public static IPin ByCategory(IBaseFilter vSource, Guid PinCategory, int iIndex) => Find(vSource, p => p.Category == PinCategory, iIndex);

        static IPin Find(IBaseFilter source, Func<Pin, bool> match, int index)
        {
            var filter = ComServer.Unwrap<BaseFilter>(source);
            return filter == null ? null : (IPin)ComServer.Wrap(filter.Pins.Where(match).Skip(index).FirstOrDefault());
        }
    }

    public static class DsError
    {
        public const int S_OK = 0;

        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0) Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null) return;
            if (mediaType.formatSize != 0) Marshal.FreeCoTaskMem(mediaType.formatPtr);
            if (mediaType.unkPtr != IntPtr.Zero) Marshal.Release(mediaType.unkPtr);
            mediaType.formatSize = 0;
            mediaType.formatPtr = mediaType.unkPtr = IntPtr.Zero;
        }
    }

    /// <summary>An entry of the graph in the Running Object Table; there is no such table here, so it holds nothing.</summary>
    public class DsROTEntry : IDisposable
    {
        public DsROTEntry(IFilterGraph graph)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
        }

        public void Dispose() { }
    }
}

namespace DirectShowLib.Utils
{
    public static class FilterGraphTools
    {
        public static void DisconnectAllPins(IGraphBuilder graphBuilder) => Graph(graphBuilder).DisconnectAll();
        public static void RemoveAllFilters(IGraphBuilder graphBuilder) => Graph(graphBuilder).RemoveAll();

        static FilterGraphImplementation Graph(IGraphBuilder graphBuilder) =>
            ComServer.Unwrap<FilterGraphImplementation>(graphBuilder ?? throw new ArgumentNullException(nameof(graphBuilder)));
    }
}

namespace DirectShowLib.StandIn
{
    /// <summary>A device moniker: binding it creates a new capture filter of the device.</summary>
    sealed class DeviceMoniker : IMoniker
    {
        readonly VideoDevice device;

        public DeviceMoniker(VideoDevice device) => this.device = device;

        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            var filter = new VideoCaptureFilter(device);
            Guid iid = riidResult;
            if (iid != new Guid("00000000-0000-0000-C000-000000000046") && !filter.GetType().GetInterfaces().Any(i => i.IsImport && i.GUID == iid))
                throw new InvalidCastException("the device filter has no interface " + iid);
            ppvResult = filter;
        }

        // Not called by the parts.
        public void GetClassID(out Guid pClassID) => throw new NotImplementedException();
        public int IsDirty() => throw new NotImplementedException();
        public void Load(IStream pStm) => throw new NotImplementedException();
        public void Save(IStream pStm, bool fClearDirty) => throw new NotImplementedException();
        public void GetSizeMax(out long pcbSize) => throw new NotImplementedException();
        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) => throw new NotImplementedException();
        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => throw new NotImplementedException();
        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw new NotImplementedException();
        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => throw new NotImplementedException();
        public int IsEqual(IMoniker pmkOtherMoniker) => throw new NotImplementedException();
        public void Hash(out int pdwHash) => throw new NotImplementedException();
        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => throw new NotImplementedException();
        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out System.Runtime.InteropServices.ComTypes.FILETIME pFileTime) => throw new NotImplementedException();
        public void Inverse(out IMoniker ppmk) => throw new NotImplementedException();
        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw new NotImplementedException();
        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw new NotImplementedException();
        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) => throw new NotImplementedException();
        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw new NotImplementedException();
        public int IsSystemMoniker(out int pdwMksys) => throw new NotImplementedException();
    }
}
