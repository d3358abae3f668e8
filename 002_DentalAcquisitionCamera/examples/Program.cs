// The camera library's short example: it does a caller's part (its own video source, factory and
// preferences, which the library's callers hand in), lists the attached cameras, opens one (the
// one named by the first argument, else the first), pauses and continues its preview, changes its
// resolution, prints the stored preferences and shows the camera's window until it is closed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Dental.Acquisition.Camera;

namespace CameraExample
{
    /// <summary>One device's preferences, kept in memory for the run.</summary>
    public class Preferences : IDevicePreferences
    {
        public readonly SortedDictionary<string, string> Values = new SortedDictionary<string, string>();

        public bool GetBoolValue(string key, bool defaultValue) => Values.TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;
        public void SetBoolValue(string key, bool value) => Values[key] = value.ToString();
        public int GetIntValue(string key, int defaultValue) => Values.TryGetValue(key, out var value) ? int.Parse(value) : defaultValue;
        public void SetIntValue(string key, int value) => Values[key] = value.ToString();
        public string GetStringValue(string key, string defaultValue) => Values.TryGetValue(key, out var value) ? value : defaultValue;
        public void SetStringValue(string key, string value) => Values[key] = value;
    }

    public class PreferencesFactory : IDevicePreferencesFactory
    {
        readonly Dictionary<string, Preferences> preferences = new Dictionary<string, Preferences>();

        public IDevicePreferences Get(string name) => preferences.TryGetValue(name, out var found) ? found : preferences[name] = new Preferences();
    }

    /// <summary>Any DirectShow video input device, shown in the library's preview window.</summary>
    public class Camera : BaseVideoSource
    {
        public Camera(string deviceName, string deviceAddress, IDevicePreferences preferences)
        {
            DeviceName = deviceName;
            DeviceAddress = deviceAddress;
            DevicePreferences = preferences;
        }

        public override IDevicePreferences DevicePreferences { get; }
        public override string LicenseComponentName => "CameraExample";
        public override string DeviceName { get; }
        public override string DeviceAddress { get; }
        public override BitmapSource DisplayImage => null;
        public override string DisplayName => DeviceName;
        public override bool FirstPartyDevice => false;
        public override DeviceTypes DeviceType => default;

        public override void Initialize() => Initialize(DeviceAddress);

        protected override void PreProcessFrame(ref Bitmap srcFrame)
        {
        }

        protected override IFramePreProcessor[] GetPreprocessors() => new IFramePreProcessor[0];
    }

    public class CameraFactory : VideoSourceFactoryBase
    {
        readonly IDevicePreferencesFactory preferences;

        public CameraFactory(IDevicePreferencesFactory preferences) : base(preferences.Get(nameof(CameraFactory)))
        {
            this.preferences = preferences;
        }

        public override int PriorityRanking => GetPriorityRanking(100);

        public override IVideoSource Create(string deviceName, string deviceAddress) =>
            GetEnabled(true) ? new Camera(deviceName, deviceAddress, preferences.Get(deviceName)) : null;
    }

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var devices = new AttachedDeviceDirectShowProvider().AllAttachedDevices().ToList();
            Console.WriteLine("Attached cameras: " + devices.Count);
            foreach (var attached in devices) Console.WriteLine("  " + attached.Name + "  " + attached.DeviceAddress);
            var device = args.Length > 0 ? devices.FirstOrDefault(d => d.Name == args[0]) : devices.FirstOrDefault();
            if (device == null)
            {
                Console.WriteLine("No camera to open");
                return;
            }

            var preferences = new PreferencesFactory();
            var camera = (Camera)new CameraFactory(preferences).Create(device.Name, device.DeviceAddress);
            camera.StatusEvent += (sender, e) => Console.WriteLine("Status: " + e.Status);
            camera.Initialize();
            Console.WriteLine("Opened " + camera.DisplayName + " at " + camera.Resolution);

            camera.PreviewPause();
            camera.PreviewContinue();

            camera.Resolution = camera.Capabilities.FirstOrDefault(c => c.FrameSize != camera.Resolution.FrameSize) ?? camera.Resolution;
            Console.WriteLine("Resolution " + camera.Resolution);

            foreach (var value in ((Preferences)camera.DevicePreferences).Values) Console.WriteLine("  " + value.Key + " = " + value.Value);
            Application.Run(camera);
        }
    }
}
