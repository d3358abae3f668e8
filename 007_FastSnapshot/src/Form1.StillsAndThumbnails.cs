/*
 * Takes stills from a DirectShow still pin, saves them as JPEG files in the user's local app-data
 * folder, and shows them as thumbnails that can be opened, cropped or deleted. OnTimedEvent takes
 * a still through StillPinClick, which waits until m_PictureReady is signalled and returns the
 * filled buffer. ButtonPressed then counts stills, and OnTimedEvent and OnTimedEvent2 read it to
 * preview, save or drop the first one. Saved files reach m_Controller, whose events come back
 * through AddImage to fill flowLayoutPanelMain. The file also starts and stops an external copy
 * tool, sizes the window for the video, limits error boxes and declares the Windows calls it uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DirectShowLib;
using Newtonsoft.Json;
using FastSnapshot.Properties;
using PelvaBex;

namespace FastSnapshot
{
    /// <summary>
    /// The still-pin timers and grabs, the thumbnail strip's handlers, the Snowy tool, the camera
    /// list and the Windows declarations.
    /// </summary>
    public partial class Form1
    {
        /// <summary>
        /// Handles the still timer. Each call gives up the previous still buffer, waits for a new
        /// still, and either previews it, saves it at once or passes on to the second timer,
        /// depending on how many stills ButtonPressed has counted.
        /// </summary>
        private void OnTimedEvent(Object myObject, EventArgs myEventArgs)
        {
            Cursor.Current = Cursors.WaitCursor;

            //release previous still image:
            if (m_ip != IntPtr.Zero)
            {
                // m_ip owns the buffer StillPinClick returned last time. It is freed here just
                // before it is replaced, so StillPinImage cannot share memory with it.
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }

            //Capture New still image:
            m_ip = StillPinClick();
            // No still came (the catch in StillPinClick freed the buffer): wait for the next one.
            if (m_ip == IntPtr.Zero)
            {
                CameraTimer();
                return;
            }

            // This switches off the cross-thread checks for every control in the process, so the
            // direct updates to textBox1 and pictureBox1 below are not reported if this handler
            // runs off the UI thread.
            Control.CheckForIllegalCrossThreadCalls = false;
            ButtonPressed++;
            textBox1.Text = ButtonPressed.ToString();
            // Only the first still is turned into StillPinImage. Later stills just raise the count
            // and are freed on the next call.
            if (ButtonPressed == 1)
            {
                int count = 1;
                StillPinImage = null;
                //Construct Still image (a copy: the next trigger frees m_ip)
                StillPinImage = new System.Drawing.Bitmap(Width2, Height2, Stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, m_ip).Clone(new Rectangle(0, 0, Width2, Height2), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                //flip image to correct orientation
                StillPinImage.RotateFlip(RotateFlipType.Rotate180FlipX);

                // With one-click capture on, the first still is saved straight away and the
                // counter goes back to 0, so the count never reaches 2 and the second timer plays
                // no part.
                if (FastSnapshot.Properties.Settings.Default.EnableOneClickCapture)
                {
                    string filename = "FastSnapshot";
                    string extension = ".jpg";
                    // tmp keeps the plain prefix even when filename switches below. The first name
                    // tried is therefore always FastSnapshot.jpg, and only the numbered names use
                    // the new prefix.
                    string tmp = filename;
                    // Once FastSnapshot9.jpg exists, new names switch to the FastSnapshot_ prefix.
                    if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "FastSnapshot9.jpg")))
                    {
                        filename = "FastSnapshot_";
                    }
                    // Example: if FastSnapshot.jpg, FastSnapshot1.jpg and FastSnapshot2.jpg exist,
                    // the loop tries FastSnapshot1 and FastSnapshot2 and stops at FastSnapshot3.
                    // If FastSnapshot9.jpg also exists, the names go FastSnapshot_1,
                    // FastSnapshot_2 and so on.
                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, tmp + extension)))
                    {
                        tmp = filename + count;
                        count++;
                    }

                    System.Drawing.Image img = StillPinImage;
                    // First throws if no installed encoder reports the JPEG format.
                    System.Drawing.Imaging.ImageCodecInfo jgpEncoder = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);

                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    System.Drawing.Imaging.Encoder myEncoder =
                        System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one
                    // EncoderParameter object in the array.
                    System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                    // On the JPEG quality scale of 0 to 100, a value of 100 asks for the highest
                    // quality.
                    System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    img.Save(Path.Combine(Application.LocalUserAppDataPath, tmp + extension), jgpEncoder, myEncoderParameters);
                    // The controller gets the same full path that was just written, so it can add
                    // the new file to the thumbnail strip.
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, tmp + extension));

                    pictureBox1.Visible = false;
                    panel1.Visible = true;

                    Cursor.Current = Cursors.Default;
                    textBox1.Text = "0";
                    ButtonPressed = 0;
                    CameraTimer();
                    return;
                }

                // Without one-click capture, the still is shown stretched over the video panel
                // until the second timer decides whether to keep it.
                pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
                pictureBox1.Image = StillPinImage;
                panel1.Visible = false;
                pictureBox1.Visible = true;
            }
            // A second still after the previewed one hands the decision to the second timer.
            if (ButtonPressed == 2)
            {
                CameraTimer2();
            }
            // Every path through this handler, including the early returns, ends by calling
            // CameraTimer again.
            CameraTimer();
        }

        /// <summary>
        /// Handles the second timer. At count 2 it saves the previewed still and resets the
        /// counter. At 3 or 4 it drops the preview, shows the live panel again and resets.
        /// </summary>
        private void OnTimedEvent2(Object myObject, EventArgs myEventArgs)
        {
            textBox1.Text = ButtonPressed.ToString();
            if (ButtonPressed == 2)
            {
                int count = 1;
                // What gets saved is StillPinImage, the still taken when the count was 1. The
                // second still only triggered the save and is never written.
                CameraTimer2();
                // SAVING IMAGE FOR FASTSNAPSHOT
                string filename = "FastSnapshot";
                string extension = ".jpg";
                string tmp = filename;
                // Same naming rule as in OnTimedEvent, including the switch to the FastSnapshot_
                // prefix.
                if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "FastSnapshot9.jpg")))
                {
                    filename = "FastSnapshot_";
                }
                while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, tmp + extension)))
                {
                    tmp = filename + count;
                    count++;
                }

                System.Drawing.Image img = StillPinImage;
                System.Drawing.Imaging.ImageCodecInfo jgpEncoder = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);

                // Create an Encoder object based on the GUID

                // for the Quality parameter category.
                System.Drawing.Imaging.Encoder myEncoder =
                    System.Drawing.Imaging.Encoder.Quality;

                // Create an EncoderParameters object.
                // An EncoderParameters object has an array of EncoderParameter
                // objects. In this case, there is only one
                // EncoderParameter object in the array.
                System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

                System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(Path.Combine(Application.LocalUserAppDataPath, tmp + extension), jgpEncoder, myEncoderParameters);
                m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, tmp + extension));

                pictureBox1.Visible = false;
                panel1.Visible = true;

                Cursor.Current = Cursors.Default;
                textBox1.Text = "0";
                // Setting the count to 0 here means the checks for 3 and 4 below cannot also fire
                // on this call.
                ButtonPressed = 0;
            }
            // Counts 3 and 4 are handled the same way: the preview is hidden and StillPinImage is
            // cleared without saving.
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
        /// Hands a still-pin frame to the caller. The caller owns the returned buffer and must free
        /// it with FreeCoTaskMem. It returns IntPtr.Zero when no frame arrived.
        /// </summary>
        public IntPtr StillPinClick()
        {


            // The event is reset before the trigger is sent, so a signal left over from an earlier
            // frame cannot end the wait early.
            m_PictureReady.Reset();
            // Room for one frame: for example, a stride of 1920 bytes (640 pixels × 3) and a
            // height of 480 give 921,600 bytes. Math.Abs keeps the size positive if the stride is
            // negative.
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);

            try
            {
                // m_WantOne is set before any trigger, so the frame the trigger produces is
                // already asked for when it arrives.
                m_WantOne = true;

                if (m_VidControl != null)
                {
                    // Each setting sends its own SetMode call. With both on, the external-trigger
                    // mode is sent second.
                    if (Settings.Default.EnableStillPinTrigger == true)
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.Trigger);
                    if (Settings.Default.EnableStillPinExternalTrigger == true)
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.ExternalTriggerEnable);
                }
                // The wait is 9,999,000 ms, about 2.8 hours. A timeout throws, and the catch below
                // frees the buffer.
                if (!m_PictureReady.WaitOne(9999000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }

            }
            catch
            {
                // On any failure the buffer is freed and zero comes back, and OnTimedEvent checks
                // for that before building a bitmap.
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
                return m_ipBuffer;
            }

            return m_ipBuffer;
        }

        /// <summary>
        /// Waits for one capture-pin frame into m_ipBuffer2, which the caller then owns. Unlike
        /// StillPinClick, a failure is rethrown rather than returned as zero.
        /// </summary>
        public IntPtr CapturePinClick()
        {

            m_PictureReady2.Reset();
            m_ipBuffer2 = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);

            try
            {
                m_WantOne2 = true;


                if (m_VidControl != null)
                {
                    // The capture pin is only looked up and released at once. No mode is set on it
                    // here.
                    IPin pinCapture = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    if (pinCapture != null)
                    {
                        Marshal.ReleaseComObject(pinCapture);
                    }
                }

                // As in StillPinClick, a timeout here throws. The catch below frees the buffer
                // and rethrows to the caller.
                if (!m_PictureReady2.WaitOne(9999000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }

            }
            catch
            {
                Marshal.FreeCoTaskMem(m_ipBuffer2);
                m_ipBuffer2 = IntPtr.Zero;
                throw;
            }

            return m_ipBuffer2;
        }


        /// <summary>
        /// Width2, Height2 and Stride give the frame layout the still bitmap is built from, so they
        /// must match the buffer StillPinClick filled.
        /// </summary>
        public int Width2
        {
            get { return m_VIDEOWIDTH; }
        }
        public int Height2
        {
            get { return m_VIDEOHEIGHT; }
        }

        public int Stride
        {
            get { return m_stride; }
        }

        // ////////////////////////////////////////////////////////////////////////////////////////////////////
        // START OF DIRECTSHOW

        private void buttonBrowseFolder_Click(object sender, EventArgs e)
        {
            AddFolder();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // This only raises the controller's cancel flag. The controller decides when to check
            // it.
            m_Controller.CancelScanning = true;
        }
        private void AddFolder()
        {
            // Clear control
            flowLayoutPanelMain.Controls.Clear();
            // The strip is cleared first, so the controller's scan adds each file in the folder
            // once rather than next to the thumbnails already shown.
            m_Controller.AddFolder(Application.LocalUserAppDataPath);
        }


        private void m_Controller_OnStart(object sender, ThumbnailControllerEventArgs e)
        {


        }

        private void m_Controller_OnAdd(object sender, ThumbnailControllerEventArgs e)
        {
            AddImage(e.ImageFilename);
            Invalidate();
        }
        /// <summary>
        /// Used for files added one at a time, so the newest thumbnail at the bottom of the strip
        /// comes into view.
        /// </summary>
        private void m_Controller_OnAddScrollToBottom(object sender, ThumbnailControllerEventArgs e)
        {
            AddImage(e.ImageFilename);
            Invalidate();
            ScrollToBottom();
        }

        private void m_Controller_OnEnd(object sender, ThumbnailControllerEventArgs e)
        {
            // When raised off the UI thread, this calls itself again on the UI thread. On the UI
            // thread it does nothing.
            if (InvokeRequired)
                Invoke(new ThumbnailControllerEventHandler(m_Controller_OnEnd), new object[] { sender, e });
        }

        /// <summary>
        /// Builds one thumbnail for a file. A call from a worker thread is passed to the UI thread
        /// through m_AddImageDelegate, because only that thread may add controls.
        /// </summary>
        private void AddImage(string imageFilename)
        {
            if (InvokeRequired)
            {
                Invoke(m_AddImageDelegate, new object[] { imageFilename });
                return;
            }

            int size = ImageSize;

            ImageViewer viewer = new ImageViewer();
            // The image is loaded at up to 256 × 256, and the viewer is then sized to the current
            // size-bar value.
            viewer.LoadImage(imageFilename, 256, 256);
            viewer.Width = size;
            viewer.Height = size;
            viewer.IsThumbnail = true;

            viewer.MouseClick += new MouseEventHandler(imageViewer_MouseClick);
            viewer.MouseDoubleClick += new MouseEventHandler(imageViewer_MouseDoubleClick);
            // Each viewer subscribes to the size event, so moving the size bar resizes every
            // thumbnail at once.
            OnImageSizeChanged += new ThumbnailImageEventHandler(viewer.ImageSizeChanged);

            flowLayoutPanelMain.Controls.Add(viewer);
        }

        /// <summary>
        /// A left click makes the clicked thumbnail the only active one. A right click does the
        /// same, then asks whether to delete the image.
        /// </summary>
        private void imageViewer_MouseClick(object sender, MouseEventArgs e)
        {
                // Update active image viewer to show the active border
                if (e.Button == MouseButtons.Left)
                {
                if (m_ActiveImageViewer != null)
                    m_ActiveImageViewer.IsActive = false;

                m_ActiveImageViewer = (ImageViewer)sender;
                m_ActiveImageViewer.IsActive = true;
                }


                if (e.Button == MouseButtons.Right)
                {

                if (m_ActiveImageViewer != null)
                    m_ActiveImageViewer.IsActive = false;
                m_ActiveImageViewer = (ImageViewer)sender;
                m_ActiveImageViewer.IsActive = true;


                DialogResult result2 = MessageBox.Show(
                   "Do you really want to delete the image?",
                   "Confirm Image Deletion",
                   MessageBoxButtons.YesNo);

                if (result2 == DialogResult.Yes)
                {

                    ImageViewer viewer;

                    viewer = sender as ImageViewer;
                    if (viewer != null)
                        flowLayoutPanelMain.Controls.Remove(viewer);

                    // The path is read before the viewer is deactivated and its file deleted
                    // through the dialog.
                    string fullImageLocation = string.Copy(m_ActiveImageViewer.ImageLocation);

                    m_ActiveImageViewer.IsActive = false;

                    m_ImageDialog.DeleteImage(fullImageLocation);
                }

            }


        }

        /// <summary>
        /// A left double click selects the thumbnail and shows its full image in the image dialog,
        /// creating a new dialog if the old one was closed.
        /// </summary>
        private void imageViewer_MouseDoubleClick(object sender, MouseEventArgs e)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        if (m_ActiveImageViewer != null)
                            m_ActiveImageViewer.IsActive = false;

                        m_ActiveImageViewer = (ImageViewer)sender;
                        m_ActiveImageViewer.IsActive = true;

                        // Create new image dialog if disposed
                        if (m_ImageDialog.IsDisposed)
                        {
                            m_ImageDialog = new ImageDialog();
                            // A new dialog needs the crop handler attached again, or crops made in
                            // it would not be saved.
                            m_ImageDialog.CropImageChanged += new EventHandler<CropImageChangedArgs>(ImageDialog_CropImageChanged);
                        }

                        // Open dialog
                        if (!m_ImageDialog.Visible)
                            m_ImageDialog.Show();

                        // Display image
                        m_ImageDialog.SetImage(m_ActiveImageViewer.ImageLocation);
                    }
                }

        private void trackBarSize_ValueChanged(object sender, EventArgs e)
        {
            // Passes the new size to every viewer that AddImage subscribed.
            OnImageSizeChanged(this, new ThumbnailImageEventArgs(ImageSize));
        }

        public void ScrollToBottom()
        {
            if (flowLayoutPanelMain.VerticalScroll.Visible)
            {

                // Both steps are posted rather than run at once, so they run after the current
                // message, when the newly added thumbnail has already made the scroll range
                // larger. They run in this order: scroll to the end, then lay out.
                flowLayoutPanelMain.BeginInvoke(new Action(() => flowLayoutPanelMain.VerticalScroll.Value = flowLayoutPanelMain.VerticalScroll.Maximum));
                flowLayoutPanelMain.BeginInvoke(new Action(() => flowLayoutPanelMain.PerformLayout()));
            }
        }

        private void disableSnowy()
        {
            // Every running process with the tool's name is killed, and each one is waited on
            // before its handle is released.
            foreach (var process in Process.GetProcessesByName("SnowyImageCopy"))
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            // The folder timer may only be switched on the UI thread, so a call from another
            // thread posts the change there.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    snowyfolderTimer.Enabled = false;
                }));
            }
            else
            {
                snowyfolderTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Sets the smallest window size for the video at full size (1) or at half size (2), with
        /// the controls beside and below it; with no usable frame size, that of a 640x480 camera.
        /// </summary>
        private void SetMinimumFormSize(int divisor)
        {
            // Width and height are checked apart. Example: 1280 × 720 with a divisor of 2 gives a
            // minimum of 813 × 530, and no frame size gives 813 × 650. The default 640 × 480 is
            // not divided.
            int width = VIDEOWIDTHCAPTURE == 0 ? 640 : VIDEOWIDTHCAPTURE / divisor;
            int height = VIDEOHEIGHTCAPTURE == 0 ? 480 : VIDEOHEIGHTCAPTURE / divisor;
            MinimumSize = new System.Drawing.Size(width + 173, height + 170);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            var i = 1;
            const string pre = "FastSnapshot";
            const string fileExtension = ".jpg";
            var fileName = pre;
            // Same naming rule as the C key: FastSnapshot.jpg, then FastSnapshot1.jpg and so on.
            while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + fileExtension)))
            {
                fileName = pre + i;
                i++;
            }
            Cursor.Current = Cursors.WaitCursor;
            // The name was chosen before snapImage runs, and that free name is what the controller
            // is given.
            snapImage();
            m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, fileName + fileExtension));
            Cursor.Current = Cursors.Default;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The placeholder entry shown when no camera is found must not rebuild the graph.
            if (comboBox1.GetItemText(comboBox1.SelectedItem) == "Intraoral Camera not found!")
            {
                return;
            }
            ChangeGraph();
        }


        /// <summary>
        /// Saves a crop from the image dialog over its file at the highest JPEG quality, then
        /// reloads the active thumbnail. Without an active viewer the crop is not saved.
        /// </summary>
        private void ImageDialog_CropImageChanged(object sender, CropImageChangedArgs e)
        {
            if (m_ActiveImageViewer != null)
            {
                // The crop is copied into a new Bitmap, and the copy is what gets encoded.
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

                // Loading the file again makes the thumbnail show the cropped image instead of the
                // old one.
                m_ActiveImageViewer.LoadImage(e.fileName, 256, 256);
                this.Invalidate();
            }
        }

        private void enableSnowy()
        {
            // The copy tool runs until it is killed; its images are picked up by
            // `snowyfolderTimer`.
            Process.Start(ProgramFilesx86() + @"\LANRAREL Snapshot\Files\SnowyImageCopy\SnowyImageCopy.exe");
            // Same thread rule as in disableSnowy: the folder timer is switched on only on the UI
            // thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    snowyfolderTimer.Enabled = true;
                }));
            }
            else
            {
                snowyfolderTimer.Enabled = true;
            }
        }

        /// <summary>The thumbnails' width and height, as the size bar sets it.</summary>
        private int ImageSize
        {
            get { return trackBarSize.Value; }
        }

        /// <summary>
        /// The 32-bit Program Files folder, where the product's Settings.ini and tools are: a
        /// 64-bit process, or a 32-bit process on 64-bit Windows (PROCESSOR_ARCHITEW6432 set), uses
        /// ProgramFiles(x86); a 32-bit process on 32-bit Windows uses ProgramFiles.
        /// </summary>
        static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// The form of JSON text whose "path" member is an array of strings.
        /// </summary>
        public class Root
        {
            [JsonProperty("path")]
            public List<string> Path { get; set; }
        }

        /// <summary>
        /// Limits error boxes while errors pile up. ErrCount counts the errors still inside this
        /// method, and MessageBox.Show blocks until its box is closed. With lockdown, the first
        /// three open at once show their message, the fourth shows a general warning and later ones
        /// show nothing until boxes close. Without lockdown nothing is shown.
        /// </summary>
        void ReportError(string message, bool lockdown)
        {
            int errc;
            lock (ErrLock)
                errc = ++ErrCount;

            if (lockdown)
            {
                if (errc < 4)
                    MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (errc == 4)
                    MessageBox.Show("Many errors happened!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            // The count goes down again under the same lock, so a later error is counted from the
            // boxes still open.
            lock (ErrLock)
                ErrCount--;
        }

        /// <summary>Whether any part of the rectangle lies on a connected screen.</summary>
        private bool IsVisibleOnAnyScreen(Rectangle rect)
        {
            return System.Windows.Forms.Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(rect));
        }

        /// <summary>
        /// The signature of AddImage, used for m_AddImageDelegate when calls are passed to the UI
        /// thread.
        /// </summary>
        delegate void DelegateAddImage(string imageFilename);

        /// <summary>
        /// The two profile-string calls read and write keys in INI-style files.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Bound to RtlMoveMemory under the name CopyMemory. It copies Length bytes from Source to
        /// Destination.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
        /// <summary>
        /// These user32 calls bring a window forward, read the desktop or foreground window, change
        /// how a window is shown and give it keyboard focus.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);
    }
}
