/*
 * Runs the camera plug-in end to end inside a host window on a UI thread, then checks what ends up
 * in the host's store and patient folder. Each test opens the capture window through the toolbar
 * button or an import button. It then takes snapshots or plants photos in the app-data folder and
 * closes the window, which is when filing happens. The constructor resets the process-wide state
 * first: environment variables, the device list, the plug-in's persisted settings, the host store
 * and the ini file. Open and Close are paired through the done flag: Open posts the launch call,
 * and Close waits for it to return.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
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
using MineMex;
using OpenDental;
using OpenDentBusiness;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 008 MineMex as the host joins it: the plug-in gets its Host and the toolbar button's
    /// LaunchToolbarButton(patNum) on the UI thread, the capture window opens on the DirectShow
    /// stand-in's camera, and what it files lands in the host stand-in's store and patient folder.
    /// </summary>
    public class MineMexTests : IDisposable
    {
        /// <summary>
        /// Reaches the store's private static field Current, which Host writes and Stored reads.
        /// </summary>
        static readonly BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Support.NewFolder();
        readonly string appData;
        /// <summary>
        /// Saved before the constructor overwrites it, so Dispose can put back the device list that
        /// other tests see.
        /// </summary>
        readonly string previousDevices = Environment.GetEnvironmentVariable("STANDIN_VIDEO_DEVICES");
        /// <summary>
        /// Built on the UI thread because WinForms controls belong to the thread that creates them.
        /// </summary>
        readonly Plugin plugin = new Plugin { Host = Ui.Run(() => new FormOpenDental()) };
        /// <summary>
        /// Catches what the host prints during the launch call; Close returns its text so tests can
        /// look for the refresh message.
        /// </summary>
        readonly StringWriter hostOutput = new StringWriter();
        FormImageFloatP form;
        /// <summary>
        /// Volatile because the posted launch action sets it on the UI thread while the test thread
        /// polls it.
        /// </summary>
        volatile bool done;

        public MineMexTests()
        {
            // The host's app-data folder of this test alone (the other window tests leave theirs set).
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            // Read only after XDG_DATA_HOME is set, so the path falls inside this test's folder;
            // every photo check looks here.
            appData = Application.LocalUserAppDataPath;
            // The camera is named as the MD1070 lamp camera and shows a picture made for the test.
            Devices("UVC Video Device=" + Pictures.Make(Path.Combine(dir, "camera.png"), 640, 480, Color.Red));
            // The ini written by Ini lands below this program-files root.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(dir, "pf"));
            // PatientFolder builds its paths under this images root.
            Environment.SetEnvironmentVariable("OPENDENTAL_IMAGES", Path.Combine(dir, "img"));
            Directory.CreateDirectory(appData);
            // Any leftover jpg would be filed as if it were taken in the window, so the folder
            // starts empty.
            foreach (string file in Directory.GetFiles(appData, "*.jpg")) File.Delete(file);
            // The settings class is reached by reflection. Default is one shared instance, so
            // values written here last for the whole process until the next constructor resets
            // them.
            var settings = (ApplicationSettingsBase)typeof(Plugin).Assembly.GetType("MineMex.Properties.Settings").GetProperty("Default").GetValue(null);
            // Every flag a test may switch on is cleared here, so one test's choice does not carry
            // into the next.
            foreach (string name in new[] { "CustomDescriptions", "EnableStillPin", "EnableStillPinTrigger", "EnableStillPinExternalTrigger", "EnableOneClickCapture", "DidCrash" })
                settings[name] = false;
            // The windowless renderer is on by default; FirstFrame depends on it, and two tests
            // turn it off.
            settings["EnableVMR9"] = true;
            settings["CameraSelection"] = "";
            Settings = settings;
            // Starts from an empty store; tests that need categories or mounts call Host again
            // with their own lists.
            Host(new Store());
            // Default ini: mount mode off and no category key.
            Ini("[OPENDENTAL]\r\nMount=Disabled\r\n");
        }

        /// <summary>
        /// Held so tests can set flags before Open and read them back after clicking options.
        /// </summary>
        ApplicationSettingsBase Settings { get; }

        public void Dispose()
        {
            // A window the test left open is closed here, which also waits for filing to finish
            // before the next test.
            if (form != null && Ui.Run(() => Application.OpenForms.Cast<Form>().Contains(form))) Close();
            if (form != null) Ui.Release(form);
            // Puts back the saved value; a null saved value removes the variable again.
            Devices(previousDevices);
        }

        /// <summary>
        /// Each entry reads name=picture, as in the constructor's camera entry.
        /// </summary>
        static void Devices(string setting) => Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", setting);

        /// <summary>The host's tables, as its start loads them.</summary>
        static void Host(Store store)
        {
            // Sets the static store the plug-in's calls read, then refreshes the definitions cache
            // so category lookups follow the new lists.
            typeof(Store).GetField("Current", Hidden).SetValue(null, store);
            Cache.Refresh(InvalidType.Defs);
        }

        /// <summary>
        /// Returns the same store object the plug-in wrote into, so tests can check its lists after
        /// Close.
        /// </summary>
        static Store Stored => (Store)typeof(Store).GetField("Current", Hidden).GetValue(null);

        /// <summary>
        /// Support.Put resolves the backslashed relative path under the test folder.
        /// </summary>
        void Ini(string text) => Support.Put(dir, @"pf\LANRAREL Snapshot\Settings.ini", text);

        /// <summary>
        /// Plants a red 320x240 picture in app data as if it had been taken already, so filing
        /// tests need no snapshot.
        /// </summary>
        string Photo(string name) => Pictures.Make(Path.Combine(appData, name), 320, 240, Color.Red);

        /// <summary>
        /// The toolbar button (the licence box answered), or another import button of the plug-in
        /// given the patient: the capture window open on its camera.
        /// </summary>
        FormImageFloatP Open(long patNum, Action<Patient> importButton = null)
        {
            // Cleared before posting so Close cannot see the previous launch's completion.
            done = false;
            // Posted rather than run because the launch call does not return while the window is
            // open, and the test thread has to stay free to drive the window.
            Ui.Post(() =>
            {
                // The console swap lasts only for the launch call. The finally restores it and
                // sets done even if the call throws, so Close's wait still ends.
                TextWriter console = Console.Out;
                Console.SetOut(hostOutput);
                try { if (importButton == null) plugin.LaunchToolbarButton(patNum); else importButton(Patients.GetPat(patNum)); }
                finally { Console.SetOut(console); done = true; }
            });
            // Only the toolbar path raises the licence box; the import buttons go straight to the
            // window.
            if (importButton == null) Ui.Answer("Syncfusion License", "OK");
            // Stores the first visible capture window in the form field, which the rest of the
            // test and Dispose use.
            Assert.True(Ui.WaitFor(() => (form = Application.OpenForms.OfType<FormImageFloatP>().FirstOrDefault(f => f.Visible)) != null));
            // A running graph means capture has started.
            Assert.True(Ui.WaitFor(() => State(form) == FilterState.Running));
            FirstFrame(form);
            // Extra settling time after the first frame, before the test drives the window.
            Thread.Sleep(500);
            return form;
        }

        /// <summary>Waits for the first frame of a new graph: the renderer has no picture to give before it.</summary>
        static void FirstFrame(FormImageFloatP form)
        {
            // Null when the window uses the older renderer; then there is nothing to wait for and
            // the check passes at once.
            var renderer = Ui.Field<IVMRWindowlessControl9>(form, "windowlessCtrlVmr9");
            Assert.True(Ui.WaitFor(() =>
            {
                if (renderer == null) return true;
                // GetCurrentImage returns zero once a frame has been drawn. The buffer is freed on
                // every try; freeing a zero pointer does nothing.
                bool shown = renderer.GetCurrentImage(out IntPtr dib) == 0;
                Marshal.FreeCoTaskMem(dib);
                return shown;
            }));
        }

        /// <summary>Closes the window; the plug-in then files the photos. Returns what the host printed.</summary>
        string Close(Action answerDialogs = null)
        {
            // Closing starts filing on the UI thread. Any dialogs that filing raises have to be
            // answered before done turns true, so answerDialogs runs between the close and the
            // wait.
            Ui.Run(() => form.Close());
            answerDialogs?.Invoke();
            Assert.True(Ui.WaitFor(() => done));
            // The writer is never cleared, so this holds everything printed since construction.
            return hostOutput.ToString();
        }

        static FilterState State(FormImageFloatP form)
        {
            var graph = Ui.Field<IGraphBuilder>(form, "graphBuilder");
            // Stopped is the answer when no graph exists.
            FilterState state = FilterState.Stopped;
            // A timeout of zero makes GetState return at once; state is written inside the
            // UI-thread call.
            if (graph != null) Ui.Run(() => ((IMediaControl)graph).GetState(0, out state));
            return state;
        }

        /// <summary>
        /// Pressing C goes through the form's key handler. Each snapshot adds a thumbnail to
        /// flowLayoutPanelMain and a jpg to app data.
        /// </summary>
        static void Snap(FormImageFloatP form) => Ui.Call(form, "ProcessCmdKey", new Message(), Keys.C);

        string[] Photos(string pattern = "*.jpg") => Directory.GetFiles(appData, pattern);

        /// <summary>
        /// For example, patient 5 gives dir/img/P/Patient5.
        /// </summary>
        string PatientFolder(long patNum) => Path.Combine(dir, "img", "P", "Patient" + patNum);

        /// <summary>
        /// Searches the top-level controls and their direct children only; First throws if nothing
        /// matches.
        /// </summary>
        static T Control<T>(Form owner, Func<T, bool> which = null) where T : Control =>
            Ui.Run(() => owner.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<T>().First(which ?? (c => true)));

        /// <summary>
        /// Raises the click handlers directly, with no real mouse input.
        /// </summary>
        static void Click(Control control) => Ui.Call(control, "OnClick", EventArgs.Empty);

        /// <summary>A property of the thumbnail viewers (the shared ImageViewer, linked into several parts).</summary>
        static object Property(Control control, string name) => Ui.Run(() => control.GetType().GetProperty(name).GetValue(control));

        static void Mouse(Control control, string handler, MouseButtons button, int x, int y) =>
            Ui.Call(control, handler, new MouseEventArgs(button, 1, x, y, 0));

        [Fact]
        public void ToolbarButton_MountDisabled_FilesThePhotosTakenInTheWindow()
        {
            // Intraoral is not in the empty store, so filing creates that one category.
            Ini("[OPENDENTAL]\r\nMount=Disabled\r\nCategory=Intraoral\r\n");
            Open(5);
            Snap(form);
            Snap(form);
            Assert.Equal(2, Ui.Run(() => Ui.Field<FlowLayoutPanel>(form, "flowLayoutPanelMain").Controls.Count));

            Assert.Contains("Current module refreshed", Close());
            Def category = Assert.Single(Stored.ListDefs);
            Assert.Equal("Intraoral", category.ItemName);
            // Two snapshots are named IOC_Image.jpg and then IOC_Image1.jpg, and are filed in that
            // order.
            Assert.Equal(new[] { "IOC_Image.jpg", "IOC_Image1.jpg" }, Stored.ListDocuments.Select(d => d.FileName));
            Assert.All(Stored.ListDocuments, d => Assert.True(d.PatNum == 5 && d.DocCategory == category.DefNum && d.Description == "Intraoral Camera"));
            using (var filed = new Bitmap(Path.Combine(PatientFolder(5), "IOC_Image.jpg")))
                Assert.True(Pictures.Near(filed.GetPixel(20, 20), Color.Red), "the photo is upright");
            // Every filed photo is moved out of app data.
            Assert.Empty(Photos());
        }

        [Fact]
        public void ToolbarButton_MountEnabled_PutsAPhotoIntoEachItemOfTheNamedMount()
        {
            // Mount 4 has two items, and the Photos definition is the only image category.
            Host(new Store
            {
                ListDefs = { new Def { DefNum = 1, Category = DefCat.ImageCats, ItemName = "Photos", ItemValue = "" } },
                ListMountDefs = { new MountDef { MountDefNum = 4, Description = "FMX" } },
                ListMountItemDefs = { new MountItemDef { MountDefNum = 4, ItemOrder = 1 }, new MountItemDef { MountDefNum = 4, ItemOrder = 2 } },
            });
            // MountName fmx still finds the mount described as FMX, and the empty Category makes
            // filing use the Photos definition (DefNum 1).
            Ini("[OPENDENTAL]\r\nMount=Enabled\r\nMountName=fmx\r\nCategory=\r\n");
            Open(6);
            Snap(form);
            Snap(form);
            // The third snapshot has no mount item left, so IOC_Image2.jpg stays in app data.
            Snap(form);

            Assert.Contains("Current module refreshed", Close());
            Mount mount = Assert.Single(Stored.ListMounts);
            Assert.Equal(6, mount.PatNum);
            Assert.Equal(1, mount.DocCategory);
            Assert.Equal(Stored.ListMountItems.Select(i => i.MountItemNum), Stored.ListDocuments.Select(d => d.MountItemNum));
            Assert.All(Stored.ListDocuments, d => Assert.Equal(1, d.DocCategory));
            Assert.Equal(new[] { "IOC_Image2.jpg" }, Photos().Select(Path.GetFileName));
        }

        [Fact]
        public void ToolbarButton_CustomDescriptions_StoresTheDescriptionTypedForEachPhoto()
        {
            // With custom descriptions on, closing asks for a description of each photo before
            // filing.
            Settings["CustomDescriptions"] = true;
            Open(7);
            Snap(form);

            Close(() =>
            {
                Form dialog = Ui.Dialog("Description of IOC_Image.jpg");
                Ui.Run(() => Control<TextBox>(dialog).Text = "Tooth: 3, 14");
                Ui.Answer("Description of", "OK");
            });
            Document document = Assert.Single(Stored.ListDocuments);
            Assert.Equal("Tooth: 3, 14", document.Description);
            // The typed text is stored whole as the description, and the part after "Tooth:"
            // becomes the tooth numbers.
            Assert.Equal("3, 14", document.ToothNumbers);
        }

        [Fact]
        public void Window_LivePreviewPausesAndComesBackFromThePropertyPages()
        {
            Open(8);
            Assert.Equal("UVC Video Device", Ui.Run(() => Ui.Field<ComboBox>(form, "comboBox1").Text));
            // button2 switches between paused and running on each click.
            Ui.Call(form, "button2_Click", null, EventArgs.Empty);
            Assert.Equal(FilterState.Paused, State(form));
            Ui.Call(form, "button2_Click", null, EventArgs.Empty);
            Assert.Equal(FilterState.Running, State(form));

            var graph = Ui.Field<IGraphBuilder>(form, "graphBuilder");
            // After the property pages the graph is rebuilt, so FirstFrame has to wait again
            // before a snapshot can work.
            Ui.Call(form, "panel1_Click", null, EventArgs.Empty);
            Assert.NotSame(graph, Ui.Field<IGraphBuilder>(form, "graphBuilder"));
            Assert.Equal(FilterState.Running, State(form));
            FirstFrame(form);
            Snap(form);
            Assert.Single(Photos("IOC_Image*.jpg"));
        }

        [Fact]
        public void Window_StillPinWithTriggerAndOneClickSavesUprightStills()
        {
            // With the still pin, trigger and one-click capture on, stills keep arriving without
            // any snapshot; at least two are awaited.
            Settings["EnableStillPin"] = Settings["EnableStillPinTrigger"] = Settings["EnableOneClickCapture"] = true;
            Open(9);
            Assert.True(Ui.WaitFor(() => Photos("IOC_Image*.jpg").Length >= 2));
            Settings["EnableStillPin"] = false;
            // Read into memory first, because a Bitmap built from a path keeps the file locked
            // while the window may still be writing stills.
            using (var still = new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(appData, "IOC_Image.jpg")))))
                Assert.True(Pictures.Near(still.GetPixel(20, 20), Color.Red), "the still is upright");
        }

        [Fact]
        public void Window_ASnapshotThroughTheCapturePinLeavesTheStillPinTriggering()
        {
            Settings["EnableStillPin"] = Settings["EnableStillPinTrigger"] = Settings["EnableOneClickCapture"] = true;
            // With the old renderer a snapshot comes through the capture pin.
            Settings["EnableVMR9"] = false;
            Open(21);
            Snap(form);
            int taken = Photos().Length;
            // After the snapshot, at least three more stills must arrive.
            Assert.True(Ui.WaitFor(() => Photos().Length >= taken + 3), "stills keep coming after the snapshot");
            Settings["EnableStillPin"] = false;
        }

        [Fact]
        public void Window_SizeSliderMovesBeforeAnyPhoto()
        {
            Open(22);
            // The slider is moved before any thumbnail exists; the thumbnail made afterwards still
            // takes the new width.
            Ui.Run(() => Ui.Field<TrackBar>(form, "trackBarSize").Value = 150);
            Snap(form);
            Assert.Equal(150, Ui.Run(() => Ui.Field<FlowLayoutPanel>(form, "flowLayoutPanelMain").Controls[0].Width));
        }

        [Fact]
        public void Window_OptionsAreSavedAndTheRendererSwitches()
        {
            Open(10);
            CheckBox stillPin = Ui.Field<CheckBox>(form, "checkBox1"), trigger = Ui.Field<CheckBox>(form, "checkBox2"),
                external = Ui.Field<CheckBox>(form, "checkBox3"), vmr9 = Ui.Field<CheckBox>(form, "checkBox5");
            string ini = Path.Combine(dir, @"pf\LANRAREL Snapshot\Settings.ini");
            // Each option click updates both the settings and the matching line of the ini.
            Click(stillPin);
            Assert.True((bool)Settings["EnableStillPin"]);
            Assert.Contains("StillPin=Enabled", File.ReadAllText(ini));
            Click(stillPin);
            Assert.False((bool)Settings["EnableStillPin"]);
            Assert.Contains("StillPin=Disabled", File.ReadAllText(ini));

            // Trigger and external trigger exclude each other.
            Click(trigger);
            // Clicking external while trigger is on leaves external unchecked.
            Click(external);
            Assert.True((bool)Settings["EnableStillPinTrigger"] && !(bool)Settings["EnableStillPinExternalTrigger"]);
            Assert.False(Ui.Run(() => external.Checked));

            // Without VMR9 the old renderer shows the video and a snapshot comes from the second grabber.
            Click(vmr9);
            Assert.False((bool)Settings["EnableVMR9"]);
            // Switching renderers swaps which renderer field is set.
            Assert.Null(Ui.Field<IVMRWindowlessControl9>(form, "windowlessCtrlVmr9"));
            Assert.NotNull(Ui.Field<IVideoWindow>(form, "videoWindow"));
            Snap(form);
            using (var photo = new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(appData, "IOC_Image.jpg")))))
                Assert.True(Pictures.Near(photo.GetPixel(20, 20), Color.Red), "the photo is upright");
        }

        [Fact]
        public void Window_ImportedFilesAreFiledUnderTheCategoryChosenInTheDialog()
        {
            // A yellow 200x100 picture to import through the file dialog.
            string scan = Pictures.Make(Path.Combine(dir, "scan.png"), 200, 100, Color.Yellow);
            Open(11);
            // Posted because the file dialog is modal; it is then answered from the test thread by
            // typing into its editable file-name box.
            Ui.Post(() => Ui.Call(form, "buttonBrowseFolder_Click", null, EventArgs.Empty));
            Form open = Ui.Dialog("Open");
            Ui.Run(() => Control<ComboBox>(open, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = scan);
            Ui.Answer("Open", "Open");
            // The imported file is copied into app data as ImportedImage1.jpg.
            Assert.True(Ui.WaitFor(() => Photos("ImportedImage1.jpg").Length == 1));

            Ui.Post(() => Ui.Call(form, "buttonCategory_Click", null, EventArgs.Empty));
            Form category = Ui.Dialog("Image Category");
            // Scans is not in the store, so a new category is created and the document is filed
            // under it.
            Ui.Run(() => Control<TextBox>(category).Text = "Scans");
            Ui.Answer("Image Category", "OK");

            Close();
            Document document = Assert.Single(Stored.ListDocuments);
            Assert.Equal(("ImportedImage1.jpg", "Imported Photo"), (document.FileName, document.Description));
            Assert.Equal("Scans", Stored.ListDefs.Single(d => d.DefNum == document.DocCategory).ItemName);
        }

        [Fact]
        public void Window_ThumbnailsSelectShowCropResizeAndDelete()
        {
            Open(12);
            Snap(form);
            Snap(form);
            var strip = Ui.Field<FlowLayoutPanel>(form, "flowLayoutPanelMain");
            var viewers = Ui.Run(() => strip.Controls.Cast<Control>().ToList());
            // A left click makes the thumbnail active.
            Ui.Call(form, "imageViewer_MouseClick", viewers[0], new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Assert.True((bool)Property(viewers[0], "IsActive"));

            // A double click shows the photo; a drag over its red quarter crops it when the viewer closes.
            Ui.Call(form, "imageViewer_MouseDoubleClick", viewers[0], new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            var imageDialog = Ui.Field<Form>(form, "m_ImageDialog");
            var full = Ui.Field<Control>(imageDialog, "imageViewerFull");
            Assert.True(Ui.WaitFor(() => imageDialog.Visible && Property(full, "Image") != null));
            // The drag runs from 10% to 40% of the full viewer's width and height.
            int width = Ui.Run(() => full.Width), height = Ui.Run(() => full.Height);
            Mouse(full, "OnMouseDown", MouseButtons.Left, width / 10, height / 10);
            Mouse(full, "OnMouseMove", MouseButtons.Left, width * 4 / 10, height * 4 / 10);
            Mouse(full, "OnMouseUp", MouseButtons.Left, width * 4 / 10, height * 4 / 10);
            Ui.Run(() => imageDialog.Close());
            using (var cropped = new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(appData, "IOC_Image.jpg")))))
                Assert.True(cropped.Width < 320 && Pictures.Near(cropped.GetPixel(cropped.Width - 5, cropped.Height - 5), Color.Red), "cropped to the red quarter");

            // Moving the slider resizes thumbnails that already exist.
            Ui.Run(() => Ui.Field<TrackBar>(form, "trackBarSize").Value = 200);
            Assert.Equal(200, Ui.Run(() => viewers[1].Width));

            // A right click asks for confirmation, so the call is posted. Answering Yes removes
            // the second thumbnail and its file IOC_Image1.jpg.
            Ui.Post(() => Ui.Call(form, "imageViewer_MouseClick", viewers[1], new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            Ui.Answer("Confirm Image Deletion", "Yes");
            Assert.True(Ui.WaitFor(() => strip.Controls.Count == 1));
            Assert.Equal(new[] { "IOC_Image.jpg" }, Photos().Select(Path.GetFileName));
        }

        [Fact]
        public void Window_LiveToggleImportsFromAirnefFlashAirAndThePhone()
        {
            // Helper programs are copied from a build folder next to the tests.
            string root = Path.GetFullPath(Path.Combine(Support.Bin, "../../../stubs"));
            foreach (var (program, place) in new[] { ("BroadcastMulticastDNS/bin/Debug/BroadcastMulticastDNS.exe", ""), ("airnefcmd/bin/Debug/airnefcmd.exe", @"Files\airnef\"), ("SnowyImageCopy/bin/Debug/SnowyImageCopy.exe", @"Files\SnowyImageCopy\") })
            {
                // Mono looks for the program at the slashed path, then runs it by the name as given.
                string name = @"pf\LANRAREL Snapshot\" + place + Path.GetFileName(program);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name.Replace('\\', '/'))));
                File.Copy(Path.Combine(root, program), Path.Combine(dir, name.Replace('\\', '/')));
                File.Copy(Path.Combine(root, program), Path.Combine(dir, name));
                // Both copies are made executable.
                Process.Start("chmod", "+x \"" + Path.Combine(dir, name.Replace('\\', '/')) + "\" \"" + Path.Combine(dir, name) + "\"").WaitForExit();
            }
            // The images folder for the first program.
            Directory.CreateDirectory(Path.Combine(dir, @"pf\LANRAREL Snapshot\Files\airnef\Images"));
            string flashAir = Directory.CreateDirectory(Path.Combine(dir, @"pf\LANRAREL Snapshot\Files\SnowyImageCopy\FlashAirImages")).FullName;
            // Folders holding one picture each, passed through environment variables that the
            // child processes inherit; the output variable points at the images folder created
            // above.
            Environment.SetEnvironmentVariable("STANDIN_AIRNEF_FOLDER", Path.GetDirectoryName(Pictures.Make(Path.Combine(dir, "airnef", "dsc_0001.jpg"), 300, 200, Color.Orange)));
            Environment.SetEnvironmentVariable("STANDIN_SNOWY_FOLDER", Path.GetDirectoryName(Pictures.Make(Path.Combine(dir, "card", "card_0001.jpg"), 300, 200, Color.Purple)));
            Environment.SetEnvironmentVariable("STANDIN_SNOWY_OUTPUT", flashAir);
            // The ini's second section gives a loopback address.
            Ini("[OPENDENTAL]\r\nMount=Disabled\r\n[AIRNEF]\r\nIpAddress=127.0.0.1\r\n");
            Open(13);
            var live = Ui.Field<NewButton>(form, "button3");
            // Turning live mode on starts the copied programs; one picture from each should appear
            // under its own prefix.
            Ui.Run(() => live.PerformClick());
            Assert.True(Ui.WaitFor(() => Photos("Airnef*.jpg").Length == 1 && Photos("Snowy*.jpg").Length == 1));

            // A zip holding one jpg is sent base64-encoded over a loopback websocket; the window
            // files it as iPhoneSnap.jpg.
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var entry = archive.CreateEntry("Transfer1.jpg").Open())
                File.OpenRead(Pictures.Make(Path.Combine(dir, "phone.jpg"), 200, 300, Color.Teal)).CopyTo(entry);
            using (var phone = new WebSocketSharp.WebSocket("ws://127.0.0.1:8181/"))
            {
                phone.Connect();
                phone.Send(Convert.ToBase64String(zip.ToArray()));
                Assert.True(Ui.WaitFor(() => Photos("iPhoneSnap.jpg").Length == 1));
            }
            // A second click turns live mode off, and both child programs must exit.
            Ui.Run(() => live.PerformClick());
            Assert.True(Ui.WaitFor(() => Process.GetProcessesByName("airnefcmd").Length + Process.GetProcessesByName("SnowyImageCopy").Length == 0));

            Close();
            // Fixes the filing order and the description given for each prefix.
            Assert.Equal(new[] { "iPhoneSnap.jpg iPhone Camera", "Snowy1.jpg Digital Camera", "Airnef2.jpg Digital Camera" },
                Stored.ListDocuments.Select(d => d.FileName + " " + d.Description));
        }

        [Fact]
        public void Window_MD1070TimerTogglesTheLampOfItsCamera()
        {
            Open(14);
            // The capture filter's video-proc-amp interface; the flags it reports for white
            // balance must change within three seconds.
            var lamp = (IAMVideoProcAmp)Ui.Field<IBaseFilter>(form, "capFilter");
            VideoProcAmpFlags Flags() { VideoProcAmpFlags flags = 0; Ui.Run(() => lamp.Get(VideoProcAmpProperty.WhiteBalance, out _, out flags)); return flags; }
            VideoProcAmpFlags first = Flags();
            Assert.True(Ui.WaitFor(() => Flags() != first, 3000));
        }

        [Fact]
        public void Hooks_AnswerFalseAndAnExceptionIsShown()
        {
            // Both hooks answer false for the import hook name.
            Assert.False(plugin.HookMethod(new ContrImages(), "ContrImages.ToolBarImport_Click_Start", Patients.GetPat(1)));
            Assert.False(plugin.HookAddCode(new ContrImages(), "ContrImages.ToolBarImport_Click_Start", Patients.GetPat(1)));
            // Posted because the exception appears in a modal message box whose text field holds
            // the message.
            Ui.Post(() => plugin.HookException(new InvalidOperationException("camera gone")));
            Assert.Contains("camera gone", Ui.Field<string>(Ui.Dialog(""), "msgbox_text"));
            Ui.Answer("", "OK");
        }

        [Theory]
        [InlineData("", "Photos", false)]
        [InlineData("photos", "Photos", false)]
        [InlineData("Caries", "Caries", true)]
        public void Filing_UsesTheNamedCategoryOrCreatesIt(string key, string filedUnder, bool created)
        {
            // One existing image category, Photos, with order 0.
            Host(new Store { ListDefs = { new Def { DefNum = 3, Category = DefCat.ImageCats, ItemName = "Photos", ItemOrder = 0 } } });
            // An empty key falls back to Photos and "photos" matches it; an unknown name creates a
            // category with ItemValue XE and the next order, here 0 + 1 = 1.
            Ini("[OPENDENTAL]\r\nMount=Disabled\r\nCategory=" + key + "\r\n");
            Photo("IOC_Image.jpg");
            Open(15);
            Close();
            Def def = Stored.ListDefs.Single(d => d.DefNum == Assert.Single(Stored.ListDocuments).DocCategory);
            Assert.Equal(filedUnder, def.ItemName);
            Assert.Equal(created ? 2 : 1, Stored.ListDefs.Count);
            if (created) Assert.Equal(("XE", 1), (def.ItemValue, def.ItemOrder));
        }

        [Theory]
        [InlineData("Mount=Enabled\r\nMountName=Panorama", false)]
        [InlineData("MountName=FMX", true)]
        [InlineData("Mount=Enabled\r\nMountName=", false)]
        public void Filing_WithoutAMatchingMountOrMountModeKeepsThePhotos(string keys, bool refreshed)
        {
            // Only mount FMX exists. A missing mount, a missing Mount key or an empty mount name
            // files nothing and leaves the photo in place; only the case without a Mount key still
            // prints the refresh.
            Host(new Store { ListMountDefs = { new MountDef { MountDefNum = 1, Description = "FMX" } } });
            Ini("[OPENDENTAL]\r\n" + keys + "\r\n");
            Photo("IOC_Image.jpg");
            Open(16);
            Assert.Equal(refreshed, Close().Contains("Current module refreshed"));
            Assert.Empty(Stored.ListDocuments);
            Assert.Single(Photos());
        }

        [Fact]
        public void Filing_EveryGroupOfPhotosKeepsItsDescription()
        {
            // Each file-name prefix gets its own description; the last two prefixes share one.
            foreach (string name in new[] { "IOC_Image.jpg", "ImportedImage1.jpg", "IMG_0001.JPG", "iPhoneSnap.jpg", "Snowy1.jpg", "Airnef2.jpg" })
                Photo(name);
            Open(17);
            Close();
            Assert.Equal(new[] { "Intraoral Camera", "Imported Photo", "Canon Digital Camera", "iPhone Camera", "Digital Camera", "Digital Camera" },
                Stored.ListDocuments.Select(d => d.Description));
            // "*.*" also catches the upper-case JPG, so every planted file must have been moved.
            Assert.Empty(Photos("*.*"));
        }

        static void ImportButton(bool single, Patient patient)
        {
            // single picks the single-import entry with a FormImageFloat; otherwise the
            // multi-import entry gets a ControlImages.
            if (single) FormImageFloatP.ToolBarImportSingle_Click_Start(new FormImageFloat(), patient);
            else FormImageFloatP.ToolBarImport_Click(new ControlImages(), patient);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ImportButtons_AMountTakesOnePhotoPerItemAndTheRestStay(bool single)
        {
            Host(new Store
            {
                ListMountDefs = { new MountDef { MountDefNum = 4, Description = "Pair" } },
                ListMountItemDefs = { new MountItemDef { MountDefNum = 4, ItemOrder = 1 }, new MountItemDef { MountDefNum = 4, ItemOrder = 2 } },
            });
            // The import buttons read the ini in the IOC Snapshot folder, so it is written here
            // rather than through Ini.
            Support.Put(dir, @"pf\IOC Snapshot\Settings.ini", "[OPENDENTAL]\r\nMount=Enabled\r\nMountName=Pair\r\nCategory=\r\n");
            foreach (string name in new[] { "IOC_Image.jpg", "IOC_Image1.jpg", "ImportedImage1.jpg" })
                Photo(name);
            // Two mount items and three photos: two are filed into the mount and one stays in app
            // data.
            Open(19, patient => ImportButton(single, patient));
            Close();
            Assert.Equal(Stored.ListMountItems.Select(i => i.MountItemNum), Stored.ListDocuments.Select(d => d.MountItemNum));
            Assert.Single(Photos());
        }

        [Theory]
        [InlineData("Mount=Enabled\r\nMountName=One")]
        [InlineData("Mount=Disabled")]
        public void ImportButton_APhotoThatCannotBeFiledKeepsOnlyItself(string keys)
        {
            Host(new Store
            {
                ListMountDefs = { new MountDef { MountDefNum = 2, Description = "One" } },
                ListMountItemDefs = { new MountItemDef { MountDefNum = 2, ItemOrder = 1 } },
            });
            Support.Put(dir, @"pf\IOC Snapshot\Settings.ini", "[OPENDENTAL]\r\n" + keys + "\r\n");
            // Custom descriptions are on, so each photo raises a description dialog while filing.
            Settings["CustomDescriptions"] = true;
            Photo("IOC_Image.jpg");
            Photo("ImportedImage1.jpg");
            Open(20, patient => ImportButton(false, patient));
            Ui.Run(() => form.Close());
            Ui.LoseFirstWhileDescribed(appData, "IOC_Image.jpg", "ImportedImage1.jpg");
            Assert.True(Ui.WaitFor(() => done));
            // Only the imported photo is filed, and app data ends up empty: the photo that could
            // not be filed does not hold back the other.
            Assert.Equal("ImportedImage1.jpg", Assert.Single(Stored.ListDocuments).FileName);
            Assert.Empty(Photos());
        }

        [Fact]
        public void Filing_NothingToFileSkipsTheRefresh()
        {
            Open(18);
            // With nothing to file, the host is not told to refresh.
            Assert.DoesNotContain("Current module refreshed", Close());
            Assert.Empty(Stored.ListDocuments);
        }
    }
}
