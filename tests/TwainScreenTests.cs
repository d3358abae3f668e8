/*
 * Tests of the TWAIN data source's screen, AcquireForm. Each test calls NewRun to get a new folder
 * tree under ProgramFiles(x86), set the camera list variable and reset the user settings. Open
 * then builds the form on the UI thread with the capability lists the data source would fill,
 * detaches the Load handler, and calls PrepareScreen and TransferOrCapture by reflection. The
 * tests drive buttons, checkboxes and private handlers by name, read private fields, and check the
 * TempImages files and the strip's thumbnails. Each AcquireRequred event raised is collected in
 * requests. X11 presses Return on a message box of a separate process for the licence test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using Saraff.Twain.DS;
using Saraff.Twain.DS.Dat;
using Saraff.Twain.DS.Screen.Forms;
using Xunit;
using Settings = Saraff.Twain.DS.Screen.Forms.Properties.Settings;

namespace Tests
{
    /// <summary>
    /// 005, the screen of a TWAIN data source. Its licence check stays in force: no test writes
    /// Camera1.ini's key. The first test runs the example (the data source's part) as its own
    /// process into the check; the others begin behind it, on a form whose Load does not run the
    /// check: they call what Load calls before and after it (PrepareScreen, TransferOrCapture).
    /// </summary>
    public class TwainScreenTests
    {
        /// <summary>
        /// Paths relative to ProgramFiles(x86), written with backslashes; every use prepends pf.
        /// </summary>
        const string TempImages = @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages";
        const string FlashAir = @"\IOC Snapshot\Files\SnowyImageCopy\FlashAirImages";
        const string AirnefImages = @"\IOC Snapshot\Files\airnef\Images";
        const string SettingsIni = @"\IOC Snapshot\Settings.ini";

        /// <summary>
        /// Set only by NewRun, so each test calls it before Picture, Files, Open or Place.
        /// </summary>
        string dir, pf, temp;
        /// <summary>
        /// Collects every AcquireRequred event from all forms opened in this test; xUnit's new
        /// instance per test makes it start empty.
        /// </summary>
        readonly List<AcquireEventArgs> requests = new List<AcquireEventArgs>();

        /// <summary>A run's folder (ProgramFiles(x86) below it), the cameras (";": none), and the settings as new.</summary>
        void NewRun(Func<string> devices = null)
        {
            dir = Support.NewFolder();
            pf = Path.Combine(dir, "pf");
            temp = pf + TempImages;
            // The TempImages and both import folders exist from the start, as the form expects to
            // find them.
            foreach (string folder in new[] { TempImages, FlashAir, AirnefImages })
                Directory.CreateDirectory(pf + folder);
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", pf);
            // A null result removes the variable; a ";" result lists no camera.
            Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", devices?.Invoke());
            // Import source folders from an earlier test would otherwise carry over.
            Environment.SetEnvironmentVariable("STANDIN_CANON_FOLDER", null);
            Environment.SetEnvironmentVariable("STANDIN_SNOWY_FOLDER", null);
            Environment.SetEnvironmentVariable("STANDIN_AIRNEF_FOLDER", null);
            Settings s = Settings.Default;
            s.CameraSelection = "";
            // Holds "name,width,height" entries that fix a camera's capture size, as in "Cam
            // A,320,240".
            s.CameraResolutionList = new StringCollection();
            s.EnableStillPin = s.EnableStillPinTrigger = s.EnableStillPinExternalTrigger = false;
            s.EnableOneClickCapture = s.SingleImageTransfer = s.DidCrash = s.UnHide = false;
            s.EnableVMR9 = true;
        }

        string Picture(string name, int width, int height, Color topLeft) =>
            Pictures.Make(Path.Combine(dir, name), width, height, topLeft);

        /// <summary>
        /// Opens the screen as the data source does (its lists filled: 300 dpi, RGB, 24 bits
        /// current) and runs Load's work on both sides of the licence check.
        /// </summary>
        AcquireForm Open(Action<AcquireForm> before = null) => Ui.Run(() =>
        {
            var form = new AcquireForm();
            // before runs ahead of Show, so a checkbox it sets is already in place when
            // PrepareScreen reads it.
            before?.Invoke(form);
            // Removal matches on target and method, so a delegate built for the same form and
            // Form1_FormLoad removes the one wired in. Show then raises Load without running the
            // licence check.
            form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "Form1_FormLoad");
            form.resolutionBindingSource.DataSource = new List<float> { 100f, 300f };
            // Position 1 makes the second element current: 300 of 100 and 300, RGB of Gray and
            // RGB, 24 of 8 and 24.
            form.resolutionBindingSource.Position = 1;
            form.pixelTypeBindingSource.DataSource = new List<TwPixelType> { TwPixelType.Gray, TwPixelType.RGB };
            form.pixelTypeBindingSource.Position = 1;
            form.bitDepthBindingSource.DataSource = new List<ushort> { 8, 24 };
            form.bitDepthBindingSource.Position = 1;
            form.AcquireRequred += (sender, e) => requests.Add(e);
            form.Show();
            // Called in the order Load calls them, before and after the check.
            Invoke(form, "PrepareScreen");
            Invoke(form, "TransferOrCapture");
            return form;
        });

        /// <summary>A run with one camera whose picture's top left is red, its preview running.</summary>
        AcquireForm OpenOnARedCamera()
        {
            NewRun(() => "Cam A=" + Picture("a.png", 640, 480, Color.Red));
            var form = Open();
            // The pause lets the preview show frames before a snapshot is taken.
            Wait(500);
            return form;
        }

        /// <summary>
        /// Finds a method of any visibility by name. A missing name gives null and then a
        /// NullReferenceException; an exception inside the method arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static object Invoke(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        static void Close(Form form) => Ui.Run(() => form.Close());

        static T Control<T>(AcquireForm form, string name) where T : Control => Ui.Field<T>(form, name);

        static void Click(AcquireForm form, string button) => Ui.Run(() => Control<Button>(form, button).PerformClick());

        /// <summary>Ticks or unticks a checkbox as a click does, then runs its Click handler.</summary>
        static void Tick(AcquireForm form, string box, bool on) => Ui.Run(() =>
        {
            // Setting Checked in code does not raise Click, so the handler named after the box,
            // with "_Click", is called directly.
            Control<CheckBox>(form, box).Checked = on;
            Invoke(form, box + "_Click", form, EventArgs.Empty);
        });

        static FilterState State(AcquireForm form) => Ui.Run(() =>
        {
            ((IMediaControl)Ui.Field<IGraphBuilder>(form, "graphBuilder")).GetState(0, out FilterState state);
            return state;
        });

        static string[] Thumbnails(AcquireForm form) => Ui.Run(() =>
            Control<FlowLayoutPanel>(form, "flowLayoutPanelMain").Controls.Cast<Control>().Select(v => Path.GetFileName((string)v.GetType().GetProperty("ImageLocation").GetValue(v))).ToArray());

        /// <summary>
        /// Ordinal sorting puts "IOC.JPG" before "IOC1.JPG" before "IOC2.JPG", and "IOC9.JPG"
        /// before "IOC_1.JPG" because '9' comes before '_'.
        /// </summary>
        string[] Files(string folder) => Directory.GetFiles(pf + folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        static Color TopLeft(string file)
        {
            // Loading from a copy of the bytes leaves the file unlocked, so it can be deleted or
            // overwritten afterwards. The sample point is an eighth of the way in: (80, 60) for
            // 640×480.
            using (var bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(file))))
                return bitmap.GetPixel(bitmap.Width / 8, bitmap.Height / 8);
        }

        static void Wait(int milliseconds) => Thread.Sleep(milliseconds);

        [Fact]
        public void WithoutTheLicenceKeyTheScreenSaysSoAndEnds()
        {
            NewRun();
            // The example runs under mono from its build folder. HOME and XDG_DATA_HOME point into
            // dir, so its per-user files stay in the test folder.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Support.Bin, "ScreenDataSource.exe") + "\"")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["HOME"] = dir;
            info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "data");
            // A waiting picture means a transfer could be requested, so its absence in the output
            // shows the check ended the run first.
            File.Copy(Picture("a.jpg", 64, 48, Color.Red), Path.Combine(temp, "a.jpg"));
            // The windows already shown are recorded, so only a window the process opens is
            // answered.
            var before = X11.Shown();
            using (var process = Process.Start(info))
            {
                // The message box waits for its answer; the process ends only after it.
                Assert.True(X11.PressReturnOnNewWindow(process, before, 60000), "no message box was shown");
                Assert.True(process.WaitForExit(30000), "the screen did not end");
                Assert.Equal(128 + 9, process.ExitCode); // killed (SIGKILL) by its own Kill
                Assert.DoesNotContain("Transfer requested", process.StandardOutput.ReadToEnd());
            }
            // The check writes no key file.
            Assert.False(File.Exists(pf + @"\IOC Snapshot\Camera1.ini"));
        }

        [Fact]
        public void WithImagesWaitingTheScreenAsksItsDataSourceToTransferThem()
        {
            // "Cam A" has no picture, and the saved camera "Cam B" is not in the list.
            NewRun(() => "Cam A");
            // The picture in the subfolder counts too: two files give an XferCount of 2.
            Directory.CreateDirectory(Path.Combine(temp, "sub"));
            File.Copy(Picture("a.jpg", 64, 48, Color.Red), Path.Combine(temp, "IOC.JPG"));
            File.Copy(Path.Combine(dir, "a.jpg"), Path.Combine(temp, "sub", "Snowy1.jpg"));
            Settings.Default.CameraSelection = "Cam B";
            var form = Open(f => Control<CheckBox>(f, "feederCheckBox").Checked = true);
            Close(form);
            // With single-image transfer on, the same two files give an XferCount of 1.
            Settings.Default.SingleImageTransfer = true;
            form = Open();
            Close(form);

            Assert.Equal(new[] { 2, 1 }, requests.Select(r => r.Args.XferCount));
            Args args = requests[0].Args;
            // The first request carries the current values from the lists Open filled, and the
            // feeder state set before the first Open.
            Assert.Equal(300f, args.Resolution);
            Assert.Equal(TwPixelType.RGB, args.PixelType);
            Assert.Equal((ushort)24, args.BitDepth);
            Assert.Equal(new[] { true, false }, requests.Select(r => r.Args.FeederEnable));
            // The transfer ends Load: no camera was started, and closing keeps the saved camera.
            Assert.Equal(0, Ui.Field<int>(form, "VIDEOWIDTHCAPTURE"));
            Assert.Equal("Cam B", Settings.Default.CameraSelection);
        }
        [Fact]
        public void TheScreenListsTheCamerasShowsTheSavedOneAndSwitches()
        {
            // Two cameras of different sizes; the saved one, Cam B, is opened first at its width
            // of 1280.
            NewRun(() => "Cam A=" + Picture("a.png", 640, 480, Color.Red) + ";Cam B=" + Picture("b.png", 1280, 720, Color.Orange));
            Settings.Default.CameraSelection = "Cam B";
            var form = Open();
            Assert.Equal(new[] { "Cam A", "Cam B" }, Ui.Run(() => Control<ComboBox>(form, "comboBox1").Items.Cast<string>().ToArray()));
            Assert.Equal(1280, Ui.Field<int>(form, "VIDEOWIDTHCAPTURE"));
            Assert.Equal(FilterState.Running, State(form));

            // Choosing Cam A rebuilds the preview at 640×480. The form grows to the panel plus
            // 173×241, that is 813×721, and the choice is saved.
            Ui.Run(() => Control<ComboBox>(form, "comboBox1").SelectedIndex = 0);

            Assert.Equal(FilterState.Running, State(form));
            Assert.Equal(new Size(640, 480), Ui.Run(() => Control<Panel>(form, "panel1").Size));
            Assert.Equal(new Size(640 + 173, 480 + 241), Ui.Run(() => form.Size));
            Assert.Equal("Cam A", Settings.Default.CameraSelection);
            Close(form);
        }

        [Fact]
        public void SnapshotsByButtonAndCKeyGoToTempImagesAndTheStrip()
        {
            var form = OpenOnARedCamera();
            Click(form, "button1");
            // The C key, through ProcessCmdKey, takes a snapshot just like button1.
            Ui.Run(() => Invoke(form, "ProcessCmdKey", new Message(), Keys.C));
            Tick(form, "checkBox5", false); // the old renderer: the frame comes from the capture grabber
            Wait(500);
            Click(form, "button1");

            // Three snapshots get IOC.JPG, then IOC1.JPG and IOC2.JPG, in the folder and in the
            // strip alike. Each must show the camera's red top left.
            string[] names = { "IOC.JPG", "IOC1.JPG", "IOC2.JPG" };
            Assert.Equal(names, Files(TempImages));
            Assert.Equal(names, Thumbnails(form));
            foreach (string name in names)
                Assert.True(Pictures.Near(TopLeft(Path.Combine(temp, name)), Color.Red), name + " is not the camera's picture upright");
            Close(form);
        }

        [Fact]
        public void SnapshotNamesGoOnWithIOC_OnceIOC9Exists()
        {
            // No camera list is given here.
            NewRun();
            var form = Open();
            Wait(500);
            // With IOC.JPG and IOC9.JPG already present, new snapshots continue as IOC_1.JPG and
            // IOC_2.JPG.
            foreach (string name in new[] { "IOC.JPG", "IOC9.JPG" })
                File.Copy(Picture("x.jpg", 8, 8, Color.Red), Path.Combine(temp, name), true);
            Click(form, "button1");
            Click(form, "button1");
            Assert.Equal(new[] { "IOC.JPG", "IOC9.JPG", "IOC_1.JPG", "IOC_2.JPG" }, Files(TempImages));
            Close(form);
        }

        /// <summary>The camera's own button, once the screen waits for it: its still pin sends a frame.</summary>
        static void PressCameraButton(AcquireForm form)
        {
            // Pressing before the screen waits would be lost, so the wait comes first.
            Assert.True(Ui.WaitFor(() => Ui.Field<bool>(form, "m_WantOne")), "the screen does not wait for the camera button");
            Ui.Run(() =>
            {
                var camera = Ui.Field<IBaseFilter>(form, "capFilter");
                // The first still-category pin of the capture filter is triggered; 0 is the
                // success result of SetMode.
                Assert.Equal(0, ((IAMVideoControl)camera).SetMode(DsFindPin.ByCategory(camera, PinCategory.Still, 0), VideoControlFlags.Trigger));
            });
        }

        [Fact]
        public void TheCameraButtonShowsAStillAndTheSecondPressSavesIt()
        {
            NewRun(() => "Cam A=" + Picture("a.png", 640, 480, Color.Red));
            Settings.Default.EnableStillPin = true;
            // VMR9 is off for the still-pin tests.
            Settings.Default.EnableVMR9 = false;
            var form = Open();
            Wait(500);
            PressCameraButton(form);
            Assert.True(Ui.WaitFor(() => Control<PictureBox>(form, "pictureBox1").Visible), "the still is not shown for review");
            // The first press only shows the still for review, and nothing is saved yet.
            Assert.Empty(Files(TempImages));
            PressCameraButton(form);
            // The second press saves IOC.JPG and brings the live panel back.
            Assert.True(Ui.WaitFor(() => File.Exists(Path.Combine(temp, "IOC.JPG")) && Control<Panel>(form, "panel1").Visible));
            Assert.True(Pictures.Near(TopLeft(Path.Combine(temp, "IOC.JPG")), Color.Red));

            Tick(form, "checkBox4", true); // one click: saved at the first press
            Wait(500);
            // With one-click on, the next press saves IOC1.JPG directly and adds it to the strip.
            PressCameraButton(form);
            Assert.True(Ui.WaitFor(() => File.Exists(Path.Combine(temp, "IOC1.JPG"))));
            Assert.True(Ui.WaitFor(() => Thumbnails(form).SequenceEqual(new[] { "IOC.JPG", "IOC1.JPG" })), string.Join(" ", Thumbnails(form)));
            Close(form);
        }

        [Fact]
        public void AStillLargerThanThePreviewIsSavedWhole()
        {
            NewRun(() => "Cam A=" + Picture("a.png", 640, 480, Color.Red));
            // The stored entry makes the preview 320×240, while the still is saved at the camera's
            // full 640×480.
            Settings.Default.CameraResolutionList.Add("Cam A,320,240");
            Settings.Default.EnableStillPin = Settings.Default.EnableOneClickCapture = true;
            Settings.Default.EnableVMR9 = false;
            var form = Open();
            Wait(500);
            PressCameraButton(form);
            Assert.True(Ui.WaitFor(() => File.Exists(Path.Combine(temp, "IOC.JPG"))));
            Wait(500);
            Pictures.AssertFrame(Path.Combine(temp, "IOC.JPG"), Color.Red);
            using (var still = new Bitmap(Path.Combine(temp, "IOC.JPG")))
                Assert.Equal(new Size(640, 480), still.Size);
            Close(form);
        }

        [Fact]
        public void WithTriggerAndOneClickTheScreenTriggersTheStillPinAndSavesEachStill()
        {
            NewRun(() => "Cam A=" + Picture("a.png", 640, 480, Color.Red));
            Settings.Default.EnableStillPin = Settings.Default.EnableStillPinTrigger = Settings.Default.EnableOneClickCapture = true;
            Settings.Default.EnableVMR9 = false;
            var form = Open();
            // IOC1.JPG existing means the trigger has already saved at least two stills.
            Assert.True(Ui.WaitFor(() => File.Exists(Path.Combine(temp, "IOC1.JPG"))), "the trigger saved no stills");
            // A snapshot goes through the capture pin; the trigger goes on saving stills after it.
            Click(form, "button1");
            int saved = Files(TempImages).Length;
            // Two more files after the snapshot show that the trigger kept saving stills.
            Assert.True(Ui.WaitFor(() => Files(TempImages).Length >= saved + 2), "the trigger stopped after a snapshot");
            // Turning the still pin off and pausing stops the stills before IOC.JPG is read.
            Settings.Default.EnableStillPin = false;
            Wait(500);
            Assert.True(Pictures.Near(TopLeft(Path.Combine(temp, "IOC.JPG")), Color.Red));
            Close(form);
        }

        [Fact]
        public void TheOptionsAreSavedAndTheStillPinOptionIsWrittenToSettingsIni()
        {
            NewRun();
            var form = Open();
            string ini = pf + SettingsIni;
            // Opening writes a TWAIN section with StillPin=Disabled and TakeFocus=yes, compared
            // with CRs removed.
            Assert.Equal("[TWAIN]\nStillPin=Disabled\nTakeFocus=yes", File.ReadAllText(ini).Replace("\r", "").Trim());

            // checkBox1 is the still-pin option: ticking it writes Enabled, saves the setting and
            // rebuilds the graph with a video control.
            Tick(form, "checkBox1", true);
            Assert.Contains("StillPin=Enabled", File.ReadAllText(ini));
            Assert.True(Settings.Default.EnableStillPin);
            Assert.NotNull(Ui.Field<IAMVideoControl>(form, "m_VidControl")); // rebuilt on the still pin
            Tick(form, "checkBox4", true);
            Tick(form, "checkBox6", true);
            // checkBox4, checkBox6 and checkBox5 set one-click, single transfer and VMR9 off.
            // Turning VMR9 off drops the windowless VMR9 control while the graph keeps running.
            Tick(form, "checkBox5", false);
            Assert.True(Settings.Default.EnableOneClickCapture && Settings.Default.SingleImageTransfer && !Settings.Default.EnableVMR9);
            Assert.Null(Ui.Field<object>(form, "windowlessCtrlVmr9"));
            Assert.Equal(FilterState.Running, State(form));

            // The two triggers exclude each other: the second one ticked is unticked again.
            Tick(form, "checkBox3", true);
            // checkBox3 (external trigger) is ticked first, so checkBox2 (trigger) is the one
            // unticked again.
            Tick(form, "checkBox2", true);
            Assert.True(Settings.Default.EnableStillPinExternalTrigger);
            Assert.False(Settings.Default.EnableStillPinTrigger || Ui.Run(() => Control<CheckBox>(form, "checkBox2").Checked));
            Close(form);
        }

        [Fact]
        public void AClickOnThePreviewOpensThePropertyPagesAndRebuildsAtTheStoredSize()
        {
            NewRun(() => "Cam A=" + Picture("a.png", 640, 480, Color.Red));
            Settings.Default.CameraResolutionList.Add("Cam A,320,240");
            var form = Open();
            // The stored entry sets the capture width to 320 from the start.
            Assert.Equal(320, Ui.Field<int>(form, "VIDEOWIDTHCAPTURE"));

            Ui.Run(() =>
            {
                var panel = Control<Panel>(form, "panel1");
                // WndProc is protected, so the button-up message is delivered by reflection, as a
                // click on the preview would deliver it.
                Invoke(panel, "WndProc", Message.Create(panel.Handle, 0x0202, IntPtr.Zero, IntPtr.Zero)); // WM_LBUTTONUP
            });

            Assert.Equal(FilterState.Running, State(form));
            // The rebuild keeps the stored 320, and the resolution list still holds just the one
            // entry.
            Assert.Equal(320, Ui.Field<int>(form, "m_VIDEOWIDTH"));
            Assert.Equal(new[] { "Cam A,320,240" }, Settings.Default.CameraResolutionList.Cast<string>());
            Close(form);
        }

        [Fact]
        public void PauseStopsThePreviewAndASecondClickGoesOn()
        {
            NewRun();
            var form = Open();
            // button2 pauses the graph; a second click runs it again.
            Click(form, "button2");
            Assert.Equal(FilterState.Paused, State(form));
            Click(form, "button2");
            Assert.Equal(FilterState.Running, State(form));
            Close(form);
        }

        /// <summary>A stand-in program where the screen starts it (Mono runs the slash path's file under the name as given).</summary>
        void Place(string program, string folder)
        {
            // The built program is found from the test binaries' folder:
            // stubs/<name>/bin/Debug/<name>.
            string built = Path.GetFullPath(Path.Combine(Support.Bin, "../../../stubs", Path.GetFileNameWithoutExtension(program), "bin/Debug", program));
            foreach (string path in new[] { Path.Combine(pf + folder.Replace('\\', '/'), program), pf + folder + "\\" + program })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(built, path, true);
                // Copies need the execute bit to be started by path.
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
        }

        /// <summary>The programs that Live starts, where the screen starts them.</summary>
        void PlaceLivePrograms()
        {
            Place("BroadcastMulticastDNS.exe", @"\IOC Snapshot");
            Place("SnowyImageCopy.exe", @"\IOC Snapshot\Files\SnowyImageCopy");
            Place("airnefcmd.exe", @"\IOC Snapshot\Files\airnef");
        }

        [Fact]
        public void LiveStartsTheImportsAndTheirPhotosComeIntoTheStripUntilLiveIsOff()
        {
            NewRun();
            PlaceLivePrograms();
            Picture("snowy/s.jpg", 320, 240, Color.Red);
            Picture("airnef/a.jpg", 320, 240, Color.Blue);
            Environment.SetEnvironmentVariable("STANDIN_SNOWY_FOLDER", Path.Combine(dir, "snowy"));
            Environment.SetEnvironmentVariable("STANDIN_SNOWY_OUTPUT", pf + FlashAir);
            Environment.SetEnvironmentVariable("STANDIN_AIRNEF_FOLDER", Path.Combine(dir, "airnef"));
            var form = Open();
            // button3 turns Live on; while Live is on, its background is ControlDark.
            Click(form, "button3");

            Assert.Equal(SystemColors.ControlDark, Ui.Run(() => Control<Button>(form, "button3").BackColor));
            Assert.True(Ui.WaitFor(() => Thumbnails(form).Length == 2), "the imported photos did not come");
            // Removing the last five characters strips one digit and ".jpg", so "Snowy1.jpg"
            // becomes "Snowy".
            Assert.Equal(new[] { "Airnef", "Snowy" }, Files(TempImages).Select(n => n.Substring(0, n.Length - 5)).OrderBy(n => n));
            Assert.True(Pictures.Near(TopLeft(Path.Combine(temp, Files(TempImages).First(n => n.StartsWith("Snowy")))), Color.Red));

            // Turning Live off stops both folder timers and both download programs, and the
            // announcer stops listening on 42345.
            Click(form, "button3");
            Assert.False(Ui.Run(() => Ui.Field<System.Windows.Forms.Timer>(form, "snowyfolderTimer").Enabled || Ui.Field<System.Windows.Forms.Timer>(form, "airneffolderTimer").Enabled));
            Assert.Empty(Process.GetProcessesByName("SnowyImageCopy").Concat(Process.GetProcessesByName("airnefcmd")));
            Assert.True(Ui.WaitFor(() => !Support.Listening(42345), 10000), "the announcer was not told to end");
            Close(form);
        }

        [Fact]
        public void TwoNewPhotosInOneTickAreEachImportedUnderTheirOwnName()
        {
            NewRun();
            var form = Open();
            // Two files are placed in each import folder before a single tick of each timer.
            foreach (var (folder, camera) in new[] { (FlashAir, "card"), (AirnefImages, "nikon") })
                foreach (string name in new[] { "1.jpg", "2.jpg" })
                    File.Copy(Picture(name, 64, 48, Color.Red), pf + folder + "/" + camera + name);
            Ui.Run(() =>
            {
                // The tick handlers are called directly instead of waiting for the timers.
                Invoke(form, "snowyfolderTimer_Tick_1", form, EventArgs.Empty);
                Invoke(form, "airneffolderTimer_Tick_1", form, EventArgs.Empty);
            });
            // Every new file gets its own numbered name: Airnef3 and Airnef4, Snowy1 and Snowy2.
            string[] names = { "Airnef3.jpg", "Airnef4.jpg", "Snowy1.jpg", "Snowy2.jpg" };
            Assert.Equal(names, Files(TempImages));
            Assert.True(Ui.WaitFor(() => Thumbnails(form).OrderBy(n => n, StringComparer.Ordinal).SequenceEqual(names)), string.Join(" ", Thumbnails(form)));
            Close(form);
        }

        [Fact]
        public void ThePhonesZipBecomesIPhoneSnapsAndLiveCanBeStartedAgain()
        {
            NewRun();
            PlaceLivePrograms();
            var form = Open();
            Click(form, "button3");
            // The announcer listening on 42345 means Live is up before the phone sends its zip.
            Assert.True(Ui.WaitFor(() => Support.Listening(42345)), "the announcer did not start");
            // A zip of two pictures arrives as iPhoneSnap.jpg and iPhoneSnap1.jpg, in the order
            // they were zipped; the second one is blue.
            Support.SendFromPhone(Support.Zip(Picture("Transfer1.jpg", 320, 240, Color.Red), Picture("Transfer2.jpg", 320, 240, Color.Blue)));
            Assert.True(Ui.WaitFor(() => Thumbnails(form).Length == 2), "the phone's photos did not come");
            Assert.Equal(new[] { "iPhoneSnap.jpg", "iPhoneSnap1.jpg" }, Files(TempImages));
            Assert.True(Pictures.Near(TopLeft(Path.Combine(temp, "iPhoneSnap1.jpg")), Color.Blue));

            // The transfer ended Live with its listener: Live on listens again, Live off ends it.
            Assert.True(Ui.WaitFor(() => !Support.Listening(8181) && !Support.Listening(42345)), "the transfer left the listener running");
            Click(form, "button3");
            // Live can start again after a transfer, and a second click stops both ports once
            // more.
            Assert.True(Ui.WaitFor(() => Support.Listening(8181) && Support.Listening(42345)), "Live did not listen again");
            Click(form, "button3");
            Assert.True(Ui.WaitFor(() => !Support.Listening(8181) && !Support.Listening(42345)), "Live off left the listener running");
            Close(form);
        }

        [Fact]
        public void TheMD1070TimerTogglesTheWhiteBalanceModeOfItsCamera()
        {
            // The device name "UVC Video Device" is the camera this timer acts on.
            NewRun(() => "UVC Video Device");
            var form = Open();
            VideoProcAmpFlags Mode() => Ui.Run(() =>
            {
                ((IAMVideoProcAmp)Ui.Field<IBaseFilter>(form, "capFilter")).Get(VideoProcAmpProperty.WhiteBalance, out int value, out VideoProcAmpFlags flags);
                return flags;
            });
            // White balance starts in Auto, switches to Manual and back within five seconds each
            // time.
            Assert.Equal(VideoProcAmpFlags.Auto, Mode());
            Assert.True(Ui.WaitFor(() => Mode() == VideoProcAmpFlags.Manual, 5000));
            Assert.True(Ui.WaitFor(() => Mode() == VideoProcAmpFlags.Auto, 5000));
            Close(form);
        }

        [Fact]
        public void TheStripCropsDeletesResizesAndShowsTheFolderAgain()
        {
            var form = OpenOnARedCamera();
            Click(form, "button1");
            Click(form, "button1");
            Control[] viewers = Ui.Run(() => Control<FlowLayoutPanel>(form, "flowLayoutPanelMain").Controls.Cast<Control>().ToArray());

            // A double click opens the picture; a drag over its red quarter crops; closing saves the crop.
            Ui.Run(() => Invoke(form, "imageViewer_MouseDoubleClick", viewers[0], new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0)));
            Form dialog = Ui.Dialog("Image Viewer");
            Control full = Ui.Field<Control>(dialog, "imageViewerFull");
            Assert.True(Ui.WaitFor(() => full.GetType().GetProperty("Image").GetValue(full) != null));
            Ui.Run(() =>
            {
                Rectangle area = full.ClientRectangle;
                // Mouse down, move and up at 0.1, 0.3 and 0.4 of the client area; for a
                // 500-pixel-wide area that is x = 50, 150 and 200.
                foreach (var (handler, x, y) in new[] { ("OnMouseDown", 0.1, 0.1), ("OnMouseMove", 0.3, 0.3), ("OnMouseUp", 0.4, 0.4) })
                    Invoke(full, handler, new MouseEventArgs(MouseButtons.Left, 1, (int)(area.Width * x), (int)(area.Height * y), 0));
                dialog.Close();
            });
            using (var cropped = new Bitmap(Path.Combine(temp, "IOC.JPG")))
            {
                // The saved crop is smaller than the 640×480 frame, and its centre is still red.
                Assert.True(cropped.Width < 640 && cropped.Height < 480);
                Assert.True(Pictures.Near(cropped.GetPixel(cropped.Width / 2, cropped.Height / 2), Color.Red));
            }

            // Posted, because the confirmation box is modal and is answered on the next line.
            Ui.Post(() => Invoke(form, "imageViewer_MouseClick", viewers[1], new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            Ui.Answer("Confirm Image Deletion", "Yes");
            Assert.True(Ui.WaitFor(() => !File.Exists(Path.Combine(temp, "IOC1.JPG"))));
            Assert.Equal(new[] { "IOC.JPG" }, Thumbnails(form));

            // The size track bar sets every thumbnail's width, here to 200.
            Ui.Run(() => Control<TrackBar>(form, "trackBarSize").Value = 200);
            Assert.Equal(200, Ui.Run(() => viewers[0].Width));

            File.Copy(Picture("b.jpg", 64, 48, Color.Blue), Path.Combine(temp, "Snowy7.jpg"));
            // buttonBrowseFolder reloads the strip from TempImages, so the file copied in directly
            // appears.
            Click(form, "buttonBrowseFolder");
            Assert.True(Ui.WaitFor(() => Thumbnails(form).SequenceEqual(new[] { "IOC.JPG", "Snowy7.jpg" })));
            Close(form);
        }

        [Fact]
        public void ClosingSavesTheCameraAndSizeAndMarksACleanEnd()
        {
            NewRun(() => "Cam A;Cam B");
            var form = Open();
            Ui.Run(() => Control<ComboBox>(form, "comboBox1").SelectedIndex = 1);
            // DidCrash is set while the screen is open, and a normal close clears it.
            Assert.True(Settings.Default.DidCrash);
            Close(form);
            // Reload rereads the saved values, so the checks below see what the close persisted.
            Settings.Default.Reload();
            Assert.Equal("Cam B", Settings.Default.CameraSelection);
            // 813×721 matches the form size seen for a 640×480 preview earlier in this file.
            Assert.Equal(new Size(813, 721), Settings.Default.Size);
            Assert.False(Settings.Default.DidCrash);
        }

        [Fact]
        public void AStartAfterACrashTurnsVmr9OffAndEmptiesTheImportFolders()
        {
            NewRun();
            // Marks the previous run as not ended cleanly.
            Settings.Default.DidCrash = true;
            File.Copy(Picture("x.jpg", 8, 8, Color.Red), pf + FlashAir + "/old.jpg");
            File.Copy(Path.Combine(dir, "x.jpg"), pf + AirnefImages + "/old.jpg");
            var form = Open();
            // After such a run, the screen starts with VMR9 off and no windowless VMR9 control,
            // and empties both import folders.
            Assert.False(Settings.Default.EnableVMR9);
            Assert.Null(Ui.Field<object>(form, "windowlessCtrlVmr9"));
            Assert.Empty(Files(FlashAir).Concat(Files(AirnefImages)));
            Close(form);
        }

        [Fact]
        public void WithoutACameraTheScreenSaysSoAndClosesCleanly()
        {
            // ";" lists no camera at all.
            NewRun(() => ";");
            var form = Open();
            Assert.Equal("Intraoral Camera not found!", Ui.Run(() => Control<ComboBox>(form, "comboBox1").Text));
            // With no camera, snapshots are disabled, and closing still clears DidCrash.
            Assert.False(Ui.Run(() => Control<Button>(form, "button1").Enabled));
            Close(form);
            Assert.False(Settings.Default.DidCrash);
        }
    }

    /// <summary>Answers a message box of another program on this X display, as a user's Return key.</summary>
    static class X11
    {
        [DllImport("libX11")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11")] static extern int XGetWindowAttributes(IntPtr display, IntPtr window, IntPtr attributes);
        [DllImport("libX11")] static extern int XFree(IntPtr data);
        [DllImport("libX11")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref KeyEvent e);

        /// <summary>
        /// Fields follow XKeyEvent's order, with pointer-sized types where X uses long or XID. The
        /// fixed size makes XSendEvent read a whole event buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        struct KeyEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display, window, root, subwindow, time;
            public int x, y, x_root, y_root;
            public uint state, keycode;
            public int same_screen;
        }

        /// <summary>The shown (viewable) top-level windows of the display.</summary>
        public static List<IntPtr> Shown()
        {
            // A null name opens the display from the DISPLAY environment variable.
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // Buffer for XGetWindowAttributes; map_state is read from it at the offset given
            // below.
            IntPtr attributes = Marshal.AllocHGlobal(256);
            var shown = new List<IntPtr>();
            try
            {
                // Only the root's direct children are listed, which are the top-level windows.
                XQueryTree(display, XDefaultRootWindow(display), out _, out _, out IntPtr children, out int count);
                for (int i = 0; i < count; i++)
                {
                    // children is an array of window ids, each pointer-sized.
                    IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                    // map_state of XWindowAttributes: 2 = IsViewable.
                    if (XGetWindowAttributes(display, window, attributes) != 0 && Marshal.ReadInt32(attributes, 92) == 2)
                        shown.Add(window);
                }
                // The array from XQueryTree belongs to the caller and is freed only when one came
                // back.
                if (children != IntPtr.Zero) XFree(children);
                return shown;
            }
            finally
            {
                // The buffer is freed and the display closed even when a call throws.
                Marshal.FreeHGlobal(attributes);
                XCloseDisplay(display);
            }
        }

        /// <summary>Waits for a window shown after those given while the process runs, then presses Return on it.</summary>
        public static bool PressReturnOnNewWindow(Process process, List<IntPtr> before, int milliseconds)
        {
            // Polls every 500 ms until the time runs out or the process exits; either of those
            // returns false.
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < milliseconds && !process.HasExited; Thread.Sleep(500))
            {
                // New windows are the shown ones not in the list taken before the process started.
                var shown = Shown().Except(before).ToList();
                if (shown.Count == 0) continue;
                // The pause gives the box time to be ready before any keys are sent.
                Thread.Sleep(1000);
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                foreach (IntPtr window in shown)
                    foreach (int type in new[] { 2, 3 }) // KeyPress, KeyRelease
                    {
                        var e = new KeyEvent
                        {
                            type = type, send_event = 1, display = display, window = window, root = XDefaultRootWindow(display),
                            keycode = XKeysymToKeycode(display, (IntPtr)0xff0d), same_screen = 1,
                        };
                        // The event mask matches the type, 1 for key press and 2 for key release.
                        // Events sent this way carry send_event set.
                        XSendEvent(display, window, true, (IntPtr)(type == 2 ? 1 : 2), ref e);
                    }
                // Closing the display flushes the queued events to the server before returning.
                XCloseDisplay(display);
                // Returns true once keys have gone to the first batch of new windows; whether the
                // box took them is left to the caller's wait for exit.
                return true;
            }
            return false;
        }
    }
}
