/*
 * Drives the plugin from start to finish. Each test writes Settings.ini lines and opens the
 * capture window through LaunchToolbarButton or the import hook for one patient number. It then
 * works the window's buttons and private fields by name, closes the window, and checks the
 * Documents, Mounts and image categories left in the Store. It also checks that the captures
 * folder has been emptied. Environment variables, the static Store, the captures folder and the
 * user settings all outlive a single test, so the constructor resets each of them. Results are
 * read only after the host call has returned, because filing happens as the window closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using DirectShowLib.StandIn;
using OpenDental;
using OpenDentBusiness;
using SymeRex;
using Xunit;
using Settings = SymeRex.Properties.Settings;

namespace Tests
{
    /// <summary>
    /// 010 SymeRex as the host joins it: Host set, then LaunchToolbarButton or the images module's
    /// import hook opens the capture window; photos taken there are filed in the host's store.
    /// </summary>
    public class SymeRexTests : IDisposable
    {
        /// <summary>
        /// Reflection handle to the non-public static Store.Current. The constructor puts a new
        /// Store into it and Db reads it back. If the field were not found, GetField would return
        /// null and every use of it would throw.
        /// </summary>
        static readonly FieldInfo CurrentStore = typeof(Store).GetField("Current", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// The folder where the capture window leaves its jpg files until they are filed. Tests
        /// copy files here to act as pictures left over from an earlier session, and they expect it
        /// empty after a filing that worked.
        /// </summary>
        static string Captures => Application.LocalUserAppDataPath;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and its own
        /// plugin with a new FormOpenDental as Host.
        /// </summary>
        readonly string dir = Support.NewFolder();
        readonly Plugin plugin = new Plugin { Host = new FormOpenDental() };

        public SymeRexTests()
        {
            // An existing device list is kept, so one given to the whole run wins. Otherwise there
            // is one 640×480 device whose picture is made red at the top left, inside this test's
            // folder. ANewWideCameraGetsAWindowThatFitsTheScreen puts back whatever value it
            // found, so the next constructor decides again.
            if (Environment.GetEnvironmentVariable("STANDIN_VIDEO_DEVICES") == null)
                Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", "Intraoral Cam=" + Pictures.Make(Path.Combine(dir, "cam.png"), 640, 480, Color.Red));
            // Both the image store and ProgramFiles(x86) point into the test folder, so Ini and
            // the filed pictures stay below dir.
            Environment.SetEnvironmentVariable("OPENDENTAL_IMAGES", Path.Combine(dir, "img"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(dir, "pf"));
            // A new Store for every test. Cache.Refresh then reloads the definitions from it, so
            // the image-category lists that tests count start from this store's contents and not
            // from an earlier test's inserts.
            CurrentStore.SetValue(null, new Store());
            Cache.Refresh(InvalidType.Defs);
            // Only pictures that a test copies in itself count as left over from before.
            foreach (string file in Directory.GetFiles(Captures, "*.jpg")) File.Delete(file);
            var settings = Settings.Default;
            settings.CameraSelection = "";
            // Every optional capture mode starts off and VMR9 on. Tests turn on only the ones they
            // exercise.
            settings.EnableStillPin = settings.EnableStillPinTrigger = settings.EnableOneClickCapture = settings.CustomDescriptions = settings.DidCrash = false;
            settings.EnableVMR9 = true;
        }

        /// <summary>No window, and no picture to file, is left for the next test.</summary>
        public void Dispose()
        {
            // The still-pin option is turned off before any window closes, in the same order the
            // still-pin tests follow before their last checks.
            Settings.Default.EnableStillPin = false;
            // ToList takes a copy, because closing a form changes Application.OpenForms while the
            // loop runs. Reversing closes the forms opened last, such as dialogs, before the
            // windows that opened them.
            Ui.Run(() => { foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).Reverse().ToList()) form.Close(); });
            foreach (string file in Directory.GetFiles(Captures, "*.jpg")) File.Delete(file);
        }

        /// <summary>
        /// The Store currently held in Store.Current, read through the reflection handle.
        /// </summary>
        static Store Db => (Store)CurrentStore.GetValue(null);

        /// <summary>
        /// Overwrites the whole file on every call: a section header, then the given lines, joined
        /// with CRLF. With an empty argument the file holds only the header and a blank line, which
        /// is the "no settings" case of the theory below.
        /// </summary>
        void Ini(string lines) => File.WriteAllText(Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\IOC Snapshot\\Settings.ini", "[PRIRINIX]\r\n" + lines + "\r\n");

        /// <summary>
        /// Adds an image category with ItemValue "P" and returns its DefNum. It takes the new
        /// definition to be the last in the refreshed cached list, so the refresh must come before
        /// the lookup.
        /// </summary>
        static long Category(string name)
        {
            Defs.Insert(new Def { Category = DefCat.ImageCats, ItemName = name, ItemValue = "P" });
            Cache.Refresh(InvalidType.Defs);
            return DefC.Long[(int)DefCat.ImageCats].Last().DefNum;
        }

        /// <summary>Starts what the host does on the UI thread; the event is set once it has returned.</summary>
        static ManualResetEvent Host(Action call)
        {
            // Starts unset; the finally in the posted lambda sets it even when the host call
            // throws, so a waiter never hangs on an exception.
            var done = new ManualResetEvent(false);
            Ui.Post(() => { try { call(); } finally { done.Set(); } });
            // Returned at once, while the host call may still be blocked inside the window it
            // opened. This lets the caller find and work that window in the meantime.
            return done;
        }

        /// <summary>The capture window, once its graph runs and has shown frames.</summary>
        static ContrImagesP Window()
        {
            ContrImagesP form = null;
            // The first wait finds a visible capture window. The second waits until its graph
            // reports Running, since buttons that take a snapshot need a running graph.
            Assert.True(Ui.WaitFor(() => (form = Application.OpenForms.OfType<ContrImagesP>().FirstOrDefault(f => f.Visible)) != null), "no capture window");
            Assert.True(Ui.WaitFor(() => State(form) == FilterState.Running), "the graph does not run");
            // Running alone does not mean frames have arrived; the pause gives the preview time to
            // show some before a test takes a snapshot.
            Thread.Sleep(500);
            return form;
        }

        /// <summary>
        /// Casts the window's private graphBuilder to IMediaControl. A timeout of 0 makes GetState
        /// report the current state without waiting for a transition to finish.
        /// </summary>
        static FilterState State(ContrImagesP form)
        {
            ((IMediaControl)Ui.Field<IGraphBuilder>(form, "graphBuilder")).GetState(0, out FilterState state);
            return state;
        }

        /// <summary>
        /// PerformClick runs the button's Click handler as a user's click would.
        /// </summary>
        static void Click(ContrImagesP form, string control) => Ui.Run(() => Ui.Field<Button>(form, control).PerformClick());

        /// <summary>
        /// Closing the window is what lets the host call return and file the pictures; the wait
        /// allows 30 seconds for that.
        /// </summary>
        static void Close(ContrImagesP form, ManualResetEvent done)
        {
            Ui.Run(() => form.Close());
            Assert.True(done.WaitOne(30000), "the host call did not return");
        }

        /// <summary>
        /// Depth first: each control is followed by all of its descendants. It is used to reach a
        /// combo box nested inside the file dialog.
        /// </summary>
        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Keeps the store's order, which the tests rely on when they compare file names in
        /// sequence.
        /// </summary>
        static List<Document> Documents(long patNum) => Db.ListDocuments.Where(d => d.PatNum == patNum).ToList();

        /// <summary>
        /// A filed picture lives in the patient's folder under the preferred A-to-Z path, under the
        /// Document's FileName.
        /// </summary>
        static string Filed(Document doc) => Path.Combine(ImageStore.GetPatientFolder(Patients.GetPat(doc.PatNum), ImageStore.GetPreferredAtoZpath()), doc.FileName);

        /// <summary>Whether the picture shows the camera's frame the right way up.</summary>
        static void AssertCameraPicture(string path)
        {
            // Compares points 20 pixels in from three corners with the first device's frame,
            // fetched at the saved picture's size, within a tolerance of 25. Using three corners,
            // not one, makes a flipped or mirrored save fail at least one comparison when the
            // corners differ.
            using (var saved = new Bitmap(path))
            using (var frame = VideoDevices.All[0].GetFrame(saved.Size))
                foreach (var point in new[] { new Point(20, 20), new Point(saved.Width - 20, 20), new Point(20, saved.Height - 20) })
                    Assert.True(Pictures.Near(saved.GetPixel(point.X, point.Y), frame.GetPixel(point.X, point.Y), 25), path + " differs at " + point);
        }

        /// <summary>
        /// Runs the toolbar path for patient 21 with a Category setting whose category does not
        /// exist yet.
        /// </summary>
        [Fact]
        public void ToolbarButtonFilesTheSnapshotsInTheCategoryThatSettingsNames()
        {
            Ini("Category=Intraoral Photos");
            var done = Host(() => plugin.LaunchToolbarButton(21));
            var form = Window();
            // Two snapshots give two thumbnails in the strip before the window closes.
            Click(form, "button1");
            Click(form, "button1");
            Assert.Equal(2, Ui.Field<FlowLayoutPanel>(form, "flowLayoutPanelMain").Controls.Count);
            Close(form, done);

            // The named category did not exist, so filing created it, with ItemValue "XE".
            Def category = Assert.Single(DefC.Long[(int)DefCat.ImageCats]);
            Assert.Equal(("Intraoral Photos", "XE"), (category.ItemName, category.ItemValue));
            var docs = Documents(21);
            // The first snapshot is IOC_Image.jpg; the second gets a number, IOC_Image1.jpg. Both
            // carry the new category and the description "Intraoral Camera".
            Assert.Equal(new[] { "IOC_Image.jpg", "IOC_Image1.jpg" }, docs.Select(d => d.FileName));
            Assert.All(docs, d => Assert.Equal((category.DefNum, "Intraoral Camera"), (d.DocCategory, d.Description)));
            AssertCameraPicture(Filed(docs[0]));
            // Once filed, the pictures are removed from the captures folder.
            Assert.Empty(Directory.GetFiles(Captures, "*.jpg"));
        }

        /// <summary>
        /// A left picture plus two snapshots, with mounting enabled, give one mount in the existing
        /// Photos category.
        /// </summary>
        [Fact]
        public void ToolbarButtonMountsEachPictureInAnItemOfANewMount()
        {
            Ini("Mount=Enabled");
            long photos = Category("Photos");
            // The yellow file already waiting in the captures folder is filed as the mount's third
            // item, after the two new snapshots.
            File.Copy(Pictures.Make(Path.Combine(dir, "imported.jpg"), 320, 240, Color.Yellow), Path.Combine(Captures, "ImportedImage.jpg"));
            var done = Host(() => plugin.LaunchToolbarButton(22));
            var form = Window();
            Click(form, "button1");
            Click(form, "button1");
            Close(form, done);

            Mount mount = Assert.Single(Db.ListMounts);
            Assert.Equal((22L, photos), (mount.PatNum, mount.DocCategory));
            var items = MountItems.GetItemsForMount(mount.MountNum);
            // One item for each picture, ordered 1, 2, 3. Each Document points at the item in the
            // same position.
            Assert.Equal(new[] { 1, 2, 3 }, items.Select(i => i.ItemOrder));
            var docs = Documents(22);
            Assert.Equal(items.Select(i => i.MountItemNum), docs.Select(d => d.MountItemNum));
            Assert.All(docs.Take(2), d => AssertCameraPicture(Filed(d)));
            using (var imported = new Bitmap(Filed(docs[2])))
                Assert.True(Pictures.Near(imported.GetPixel(10, 10), Color.Yellow));
            Assert.Empty(Directory.GetFiles(Captures, "*.jpg"));
        }

        /// <summary>
        /// A 1920×1080 device replaces the default one for this test only.
        /// </summary>
        [Fact]
        public void ANewWideCameraGetsAWindowThatFitsTheScreen()
        {
            string previous = Environment.GetEnvironmentVariable("STANDIN_VIDEO_DEVICES");
            Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", "Wide Cam=" + Pictures.Make(Path.Combine(dir, "wide.png"), 1920, 1080, Color.Blue));
            try
            {
                var done = Host(() => plugin.LaunchToolbarButton(34));
                var form = Window();
                // Both heights are read in one UI call, from the screen that holds the window.
                var (height, screen) = Ui.Run(() => (form.Height, Screen.FromControl(form).Bounds.Height));
                Assert.True(height <= screen, "a window " + height + " high on a screen " + screen + " high");
                Close(form, done);
            }
            finally
            {
                // Putting back the earlier value, null included, keeps the wide camera from
                // reaching later tests, whose constructors keep any value already set.
                Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", previous);
            }
        }

        [Fact]
        public void ImportHookCapturesAndFilesForThePatientAndAnswersTrue()
        {
            Ini("Category=Photos");
            bool answer = false;
            // The answer is written inside the host call and read only after Close has waited on
            // done, so the read sees the value the hook returned.
            var done = Host(() => answer = plugin.HookMethod(new ContrImages(), "ContrImages.ToolBarImport_Click_Start", Patients.GetPat(23)));
            var form = Window();
            Click(form, "button1");
            Close(form, done);

            Assert.True(answer);
            Assert.Equal("IOC_Image.jpg", Assert.Single(Documents(23)).FileName);
        }

        [Fact]
        public void ImportHookFilesAndRemovesTheNextPictureAfterOneThatCannotBeFiled()
        {
            Ini("Category=Photos");
            // With custom descriptions on, filing asks for a description of each picture as the
            // window closes.
            Settings.Default.CustomDescriptions = true;
            File.Copy(Pictures.Make(Path.Combine(dir, "a.jpg"), 320, 240, Color.Red), Path.Combine(Captures, "IOC_Image.jpg"));
            File.Copy(Pictures.Make(Path.Combine(dir, "b.jpg"), 320, 240, Color.Red), Path.Combine(Captures, "ImportedImage.jpg"));
            var done = Host(() => plugin.HookMethod(new ContrImages(), "ContrImages.ToolBarImport_Click_Start", Patients.GetPat(32)));
            var form = Window();
            // The window is closed without waiting on done. The host call returns only after the
            // next line has dealt with the two pictures left in the folder.
            Ui.Run(() => form.Close());
            Ui.LoseFirstWhileDescribed(Captures, "IOC_Image.jpg", "ImportedImage.jpg");
            Assert.True(done.WaitOne(30000), "the host call did not return");

            // Only the second picture becomes a Document, and the folder still ends empty.
            Assert.Equal("ImportedImage.jpg", Assert.Single(Documents(32)).FileName);
            Assert.Empty(Directory.GetFiles(Captures, "*.jpg"));
        }

        [Fact]
        public void CustomDescriptionIsStoredOnTheDocumentWithItsTeeth()
        {
            Ini("Category=Photos");
            // With custom descriptions on, closing asks for a description titled with the file's
            // name.
            Settings.Default.CustomDescriptions = true;
            var done = Host(() => plugin.LaunchToolbarButton(24));
            var form = Window();
            Click(form, "button1");
            Ui.Run(() => form.Close());
            var dialog = Ui.Dialog("Description of IOC_Image.jpg");
            Ui.Run(() => dialog.Controls.OfType<TextBox>().Single().Text = "Tooth: 3, 14");
            Ui.Answer("Description of IOC_Image.jpg", "OK");
            Assert.True(done.WaitOne(30000));

            var doc = Assert.Single(Documents(24));
            // The teeth in "Tooth: 3, 14" are stored as "3, 14" in ToothNumbers, and the full text
            // stays in Description.
            Assert.Equal(("Tooth: 3, 14", "3, 14"), (doc.Description, doc.ToothNumbers));
        }

        [Fact]
        public void StillPinFrameIsPreviewedThenSavedOnTheSecondPress()
        {
            // With the still pin on, a camera-button press is previewed first and saved only on
            // the next press.
            Settings.Default.EnableStillPin = true;
            var done = Host(() => plugin.LaunchToolbarButton(25));
            var form = Window();
            // The camera's own button: its filter sends one frame out of the still pin.
            Action press = () => Ui.Field<IAMVideoControl>(form, "m_VidControl").SetMode(Ui.Field<IPin>(form, "m_pinStill"), VideoControlFlags.Trigger);
            press();
            Assert.True(Ui.WaitFor(() => Ui.Field<PictureBox>(form, "pictureBox1").Visible), "no still preview");
            // A pause between the two presses lets the preview settle before the second frame
            // comes.
            Thread.Sleep(1000);
            press();
            string saved = Path.Combine(Captures, "IOC_Image.jpg");
            Assert.True(Ui.WaitFor(() => File.Exists(saved)), "the still was not saved");
            Assert.True(Ui.WaitFor(() => Ui.Field<FlowLayoutPanel>(form, "flowLayoutPanelMain").Controls.Count == 1));
            // Turning the option off ends the still-pin polling, and the pause lets it stop before
            // the file is read and the window closes.
            Settings.Default.EnableStillPin = false;
            Thread.Sleep(300);
            AssertCameraPicture(saved);
            Close(form, done);
            // The saved still is filed as one Document for patient 25.
            Assert.Single(Documents(25));
        }

        [Fact]
        public void AFrameFromTheCapturePinLeavesTheStillPinToTheCameraButton()
        {
            Settings.Default.EnableStillPin = true;
            var done = Host(() => plugin.LaunchToolbarButton(33));
            var form = Window();
            var still = Ui.Field<IPin>(form, "m_pinStill");
            Action press = () => Ui.Field<IAMVideoControl>(form, "m_VidControl").SetMode(still, VideoControlFlags.Trigger);
            // The still-pin polling ends with the frame it waits for.
            Settings.Default.EnableStillPin = false;
            // m_WantOne being true means the window is waiting for a still frame. The first press
            // is taken by that waiting, and the frame shows as a preview.
            Assert.True(Ui.WaitFor(() => Ui.Field<bool>(form, "m_WantOne")));
            press();
            Assert.True(Ui.WaitFor(() => Ui.Field<PictureBox>(form, "pictureBox1").Visible), "no still preview");
            IntPtr frame = IntPtr.Zero;
            // CapturePinClick blocks until a frame arrives, so it runs on its own thread. The
            // second press is what lets it return.
            var grab = new Thread(() => frame = form.CapturePinClick()) { IsBackground = true };
            grab.Start();
            Assert.True(Ui.WaitFor(() => Ui.Field<bool>(form, "m_WantOne")));
            press();
            Assert.True(grab.Join(10000), "no frame");
            Assert.NotEqual(IntPtr.Zero, frame);
            // The frame comes back as COM task memory that the caller owns, so the test frees it.
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(frame);
            // Grabbing a frame this way left the window's still pin object as it was.
            Assert.Same(still, Ui.Field<IPin>(form, "m_pinStill"));
            Close(form, done);
        }

        [Fact]
        public void OneClickCaptureSavesEachTriggeredStill()
        {
            // With trigger and one-click on, stills are saved with no press at all.
            Settings.Default.EnableStillPin = Settings.Default.EnableStillPinTrigger = Settings.Default.EnableOneClickCapture = true;
            var done = Host(() => plugin.LaunchToolbarButton(26));
            var form = Window();
            // IOC_Image1.jpg existing means at least two stills have been saved.
            Assert.True(Ui.WaitFor(() => File.Exists(Path.Combine(Captures, "IOC_Image1.jpg"))), "no stills saved");
            Settings.Default.EnableStillPin = false;
            // The still-pin option is turned off and given time to stop before the first file is
            // read, so the window is not writing while the test reads.
            Thread.Sleep(500);
            AssertCameraPicture(Path.Combine(Captures, "IOC_Image.jpg"));
            Close(form, done);
            Assert.True(Documents(26).Count >= 2);
        }

        [Fact]
        public void PauseResumesAndThePropertyPageRebuildsTheGraph()
        {
            var done = Host(() => plugin.LaunchToolbarButton(27));
            var form = Window();
            // button2 switches between paused and running on each click.
            Click(form, "button2");
            Assert.Equal(FilterState.Paused, State(form));
            Click(form, "button2");
            Assert.Equal(FilterState.Running, State(form));
            var graph = Ui.Field<IGraphBuilder>(form, "graphBuilder");
            // The preview panel's click handler rebuilds the graph: afterwards graphBuilder is a
            // different object that is running again.
            Ui.Call(form, "panel1_Click", form, EventArgs.Empty);
            Assert.NotSame(graph, Ui.Field<IGraphBuilder>(form, "graphBuilder"));
            Assert.Equal(FilterState.Running, State(form));
            Thread.Sleep(500);
            // A snapshot taken on the rebuilt graph is still filed with the camera's picture.
            Click(form, "button1");
            Close(form, done);
            AssertCameraPicture(Filed(Assert.Single(Documents(27))));
        }

        [Fact]
        public void ImportedFilesAndTheChosenCategoryAreFiledAndADeletedThumbnailIsNot()
        {
            string photo = Pictures.Make(Path.Combine(dir, "smile.png"), 300, 200, Color.Yellow);
            var done = Host(() => plugin.LaunchToolbarButton(28));
            var form = Window();
            // The button is posted and not run, since its category dialog is modal and must be
            // answered from this thread.
            Ui.Post(() => Ui.Field<Button>(form, "buttonCategory").PerformClick());
            var category = Ui.Dialog("Image Category");
            Ui.Run(() => category.Controls.OfType<TextBox>().Single().Text = "Perio");
            Ui.Answer("Image Category", "OK");
            Ui.Post(() => Ui.Field<Button>(form, "buttonBrowseFolder").PerformClick());
            var open = Ui.Dialog("Open");
            // In the open-file dialog, the combo box with DropDown style is the editable file-name
            // box.
            Ui.Run(() => All(open).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = photo);
            Ui.Answer("Open", "Open");
            // The browsed photo arrives in the captures folder as ImportedImage1.jpg.
            Assert.True(Ui.WaitFor(() => File.Exists(Path.Combine(Captures, "ImportedImage1.jpg"))), "no import");
            Click(form, "button1");
            var strip = Ui.Field<FlowLayoutPanel>(form, "flowLayoutPanelMain");
            Assert.Equal(2, Ui.Run(() => strip.Controls.Count));
            var snapshot = Ui.Run(() => strip.Controls[1]);
            // A right click on the snapshot's thumbnail (index 1, after the import) asks for
            // confirmation; Yes deletes IOC_Image.jpg.
            Ui.Post(() => Ui.Call(form, "imageViewer_MouseClick", snapshot, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
            Ui.Answer("Confirm Image Deletion", "Yes");
            Assert.True(Ui.WaitFor(() => !File.Exists(Path.Combine(Captures, "IOC_Image.jpg"))), "not deleted");
            Close(form, done);

            // Only the import is filed, as "Imported Photo", in the Perio category chosen in the
            // dialog.
            var doc = Assert.Single(Documents(28));
            Assert.Equal(("Imported Photo", "Perio"), (doc.Description, DefC.Long[(int)DefCat.ImageCats].Single(d => d.DefNum == doc.DocCategory).ItemName));
            using (var filed = new Bitmap(Filed(doc)))
                Assert.True(Pictures.Near(filed.GetPixel(10, 10), Color.Yellow));
        }

        [Fact]
        public void LiveImportsFromTheCardTheCameraAndThePhoneUntilATransferEndsIt()
        {
            string cwd = Environment.CurrentDirectory;
            // The working folder moves to dir so that the relative folder below lands inside the
            // test folder; finally puts it back.
            Environment.CurrentDirectory = dir;
            try
            {
                // The download programs write into the folders as the code names them, relative to
                // the working folder, as under "C:\Program Files (x86)".
                string programFiles = Path.Combine(dir, @"C:\Program Files (x86)");
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", programFiles);
                string stubs = Path.GetFullPath(Path.Combine(Support.Bin, "..", "..", "..", "stubs"));
                // Each program is copied to both the backslash and the slash form of its path, so
                // it is found under either spelling.
                foreach (var (from, to) in new[] { ("BroadcastMulticastDNS/bin/Debug/BroadcastMulticastDNS.exe", @"\IOC Snapshot\BroadcastMulticastDNS.exe"),
                    ("SnowyImageCopy/bin/Debug/SnowyImageCopy.exe", @"\IOC Snapshot\Files\SnowyImageCopy\SnowyImageCopy.exe"),
                    ("airnefcmd/bin/Debug/airnefcmd.exe", @"\IOC Snapshot\Files\airnef\airnefcmd.exe") })
                    foreach (string place in new[] { programFiles + to, (programFiles + to).Replace('\\', '/') })
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(place));
                        File.Copy(Path.Combine(stubs, from), place);
                    }
                // The output folder where the card program's pictures are written; the variables
                // below give the source folders of both download programs.
                string card = programFiles + @"\IOC Snapshot\Files\SnowyImageCopy\FlashAirImages";
                Directory.CreateDirectory(card);
                Directory.CreateDirectory(programFiles + @"\IOC Snapshot\Files\airnef\Images");
                Environment.SetEnvironmentVariable("STANDIN_SNOWY_OUTPUT", card);
                Environment.SetEnvironmentVariable("STANDIN_SNOWY_FOLDER", Path.GetDirectoryName(Pictures.Make(Path.Combine(dir, "card", "dsc1.jpg"), 320, 240, Color.Orange)));
                Environment.SetEnvironmentVariable("STANDIN_AIRNEF_FOLDER", Path.GetDirectoryName(Pictures.Make(Path.Combine(dir, "wifi", "dsc2.jpg"), 320, 240, Color.Cyan)));
                Ini("Category=Wireless");

                var done = Host(() => plugin.LaunchToolbarButton(29));
                var form = Window();
                // button3 turns Live on. One file from each program must reach the captures
                // folder, named with its prefix.
                Click(form, "button3");
                Assert.True(Ui.WaitFor(() => Directory.GetFiles(Captures, "Snowy*.jpg").Length == 1 && Directory.GetFiles(Captures, "Airnef*.jpg").Length == 1), "nothing from the card or the camera");

                // The phone app sends its photos as one zip, base64, in a text message.
                var zip = new MemoryStream();
                // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposal
                // happens before ToArray, so the archive is complete when it is encoded.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var entry = archive.CreateEntry("Transfer1.jpg").Open())
                {
                    byte[] picture = File.ReadAllBytes(Pictures.Make(Path.Combine(dir, "phone.jpg"), 320, 240, Color.Pink));
                    entry.Write(picture, 0, picture.Length);
                }
                using (var phone = new ClientWebSocket())
                {
                    phone.ConnectAsync(new Uri("ws://127.0.0.1:8181/"), CancellationToken.None).Wait(10000);
                    // The whole zip is sent base64-encoded as a single text message, marked as the
                    // end of the message.
                    phone.SendAsync(new ArraySegment<byte>(Encoding.ASCII.GetBytes(Convert.ToBase64String(zip.ToArray()))), WebSocketMessageType.Text, true, CancellationToken.None).Wait(10000);
                    Assert.True(Ui.WaitFor(() => File.Exists(Path.Combine(Captures, "iPhoneSnap.jpg"))), "nothing from the phone");
                }
                // After the phone transfer, the server field is null and button3 is back to the
                // normal control color, so Live has ended.
                Assert.True(Ui.WaitFor(() => Ui.Field<object>(form, "server") == null && Ui.Field<Button>(form, "button3").BackColor == SystemColors.Control), "Live is still on");
                Assert.Equal(3, Ui.Run(() => Ui.Field<FlowLayoutPanel>(form, "flowLayoutPanelMain").Controls.Count));
                Close(form, done);

                // The two download imports are filed as "Digital Camera" and the phone's picture
                // under its own description; sorting makes the order fixed.
                Assert.Equal(new[] { "Digital Camera", "Digital Camera", "iPhone Camera" }, Documents(29).Select(d => d.Description).OrderBy(d => d));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        /// <summary>
        /// The cases are: a category matched without regard to case; an empty Category that uses
        /// the existing one; a lower-case "enabled" that makes no mount; and no settings, which
        /// creates "Default" next to the existing category.
        /// </summary>
        [Theory]
        [InlineData("Category=intraoral photos", "Intraoral Photos", "Intraoral Photos", 1)]
        [InlineData("Category=", "Photos", "Photos", 1)]
        [InlineData("Mount=enabled\r\nCategory=Photos", "Photos", "Photos", 1)]
        [InlineData("", "Photos", "Default", 2)]
        public void LeftPicturesGoToTheCategoryFoundOrMadeAndOnlyMountEnabledMounts(string ini, string existing, string filedIn, int categories)
        {
            Ini(ini);
            Category(existing);
            // A picture already waiting in the captures folder is filed when the window closes,
            // even with no snapshot taken.
            File.Copy(Pictures.Make(Path.Combine(dir, "left.jpg"), 320, 240, Color.Red), Path.Combine(Captures, "IOC_Image.jpg"));
            var done = Host(() => plugin.LaunchToolbarButton(30));
            Close(Window(), done);

            var doc = Assert.Single(Documents(30));
            Assert.Equal(filedIn, DefC.Long[(int)DefCat.ImageCats].Single(d => d.DefNum == doc.DocCategory).ItemName);
            Assert.Equal(categories, DefC.Long[(int)DefCat.ImageCats].Length);
            Assert.Empty(Db.ListMounts);
        }

        [Fact]
        public void AFileThatCannotBeFiledStaysAndOtherHooksAreNotHandled()
        {
            File.Copy(Pictures.Make(Path.Combine(dir, "left.jpg"), 320, 240, Color.Red), Path.Combine(Captures, "IOC_Image.jpg"));
            // Patient 0 leaves the picture unfilable: a message is answered with OK, the file
            // stays, and no Document is made.
            var done = Host(() => plugin.LaunchToolbarButton(0));
            var form = Window();
            Ui.Run(() => form.Close());
            Ui.Answer("", "OK");
            Assert.True(done.WaitOne(30000));
            Assert.True(File.Exists(Path.Combine(Captures, "IOC_Image.jpg")));
            Assert.Empty(Db.ListDocuments);

            // Only HookMethod with the ToolBarImport_Click_Start name is handled; other names and
            // HookAddCode return false without opening a window.
            Assert.False(plugin.HookMethod(new ContrImages(), "ContrImages.ToolBarImport_Click_End", Patients.GetPat(31)));
            Assert.False(plugin.HookAddCode(new ContrImages(), "ContrImages.ToolBarImport_Click_Start", Patients.GetPat(31)));
            Assert.Empty(Application.OpenForms.OfType<ContrImagesP>());
        }
    }
}
