/*
 * Tests Form1 through its private controls and fields, which Field reads by name. Settings.Default
 * is set up for each case before Open shows the window. Expectations are checked on disk (pictures
 * under Data, the strip's names through Thumbnails), in the graph's state, or on controls, and
 * Ui.WaitFor covers work the window finishes later. The Live tests place programs under pf and
 * turn Live on with button4. AssertAllStopped then shows that turning it off, or an ended
 * transfer, stops both download programs, both folder timers and the server.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using FastSnapshot;
using Xunit;
using Settings = FastSnapshot.Properties.Settings;

namespace Tests
{
    /// <summary>FastSnapshot (007): the jobs of its capture window (see CaptureWindowTests).</summary>
    public class FastSnapshotTests : CaptureWindowTests<Form1>
    {
        /// <summary>
        /// The base receives the same Settings.Default object that the tests below change before
        /// and after Open.
        /// </summary>
        public FastSnapshotTests() : base(Settings.Default)
        {
        }

        [Fact]
        public void Job1_2_StartsWithTheSavedCameraLiveAndRebuildsTheGraphForAnotherOne()
        {
            // The saved choice is the second device, so the window must start with it rather than
            // with the first one listed.
            Settings.Default.CameraSelection = "Other Camera";
            Open();
            Assert.Equal(new[] { "Intraoral Camera", "Other Camera" }, Ui.Run(() => Field<ComboBox>("comboBox1").Items.Cast<string>().ToArray()));
            Assert.Equal("Other Camera", Ui.Run(() => Field<ComboBox>("comboBox1").SelectedItem));
            Assert.Equal(FilterState.Running, GraphState());
            // Other Camera's picture is orange and Intraoral Camera's red, which is how the
            // panel's corner tells the two apart.
            Assert.True(Ui.WaitFor(() => Pictures.Near(PanelTopLeft(), Color.Orange)), "no live picture of the saved camera");

            Ui.Run(() => Field<ComboBox>("comboBox1").SelectedItem = "Intraoral Camera");
            Assert.True(Ui.WaitFor(() => Pictures.Near(PanelTopLeft(), Color.Red)), "no live picture of the chosen camera");
            Assert.Equal("Intraoral Camera", Settings.Default.CameraSelection);
            // The size rule of a 640x480 camera: the window gets the panel plus its margins.
            Assert.Equal(new Size(640 + 173, 480 + 170), Ui.Run(() => form.Size));
            Assert.Equal(new Size(640, 480), Ui.Run(() => Field<Control>("panel1").Size));
        }

        [Fact]
        public void Job3_TheCKeyAndTheSnapshotButtonSaveTheFrameAsFastSnapshotJpgWithAThumbnail()
        {
            Open();
            PressC();
            Click("button1");
            // The C key saves FastSnapshot.jpg and the button then saves FastSnapshot1.jpg rather
            // than overwriting it; the strip lists both in the order saved.
            Pictures.AssertFrame(Data("FastSnapshot.jpg"), Color.Red);
            Pictures.AssertFrame(Data("FastSnapshot1.jpg"), Color.Red);
            Assert.Equal(new[] { "FastSnapshot.jpg", "FastSnapshot1.jpg" }, Thumbnails());
        }

        [Fact]
        public void Job4_TheStillPinShowsTheFirstPressSavesOnTheSecondAndAtOnceInOneClickMode()
        {
            Settings.Default.EnableStillPin = true;
            Open();
            PressCameraButton();
            // The first press shows the still in pictureBox1 and hides the live panel1.
            Assert.True(Ui.WaitFor(() => Field<PictureBox>("pictureBox1").Image != null && !Field<Control>("panel1").Visible), "the still is not shown");
            Assert.True(Pictures.Near(Ui.Run(() => ((Bitmap)Field<PictureBox>("pictureBox1").Image).GetPixel(160, 120)), Color.Red));
            PressCameraButton();
            // The second press must give the file and exactly one thumbnail, then bring the live
            // panel back.
            Assert.True(Ui.WaitFor(() => File.Exists(Data("FastSnapshot.jpg")) && Thumbnails().Length == 1), "the second press saved nothing");
            Assert.True(Ui.WaitFor(() => Field<Control>("panel1").Visible));
            Pictures.AssertFrame(Data("FastSnapshot.jpg"), Color.Red);

            // checkBox4 turns on one-click mode: a single press saves the next name,
            // FastSnapshot1.jpg, and the picture box stays hidden.
            Click("checkBox4");
            Assert.True(Settings.Default.EnableOneClickCapture);
            PressCameraButton();
            Assert.True(Ui.WaitFor(() => File.Exists(Data("FastSnapshot1.jpg"))), "one-click mode saved nothing");
            Assert.False(Ui.Run(() => Field<PictureBox>("pictureBox1").Visible));
        }

        [Fact]
        public void Job4_WithTriggerAndOneClickTheWindowTriggersTheStillPinAndSavesEachStill()
        {
            Settings.Default.EnableStillPin = Settings.Default.EnableStillPinTrigger = Settings.Default.EnableOneClickCapture = true;
            Open();
            // No press at all: with trigger and one-click on, the window itself makes the stills
            // and saves more than one.
            Assert.True(Ui.WaitFor(() => File.Exists(Data("FastSnapshot1.jpg"))), "the trigger saved no stills");
            Settings.Default.EnableStillPin = false;
            Thread.Sleep(500);
            Pictures.AssertFrame(Data("FastSnapshot.jpg"), Color.Red);
        }

        [Fact]
        public void Job3_4_WithTheStillPinOnTheCKeySavesTheFrameAndTheTriggerStillReachesTheStillPin()
        {
            Settings.Default.EnableStillPin = true;
            Open();
            // m_WantOne set means the window is waiting for the camera's button on the still pin.
            Assert.True(Ui.WaitFor(() => Field<bool>("m_WantOne")), "the window does not wait for the camera's button");
            PressC();
            Pictures.AssertFrame(Data("FastSnapshot.jpg"), Color.Red);
            Settings.Default.EnableStillPinTrigger = Settings.Default.EnableOneClickCapture = true;
            PressCameraButton();
            // Waiting for the third name means at least two stills were saved after the C-key
            // snapshot.
            Assert.True(Ui.WaitFor(() => File.Exists(Data("FastSnapshot2.jpg"))), "the trigger saved no still after the snapshot");
            Settings.Default.EnableStillPin = false;
            Thread.Sleep(500);
        }

        [Fact]
        public void Job5_6_7_8_PauseFolderOptionsAndPropertyPages()
        {
            // Entries take the form "name,width,height"; Intraoral Camera's stored 1024x768
            // differs from the 640x480 its pin gives.
            Settings.Default.CameraResolutionList.Add("Intraoral Camera,1024,768");
            Settings.Default.CameraResolutionList.Add("Other Camera,320,240");
            Open();
            // button2 toggles the graph between paused and running.
            Click("button2");
            Assert.Equal(FilterState.Paused, GraphState());
            Click("button2");
            Assert.Equal(FilterState.Running, GraphState());

            // Posted rather than run because the click opens the folder dialog that the next lines
            // wait for and answer.
            Ui.Post(() => Click("button3"));
            var browser = Ui.Dialog("Browse For Folder");
            // Selects the first node so that OK has a folder to return.
            Ui.Run(() => { var tree = browser.Controls.OfType<TreeView>().Single(); tree.SelectedNode = tree.Nodes[0]; });
            Ui.Answer("Browse For Folder", "OK");
            Assert.True(Ui.WaitFor(() => Settings.Default.FolderPath != ""), "the folder was not stored");

            // A click in the picture: the property pages, then the size the pin has is stored.
            Ui.Run(() => typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Field<Control>("panel1"), new object[] { Message.Create(Field<Control>("panel1").Handle, 0x0202, IntPtr.Zero, IntPtr.Zero) }));
            // Intraoral Camera's entry is removed and appended with its pin's 640x480, while Other
            // Camera's entry keeps its place in front.
            Assert.Equal(new[] { "Other Camera,320,240", "Intraoral Camera,640,480" }, Settings.Default.CameraResolutionList.Cast<string>());
            Assert.Equal(FilterState.Running, GraphState());

            Click("checkBox1");
            Assert.True(Settings.Default.EnableStillPin);
            Assert.NotNull(Field<IAMVideoControl>("m_VidControl"));
            // Turning the still pin on also writes it to Settings.ini under pf.
            Assert.Contains("StillPin=Enabled", File.ReadAllText(pf + @"\LANRAREL Snapshot\Settings.ini"));
            Click("checkBox2");
            Click("checkBox3");
            // The two triggers exclude each other: the second one clicked stays off.
            Assert.True(Settings.Default.EnableStillPinTrigger);
            Assert.False(Settings.Default.EnableStillPinExternalTrigger);
            Assert.False(Ui.Run(() => Field<CheckBox>("checkBox3").Checked));
            // checkBox5 turns on deletion at startup, and checkBox6 turns on VMR9, which sets the
            // window's windowless VMR9 control.
            Click("checkBox5");
            Assert.True(Settings.Default.DeleteImagesAtStartup);
            Click("checkBox6");
            Assert.True(Settings.Default.EnableVMR9);
            Assert.NotNull(Field<IVMRWindowlessControl9>("windowlessCtrlVmr9"));
            PressC();
            // The C key still saves the frame after the renderer has changed.
            Pictures.AssertFrame(Data("FastSnapshot.jpg"), Color.Red);
        }

        [Fact]
        public void Job8_DeleteAtStartupEmptiesTheFolderOfTheStripAtTheNextStartAndOffKeepsIt()
        {
            Pictures.Make(Data("a.jpg"), 40, 30, Color.Red);
            Open();
            Click("buttonBrowseFolder");
            // With deletion off, the picture placed before Open is imported by buttonBrowseFolder.
            Assert.True(Ui.WaitFor(() => Thumbnails().SequenceEqual(new[] { "a.jpg" })), "off, the picture was not kept");
            Click("checkBox5");
            Close();
            Open();
            // With deletion on, the next Open removes every jpg from the folder.
            Assert.Empty(Directory.GetFiles(data, "*.jpg"));
            Click("buttonBrowseFolder");
            // An empty strip cannot be waited for, so the test sleeps a second before checking
            // that nothing came.
            Thread.Sleep(1000);
            Assert.Empty(Thumbnails());
        }

        [Fact]
        public void Job9_TheThumbnailStripSelectsOpensResizesDeletesAndImportsTheFolder()
        {
            Open();
            PressC();
            Control thumbnail = Viewers().Single();
            Ui.Run(() => Ui.Mouse(thumbnail, "OnMouseClick", MouseButtons.Left, 5, 5));
            Assert.True((bool)Ui.Run(() => Property(thumbnail, "IsActive")));
            // The last argument gives a double click.
            Ui.Run(() => Ui.Mouse(thumbnail, "OnMouseDoubleClick", MouseButtons.Left, 5, 5, 2));
            var dialog = Field<Form>("m_ImageDialog");
            Assert.True(Ui.WaitFor(() => dialog.Visible), "the image dialog did not open");
            Ui.Run(() => dialog.Close());

            Ui.Run(() => Field<TrackBar>("trackBarSize").Value = 150);
            // The track bar's value becomes the thumbnail's width.
            Assert.Equal(150, Ui.Run(() => thumbnail.Width));

            // Posted because the right click opens the deletion question that Ui.Answer then
            // answers Yes.
            Ui.Post(() => Ui.Mouse(thumbnail, "OnMouseClick", MouseButtons.Right, 5, 5));
            Ui.Answer("Confirm Image Deletion", "Yes");
            Assert.True(Ui.WaitFor(() => !File.Exists(Data("FastSnapshot.jpg")) && Thumbnails().Length == 0));

            Pictures.Make(Data("a.jpg"), 40, 30, Color.Red);
            Pictures.Make(Data("b.jpg"), 40, 30, Color.Red);
            Click("buttonBrowseFolder");
            Assert.True(Ui.WaitFor(() => Thumbnails().OrderBy(t => t).SequenceEqual(new[] { "a.jpg", "b.jpg" })), "the folder was not imported");
            Click("buttonCancel");
            // buttonCancel sets the controller's CancelScanning flag.
            Assert.True(Ui.Field<bool>(Field<object>("m_Controller"), "CancelScanning"));
        }

        [Fact]
        public void Job10_TheWhiteBalanceTimerTogglesTheModeOfTheListedCamerasOnly()
        {
            Cameras("Intraoral Camera");
            // Adds a third device named UVC Video Device to those already listed.
            Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", Environment.GetEnvironmentVariable("STANDIN_VIDEO_DEVICES") + ";UVC Video Device");
            Open();
            // Reads the white-balance flags of the open camera through its capture filter cast to
            // IAMVideoProcAmp.
            VideoProcAmpFlags Flags() { VideoProcAmpFlags flags = 0; Ui.Run(() => ((IAMVideoProcAmp)Field<IBaseFilter>("capFilter")).Get(VideoProcAmpProperty.WhiteBalance, out _, out flags)); return flags; }
            // The timer runs for Intraoral Camera too, but over 2.5 s the flags stay the same;
            // only after switching to UVC Video Device do they change, with 5000 passed to
            // Ui.WaitFor.
            Assert.True(Ui.Run(() => Field<System.Windows.Forms.Timer>("MD1070Timer").Enabled));
            var first = Flags();
            Thread.Sleep(2500);
            Assert.Equal(first, Flags());

            Ui.Run(() => Field<ComboBox>("comboBox1").SelectedItem = "UVC Video Device");
            first = Flags();
            Assert.True(Ui.WaitFor(() => Flags() != first, 5000), "the mode was not switched");
        }

        const string Files = @"\LANRAREL Snapshot\Files";

        /// <summary>
        /// Places the programs and folders Live uses under pf, then switches Live on, which shows
        /// as button4 turning ControlDark.
        /// </summary>
        void LiveOn()
        {
            Support.PutProgram(pf, "BroadcastMulticastDNS", @"\LANRAREL Snapshot\BroadcastMulticastDNS.exe");
            Support.PutProgram(pf, "SnowyImageCopy", Files + @"\SnowyImageCopy\SnowyImageCopy.exe");
            Support.PutProgram(pf, "airnefcmd", Files + @"\airnef\airnefcmd.exe");
            Directory.CreateDirectory(pf + Files + @"\airnef\Images");
            Directory.CreateDirectory(pf + Files + @"\SnowyImageCopy\FlashAirImages");
            Click("button4");
            Assert.Equal(SystemColors.ControlDark, Ui.Run(() => Field<Button>("button4").BackColor));
        }

        /// <summary>
        /// Live is off when button4 is back to Control, no download program runs, both folder
        /// timers are stopped and the server field is null.
        /// </summary>
        void AssertAllStopped()
        {
            Assert.Equal(SystemColors.Control, Ui.Run(() => Field<Button>("button4").BackColor));
            Assert.True(Ui.WaitFor(() => Support.Running("SnowyImageCopy") == null && Support.Running("airnefcmd") == null
                && !Field<System.Windows.Forms.Timer>("snowyfolderTimer").Enabled && !Field<System.Windows.Forms.Timer>("airneffolderTimer").Enabled), "something still runs");
            Assert.Null(Field<object>("server"));
        }

        [Fact]
        public void Live3_4_ImportsFromSnowyAndAirnefAndLiveOffStopsEverything()
        {
            Open();
            LiveOn();
            Assert.True(Ui.WaitFor(() => Support.Running("SnowyImageCopy") != null && Support.Running("airnefcmd") != null), "the download programs did not start");
            Pictures.Make(Path.Combine(pf + Files + @"\SnowyImageCopy\FlashAirImages", "a.jpg"), 400, 300, Color.Purple);
            Pictures.Make(Path.Combine(pf + Files + @"\airnef\Images", "b.jpg"), 400, 300, Color.Yellow);
            Assert.True(Ui.WaitFor(() => Thumbnails().Length == 2), "no thumbnails of the imports");
            // Imports get a name prefix for the program they came from, and each keeps its own
            // colour.
            Pictures.AssertFrame(Data(Thumbnails().Single(t => t.StartsWith("Snowy"))), Color.Purple);
            Pictures.AssertFrame(Data(Thumbnails().Single(t => t.StartsWith("Airnef"))), Color.Yellow);

            Click("button4");
            AssertAllStopped();
        }

        [Fact]
        public void Live1_ThePhoneAnnouncesItsTransfersWhichBecomeThumbnailsAndCompleteEndsLive()
        {
            Open();
            LiveOn();
            // Enough pictures that the strip scrolls while the progress window is up.
            var names = Enumerable.Range(1, 24).Select(i => "Transfer" + i + ".jpg").ToArray();
            foreach (string name in names) Pictures.Make(Data(name), 400, 300, Color.Purple);
            // The last name reaches outside the folder; the exact match below proves it became no
            // thumbnail.
            Support.SendFromPhone(new[] { "Ready to Transfer" }.Concat(names).Concat(new[] { @"Transfer../../x.jpg" }).ToArray());
            Assert.True(Ui.WaitFor(() => Thumbnails().SequenceEqual(names)), "the transfer was not shown");
            Assert.True(Ui.Run(() => Field<Thread>("progressDialogThread").IsAlive), "no progress shown");
            // Waits until the progress window is really up before sending the end of the transfer.
            Ui.Dialog("Progress");
            Support.SendFromPhone("Complete");
            Assert.True(Ui.WaitFor(() => !Field<Thread>("progressDialogThread").IsAlive));
            Assert.True(Ui.WaitFor(() => !Application.OpenForms.Cast<Form>().Any(f => f.Text == "Progress")), "the progress window stays");
            AssertAllStopped();
        }

        [Fact]
        public void Live2_TheCanonWifiCameraHandsOverItsPicturesTurnedByTheirOrientation()
        {
            string card = Path.Combine(dir, "card");
            Pictures.Make(Path.Combine(card, "IMG_0001.jpg"), 400, 300, Color.Purple);
            // A picture taken with the camera turned: its EXIF orientation 6 asks for a turn right.
            string turned = Pictures.Make(Path.Combine(card, "IMG_0002.jpg"), 300, 400, Color.Yellow);
            // An EXIF block (APP1) with the one tag, put behind the JPEG's start marker.
            byte[] tiff = { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0 };
            byte[] jpeg = File.ReadAllBytes(turned);
            // SOI is kept first and the APP1 block is put after it. Its two length bytes count
            // themselves, the six of "Exif\0\0" and the block: 2 + 6 + 26 = 34, so the high byte
            // is 0.
            File.WriteAllBytes(turned, jpeg.Take(2).Concat(new byte[] { 0xFF, 0xE1, 0, (byte)(8 + tiff.Length) })
                .Concat(Encoding.ASCII.GetBytes("Exif\0\0")).Concat(tiff).Concat(jpeg.Skip(2)).ToArray());
            using (var camera = StartCanonWifiCamera(card))
            {
                try
                {
                    Open();
                    LiveOn();
                    Assert.True(Ui.WaitFor(() => Thumbnails().Length == 2), "the camera's pictures did not come");
                    // Handed-over pictures are saved as CCAPI_Snap with the same numbering as the
                    // snapshots.
                    Assert.Equal(new[] { "CCAPI_Snap.jpg", "CCAPI_Snap1.jpg" }, Thumbnails());
                    Pictures.AssertFrame(Data("CCAPI_Snap.jpg"), Color.Purple);
                    using (var picture = new Bitmap(new MemoryStream(File.ReadAllBytes(Data("CCAPI_Snap1.jpg")))))
                    {
                        // The turned picture's size swaps from 300x400 to 400x300.
                        Assert.Equal(new Size(400, 300), picture.Size);
                        Assert.True(Pictures.Near(picture.GetPixel(300, 75), Color.Yellow), "not turned right");
                    }
                    // The pictures are taken off the card, not copied.
                    Assert.Empty(Directory.GetFiles(card));
                    // Once the pictures are in, Live ends as the phone's "Complete" ends it.
                    Assert.True(Ui.WaitFor(() => Field<object>("server") == null), "Live did not end");
                    AssertAllStopped();
                }
                finally
                {
                    // Killed and waited for in finally, so the camera process never outlives the
                    // test, even on a failed assertion.
                    camera.Kill();
                    camera.WaitForExit();
                }
            }
        }

        [Fact]
        public void Live5_APhotoTakenOnTheCanonCameraOnUsbIsDownloadedAndShown()
        {
            // The folder exists before Open so the camera is found at start and set as MainCamera.
            Directory.CreateDirectory(Path.Combine(dir, "canon"));
            Open();
            Assert.True(Ui.WaitFor(() => Field<ListBox>("CameraListBox").Items.Count == 1 && Field<object>("MainCamera") != null), "the camera was not added");
            Pictures.Make(Path.Combine(dir, "canon", "IMG_0042.JPG"), 400, 300, Color.Purple);
            // The downloaded photo keeps its own name in the strip and in the folder.
            Assert.True(Ui.WaitFor(() => Thumbnails().SequenceEqual(new[] { "IMG_0042.JPG" })), "the photo was not shown");
            Pictures.AssertFrame(Data("IMG_0042.JPG"), Color.Purple);
        }
    }
}
