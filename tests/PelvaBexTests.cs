/*
 * Drives the capture window Form1 through its jobs with xUnit. Each test prepares
 * Settings.Default, the camera list or files, and then calls Open. It acts through clicks, key
 * presses, window messages sent by reflection and a WebSocket client, then checks the live
 * picture, the files saved in the data folder and the thumbnails. Private controls and fields are
 * reached by name through Field, and every touch of a control goes through Ui.Run or Ui.Post.
 * Ui.WaitFor polls for results that arrive later. Settings changed before Open decide how the
 * window starts, while changes made after it test how the window reacts.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using PelvaBex;
using Xunit;
using Settings = PelvaBex.Properties.Settings;

namespace Tests
{
    /// <summary>PelvaBex (006): the jobs of its capture window (see CaptureWindowTests).</summary>
    public class PelvaBexTests : CaptureWindowTests<Form1>
    {
        /// <summary>
        /// The base receives the same Settings.Default instance that the tests change below, before
        /// and after Open.
        /// </summary>
        public PelvaBexTests() : base(Settings.Default)
        {
        }

        [Fact]
        public void Job1_StartsWithTheSavedCameraLiveAndSwitchesToAnotherOne()
        {
            // Set before Open, so the window must start with this saved camera.
            Settings.Default.CameraSelection = "Other Camera";
            Open();
            Assert.Equal("Other Camera", Ui.Run(() => Field<ComboBox>("comboBox1").SelectedItem));
            Assert.Equal(FilterState.Running, GraphState());
            // In these tests Other Camera gives an orange picture and Intraoral Camera a red one.
            // WaitFor polls because the first frame comes only after the graph runs.
            Assert.True(Ui.WaitFor(() => Pictures.Near(PanelTopLeft(), Color.Orange)), "no live picture of the saved camera");

            Ui.Run(() => Field<ComboBox>("comboBox1").SelectedItem = "Intraoral Camera");
            Assert.True(Ui.WaitFor(() => Pictures.Near(PanelTopLeft(), Color.Red)), "no live picture of the chosen camera");
            // Choosing another camera writes the saved selection at once, without closing the
            // window.
            Assert.Equal("Intraoral Camera", Settings.Default.CameraSelection);
            // The window sizes itself around the 640 by 480 video plus fixed margins: 640 + 173 by
            // 480 + 170 gives 813 by 650.
            Assert.Equal(new Size(640 + 173, 480 + 170), Ui.Run(() => form.Size));
        }

        [Fact]
        public void Job2_TheCKeyAndTheSnapshotButtonSaveTheFrameAsDexisBmpWithAThumbnail()
        {
            Open();
            // Both the C key and button1 save a frame. The second save finds DEXIS.BMP taken and
            // uses DEXIS1.BMP.
            PressC();
            Click("button1");
            Pictures.AssertFrame(Data("DEXIS.BMP"), Color.Red);
            Pictures.AssertFrame(Data("DEXIS1.BMP"), Color.Red);
            // Thumbnails are listed in save order, one for each saved file.
            Assert.Equal(new[] { "DEXIS.BMP", "DEXIS1.BMP" }, Thumbnails());
        }

        [Fact]
        public void Job3_TheStillPinShowsTheFirstPressSavesOnTheSecondAndAtOnceInOneClickMode()
        {
            // With the still pin on and one-click off, the first camera button press only shows
            // the still.
            Settings.Default.EnableStillPin = true;
            Open();
            PressCameraButton();
            // Showing the still puts an image in pictureBox1, hides the live panel and sets
            // textBox1 to 1.
            Assert.True(Ui.WaitFor(() => Field<PictureBox>("pictureBox1").Image != null && !Field<Control>("panel1").Visible && Field<TextBox>("textBox1").Text == "1"), "the still is not shown");
            // Point (160, 120) is the middle of the top left quarter of a 640 by 480 frame, which
            // is the red one.
            Assert.True(Pictures.Near(Ui.Run(() => ((Bitmap)Field<PictureBox>("pictureBox1").Image).GetPixel(160, 120)), Color.Red));
            // The second press saves the shown still and hides pictureBox1 again.
            PressCameraButton();
            Assert.True(Ui.WaitFor(() => File.Exists(Data("DEXIS.BMP")) && Thumbnails().Length == 1), "the second press saved nothing");
            Assert.True(Ui.WaitFor(() => !Field<PictureBox>("pictureBox1").Visible));
            Pictures.AssertFrame(Data("DEXIS.BMP"), Color.Red);

            // checkBox4 turns on one-click capture. From then on a single press saves to the next
            // free name, DEXIS1.BMP, and pictureBox1 stays hidden.
            Click("checkBox4");
            Assert.True(Settings.Default.EnableOneClickCapture);
            PressCameraButton();
            Assert.True(Ui.WaitFor(() => File.Exists(Data("DEXIS1.BMP"))), "one-click mode saved nothing");
            Assert.False(Ui.Run(() => Field<PictureBox>("pictureBox1").Visible));
        }

        [Fact]
        public void Job3_WithTriggerAndOneClickTheWindowTriggersTheStillPinAndSavesEachStill()
        {
            // The chained assignment sets all three to true. With the trigger and one-click on,
            // stills arrive without a press, so a DEXIS1.BMP proves at least two saves.
            Settings.Default.EnableStillPin = Settings.Default.EnableStillPinTrigger = Settings.Default.EnableOneClickCapture = true;
            Open();
            Assert.True(Ui.WaitFor(() => File.Exists(Data("DEXIS1.BMP"))), "the trigger saved no stills");
            Settings.Default.EnableStillPin = false;
            Thread.Sleep(500);
            Pictures.AssertFrame(Data("DEXIS.BMP"), Color.Red);
        }

        [Fact]
        public void ASnapshotWithTheStillPinOnLeavesTheStillPinTriggered()
        {
            Settings.Default.EnableStillPin = Settings.Default.EnableStillPinTrigger = Settings.Default.EnableOneClickCapture = true;
            Open();
            Assert.True(Ui.WaitFor(() => File.Exists(Data("DEXIS.BMP"))), "the trigger saved no stills");
            PressC();
            // Counted after the snapshot. Two more files after it show that the trigger kept
            // firing.
            int saved = Directory.GetFiles(data, "DEXIS*.BMP").Length;
            Assert.True(Ui.WaitFor(() => Directory.GetFiles(data, "DEXIS*.BMP").Length >= saved + 2), "the trigger stopped after the snapshot");
            Settings.Default.EnableStillPin = false;
            Thread.Sleep(500);
        }

        [Fact]
        public void Job4_PauseResumePropertyPagesAndOptions()
        {
            // A resolution the camera does not offer, as a camera that was exchanged leaves behind.
            Settings.Default.CameraResolutionList.Add("Intraoral Camera,1024,768");
            // Another camera's entry, which must come through the rewrite untouched.
            Settings.Default.CameraResolutionList.Add("Other Camera,320,240");
            Open();
            // button2 toggles the same graph between paused and running.
            Click("button2");
            Assert.Equal(FilterState.Paused, GraphState());
            Click("button2");
            Assert.Equal(FilterState.Running, GraphState());

            // A click in the picture: the property pages, then the size the pin has is stored.
            Ui.Run(() => typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Field<Control>("panel1"), new object[] { Message.Create(Field<Control>("panel1").Handle, 0x0202, IntPtr.Zero, IntPtr.Zero) }));
            // The stale 1024 by 768 entry is removed and the pin's real 640 by 480 is appended
            // after the other camera's entry. The order shows a removal and an append rather than
            // an edit in place.
            Assert.Equal(new[] { "Other Camera,320,240", "Intraoral Camera,640,480" }, Settings.Default.CameraResolutionList.Cast<string>());
            Assert.Equal(FilterState.Running, GraphState());

            Click("checkBox1");
            Assert.True(Settings.Default.EnableStillPin);
            // Enabling the still pin fetches the video control interface, so m_VidControl is no
            // longer null.
            Assert.NotNull(Field<IAMVideoControl>("m_VidControl"));
            // The setting is also written to the shared Settings.ini under the program files
            // folder pf.
            Assert.Contains("StillPin=Enabled", File.ReadAllText(pf + @"\IOC Snapshot\Settings.ini"));
            Click("checkBox2");
            Click("checkBox3");
            Assert.True(Settings.Default.EnableStillPinTrigger);
            // checkBox2 turns the trigger on. A click on checkBox3 then leaves the external
            // trigger off and its box unchecked.
            Assert.False(Settings.Default.EnableStillPinExternalTrigger);
            Assert.False(Ui.Run(() => Field<CheckBox>("checkBox3").Checked));
            Click("checkBox5");
            Assert.True(Settings.Default.EnableVMR9);
            // checkBox5 switches to VMR-9 and creates a windowless control. A snapshot must still
            // save a frame through it.
            Assert.NotNull(Field<IVMRWindowlessControl9>("windowlessCtrlVmr9"));
            PressC();
            Pictures.AssertFrame(Data("DEXIS.BMP"), Color.Red);
        }

        /// <summary>
        /// Puts the three programs Live starts at the paths it starts them from and creates the two
        /// folders it imports from. It then turns Live on with button3, whose ControlDark back
        /// colour marks Live as on.
        /// </summary>
        void LiveOn()
        {
            Support.PutProgram(pf, "BroadcastMulticastDNS", @"\LANRAREL Snapshot\BroadcastMulticastDNS.exe");
            Support.PutProgram(pf, "SnowyImageCopy", @"\IOC Snapshot\Files\SnowyImageCopy\SnowyImageCopy.exe");
            Support.PutProgram(pf, "airnefcmd", @"\IOC Snapshot\Files\airnef\airnefcmd.exe");
            Directory.CreateDirectory(pf + @"\IOC Snapshot\Files\airnef\Images");
            Directory.CreateDirectory(pf + @"\IOC Snapshot\Files\SnowyImageCopy\FlashAirImages");
            Click("button3");
            Assert.Equal(SystemColors.ControlDark, Ui.Run(() => Field<Button>("button3").BackColor));
        }

        [Fact]
        public void Job5_LiveImportsFromSnowyAndAirnefAndLiveOffStopsEverything()
        {
            Open();
            LiveOn();
            Assert.True(Ui.WaitFor(() => Support.Running("SnowyImageCopy") != null && Support.Running("airnefcmd") != null), "the download programs did not start");
            // What the download programs fetch from the cameras lands in the folders the window polls.
            Pictures.Make(Path.Combine(pf + @"\IOC Snapshot\Files\SnowyImageCopy\FlashAirImages", "a.jpg"), 400, 300, Color.Purple);
            Pictures.Make(Path.Combine(pf + @"\IOC Snapshot\Files\airnef\Images", "b.jpg"), 400, 300, Color.Yellow);
            // Each import gets a thumbnail whose name starts with its source, Snowy or Airnef, and
            // the lookups below rely on that.
            Assert.True(Ui.WaitFor(() => Thumbnails().Length == 2), "no thumbnails of the imports");
            Pictures.AssertFrame(Data(Thumbnails().First(t => t.StartsWith("Snowy"))), Color.Purple);
            Pictures.AssertFrame(Data(Thumbnails().First(t => t.StartsWith("Airnef"))), Color.Yellow);

            // A second click turns Live off. The button colour returns to Control, both download
            // programs end, the folder timer stops and the server field is cleared.
            Click("button3");
            Assert.Equal(SystemColors.Control, Ui.Run(() => Field<Button>("button3").BackColor));
            Assert.True(Ui.WaitFor(() => Support.Running("SnowyImageCopy") == null && Support.Running("airnefcmd") == null && !Field<System.Windows.Forms.Timer>("snowyfolderTimer").Enabled));
            Assert.Null(Field<object>("server"));
        }

        /// <summary>
        /// Acts as the phone: connects to the window's WebSocket listener on port 8181, sends one
        /// text message and returns the text of the reply.
        /// </summary>
        static string SendFromPhone(string message)
        {
            using (var phone = new ClientWebSocket())
            {
                phone.ConnectAsync(new Uri("ws://127.0.0.1:8181/"), CancellationToken.None).Wait();
                phone.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                // A reply can span several frames. Each receive fills at most the 64 KiB buffer,
                // and the pieces are appended until the message ends or a close frame comes.
                var answer = new MemoryStream();
                var buffer = new byte[65536];
                WebSocketReceiveResult received;
                do
                {
                    var receiving = phone.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    // Each receive is bounded at 20 seconds, so a silent listener fails the test
                    // instead of hanging it.
                    Assert.True(receiving.Wait(20000), "no answer");
                    received = receiving.Result;
                    answer.Write(buffer, 0, received.Count);
                }
                while (!received.EndOfMessage && received.MessageType != WebSocketMessageType.Close);
                return Encoding.UTF8.GetString(answer.ToArray());
            }
        }

        [Fact]
        public void Job5_ThePhoneSendsAZipWhoseTransferPicturesBecomeIPhoneSnaps()
        {
            Open();
            LiveOn();
            // The message sent is the string Support.Zip returns, and the reply must repeat it
            // after RESULT:.
            string zip = Support.Zip(Pictures.Make(Path.Combine(dir, "Transfer1.jpg"), 400, 300, Color.Purple), Pictures.Make(Path.Combine(dir, "Transfer2.jpg"), 400, 300, Color.Yellow));
            Assert.Equal("RESULT:" + zip, SendFromPhone(zip));
            Assert.True(Ui.WaitFor(() => Thumbnails().Length == 2));
            // The Transfer pictures become iPhoneSnap.jpg and then iPhoneSnap1.jpg, in zip order,
            // and no Transfer file is left in the data folder.
            Assert.Equal(new[] { "iPhoneSnap.jpg", "iPhoneSnap1.jpg" }, Thumbnails());
            Pictures.AssertFrame(Data("iPhoneSnap.jpg"), Color.Purple);
            Pictures.AssertFrame(Data("iPhoneSnap1.jpg"), Color.Yellow);
            Assert.Empty(Directory.GetFiles(data, "Transfer*"));
            // The transfer ended Live and its listener; Live on again listens again, Live off ends it.
            Assert.True(Ui.WaitFor(() => Field<object>("server") == null && !Support.Listening(8181)), "the listener is still there");
            Click("button3");
            // Turning Live on again listens on both 8181 and 42345.
            Assert.True(Ui.WaitFor(() => Support.Listening(8181) && Support.Listening(42345)), "Live did not listen again");
            Click("button3");
            Assert.Null(Field<object>("server"));
        }

        [Fact]
        public void Job5_TheCanonWifiCameraHandsOverItsPicturesAndEndsTheSession()
        {
            string card = Path.Combine(dir, "card");
            Pictures.Make(Path.Combine(card, "IMG_0001.jpg"), 400, 300, Color.Purple);
            Pictures.Make(Path.Combine(card, "IMG_0002.jpg"), 400, 300, Color.Yellow);
            // The camera process is killed and waited for in finally, so it never outlives the
            // test even when an assertion fails.
            using (var camera = StartCanonWifiCamera(card))
            {
                try
                {
                    Open();
                    LiveOn();
                    // The camera session turns Live off by itself, which shows as the Control back
                    // colour on button3.
                    Assert.True(Ui.WaitFor(() => Thumbnails().Length == 2 && Field<Button>("button3").BackColor == SystemColors.Control), "the camera's pictures did not come");
                    // Received pictures are named CCAPI_Snap.jpg and then CCAPI_Snap1.jpg.
                    Assert.Equal(new[] { "CCAPI_Snap.jpg", "CCAPI_Snap1.jpg" }, Thumbnails());
                    Pictures.AssertFrame(Data("CCAPI_Snap.jpg"), Color.Purple);
                    // Pictures that were handed over are removed from the camera's card folder.
                    Assert.Empty(Directory.GetFiles(card));
                    Assert.True(Ui.WaitFor(() => Field<object>("server") == null), "the session did not end");
                    Thread.Sleep(1000);
                    Close();
                }
                finally
                {
                    camera.Kill();
                    camera.WaitForExit();
                }
            }
        }

        [Fact]
        public void Job6_APhotoTakenOnTheCanonCameraOnUsbIsDownloadedAndShown()
        {
            // The canon folder is made before Open. A photo written into it later must appear
            // under its own file name.
            Directory.CreateDirectory(Path.Combine(dir, "canon"));
            Open();
            Assert.True(Ui.WaitFor(() => Field<ListBox>("CameraListBox").Items.Count == 1 && Field<object>("MainCamera") != null), "the camera was not added");
            Pictures.Make(Path.Combine(dir, "canon", "IMG_0042.JPG"), 400, 300, Color.Purple);
            Assert.True(Ui.WaitFor(() => Thumbnails().SequenceEqual(new[] { "IMG_0042.JPG" })), "the photo was not shown");
            Pictures.AssertFrame(Data("IMG_0042.JPG"), Color.Purple);
        }

        [Fact]
        public void Job7_ACropInTheImageDialogRewritesTheFileAndADeleteRemovesIt()
        {
            Open();
            PressC();
            // The one snapshot must give exactly one thumbnail, and Single fails otherwise.
            Control thumbnail = Ui.Run(() => Field<FlowLayoutPanel>("flowLayoutPanelMain").Controls.Cast<Control>().Single());
            // A double click (click count 2) on the thumbnail opens the image dialog.
            Ui.Run(() => Ui.Mouse(thumbnail, "OnMouseDoubleClick", MouseButtons.Left, 5, 5, 2));
            var dialog = Field<Form>("m_ImageDialog");
            var viewer = Ui.Field<Control>(dialog, "imageViewerFull");
            Assert.True(Ui.WaitFor(() => Property(viewer, "Image") != null), "the dialog shows no picture");

            // A drag over the picture's top left quarter (the red one).
            Ui.Run(() =>
            {
                Rectangle shown = viewer.ClientRectangle;
                // Fits a 4:3 picture inside the viewer. Example: a client area of 800 by 500 gives
                // width = min(800, 666) = 666, height = 499, left = 67 and top = 0, so the drag
                // runs from (69, 2) to (398, 247).
                int width = Math.Min(shown.Width, shown.Height * 4 / 3), height = width * 3 / 4;
                int left = (shown.Width - width) / 2, top = (shown.Height - height) / 2;
                Ui.Mouse(viewer, "OnMouseDown", MouseButtons.Left, left + 2, top + 2);
                Ui.Mouse(viewer, "OnMouseMove", MouseButtons.Left, left + width / 2 - 2, top + height / 2 - 2);
                Ui.Mouse(viewer, "OnMouseUp", MouseButtons.Left, left + width / 2 - 2, top + height / 2 - 2);
                dialog.Close();
            });
            // Reading through a MemoryStream keeps the Bitmap from locking the file, which the
            // delete below must remove.
            using (var cropped = new Bitmap(new MemoryStream(File.ReadAllBytes(Data("DEXIS.BMP")))))
            {
                // A quarter of a 640-wide frame is 320 pixels. The 2-pixel insets, scaled to the
                // picture, trim a little, hence the range 300 to 320.
                Assert.InRange(cropped.Width, 300, 320);
                // The bottom right corner of the crop must still be red, so the drag stayed inside
                // the red quarter.
                Assert.True(Pictures.Near(cropped.GetPixel(cropped.Width - 5, cropped.Height - 5), Color.Red));
            }

            // Posted rather than run, so the call can return while the confirmation box is open
            // for Ui.Answer to press Yes.
            Ui.Post(() => Ui.Mouse(thumbnail, "OnMouseClick", MouseButtons.Right, 5, 5));
            Ui.Answer("Confirm Image Deletion", "Yes");
            Assert.True(Ui.WaitFor(() => !File.Exists(Data("DEXIS.BMP")) && Thumbnails().Length == 0));
        }

        /// <summary>A device-change message as Windows sends it for a camera plugged in.</summary>
        void PlugIn(int message = 0x8000)
        {
            IntPtr broadcast = Marshal.AllocHGlobal(600);
            try
            {
                // Zeroing the block first leaves the reserved field and the class GUID empty and
                // ends the name with a null character.
                Marshal.Copy(new byte[600], 0, broadcast, 600);
                Marshal.WriteInt32(broadcast, 0, 540);
                Marshal.WriteInt32(broadcast, 4, 5);
                byte[] name = Encoding.Unicode.GetBytes(@"\\?\USB#VID_0000&PID_0002#2#{65e8773d-8f56-11d0-a3b9-00a0c9223196}");
                // The name starts at offset 28, after the size, device type, reserved field and
                // the 16-byte class GUID.
                Marshal.Copy(name, 0, broadcast + 28, name.Length);
                Ui.Run(() => typeof(Form1).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { Message.Create(form.Handle, 0x0219, (IntPtr)message, broadcast) }));
            }
            finally
            {
                // Freed only after the synchronous Ui.Run returns, because the handler reads the
                // block during that call.
                Marshal.FreeHGlobal(broadcast);
            }
        }

        /// <summary>
        /// The items of comboBox1, read through Ui.Run.
        /// </summary>
        string[] CameraList() => Ui.Run(() => Field<ComboBox>("comboBox1").Items.Cast<string>().ToArray());

        [Fact]
        public void Job8_ADeviceChangeReadsTheCameraListAgain()
        {
            // Only Intraoral Camera exists at Open. The second list is set afterwards, so it
            // appears only when the device change is handled.
            Cameras("Intraoral Camera");
            Open();
            Cameras("Other Camera", "Intraoral Camera");
            // A name is put in front of the video device variable, and the expected list leaves it
            // out.
            Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", "Virtual Camera;" + Environment.GetEnvironmentVariable("STANDIN_VIDEO_DEVICES"));
            PlugIn();
            Assert.Equal(new[] { "Other Camera", "Intraoral Camera" }, CameraList());
            // After the reread, the first listed camera, Other Camera, goes live with its orange
            // picture, and button2 is enabled.
            Assert.True(Ui.WaitFor(() => Pictures.Near(PanelTopLeft(), Color.Orange)), "the first camera is not live");
            Assert.True(Ui.Run(() => Field<Button>("button2").Enabled));
        }

        [Fact]
        public void Job9_ClosingSavesTheSettingsAndTheExportToDexisEnds()
        {
            Open();
            PressC();
            // 640 × 480 × 3 + 54 = 921,654 bytes. That is a 24-bit BMP with the 54 bytes of
            // headers and no row padding, since 1,920-byte rows are already a multiple of 4.
            Assert.Equal(640 * 480 * 3 + 54, new FileInfo(Data("DEXIS.BMP")).Length);
            // DidCrash stays true while the window is open, and a normal close clears it.
            Assert.True(Settings.Default.DidCrash);
            var clock = Stopwatch.StartNew();
            Close();
            // Closing, which includes the export to DEXIS, must finish within 15 seconds.
            Assert.InRange(clock.ElapsedMilliseconds, 0, 15000);
            Assert.False(Settings.Default.DidCrash);
            // Closing also keeps the selected camera saved.
            Assert.Equal("Intraoral Camera", Settings.Default.CameraSelection);
            // Put on the clipboard for DEXIS, the picture was written again as a 32-bit BMP.
            Assert.Equal(640 * 480 * 4 + 54, new FileInfo(Data("DEXIS.BMP")).Length);
            Pictures.AssertFrame(Data("DEXIS.BMP"), Color.Red);
        }

        [Fact]
        public void NoCameraLeavesAPlaceholderAndTheCaptureControlsOff_VirtualCamerasDoNotCount()
        {
            Cameras("Intraoral Camera", "USB Camera");
            Open();
            // Names Intraoral Camera as the virtual camera, and the list below must not count it
            // as a camera.
            Support.Put(dir, @"pf\IOC Snapshot\Settings.ini", "[VIRTUALCAMERA]\nVirtualCameraName=Intraoral Camera\n");
            Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", "USB Camera;Intraoral Camera");
            PlugIn(0x8004);
            Assert.Equal(new[] { "Intraoral Camera not found!" }, CameraList());
            // With only the placeholder listed, button2 and checkBox1 are disabled.
            Assert.False(Ui.Run(() => Field<Button>("button2").Enabled || Field<CheckBox>("checkBox1").Enabled));
            Close();

            // When the window is reopened with a device list holding only a separator, it starts
            // with the same placeholder.
            Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", ";");
            Open();
            Assert.Equal(new[] { "Intraoral Camera not found!" }, CameraList());
            Assert.False(Ui.Run(() => Field<Button>("button2").Enabled));
        }

        [Fact]
        public void StillsAreNamedDexisUnderscoreOnceDexis9Exists()
        {
            // DEXIS and DEXIS1 to DEXIS9 are all taken, so the next still must be DEXIS_1.BMP.
            foreach (string name in new[] { "DEXIS" }.Concat(Enumerable.Range(1, 9).Select(i => "DEXIS" + i)))
            {
                Pictures.Make(Data(name + ".BMP"), 8, 8, Color.Red);
            }
            Settings.Default.EnableStillPin = true;
            Settings.Default.EnableOneClickCapture = true;
            Open();
            PressCameraButton();
            Assert.True(Ui.WaitFor(() => File.Exists(Data("DEXIS_1.BMP"))), "no DEXIS_1.BMP");
        }

        [Fact]
        public void APhoneZipWithAnEntryOutsideTheAppDataFolderIsRefused()
        {
            Open();
            // What the listener writes for a message whose zip holds ../Transfer9.jpg.
            using (var zip = ZipFile.Open(data + @"\test.zip", ZipArchiveMode.Create))
            {
                // The entry name climbs one level out of the data folder.
                zip.CreateEntryFromFile(Pictures.Make(Path.Combine(dir, "Transfer1.jpg"), 40, 30, Color.Red), "../Transfer9.jpg");
            }
            // processZipFile is called by reflection. Whatever wraps the failure, its innermost
            // exception must be an IOException.
            Assert.IsType<IOException>(Assert.ThrowsAny<Exception>(() => Ui.Call(form, "processZipFile")).GetBaseException());
            // Nothing may be written beside the data folder, and no thumbnail may appear.
            Assert.False(File.Exists(Path.Combine(data, "..", "Transfer9.jpg")));
            Assert.Empty(Thumbnails());
        }
    }
}
