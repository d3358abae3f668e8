/*
 * Handles the still-capture and thumbnail part of the acquire form. A timer handler grabs one
 * frame from the still pin through StillPinClick and counts presses in ButtonPressed. A first
 * press either saves the frame as a JPEG at once (one-click mode) or shows it as a preview, which
 * a second timer handler then saves or discards. On load, PrepareScreen wires settings, device
 * notifications, the camera API and the thumbnail controller. TransferOrCapture then either hands
 * the waiting JPEGs to the TWAIN acquire request or clears the temp folders and sets up the camera
 * list. Saved files reach the thumbnail strip through m_Controller, whose add events call AddImage
 * on the UI thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DirectShowLib;
using Saraff.Twain.DS;
using Saraff.Twain.DS.Screen.Forms.Properties;
using EOSDigital.API;

namespace Saraff.Twain.DS.Screen.Forms
{
    sealed partial class AcquireForm : Form, ISampleGrabberCB, ISampleGrabber2CB, IDisposable
    {
        /// <summary>
        /// Runs once per grab. ButtonPressed drives a small state machine: the first press either
        /// saves the frame in one-click mode or shows it as a preview, and the second press hands
        /// over to CameraTimer2, which lets OnTimedEvent2 save it. CameraTimer is called on every
        /// exit path, including the early return when no frame arrived.
        /// </summary>
        private void OnTimedEvent(Object myObject, EventArgs myEventArgs)
        {
            // The cursor is set back to Default only on the one-click save path below; the preview
            // path leaves the wait cursor in place.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // The Bitmap made from the previous grab holds its own copy of the pixels, so the
            // buffer can be released here, just before the next grab replaces it.
            if (m_ip != System.IntPtr.Zero) { Marshal.FreeCoTaskMem(m_ip); m_ip = IntPtr.Zero; }

            // StillPinClick returns IntPtr.Zero if the grab throws or times out: no press is
            // counted and the next grab is armed.
            m_ip = StillPinClick();
            if (m_ip == IntPtr.Zero) { CameraTimer(); return; }
            // Turns off the WinForms check that throws when a control is touched from a thread
            // other than the one that created it, so textBox1 and the picture controls can be set
            // from this handler.
            CheckForIllegalCrossThreadCalls = false;
            // A successful grab counts as one press; textBox1 shows the running count.
            ButtonPressed++;
            textBox1.Text = ButtonPressed.ToString();

            // Only the first press builds StillPinImage. A later press grabs a new frame into m_ip
            // but does not turn it into a Bitmap, so the image that is saved is still the one
            // previewed on the first press.
            if (ButtonPressed == 1)
            {
                // Numbering for file names starts at 1 and counts up until an unused name is
                // found.
                int i = 1;
                StillPinImage = null;
                // The Bitmap over m_ip is copied, so StillPinImage owns its pixels and stays
                // valid while it is shown or saved after the next grab frees m_ip.
                StillPinImage = new Bitmap(Width2, Height2, Stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, m_ip).Clone(new Rectangle(0, 0, Width2, Height2), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                // Rotate180FlipX amounts to a vertical flip (the same as RotateNoneFlipY), so the
                // first row of the buffer ends up at the bottom of the image.
                StillPinImage.RotateFlip(RotateFlipType.Rotate180FlipX);
                // One-click mode saves the frame straight away with no preview step and returns
                // the form to the live view.
                if (Settings.Default.EnableOneClickCapture == true)
                {
                    string filename = "IOC";
                    string suffix = ".JPG";
                    string fullName = filename;
 
                    // Once the file numbered 9 with the plain base name exists, new names switch
                    // to the underscore prefix, so numbering restarts at 1 under that prefix.
                    if (File.Exists(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "IOC9.JPG")))
                    {
                        filename = @"IOC_";
                    }
                    // The name without a number is tried first. Example: if base.JPG and base1.JPG
                    // exist, the loop sets fullName to base1 and then base2, and the frame is
                    // saved as base2.JPG. With the underscore prefix the tries go base.JPG,
                    // base_1.JPG, base_2.JPG, and so on.
                    while (File.Exists(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", fullName + suffix)))
                    {
                        fullName = filename + i;
                        i++;
                    }
                    Image image = StillPinImage;
                    ImageCodecInfo myImageCodecInfo;
                    System.Drawing.Imaging.Encoder myEncoder;
                    EncoderParameters myEncoderParameters;

                    // First throws InvalidOperationException if no installed GDI+ encoder has the
                    // JPEG format GUID.
                    myImageCodecInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.

                    //An EncoderParameters object has an array of EncoderParameter

                    // objects. In this case, there is only one

                    // EncoderParameter object in the array.
                    myEncoderParameters = new EncoderParameters();

                    // 100 is the top of the 0–100 JPEG quality scale, which gives the least
                    // compression.
                    myEncoderParameters.Param = new[] { new EncoderParameter(myEncoder, 100L) };




                    image.Save(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", fullName + suffix), myImageCodecInfo, myEncoderParameters);
                    // The saved path goes to m_Controller, the same controller whose OnAdd events
                    // end in AddImage.
                    m_Controller.AddFile(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", fullName + suffix));

                    // Returns to the live view: the preview picture box is hidden, panel1 is
                    // shown, and the press count goes back to 0.
                    pictureBox1.Visible = false;
                    panel1.Visible = true;
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    textBox1.Text = "0";
                    ButtonPressed = 0;
                    CameraTimer();
                    return;
                }
                // Preview mode: the frame is stretched into pictureBox1, and ButtonPressed stays
                // at 1 until the next press.
                pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
                pictureBox1.Image = StillPinImage;
                panel1.Visible = false;
                pictureBox1.Visible = true;
            }
            // The second press starts CameraTimer2, whose handler OnTimedEvent2 does the save.
            if (ButtonPressed == 2)
            {
                CameraTimer2();

            }
            CameraTimer();
        }
        /// <summary>
        /// Acts on the press count left by OnTimedEvent. At 2 it saves StillPinImage as a JPEG and
        /// returns to live view. At 3 or 4 it drops the preview without saving. At any other count
        /// it only refreshes textBox1.
        /// </summary>
        private void OnTimedEvent2(Object myObject, EventArgs myEventArgs)
        {
            textBox1.Text = ButtonPressed.ToString();

            if (ButtonPressed == 2)
            {
                int i = 1;

                  // CameraTimer2 is called at the start of each acting branch, before any file
                  // work.
                  CameraTimer2();
                  
                string filename = "IOC";
                string suffix = ".JPG";
                string fullName = filename;

                // Applies the same naming rule as OnTimedEvent: the unnumbered name first, then
                // numbered names, with the underscore prefix once the file numbered 9 exists.
                if (File.Exists(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "IOC9.JPG")))
                {
                    filename = @"IOC_";
                }
                while (File.Exists(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", fullName + suffix)))
                {
                    fullName = filename +  i;
                    i++;
                }
                // StillPinImage was filled by the earlier press in OnTimedEvent and holds its own
                // copy of that frame.
                Image image = StillPinImage;
                ImageCodecInfo myImageCodecInfo;
                System.Drawing.Imaging.Encoder myEncoder;
                EncoderParameters myEncoderParameters;

                myImageCodecInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                myEncoder = System.Drawing.Imaging.Encoder.Quality;
                myEncoderParameters = new EncoderParameters();
                myEncoderParameters.Param = new[] { new EncoderParameter(myEncoder, 100L) };
                // Needs StillPinImage from the first press. The 3 and 4 branches below set it to
                // null.
                image.Save(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", fullName + suffix), myImageCodecInfo, myEncoderParameters);
                m_Controller.AddFile(Path.Combine(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", fullName + suffix));


              


                pictureBox1.Visible = false;
                panel1.Visible = true;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                textBox1.Text = "0";
                // Resets the count so the next grab is treated as a new first press.
                ButtonPressed = 0;
            }
            // Branches 3 and 4 do exactly the same thing: they drop the preview reference and go
            // back to the live view without writing a file.
            if (ButtonPressed == 3)
            {
                CameraTimer2();
                pictureBox1.Visible = false;
                panel1.Visible = true;

                textBox1.Text = "0";
                ButtonPressed = 0;
                StillPinImage = null;
            }
            if (ButtonPressed == 4)
            {
                CameraTimer2();
                pictureBox1.Visible = false;
                panel1.Visible = true;

                textBox1.Text = "0";
                ButtonPressed = 0;
                StillPinImage = null;
            }
        }
        /// <summary>
        /// Builds a 256×256 test image on a background filled with colorKey: a green disk with a
        /// black outline and three lines of text. One line is drawn in colorKey itself, so its
        /// glyph pixels match the key exactly. With anti-aliasing, edges blend into the key and
        /// produce colours close to it but not equal to it. With SmoothingMode.None and
        /// SingleBitPerPixelGridFit, every pixel is either exactly the key or clearly not. The
        /// caller owns and disposes the returned Bitmap.
        /// </summary>
        public static Bitmap GenerateColorKeyBitmap(Color colorKey, bool useAntiAlias)
        {
            Pen blackPen = new Pen(Color.Black, 2.0F);
            Brush greenBrush = new SolidBrush(Color.Green);
            Font verdana14 = new Font("Tahoma", 16F);
            Brush magentaBrush = new SolidBrush(colorKey);
            Brush whiteBrush = new SolidBrush(Color.White);


            // Format24bppRgb has no alpha channel, so the key colour is the only way this image
            // can mark background.
            Bitmap workingBitmap = new Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics graphics = Graphics.FromImage(workingBitmap);
            if (useAntiAlias == true)
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }
            else
            {
                graphics.SmoothingMode = SmoothingMode.None;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            }

            // Clearing to colorKey makes every pixel not painted below equal to the key.
            graphics.Clear(colorKey);
            graphics.FillEllipse(greenBrush, 50, 50, 155, 155);
            graphics.DrawEllipse(blackPen, 50, 50, 155, 155);
            graphics.DrawString("Some text...", verdana14, magentaBrush, 70, 120);
            graphics.DrawString("Other text...", verdana14, whiteBrush, 10, 10);
            graphics.DrawString("Text again...", verdana14, whiteBrush, 120, 220);

            blackPen.Dispose();
            greenBrush.Dispose();
            verdana14.Dispose();
            whiteBrush.Dispose();
            graphics.Dispose();

            return workingBitmap;
        }
        /// <summary>
        /// Builds a 256×256 ARGB test image with a transparent background and four 110-pixel
        /// circles in a 2×2 grid. The alpha values 63, 127, 191 and 255 are about 25, 50, 75 and
        /// 100 percent of 255 (63/255 ≈ 0.247). The caller owns the returned Bitmap.
        /// </summary>
        public static Bitmap GenerateAlphaBitmap()
        {

            int alpha25 = 63;
            int alpha50 = 127;
            int alpha75 = 191;
            int alpha100 = 255;
            Pen blackPen = new Pen(Color.Black, 2.0F);
            Brush v25Brush = new SolidBrush(Color.FromArgb(alpha25, Color.Violet));
            Brush r50Brush = new SolidBrush(Color.FromArgb(alpha50, Color.Red));
            Brush g75Brush = new SolidBrush(Color.FromArgb(alpha75, Color.Green));
            Brush b100Brush = new SolidBrush(Color.FromArgb(alpha100, Color.Blue));
            Font verdana14 = new Font("Tahoma", 16F);
            Brush whiteBrush = new SolidBrush(Color.FromArgb(255, Color.White));


            // Format32bppArgb keeps per-pixel alpha, which the partly transparent brushes below
            // need.
            Bitmap workingBitmap = new Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(workingBitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;


            // Color.Transparent sets alpha to 0 everywhere outside the circles.
            graphics.Clear(Color.Transparent);
            // Circles start at 9 and 137. 9 + 110 = 119 leaves an 18-pixel gap to 137, and 137 +
            // 110 = 247 leaves a 9-pixel margin on the 256-pixel edge, matching the margin on the
            // left.
            graphics.FillEllipse(v25Brush, 9, 9, 110, 110);
            graphics.DrawEllipse(blackPen, 9, 9, 110, 110);
            graphics.DrawString("25%", verdana14, whiteBrush, 40, 50);

            graphics.FillEllipse(r50Brush, 137, 9, 110, 110);
            graphics.DrawEllipse(blackPen, 137, 9, 110, 110);
            graphics.DrawString("50%", verdana14, whiteBrush, 170, 50);

            graphics.FillEllipse(g75Brush, 9, 137, 110, 110);
            graphics.DrawEllipse(blackPen, 9, 137, 110, 110);
            graphics.DrawString("75%", verdana14, whiteBrush, 40, 180);

            graphics.FillEllipse(b100Brush, 137, 137, 110, 110);
            graphics.DrawEllipse(blackPen, 137, 137, 110, 110);
            graphics.DrawString("100%", verdana14, whiteBrush, 170, 180);

            blackPen.Dispose();
            v25Brush.Dispose();
            r50Brush.Dispose();
            g75Brush.Dispose();
            b100Brush.Dispose();
            verdana14.Dispose();
            whiteBrush.Dispose();
            graphics.Dispose();

            return workingBitmap;
        }
        /// <summary>
        /// The argument is counted in milliseconds, since it is passed to AddMilliseconds.
        /// WaitMilliseconds(100) waits about 0.1 s. The loop keeps pumping the message queue so the
        /// window stays responsive, and it keeps the CPU busy for the whole wait.
        /// </summary>
        private void WaitMilliseconds(int milliseconds)
        {
            // Zero or a negative value returns at once, without pumping messages.
            if (milliseconds < 1) return;
            DateTime _desired = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < _desired)
            {
                // DoEvents can run other queued handlers, such as timer ticks and clicks, in the
                // middle of this wait, so state they change may differ once the wait returns.
                System.Windows.Forms.Application.DoEvents();
            }
        }
        /// <summary>
        /// Order matters here: PrepareScreen sets DidCrash and the event wiring before the ini
        /// check runs, and TransferOrCapture runs only if the check passes.
        /// </summary>
        private void Form1_FormLoad(object sender, EventArgs e)
        {
            PrepareScreen();

            StringBuilder buffer = new StringBuilder(256);
            // When the key is missing, the call puts the default "Default" into the buffer, so a
            // missing key fails the check below. The size argument 256 matches the StringBuilder
            // capacity.
            GetPrivateProfileString("Settings", "ButtonPressed", "Default", buffer, 256, ProgramFilesx86() + "\\IOC Snapshot\\Camera1.ini");
            string s = buffer.ToString();





            // Only the exact strings yes and no let loading continue.
            if (s != "yes" && s != "no")
            {
                MessageBox.Show("Software needs to be licensed, program closing");

                // Kill ends the process at once, so FormClosing and FormClosed do not run.
                // DidCrash stays true, and the next start turns EnableVMR9 off.
                Process.GetCurrentProcess().Kill();
            }

            TransferOrCapture();
        }

        /// <summary>
        /// DidCrash works as a crash marker. It is set true here and cleared only in
        /// Form1_FormClosed, so if it is still true at start-up, the previous run did not close
        /// normally, and EnableVMR9 is switched off before anything else runs.
        /// </summary>
        private void PrepareScreen()
        {
            if (Settings.Default.DidCrash == true)
            {
                Settings.Default.EnableVMR9 = false;
                Settings.Default.Save();
            }
            Settings.Default.DidCrash = true;
            Settings.Default.Save();

            // All three registrations use the form's window handle, so reading Handle here creates
            // the window if it does not exist yet.
            RegisterUsbDeviceNotification(Handle);
            RegisterUsbDeviceNotification2(Handle);
            RegisterUsbDeviceNotification3(Handle);

            FileCopyNumber = 1;
            APIHandler = new CanonAPI();
            // Event handlers are attached before RefreshCamera runs, so whatever that call raises
            // already reaches them.
            APIHandler.CameraAdded += APIHandler_CameraAdded;
            ErrorHandler.SevereErrorHappened += ErrorHandler_SevereErrorHappened;
            ErrorHandler.NonSevereErrorHappened += ErrorHandler_NonSevereErrorHappened;
            RefreshCamera();
            IsInit = true;

            // The dialog is created once here. imageViewer_MouseDoubleClick makes a new one, with
            // the same crop handler, if this one has been disposed.
            m_ImageDialog = new ImageDialog();
            m_ImageDialog.CropImageChanged += new EventHandler<CropImageChangedArgs>(ImageDialog_CropImageChanged);
            // AddImage uses this delegate to call itself again on the UI thread.
            m_AddImageDelegate = new DelegateAddImage(AddImage);

            // The controller's start, add, add-and-scroll and end events map to the handlers
            // further down. The two add events both end in AddImage.
            m_Controller = new ThumbnailController();
            m_Controller.OnStart += new ThumbnailControllerEventHandler(m_Controller_OnStart);
            m_Controller.OnAdd += new ThumbnailControllerEventHandler(m_Controller_OnAdd);
            m_Controller.OnAddScrollToBottom += new ThumbnailControllerEventHandler(m_Controller_OnAddScrollToBottom);
            m_Controller.OnEnd += new ThumbnailControllerEventHandler(m_Controller_OnEnd);


            panel1.LeftMouseClickOccured += new EventHandler(panel1_Click);
        }

        /// <summary>
        /// Runs in one of two modes. If the temp folder tree holds any .jpg file, an acquire
        /// request is raised and the method returns without touching the camera. Otherwise the
        /// image folders are cleared and the camera list is set up: either a no-camera layout or
        /// the full capture setup with restored settings.
        /// </summary>
        private void TransferOrCapture()
        {


            // The search includes subfolders, and EndsWith ignores case, so .JPG and .Jpg files
            // count too.
            if (System.IO.Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "*.*", System.IO.SearchOption.AllDirectories).Count(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)) > 0)
            {
                try
                {
                    if (Settings.Default.SingleImageTransfer == true)
                    {
                        int xferCount = 1;
                        // In single-image mode the request always asks for one transfer, however
                        // many files are waiting.
                        OnAcquireRequred(new AcquireEventArgs
                        {
                            Args = new Args
                            {

                                Resolution = (float)resolutionBindingSource.Current,
                                PixelType = (TwPixelType)pixelTypeBindingSource.Current,
                                FeederEnable = feederCheckBox.Checked,
                                XferCount = xferCount,
                                BitDepth = (ushort)bitDepthBindingSource.Current

                            }
                        });
                    }
                    else
                    {
                        // Otherwise one transfer is requested per file. Example: three .jpg files
                        // anywhere under the temp folder give XferCount = 3.
                        int xferCount = System.IO.Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "*.*", System.IO.SearchOption.AllDirectories).Count(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase));
                        OnAcquireRequred(new AcquireEventArgs
                        {
                            Args = new Args
                            {

                                Resolution = (float)resolutionBindingSource.Current,
                                PixelType = (TwPixelType)pixelTypeBindingSource.Current,
                                FeederEnable = feederCheckBox.Checked,
                                XferCount = xferCount,
                                BitDepth = (ushort)bitDepthBindingSource.Current

                            }
                        });
                    }
                }
                catch (Exception)
                {

                }
                return;

            }
            else
            {
                // Reached only when no .jpg file is in the temp folder tree. Leftover files are
                // deleted by name pattern in the temp folder's top level, and every file in the
                // top level of two further image folders under ProgramFilesx86() is deleted.
                foreach (string f in Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "tempImage*.jpg"))
                {
                    File.Delete(f);
                }
                foreach (string f in Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "IOC*.JPG"))
                {
                    File.Delete(f);
                }
                foreach (string f in Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "IMG_*.jpg"))
                {
                    File.Delete(f);
                }
                foreach (string f in Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "iPhoneSnap*.jpg"))
                {
                    File.Delete(f);
                }
                foreach (string f in Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "Snowy*.jpg"))
                {
                    File.Delete(f);
                }
                foreach (string f in Directory.GetFiles(ProgramFilesx86() + @"\IOC Snapshot\Files\SnowyImageCopy\FlashAirImages", "*.*"))
                {
                    File.Delete(f);
                }
                foreach (string f in Directory.GetFiles(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages", "Airnef*.jpg"))
                {
                    File.Delete(f);
                }
                foreach (string f in Directory.GetFiles(ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\Images", "*.*"))
                {
                    File.Delete(f);
                }
            }


           

            // The configured source index must fall inside the enumerated device list. Example:
            // index 0 with no devices gives 1 > 0, which selects the no-camera layout. Index 0
            // with one device gives 1 > 1, which is false, so the capture setup runs.
            DsDevice[] _SystemCamReference = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            if ((_VideoSourceIndex + 1) > _SystemCamReference.Length)
            {
                // No-camera layout: capture controls are disabled and a placeholder entry is
                // selected. VIDEOWIDTHCAPTURE = 0 is what Form1_FormClosing checks to skip
                // CloseInterfaces.
                button1.Enabled = false;
                button2.Enabled = false;
                checkBox1.Enabled = false;
                checkBox4.Enabled = false;
                checkBox5.Enabled = false;
                this.MinimumSize = new System.Drawing.Size(813, 721);
                comboBox1.Items.Add("Intraoral Camera not found!");
                comboBox1.SelectedIndex = 0;
                VIDEOWIDTHCAPTURE = 0;
                VIDEOHEIGHTCAPTURE = 0;
                FormBorderStyle = FormBorderStyle.FixedSingle;
                WindowState = System.Windows.Forms.FormWindowState.Normal;

                // A saved window rectangle is used as it is only if it is non-empty and visible on
                // some screen. Otherwise the default location is used, keeping the saved size when
                // there is one. ReallyCenterToScreen runs after either choice.
                StartPosition = FormStartPosition.WindowsDefaultBounds;

                //set window location
                if (Settings.Default.WindowPosition != Rectangle.Empty && IsVisibleOnAnyScreen(Settings.Default.WindowPosition))
                {
                    StartPosition = FormStartPosition.Manual;
                    DesktopBounds = Settings.Default.WindowPosition;
                }

                //set window size
                else
                {
                    StartPosition = FormStartPosition.WindowsDefaultLocation;

                    if (Settings.Default.WindowPosition != Rectangle.Empty)
                    {
                        this.Size = Settings.Default.WindowPosition.Size;
                    }



                }




                ReallyCenterToScreen();








                // In this method windowInitialized is set only in the no-camera branch.
                windowInitialized = true;
            }
            else

            {
                // Capture setup: each checkbox is restored from Settings. The still-pin state is
                // also written to the settings ini as Enabled or Disabled.
                if (Settings.Default.EnableStillPin == true)
                {
                    checkBox1.Checked = true;
                    WritePrivateProfileString("TWAIN", "StillPin", "Enabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                }
                else
                {
                    checkBox1.Checked = false;

                    WritePrivateProfileString("TWAIN", "StillPin", "Disabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                }
                if (Settings.Default.EnableStillPinTrigger == true)
                {
                    checkBox2.Checked = true;
                }
                else
                {
                    checkBox2.Checked = false;
                }


                if (Settings.Default.EnableStillPinExternalTrigger == true)
                {
                    checkBox3.Checked = true;
                }
                else
                {
                    checkBox3.Checked = false;
                }


                if (Settings.Default.EnableOneClickCapture == true)
                {
                    checkBox4.Checked = true;
                }
                else
                {
                    checkBox4.Checked = false;
                }

                if (Settings.Default.EnableVMR9 == true)
                {
                    checkBox5.Checked = true;
                }
                else
                {
                    checkBox5.Checked = false;
                }

                // UnHide only ever shows checkBox2 and checkBox3; nothing here hides them again.
                if (Settings.Default.UnHide == true)
                {
                    checkBox2.Visible = true;
                    checkBox3.Visible = true;
                }
                // checkBox6 is only ever checked here, never cleared.
                if (Settings.Default.SingleImageTransfer == true)
                {
                    checkBox6.Checked = true;
                }

                // Pumps messages for about 100 ms before PreCapture runs.
                WaitMilliseconds(100);

                PreCapture();




                // Fills comboBox1 with the name of every video input device found.
                foreach (DsDevice device in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
                {
                    comboBox1.Items.Add(device.Name);

                    for (int i = 0; i < comboBox1.Items.Count; i++)
                    {
                        if (comboBox1.Items[i].ToString().StartsWith("Virtual"))
                        {
                            comboBox1.FindString("Virtual");
                        }

                    }

                }
                // Setting SelectedItem to a name that is not in the list leaves nothing selected,
                // so the fallback below takes over.
                if (Settings.Default.CameraSelection != "")
                {
                    comboBox1.SelectedItem = Settings.Default.CameraSelection;
                }
                // Fallback: with an empty list a placeholder is added. Otherwise the first device
                // is picked, its filter is created and its name is saved. When the saved name did
                // match, this method does not call CreateFilter.
                if (comboBox1.SelectedItem == null)
                {
                    if (comboBox1.Items.Count == 0)
                    {
                        comboBox1.Items.Add("Intraoral Camera not found!");

                        comboBox1.SelectedIndex = 0;
              
                    }
                    else
                    {
                        if (comboBox1.Items.Count > 0)
                        {
                            comboBox1.SelectedIndex = 0;
                        }

                        String cameraname = comboBox1.SelectedItem.ToString();
                        theDevice = CreateFilter(FilterCategory.VideoInputDevice, cameraname);
                        Settings.Default.CameraSelection = cameraname;
                        Settings.Default.Save();
                    }
                }
          
                connectToJoystick();
                WritePrivateProfileString("TWAIN", "TakeFocus", "yes", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                enableMD1070Timer();
            }
        }
        /// <summary>
        /// Does nothing while no thumbnail is active. Otherwise a copy of the cropped image is
        /// saved as a quality-100 JPEG to e.fileName, the active viewer reloads from that file at
        /// 256×256, and the form repaints.
        /// </summary>
        private void ImageDialog_CropImageChanged(object sender, CropImageChangedArgs e)
        {
            if (m_ActiveImageViewer != null)
            {
                Bitmap img = new Bitmap(e.CropImage);

                ImageCodecInfo myImageCodecInfo;
                System.Drawing.Imaging.Encoder myEncoder;
                EncoderParameters myEncoderParameters;

                myImageCodecInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

                // Create an Encoder object based on the GUID

                // for the Quality parameter category.
                myEncoder = System.Drawing.Imaging.Encoder.Quality;

                // Create an EncoderParameters object.

                //An EncoderParameters object has an array of EncoderParameter

                // objects. In this case, there is only one

                // EncoderParameter object in the array.
                myEncoderParameters = new EncoderParameters();

                myEncoderParameters.Param = new[] { new EncoderParameter(myEncoder, 100L) };




                img.Save(e.fileName, myImageCodecInfo, myEncoderParameters);

                m_ActiveImageViewer.LoadImage(e.fileName, 256, 256);
                this.Invalidate();
            }
        }
        /// <summary>
        /// Shutdown order: the device notification is unregistered and the DirectShow interfaces
        /// are closed (only if a capture size was set up). Window size and camera choice are saved,
        /// the listener and the other image sources are stopped, and the camera objects are
        /// disposed. A dispose error is reported as non-severe and does not stop the form from
        /// closing.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            UnregisterUsbDeviceNotification(Handle);

        
            if (VIDEOWIDTHCAPTURE != 0)
            {
                CloseInterfaces();
                
            }

            Settings.Default.Size = Size;
            // If nothing is selected, the stored camera name is kept rather than being overwritten
            // with null.
            Settings.Default.CameraSelection = comboBox1.SelectedItem?.ToString() ?? Settings.Default.CameraSelection;




            Settings.Default.Save();
           


            // A ControlDark background on button3 is the sign that the listener is running.
            if (button3.BackColor == SystemColors.ControlDark)
            {
                
                    iPhoneStopListener();
                
                
            }
            disableSnowy();
            disableAirnef();
            disableMD1070Timer();
            try
            {
                // IsInit is cleared before the camera objects are disposed.
                IsInit = false;
                MainCamera?.Dispose();
                APIHandler?.Dispose();
            }
            catch(Exception ex)
            {
                ReportError(ex.Message, false);
            }
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing DidCrash here, the last step of a normal close, is what keeps PrepareScreen
            // from treating the next start as a crash.
            Settings.Default.DidCrash = false;
            Settings.Default.Save();
            base.Dispose();
           
        }
        private void buttonBrowseFolder_Click(object sender, EventArgs e)
        {

            AddFolder();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Sets the flag that asks the controller to stop an ongoing scan.
            m_Controller.CancelScanning = true;
        }

        /// <summary>
        /// Existing thumbnails are removed before the controller scans the temp folder again, so
        /// each file ends up in the strip once.
        /// </summary>
        public void AddFolder()
        {
            flowLayoutPanelMain.Controls.Clear();
            m_Controller.AddFolder(ProgramFilesx86DB() + @"\IOC Snapshot\Files\IOC Snapshot Twain\TempImages");
        }

        private void m_Controller_OnStart(object sender, ThumbnailControllerEventArgs e)
        {
        }

        private void m_Controller_OnAdd(object sender, ThumbnailControllerEventArgs e)
        {
              // AddImage itself moves the work to the UI thread when this event arrives from
              // another thread.
              AddImage(e.ImageFilename);
             this.Invalidate();
        }

        private void m_Controller_OnAddScrollToBottom(object sender, ThumbnailControllerEventArgs e)
        {
            // Same as OnAdd, but ScrollToBottom then brings the new thumbnail into view.
            AddImage(e.ImageFilename);
            this.Invalidate();
            ScrollToBottom();
           
        }

        private void m_Controller_OnEnd(object sender, ThumbnailControllerEventArgs e)
        {
         if (InvokeRequired == true)
            {
                Invoke(new ThumbnailControllerEventHandler(m_Controller_OnEnd), new object[] { sender, e });
            }
    
        }

        /// <summary>
        /// When called off the UI thread, AddImage re-runs itself there through Invoke, which
        /// blocks until the thumbnail is added, and then returns. On the UI thread it builds a
        /// square viewer ImageSize pixels wide, loads the file at 256×256, wires the click
        /// handlers, and subscribes the viewer to OnImageSizeChanged so the size track bar resizes
        /// every thumbnail.
        /// </summary>
        private void AddImage(string imageFilename)
        {
            if (InvokeRequired == true)
            {


                Invoke(m_AddImageDelegate, new object[] { imageFilename });
                return;
            }

                  int imageSize = ImageSize;
            ImageViewer imageViewer = new ImageViewer();
            imageViewer.LoadImage(imageFilename, 256, 256);
            imageViewer.Width = imageSize;
            imageViewer.Height = imageSize;
            imageViewer.IsThumbnail = true;
            imageViewer.MouseClick += new MouseEventHandler(imageViewer_MouseClick);
            imageViewer.MouseDoubleClick += new MouseEventHandler(imageViewer_MouseDoubleClick);
            OnImageSizeChanged += new ThumbnailImageEventHandler(imageViewer.ImageSizeChanged);

            flowLayoutPanelMain.Controls.Add(imageViewer);
        }

        /// <summary>
        /// Both buttons make the clicked viewer the active one and clear the previous one's
        /// highlight. A right click also asks before deleting: on Yes, the viewer is removed from
        /// the strip and its file path is passed to the image dialog's DeleteImage.
        /// </summary>
        private void imageViewer_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_ActiveImageViewer != null)
                {
                    m_ActiveImageViewer.IsActive = false;
                }
                m_ActiveImageViewer = (ImageViewer)sender;
                m_ActiveImageViewer.IsActive = true;
            }

            if (e.Button == MouseButtons.Right)
            {
                if (m_ActiveImageViewer != null)
                {
                    m_ActiveImageViewer.IsActive = false;
                }
                m_ActiveImageViewer = (ImageViewer)sender;
                m_ActiveImageViewer.IsActive = true;
                if (System.Windows.Forms.MessageBox.Show("Do you really want to delete the image?", "Confirm Image Deletion", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    ImageViewer m_ImageViewer = sender as ImageViewer;
                    if (m_ImageViewer != null)
                    {

                        flowLayoutPanelMain.Controls.Remove(m_ImageViewer);
                    }
                    // m_ActiveImageViewer is the sender at this point (set above), so the path
                    // belongs to the viewer just removed.
                    string m_Image = string.Copy(m_ActiveImageViewer.ImageLocation);
                    m_ActiveImageViewer.IsActive = false;
                    m_ImageDialog.DeleteImage(m_Image);
                }
            }
        }

        /// <summary>
        /// A left double click makes the viewer active and opens its image in the shared
        /// ImageDialog. A dialog shown with Show is disposed once it is closed, so a new one is
        /// built with the crop handler attached again.
        /// </summary>
        private void imageViewer_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_ActiveImageViewer != null)
                {
                    m_ActiveImageViewer.IsActive = false;
                }

                m_ActiveImageViewer = (ImageViewer)sender;
                m_ActiveImageViewer.IsActive = true;
                if (m_ImageDialog.IsDisposed)
                {
                    m_ImageDialog = new ImageDialog();
                    m_ImageDialog.CropImageChanged += new EventHandler<CropImageChangedArgs>(ImageDialog_CropImageChanged);
                }
                if (!m_ImageDialog.Visible)
                {
                    m_ImageDialog.Show();
                }
                m_ImageDialog.SetImage(m_ActiveImageViewer.ImageLocation);
            }
        }






        /// <summary>
        /// Sends the new ImageSize to every viewer that AddImage subscribed to OnImageSizeChanged.
        /// </summary>
        private void trackBarSize_ValueChanged(object sender, EventArgs e)
        {
            OnImageSizeChanged(this, new ThumbnailImageEventArgs(ImageSize));
        }
        private void MainForm_Load(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Acts only when the vertical scroll bar is visible. Both actions are queued with
        /// BeginInvoke, so they run after the current handler, in order: first the scroll value is
        /// moved to its maximum, then layout is redone.
        /// </summary>
        public void ScrollToBottom() {
            //  For vertically scrolling
            if (flowLayoutPanelMain.VerticalScroll.Visible)
            {
                flowLayoutPanelMain.BeginInvoke(new Action(() =>
                   {
                       flowLayoutPanelMain.VerticalScroll.Value = flowLayoutPanelMain.VerticalScroll.Maximum;
                   }));
                  flowLayoutPanelMain.BeginInvoke(new Action(() => flowLayoutPanelMain.PerformLayout()));
            }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Allocates the frame buffer, arms the grabber for one frame and waits up to 9,999,000 ms
        /// for the callback. The caller owns the returned buffer and must free it with
        /// FreeCoTaskMem; after a failure or a timeout it is IntPtr.Zero.
        /// </summary>
        public IntPtr StillPinClick()
        {
            // The event is reset first, so a signal left over from an earlier frame cannot end
            // this wait early.
            m_PictureReady.Reset();
            // Math.Abs keeps the size positive if the stride is negative. Example: a 640-pixel
            // 24-bit frame with a stride of 1920 and 480 rows needs 1920 × 480 = 921,600 bytes.
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);
            try
            {
                // m_WantOne asks for a single frame; the wait below ends when m_PictureReady is
                // set.
                m_WantOne = true;

                // The trigger modes are set only when a video control interface exists. If both
                // settings are on, SetMode is called twice, and the external-trigger mode is set
                // last.
                if (m_VidControl != null)
                {
                    if (Settings.Default.EnableStillPinTrigger == true)
                    {
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.Trigger);
                    }
                    if(Settings.Default.EnableStillPinExternalTrigger == true)
                    {
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.ExternalTriggerEnable);
                    }
                }
                // 9,999,000 ms is about 2.8 hours (9,999,000 / 3,600,000 ≈ 2.78).
                if (!m_PictureReady.WaitOne(9999000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }
            }
            catch
            {
                // After an exception or a timeout the buffer is freed here and IntPtr.Zero is
                // returned instead of a pointer.
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
                return m_ipBuffer;
            }


            // On success the same pointer is also kept in m_ipBuffer. OnTimedEvent stores it in
            // m_ip and frees it before the next grab.
            return m_ipBuffer;
        }
        /// <summary>
        /// Works like StillPinClick for the capture pin, but a timeout or failure is passed on as
        /// an exception (StillPinClick returns IntPtr.Zero). The buffer is freed first.
        /// </summary>
        public IntPtr CapturePinClick()
        {
            // The capture-pin event is reset for the same reason as in StillPinClick.
            m_PictureReady2.Reset();
            // The capture frame, as snapImage reads it: 24-bit rows of VIDEOWIDTHCAPTURE pixels.
            m_ipBuffer2 = Marshal.AllocCoTaskMem(3 * VIDEOWIDTHCAPTURE * VIDEOHEIGHTCAPTURE);
            try
            {
                // m_WantOne2 and m_PictureReady2 form the capture-pin handshake, separate from the
                // still-pin pair.
                m_WantOne2 = true;
                if (m_VidControl != null)
                {
                    IPin pinCapture = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    if (pinCapture != null) Marshal.ReleaseComObject(pinCapture);
                }
                if (!m_PictureReady2.WaitOne(9999000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }
            }
            catch
            {
                Marshal.FreeCoTaskMem(m_ipBuffer2);
                m_ipBuffer2 = IntPtr.Zero;
                // A bare throw rethrows the original exception with its stack trace intact, after
                // the buffer has been freed.
                throw;
            }


            return m_ipBuffer2;
        }
        /// <summary>
        /// Gives the still frame's width in pixels. OnTimedEvent uses it with Height2 and Stride to
        /// wrap the grabbed buffer as a Bitmap.
        /// </summary>
        public int Width2
        {
            get
            {
                return m_VIDEOWIDTH;
            }
        }
    }
}
