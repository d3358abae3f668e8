/*
 * Drives the camera library through the example's factory and preferences against the devices
 * named in STANDIN_VIDEO_DEVICES, a process-wide variable that Devices rewrites for every test
 * that opens a camera. Camera calls go through Ui.Run. Results that come later (frames, stills,
 * the private snapshot frame) are checked through Ui.WaitFor, whose result is asserted, so a
 * condition that never holds fails with the given message. A frame is recognised by its size plus
 * the colour sampled near its top-left corner, so frames left over from an earlier size never
 * satisfy a later check. Preferences are read back as raw strings from the same PreferencesFactory
 * the camera was built with.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CameraExample;
using Dental.Acquisition.Camera;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 002's camera library joined by its example's caller part (source, factory, preferences):
    /// cameras listed, one opened, paused and continued, its resolution changed; a still that a
    /// source raises reaching each subscriber; the event log writer. The library's still, frame and
    /// tracking jobs stop under Mono (WPF, WMI) and are not here.
    /// </summary>
    public class CameraLibraryTests
    {
        /// <summary>
        /// The colour painted into the device's picture and compared with pixel (5, 5) of each
        /// shown frame; only a frame near this colour counts as the picture.
        /// </summary>
        static readonly Color TopLeft = Color.Red;

        /// <summary>The stand-in devices: one showing a picture made for the test (1000x500), one without.</summary>
        static List<AttachedDevice> Devices()
        {
            string picture = Pictures.Make(Path.Combine(Support.NewFolder(), "molar.png"), 1000, 500, TopLeft);
            // "Name=file" gives a device that shows that file, while a bare name gives one without
            // a picture. The first entry is therefore the only device whose frames can match
            // TopLeft.
            Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", "Intraoral=" + picture + ";Second Camera");
            return new AttachedDeviceDirectShowProvider().AllAttachedDevices().ToList();
        }

        /// <summary>Opens the device as the example does and records the size and corner colour of each frame its window shows.</summary>
        static Camera Open(AttachedDevice device, PreferencesFactory preferences, List<(Size, Color)> shown)
        {
            return Ui.Run(() =>
            {
                var camera = (Camera)new CameraFactory(preferences).Create(device.Name, device.DeviceAddress);
                camera.Initialize();
                // Both this handler and Shows take the same lock on the list, so Shows never scans
                // it while a frame is being added. Only the size and one sampled colour are kept,
                // not the bitmap itself.
                camera.videoSourcePlayer.NewFrame += (object sender, ref Bitmap image) => { lock (shown) shown.Add((image.Size, image.GetPixel(5, 5))); };
                return camera;
            });
        }

        /// <summary>
        /// True once any recorded frame has exactly this size and a sampled pixel near TopLeft. For
        /// example, after a change to 320x240, the 1000x500 frames recorded earlier stay in the
        /// list but never match.
        /// </summary>
        static bool Shows(List<(Size, Color)> shown, Size size) =>
            Ui.WaitFor(() => { lock (shown) return shown.Any(frame => frame.Item1 == size && Pictures.Near(frame.Item2, TopLeft)); });

        /// <summary>
        /// TearDown runs before Close, in one Ui.Run call.
        /// </summary>
        static void Close(Camera camera) => Ui.Run(() => { camera.TearDown(); camera.Close(); });

        /// <summary>
        /// Returns the live dictionary of the stored values, so a change to it is seen by the
        /// factory or camera that uses those preferences.
        /// </summary>
        static SortedDictionary<string, string> Stored(PreferencesFactory preferences, string name) => ((Preferences)preferences.Get(name)).Values;

        [Fact]
        public void AttachedCamerasAreTheVideoInputDevicesInTheirOrder()
        {
            var devices = Devices();

            Assert.Equal(new[] { "Intraoral", "Second Camera" }, devices.Select(d => d.Name));
            // The two devices must also have different addresses, not only different names.
            Assert.Equal(2, devices.Select(d => d.DeviceAddress).Distinct().Count());
        }

        [Fact]
        public void OpeningACameraShowsItsPictureAtItsWidestSizeAndStoresItsUse()
        {
            var preferences = new PreferencesFactory();
            var shown = new List<(Size, Color)>();
            var camera = Open(Devices()[0], preferences, shown);
            try
            {
                Assert.True(Shows(shown, new Size(1000, 500)), "the window shows no frame of the picture");
                // The widest size offered equals the picture's own 1000x500, and the opened camera
                // runs at it.
                Assert.Equal(new Size(1000, 500), camera.Resolution.FrameSize);
                Assert.Equal(15, camera.FrameRate);
                var stored = Stored(preferences, "Intraoral");
                Assert.Equal("Intraoral", stored["devicename"]);
                // ParseExact throws on any other layout than yyyyMMdd:HHmmss, which fails the
                // test; the stamp must also lie within a minute of now.
                Assert.True(DateTime.Now - DateTime.ParseExact(stored["lastused"], "yyyyMMdd:HHmmss", null) < TimeSpan.FromMinutes(1));
            }
            finally { Close(camera); }
        }

        [Fact]
        public void PauseAndContinueReportTheirStatusAndHoldTheStillFrame()
        {
            var device = Devices()[0];
            // The camera is created but not initialised, so the pause below finds nothing open.
            var camera = Ui.Run(() => (Camera)new CameraFactory(new PreferencesFactory()).Create(device.Name, device.DeviceAddress));
            var statuses = new List<CameraPlayPauseStatus>();
            camera.StatusEvent += (sender, e) => statuses.Add(e.Status);
            // Reads BaseVideoSource's private _softwareSnapshotFrame by reflection; non-null means
            // a frame has reached it. If the field is renamed, GetField returns null and the
            // GetValue calls below throw.
            var stillFrame = typeof(BaseVideoSource).GetField("_softwareSnapshotFrame", BindingFlags.Instance | BindingFlags.NonPublic);

            // Not open yet: nothing to pause.
            Ui.Run(camera.PreviewPause);
            Assert.Empty(statuses);
            Assert.False(camera.IsPreviewPaused);

            Ui.Run(camera.Initialize);
            try
            {
                Assert.True(Ui.WaitFor(() => stillFrame.GetValue(camera) != null));
                Ui.Run(camera.PreviewPause);
                Assert.True(camera.IsPreviewPaused);
                // The first 100 ms let a frame already under way land. The reference held is then
                // expected to be the very same object after another 400 ms, which proves no new
                // frame replaced it while paused.
                Thread.Sleep(100);
                object held = stillFrame.GetValue(camera);
                Thread.Sleep(400);
                Assert.Same(held, stillFrame.GetValue(camera));

                // The power status starts On, so continuing clears the pause.
                Ui.Run(camera.PreviewContinue);
                Assert.False(camera.IsPreviewPaused);
                // After continuing, a new frame object replaces the held one.
                Assert.True(Ui.WaitFor(() => stillFrame.GetValue(camera) != held));
                // Exactly these two statuses: the pause tried before Initialize raised none.
                Assert.Equal(new List<CameraPlayPauseStatus> { CameraPlayPauseStatus.Pause, CameraPlayPauseStatus.Play }, statuses);
            }
            finally { Close(camera); }
        }

        [Fact]
        public void ChangingTheResolutionRestartsTheCameraAtThatSizeAndTheNextOpenKeepsIt()
        {
            var device = Devices()[0];
            var preferences = new PreferencesFactory();
            var shown = new List<(Size, Color)>();
            var camera = Open(device, preferences, shown);
            // Capabilities are taken as ordered widest first; the last one is the 320x240 size
            // that the check below waits for.
            var widest = camera.Capabilities.First();
            var smallest = camera.Capabilities.Last();
            try
            {
                Ui.Run(() => camera.Resolution = smallest);
                Assert.True(Shows(shown, new Size(320, 240)), "no frame at the new size");
                var stored = Stored(preferences, "Intraoral");
                // Values are stored as strings, and the frame rate of 15 is kept across the
                // change.
                Assert.Equal(new[] { "15", "240", "320" }, new[] { stored["video.framerate"], stored["video.framesizeheight"], stored["video.framesizewidth"] });
            }
            finally { Close(camera); }

            // With no camera open a change does nothing and stores nothing.
            Ui.Run(() => camera.Resolution = widest);
            Assert.Equal("320", Stored(preferences, "Intraoral")["video.framesizewidth"]);

            var reopenedShown = new List<(Size, Color)>();
            var reopened = Open(device, preferences, reopenedShown);
            try
            {
                // The reopened camera starts at the stored 320x240 rather than at its widest
                // 1000x500.
                Assert.Equal(new Size(320, 240), reopened.Resolution.FrameSize);
                Assert.True(Shows(reopenedShown, new Size(320, 240)), "the reopened camera does not keep the stored size");
            }
            finally { Close(reopened); }
        }

        [Fact]
        public void AFactoryStoresItsDefaultsAndADisabledOneMakesNoCamera()
        {
            var preferences = new PreferencesFactory();
            var factory = new CameraFactory(preferences);

            // The default ranking is visible before any Create call.
            Assert.Equal(100, factory.PriorityRanking);
            var camera = Ui.Run(() => factory.Create("Intraoral", "address"));
            Assert.NotNull(camera);
            // Disposed rather than closed, since it was never initialised.
            Ui.Run(() => ((Camera)camera).Dispose());
            var stored = Stored(preferences, nameof(CameraFactory));
            // Create stores the factory's defaults under the key nameof(CameraFactory), as the
            // strings "True" and "100".
            Assert.Equal(("True", "100"), (stored["enabled"], stored["priority.ranking"]));

            // Editing the live dictionary switches the factory off, and its next Create gives null
            // instead of a camera.
            stored["enabled"] = "False";
            Assert.Null(factory.Create("Intraoral", "address"));
        }

        /// <summary>A device's own source, which raises its stills itself (the library's still path stops under Mono: README, "002 under Mono").</summary>
        class StillCamera : Camera
        {
            /// <summary>
            /// Built on its own new Preferences, not through a factory.
            /// </summary>
            public StillCamera() : base("Intraoral", "address", new Preferences()) { }

            /// <summary>
            /// Exposes the protected OnNewStill so the test can raise a still directly.
            /// </summary>
            public void Still(NewFrameEventArgs still) => OnNewStill(still);
        }

        [Fact]
        public void AStillReachesEachOfItsSubscribers()
        {
            var camera = Ui.Run(() => new StillCamera());
            // No frame: its type is WPF's, which the tests do not reference.
            var still = (NewFrameEventArgs)Activator.CreateInstance(typeof(NewFrameEventArgs), null, new Dictionary<string, object>(), new AcquisitionContext());
            var heard = new List<string>();
            // Each handler records whether it got the very object that was raised.
            camera.NewStill += (sender, e) => { lock (heard) heard.Add("first " + (e == still)); };
            camera.NewStill += (sender, e) => { lock (heard) heard.Add("second " + (e == still)); };
            try
            {
                camera.Still(still);
                // Delivery is waited for (the argument 5000 is passed to Ui.WaitFor) rather than
                // read at once, so a still that reaches its handlers after Still returns still
                // passes.
                Assert.True(Ui.WaitFor(() => { lock (heard) return heard.Count == 2; }, 5000));
                // Sorting makes the check order-free: both handlers must hear the still once, in
                // either order.
                Assert.Equal(new[] { "first True", "second True" }, heard.OrderBy(h => h));
            }
            finally { Ui.Run(camera.Dispose); }
        }

        [Fact]
        public void TheEventLogWriterRegistersItsSourceAndWritesEntries()
        {
            // Mono keeps an event log in files when MONO_EVENTLOG_TYPE names a folder (by default it has none).
            string dir = Support.NewFolder();
            // Set before Register so the source and entry go to the new folder. The finally block
            // clears it again so later tests see Mono's default.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                SystemEventLogger.Register();
                SystemEventLogger.Log("Camera opened", default, EventLogEntryType.Warning);

                Assert.True(EventLog.SourceExists("SYDAVIA GarlaZo"));
                // The folder is new, so the Application log holds only this one entry and Single
                // throws if there are more.
                var entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Single();
                Assert.Equal(("SYDAVIA GarlaZo", "Camera opened", EventLogEntryType.Warning), (entry.Source, entry.Message, entry.EntryType));
            }
            finally { Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null); }
        }
    }
}
