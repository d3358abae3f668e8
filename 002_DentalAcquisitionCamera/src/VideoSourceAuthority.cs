/*
 * Keeps an observable list of video sources for the DirectShow video input devices currently
 * attached. Each scan lists the devices and drops configured non-standard names whose hardware is
 * not found among the PnP entities. It then diffs the result against the registered devices,
 * builds a source for each new device from the first factory by priority that yields one, and
 * tears down sources of devices that disappeared. WMI watchers for PnP entity creation and
 * deletion repeat the scan on the dispatcher captured by the constructor, so the instance must be
 * created on a thread with a running dispatcher. First-party sources are kept ahead of the others
 * in the list.
 */
namespace Dental.Acquisition.Camera
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Management;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Accord.Video.DirectShow;

    public class VideoSourceAuthority : IVideoSourceAuthority, IDisposable
    {
        #region Private Fields

        private static readonly Guid MultimediaClassGuid = new Guid("{4d36e96c-e325-11ce-bfc1-08002be10318}");

        private readonly Dispatcher _dispatcher;

        private readonly List<DeviceWrapper> _registeredDevices;

        private readonly IEnumerable<IVideoSourceFactory> _videoSourceFactories;

        private readonly object _deviceListAccessLock = new object();

        private ManagementEventWatcher _insertWatcher;

        private readonly IDevicePreferences _preferences;

        private ManagementEventWatcher _removeWatcher;

        private static readonly Guid ImagingDeviceClassGuid = new Guid("{6bdd1fc6-810f-11d0-bec7-08002be2092f}");

        #endregion Private Fields

        #region Public Constructors

        public VideoSourceAuthority(IEnumerable<IVideoSourceFactory> videoSourceFactories,
            IDevicePreferencesFactory devicePreferences)
        {
            _videoSourceFactories = videoSourceFactories ?? Enumerable.Empty<IVideoSourceFactory>();
            _preferences = devicePreferences.Get("VideoSourceAuthority");
            _registeredDevices = new List<DeviceWrapper>();

            // Captured so watcher threads can marshal rescans, and with them every VideoSources
            // change, to this thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            VideoSources = new ObservableCollection<IVideoSource>();

            EvaluateAttachedDevices();
            // The first scan runs synchronously, so VideoSources is filled when the constructor
            // returns; the watchers are set up on a pool thread.
            Task.Run(() => { SetupRemoveWatcher(); SetupInsertWatcher(); });
        }

        private class DeviceWrapperComparer : EqualityComparer<DeviceWrapper>
        {
            public override bool Equals(DeviceWrapper x, DeviceWrapper y)
            {
                // Two wrappers match when address and name both agree, or when the == comparison
                // of their devices holds.
                if (x.Device.DeviceAddress == y.Device.DeviceAddress && x.Device.Name == y.Device.Name || x.Device == y.Device)
                    return true;
                return false;
            }
        
            public override int GetHashCode(DeviceWrapper obj)
            {
                // A constant hash puts every wrapper in one bucket, so Except compares each pair
                // through Equals. This is needed because two different rules can make wrappers
                // equal, and no single key hashes consistently with both.
                return 0;
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public ObservableCollection<IVideoSource> VideoSources { get; }

        #endregion Public Properties

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Private Methods

        ~VideoSourceAuthority()
        {
            Dispose(false);
        }

        private void SetupRemoveWatcher()
        {
            // WMI polls for deletions of PnP entities every 3 seconds, so a removal can be noticed
            // up to about that late.
            var removeWQuery = new WqlEventQuery
            {
                EventClassName = "__InstanceDeletionEvent",
                WithinInterval = new TimeSpan(0, 0, 3),
                Condition = "TargetInstance ISA 'Win32_PnPEntity'"
            };

            var removeScope = new ManagementScope(@"root\CIMV2")
            {
                Options = {EnablePrivileges = true}
            };

            _removeWatcher = new ManagementEventWatcher(removeScope, removeWQuery);
            // EventArrived is raised on a WMI thread, not on the dispatcher.
            _removeWatcher.EventArrived += DeviceEvent;

            _removeWatcher?.Start();
        }

        private void SetupInsertWatcher()
        {
            var insertWQuery = new WqlEventQuery
            {
                EventClassName = "__InstanceCreationEvent",
                WithinInterval = new TimeSpan(0, 0, 3),
                Condition = "TargetInstance ISA 'Win32_PnPEntity'"
            };

            var insertScope = new ManagementScope(@"root\CIMV2")
            {
                Options = {EnablePrivileges = true}
            };

            _insertWatcher = new ManagementEventWatcher(insertScope, insertWQuery);
            _insertWatcher.EventArrived += DeviceEvent;

            _insertWatcher?.Start();
        }

        private void DeviceEvent(object sender, EventArrivedEventArgs e)
        {
            //since this event is also raised when a non-camera device is attached,
            //we check whether the device is a camera first before accessing devices
            var instance = (ManagementBaseObject) e.NewEvent["TargetInstance"];

            // Rescans only for multimedia or imaging class devices (a device without a class has
            // none). Any change triggers a full rescan, not a per-device update, on the dispatcher
            // thread.
            if (Guid.TryParse((string) instance["ClassGUID"], out var classGuid) && (classGuid == MultimediaClassGuid || classGuid == ImagingDeviceClassGuid))
                _dispatcher.Invoke(EvaluateAttachedDevices);
        }

        private void EvaluateAttachedDevices()
        {
            var attachedDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice)
                .OfType<FilterInfo>()
                .Select(o => new DeviceWrapper(new AttachedDevice(o.Name, o.MonikerString)))
                .Where(a => IsStandardDirectShowDevice(a.Device.Name)).ToArray();

            // Evaluation runs on the dispatcher thread, from the constructor and for both watcher
            // threads, so no watcher thread holds the lock while it waits for the dispatcher
            // (where Dispose takes the lock). The lock keeps the list diff and its updates atomic.
            lock (_deviceListAccessLock)
            {
                // Added are attached devices not yet registered; removed are registered devices no
                // longer attached. Except also collapses duplicates in its first sequence.
                var devicesToBeAdded = attachedDevices.Except(_registeredDevices, new DeviceWrapperComparer()).ToArray();

                var devicesToBeRemoved = _registeredDevices.Except(attachedDevices, new DeviceWrapperComparer()).ToArray();

                foreach (var attachedDevice in devicesToBeAdded)
                {
                    // If no factory yields a source, the device is not registered, so each later
                    // scan finds it new again and retries the factories.
                    attachedDevice.Source = GetVideoSource(attachedDevice.Device);

                    if (attachedDevice.Source != null)
                    {
                        _registeredDevices.Add(attachedDevice);

                        if (!attachedDevice.Source.FirstPartyDevice)
                            _dispatcher.Invoke(() => VideoSources.Add(attachedDevice.Source));
                        else
                        {
                            // A first-party source goes in front of the first other source.
                            // Example: with [A first-party, B, C], a new first-party D lands at
                            // index 1, giving [A, D, B, C]; with no other sources it is appended.
                            var ind = VideoSources.Where(d => !d.FirstPartyDevice).Select(d => VideoSources.IndexOf(d))
                                .DefaultIfEmpty(-1).First();
                            if (ind != -1)
                               _dispatcher.Invoke(() => VideoSources.Insert(ind, attachedDevice.Source));
                            else
                                _dispatcher.Invoke(() => VideoSources.Add(attachedDevice.Source));
                        }
                    }
                }

                foreach (var attachedDevice in devicesToBeRemoved)
                {
                    _registeredDevices.Remove(attachedDevice);

                    // The wrapper was taken from the registered list, so its Source is the one
                    // created when the device was added.
                    attachedDevice.Source.TearDown();

                    _dispatcher.Invoke(() => VideoSources.Remove(attachedDevice.Source));
                }
            }
        }

        private bool IsStandardDirectShowDevice(string name)
        {
            // Read on each call, so a changed preference applies on the next scan; the value is
            // tab-separated and empty pieces are dropped.
            string[] nonStandardDeviceList =
                _preferences.GetStringValue("NonStandardDeviceList", "CariVu\tDIAGNOcam")
                    .Split(new[] {'\t'}, StringSplitOptions.RemoveEmptyEntries);

            // A listed device is kept only if some PnP entity's description contains a listed name
            // that this device's name contains.
            if (nonStandardDeviceList.Any(name.Contains))
                return IsDirectShowDeviceConnected(nonStandardDeviceList.Where(name.Contains).ToArray());
            // Names containing no listed entry are accepted without any PnP lookup.
            return true;
        }

        private static bool IsDirectShowDeviceConnected(string[] deviceNames)
        {
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity"))
            using (var results = searcher.Get())
            {
                foreach (var result in results)
                {
                    // A missing description becomes empty, and since listed names are never empty,
                    // it matches none.
                    var description = result.GetPropertyValue("Description") as string ?? "";
                    if (deviceNames.Any(description.Contains))
                        return true;
                }

                return false;
            }
        }

        private IVideoSource GetVideoSource(AttachedDevice device)
        {
            try
            {
                // Factories are tried lazily in ascending PriorityRanking; Create is called only
                // until one returns a source, and later factories are skipped.
                return _videoSourceFactories.OrderBy(vsf => vsf.PriorityRanking).Select(videoSourceFactory => videoSourceFactory.Create(device.Name, device.DeviceAddress)).FirstOrDefault(videoSource => videoSource != null);
            }
            catch (Exception)
            {
                // An exception from any factory ends the search, so the device gets no source on
                // this scan even if a later factory could build one.
                return null;
            }
        }

        /// <summary>
        /// With disposing false, as from the finalizer, nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Watchers go first so no new device events queue further rescans during teardown.
                if (_insertWatcher != null)
                {
                    _insertWatcher.Stop();
                    _insertWatcher.Dispose();
                    _insertWatcher = null;
                }

                if (_removeWatcher != null)
                {
                    _removeWatcher.Stop();
                    _removeWatcher.Dispose();
                    _removeWatcher = null;
                }

                lock (_deviceListAccessLock)
                {
                    // Cleared before teardown, so listeners see the sources removed before they
                    // are torn down.
                    VideoSources.Clear();

                    //Need to remove the GUI object ASAP: making the "blank image" background thread previously opened dissapear
                    foreach (var attachedDevice in _registeredDevices)
                    {
                        if (attachedDevice == null)
                            continue;

                        attachedDevice.Source?.TearDown(); //teardown thread
                    }

                    _registeredDevices.Clear();

                    // Factories are cleaned up only after every registered source has been torn
                    // down.
                    foreach (var videoSourceFactory in _videoSourceFactories)
                    {
                        videoSourceFactory.CleanUp();
                    }
                }
            }
        }

        #endregion Private Methods

        #region DeviceWrapper Class

        /// <summary>
        /// Pairs a detected device with the source built for it; Source stays null until a factory
        /// produces one.
        /// </summary>
        private class DeviceWrapper
        {
            #region Public Constructors

            public DeviceWrapper(AttachedDevice device)
            {
                Device = device;
            }

            #endregion Public Constructors

            #region Public Properties

            public AttachedDevice Device { get; }

            public IVideoSource Source { get; set; }

            #endregion Public Properties
        }

        #endregion DeviceWrapper Class
    }
}
