/*
 * Captures still frames from a DirectShow camera, saves them as JPEG files in the user's local
 * app-data folder and shows them as thumbnails in a flow panel. A one-shot timer started by
 * CameraTimer polls StillPinClick for a frame. OnTimedEvent counts each frame in ButtonPressed and
 * either saves the first frame at once or previews it. OnTimedEvent2 then decides, about two
 * seconds later, whether to save or discard that preview. Saved or imported files go to
 * m_Controller.AddFile, whose events lead to AddImage. The closing handlers tear down the filter
 * graph and camera objects, persist settings and free the last frame buffer in m_ip.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using DirectShowLib;
using System.Timers;
using Image = System.Drawing.Image;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;

namespace SymeRex
{
    public partial class ContrImagesP : Form, ISampleGrabberCB
    {
        #region DirectShow Filter Management
        /// <summary>
        /// Walks the devices of the given DirectShow category and binds the first one whose Name
        /// compares equal to friendlyname, using String.CompareTo, which is culture-sensitive. If
        /// no device matches, source stays null and the method returns null, so callers must check
        /// the result before adding it to a graph.
        /// </summary>
        private IBaseFilter CreateFilter(System.Guid category, string friendlyname)
        {
            object source = null;
            Guid filter_iid = typeof(DirectShowLib.IBaseFilter).GUID;
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                if (device.Name.CompareTo(friendlyname) == 0)
                {
                    device.Mon.BindToObject(null, null, ref filter_iid, out source);
                    break;
                }
            }

            return (IBaseFilter)source;
        }
        #endregion
        /// <summary>
        /// Arms a single 200 ms poll for a still frame, but only while EnableStillPin is set; the
        /// setting is read on every call, so clearing it stops polling at the next re-arm. Each
        /// call creates a fresh timer with AutoReset false, so it fires once. OnTimedEvent calls
        /// this again on each of its return paths, which keeps exactly one poll pending at a time.
        /// </summary>
        public void CameraTimer()
        {
            if (SymeRex.Properties.Settings.Default.EnableStillPin)
            {
                System.Timers.Timer aTimer = new System.Timers.Timer();
                aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                aTimer.AutoReset = false;
                aTimer.Interval = 200;
                aTimer.Start();
            }
        }
        /// <summary>
        /// Arms a single 2000 ms timer that runs OnTimedEvent2, giving the user a window after the
        /// second captured frame before the preview is saved or discarded.
        /// </summary>
        public void CameraTimer2()
        {
            if (SymeRex.Properties.Settings.Default.EnableStillPin)
            {
                System.Timers.Timer aTimer = new System.Timers.Timer();
                aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent2);
                aTimer.AutoReset = false;
                aTimer.Interval = 2000;
                aTimer.Start();
            }
        }

        public int Width2
        {
            // Together with Stride, these give the layout of the raw frame buffer that is copied
            // into StillPinImage.
            get { return m_VIDEOWIDTH; }
        }

        public int Height2
        {
            get { return m_VIDEOHEIGHT; }
        }

        /// <summary>
        /// Runs on a thread-pool thread, because System.Timers.Timer raises Elapsed there when no
        /// SynchronizingObject is set. ButtonPressed acts as a small state machine. At 1 the frame
        /// becomes StillPinImage and is either saved at once (one-click mode) or previewed. At 2
        /// the decision timer in CameraTimer2 is started. Later frames only raise the count that
        /// OnTimedEvent2 reads.
        /// </summary>
        private void OnTimedEvent(Object myObject, EventArgs myEventArgs)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Frees the frame from the previous tick before asking for a new one, so at most one
            // CoTaskMem frame buffer is held in m_ip.
            if (m_ip != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }

            // Call capture routine
            m_ip = StillPinClick();
            // No frame came (a timeout or a failed trigger): nothing is counted and polling goes on.
            if (m_ip == IntPtr.Zero)
            {
                CameraTimer();
                return;
            }

            // Turns off the WinForms cross-thread check, because the code below touches textBox1,
            // pictureBox1 and panel1 from the timer thread.
            CheckForIllegalCrossThreadCalls = false;

            ButtonPressed = ButtonPressed + 1;
            textBox1.Text = ButtonPressed.ToString();

            // Create Bitmap
            if (ButtonPressed == 1)
            {
                // Only the first frame of a sequence is kept; later frames raise the count but do
                // not replace StillPinImage.
                StillPinImage = null;
                // The Bitmap keeps its own copy of the pixels, so the next tick may free m_ip while
                // the frame is still previewed or waits to be saved.
                StillPinImage = new Bitmap(Width2, Height2, Stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, m_ip).Clone(new Rectangle(0, 0, Width2, Height2), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                // Rotate180FlipX equals a flip about the horizontal axis, so the row order of the
                // image is reversed top to bottom.
                StillPinImage.RotateFlip(RotateFlipType.Rotate180FlipX);

                // In one-click mode the frame is saved, the counter is reset to 0 and polling
                // resumes, so every captured frame becomes a file and no preview is shown.
                if (SymeRex.Properties.Settings.Default.EnableOneClickCapture)
                {
                    int defaultnumber = 1;
                    string defaultname = "IOC_Image";
                    string defaultext = ".jpg";
                    string newfilename = defaultname;

                    //If IOC_Image9.jpg exists, change to IOC_Image_
                    if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "IOC_Image9.jpg")))
                    {
                        defaultname = "IOC_Image_";
                    }

                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext)))
                    {
                        newfilename = defaultname + defaultnumber;
                        defaultnumber++;
                    }

                    //Save bitmap to jpg
                    var image = StillPinImage;
                    // Looks up the JPEG encoder among those GDI+ reports; First throws if none is
                    // registered. Quality is passed as a long of 100, the highest JPEG quality
                    // setting.
                    var jpgEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                    var jpegParameters = new System.Drawing.Imaging.EncoderParameters();
                    jpegParameters.Param = new[] { new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100) };
                    image.Save(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext), jpgEncoder, jpegParameters);
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext));
                    pictureBox1.Visible = false;
                    panel1.Visible = true;
                    Cursor.Current = Cursors.Default;
                    textBox1.Text = "0";
                    ButtonPressed = 0;
                    CameraTimer();
                    return;
                }
                else
                {
                    // Without one-click mode the frame is only previewed; panel1, presumably the
                    // thumbnail area, is hidden until OnTimedEvent2 saves or discards the preview.
                    pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
                    pictureBox1.Image = StillPinImage;
                    panel1.Visible = false;
                    pictureBox1.Visible = true;
                }
            }
            // A second frame arriving while the preview is shown starts the two-second window; a
            // third or fourth frame inside that window changes what OnTimedEvent2 does.
            if (ButtonPressed == 2)
            {
                CameraTimer2();
            }

            CameraTimer();
        }

        /// <summary>
        /// Reads ButtonPressed about two seconds after the second frame. If it is still 2, the
        /// preview is saved. If it is 3 or 4, the preview is dropped without saving. In each of
        /// these branches the counter goes back to 0 and CameraTimer2 is armed once more. That
        /// extra tick then finds the counter at 0, only writes "0" to textBox1 and arms nothing
        /// further.
        /// </summary>
        private void OnTimedEvent2(Object myObject, EventArgs myEventArgs)
        {
            textBox1.Text = ButtonPressed.ToString();
            if (ButtonPressed == 2)
            {
                int defaultnumber = 1;
                CameraTimer2();

                {
                    // Uses the same naming rule as the one-click path in OnTimedEvent, so both
                    // paths share one sequence of IOC_Image file names.
                    string defaultname = "IOC_Image";
                    string defaultext = ".jpg";
                    string newfilename = defaultname;

                    //If IOC_Image9.jpg exists, change to IOC_Image_
                    if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "IOC_Image9.jpg")))
                    {
                        defaultname = "IOC_Image_";
                    }

                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext)))
                    {
                        newfilename = defaultname + defaultnumber;
                        defaultnumber++;
                    }

                    //Save bitmap to jpg
                    var image = StillPinImage;
                    var jpgEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                    var jpegParameters = new System.Drawing.Imaging.EncoderParameters();
                    jpegParameters.Param = new[] { new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) };
                    image.Save(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext), jpgEncoder, jpegParameters);
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext));
                    pictureBox1.Visible = false;
                    panel1.Visible = true;
                    Cursor.Current = Cursors.Default;
                    textBox1.Text = "0";
                    ButtonPressed = 0;
                }
            }

            // A third frame within the window discards the preview: the thumbnail panel returns
            // and StillPinImage is released for the next sequence.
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

        public int Stride
        {
            get { return m_stride; }
        }
        /// <summary>
        /// Draws a 256x256 24-bit test image filled with colorKey. A green disc with a black
        /// outline is drawn, then one text line in the key colour over the disc and two white text
        /// lines. Those key-coloured text pixels let the key show through the disc. With
        /// useAntiAlias false, edges are drawn with hard pixels; with it true, edge pixels blend
        /// toward the key colour and no longer match it exactly. The caller owns and disposes the
        /// returned bitmap.
        /// </summary>
        public static Bitmap GenerateColorKeyBitmap(System.Drawing.Color colorKey, bool useAntiAlias)
        {
            System.Drawing.Pen pen = new Pen(System.Drawing.Color.Black, 2f);
            System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Green);
            System.Drawing.Font font = new System.Drawing.Font("Tahoma", 16);
            System.Drawing.Brush clrBrush = new System.Drawing.SolidBrush(colorKey);
            System.Drawing.Brush wBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp);
            if (useAntiAlias)
            {
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            }
            else
            {
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            }
            gr.Clear(colorKey);
            gr.FillEllipse(brush, 50, 50, 155, 155);
            gr.DrawEllipse(pen, 50, 50, 155, 155);
            gr.DrawString("Some text...", font, clrBrush, 70, 120);
            gr.DrawString("Other text...", font, wBrush, 10, 10);
            gr.DrawString("Text again...", font, wBrush, 120, 220);
            pen.Dispose();
            brush.Dispose();
            font.Dispose();
            wBrush.Dispose();
            gr.Dispose();
            return bmp;
        }

        /// <summary>
        /// Draws four 110-pixel discs on a transparent 32-bit ARGB image, whose per-pixel alpha
        /// channel keeps the transparency. The discs use alpha 63, 127, 191 and 255, roughly 25,
        /// 50, 75 and 100 percent of 255 (for example 127/255 is about 0.50). Each disc is labelled
        /// with its percentage in opaque white. The caller disposes the result.
        /// </summary>
        public static Bitmap GenerateAlphaBitmap()
        {
            System.Drawing.Pen pen = new Pen(System.Drawing.Color.Black, 2f);
            System.Drawing.Brush brush25 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(63, System.Drawing.Color.Violet));
            System.Drawing.Brush brush50 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(127, System.Drawing.Color.Red));
            System.Drawing.Brush brush75 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(191, System.Drawing.Color.Green));
            System.Drawing.Brush brush100 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, System.Drawing.Color.Blue));
            System.Drawing.Font font = new System.Drawing.Font("Tahoma", 16);
            System.Drawing.Brush textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, System.Drawing.Color.White));
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp);
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            gr.Clear(System.Drawing.Color.Transparent);
            gr.FillEllipse(brush25, 9, 9, 110, 110);
            gr.DrawEllipse(pen, 9, 9, 110, 110);
            gr.DrawString("25%", font, textBrush, 40, 50);
            gr.FillEllipse(brush50, 137, 9, 110, 110);
            gr.DrawEllipse(pen, 137, 9, 110, 110);
            gr.DrawString("50%", font, textBrush, 170, 50);
            gr.FillEllipse(brush75, 9, 137, 110, 110);
            gr.DrawEllipse(pen, 9, 137, 110, 110);
            gr.DrawString("75%", font, textBrush, 40, 180);
            gr.FillEllipse(brush100, 137, 137, 110, 110);
            gr.DrawEllipse(pen, 137, 137, 110, 110);
            gr.DrawString("100%", font, textBrush, 170, 180);
            pen.Dispose();
            brush25.Dispose();
            brush50.Dispose();
            brush75.Dispose();
            brush100.Dispose();
            font.Dispose();
            textBrush.Dispose();
            gr.Dispose();
            return bmp;
        }

        private void Form1_FormLoad(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the shutdown steps in order: the USB device notification is unregistered first,
        /// then the DirectShow graph is torn down, settings are stored, the other capture sources
        /// are disabled, and finally the camera and API handler are disposed.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

            UnregisterUsbDeviceNotification(this.Handle);

            // Cleanup (free DirectShow interfaces)
            if (comboBox1.SelectedItem?.ToString() != "Intraoral Camera not found!")
            {
                IMediaControl control = (IMediaControl)this.graphBuilder;
                DirectShowLib.FilterState pfs;
                control.GetState(0, out pfs);
                if (pfs == DirectShowLib.FilterState.Running)
                {
                    control.Stop();
                    RemoveHandlers();
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(this.graphBuilder);
                }
                if (pfs == DirectShowLib.FilterState.Paused)
                {
                    control.Stop();
                    RemoveHandlers();
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(this.graphBuilder);
                }
                if (pfs == DirectShowLib.FilterState.Stopped)
                {
                    RemoveHandlers();
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(this.graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(this.graphBuilder);
                }
            }

            // Size is only assigned here; it reaches disk through whichever Save call runs next,
            // here or in Form1_FormClosed.
            SymeRex.Properties.Settings.Default.Size = this.Size;



            if (comboBox1.SelectedIndex != -1)
            {
                SymeRex.Properties.Settings.Default.CameraSelection = comboBox1.SelectedItem.ToString();
                SymeRex.Properties.Settings.Default.Save();
            }

            // A ControlDark background on button3 is how this code tells that the iPhone listener
            // is on.
            if (button3.BackColor == SystemColors.ControlDark)
            {
                iPhoneStopListener();
            }

            disableSnowy();
            disableAirnef();
            disableMD1070Timer();

            //Disconnect from camera and release API handler and camera
            try
            {
                IsInit = false;
                if (MainCamera != null)
                    MainCamera.Dispose();
                if (APIHandler != null)
                    APIHandler.Dispose();
            }
            catch (Exception ex)
            {
                ReportError(ex.Message, false);
            }

        }

        /// <summary>
        /// Frees the frame buffer left by the last timer tick. DidCrash is cleared and saved only
        /// on this normal closing path, so a run that never reaches here leaves the flag as it was.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Dispose();
            if (m_ip != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }

            SymeRex.Properties.Settings.Default.DidCrash = false;
            SymeRex.Properties.Settings.Default.Save();

        }

        private void buttonBrowseFolder_Click(object sender, EventArgs e)
        {
            ImportFile();
        }

        private void buttonCategory_Click(object sender, EventArgs e)
        {

            Category CategoryForm = new Category();
            CategoryForm.ShowDialog();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            m_Controller.CancelScanning = true;
        }

        /// <summary>
        /// Clears the existing thumbnails before the folder is added again, so images are not
        /// listed twice.
        /// </summary>
        private void AddFolder()
        {
            flowLayoutPanelMain.Controls.Clear();
            m_Controller.AddFolder(Application.LocalUserAppDataPath);
        }
        /// <summary>
        /// Re-encodes each selected file as a quality-100 JPEG named ImportedImage plus a number,
        /// then hands the copy to the controller. The number carries across the selected files. For
        /// example, with no earlier imports, the first file is saved as ImportedImage1.jpg. For the
        /// second file, the loop finds that name taken, then tries ImportedImage1 and
        /// ImportedImage2, and saves ImportedImage2.jpg.
        /// </summary>
        private void ImportFile()
        {
            int defaultnumber = 1;
            string defaultname = "ImportedImage";
            string newfilename = defaultname;
            string defaultext = ".jpg";
            newfilename = defaultname + defaultnumber;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                foreach (var filename in dialog.FileNames)
                {
                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext)))
                    {
                        newfilename = defaultname + defaultnumber;
                        defaultnumber++;
                    }
                    // The using block releases the source file, which Image.FromFile keeps open
                    // while the image lives.
                    using (Image x = Image.FromFile(filename))
                    {
                        var myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                        myEncoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                        x.Save(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext), GetEncoder(ImageFormat.Jpeg), myEncoderParameters);
                    }
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, newfilename + defaultext));
                }
            }
        }
        private void m_Controller_OnStart(object sender, ThumbnailControllerEventArgs e)
        {
        }

        private void m_Controller_OnAdd(object sender, ThumbnailControllerEventArgs e)
        {
            AddImage(e.ImageFilename);
            Invalidate();
        }

        private void m_Controller_OnAddScrollToBottom(object sender, ThumbnailControllerEventArgs e)
        {
            AddImage(e.ImageFilename);
            Invalidate();
            ScrollToBottom();
        }

        /// <summary>
        /// Marshals itself onto the UI thread when raised from another thread; beyond that it does
        /// nothing.
        /// </summary>
        private void m_Controller_OnEnd(object sender, ThumbnailControllerEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ThumbnailControllerEventHandler(m_Controller_OnEnd), sender, e);
                return;
            }
        }

        /// <summary>
        /// May be raised from the controller's thread, so it re-enters through m_AddImageDelegate
        /// on the UI thread before creating controls. Each viewer loads its image at 256x256 but is
        /// shown at the current ImageSize. It also subscribes to OnImageSizeChanged, so the size
        /// track bar resizes every thumbnail already added.
        /// </summary>
        private void AddImage(string imageFilename)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(m_AddImageDelegate, imageFilename);
                return;
            }

            int fixedSize = ImageSize;

            ImageViewer imageViewer = new ImageViewer();
            imageViewer.LoadImage(imageFilename, 256, 256);
            imageViewer.Width = fixedSize;
            imageViewer.Height = fixedSize;
            imageViewer.IsThumbnail = true;
            imageViewer.MouseClick += new MouseEventHandler(imageViewer_MouseClick);
            imageViewer.MouseDoubleClick += new MouseEventHandler(imageViewer_MouseDoubleClick);
            this.OnImageSizeChanged += new ThumbnailImageEventHandler(imageViewer.ImageSizeChanged);
            this.flowLayoutPanelMain.Controls.Add(imageViewer);
        }

        /// <summary>
        /// A left click makes the clicked viewer the single active one. A right click does the
        /// same, then asks for confirmation. On yes, the viewer is removed from the panel and the
        /// image is deleted through m_ImageDialog using a copy of its location.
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

            //Delete 
            if (e.Button == MouseButtons.Right)
            {
                if (m_ActiveImageViewer != null)
                {
                    m_ActiveImageViewer.IsActive = false;
                }
                m_ActiveImageViewer = (ImageViewer)sender;
                m_ActiveImageViewer.IsActive = true;
                if (MessageBox.Show("Do you really want to delete the image?", "Confirm Image Deletion", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    var viewer = sender as ImageViewer;
                    if (viewer != null)
                        flowLayoutPanelMain.Controls.Remove(viewer);
                    var location = string.Copy(m_ActiveImageViewer.ImageLocation);
                    m_ActiveImageViewer.IsActive = false;
                    m_ImageDialog.DeleteImage(location);
                }
            }
        }

        /// <summary>
        /// A closed ImageDialog is disposed, so a new one is created before it is shown again; the
        /// active viewer's image is then loaded into it.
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
                }
                if (!m_ImageDialog.Visible)
                {
                    m_ImageDialog.Show();
                }
                m_ImageDialog.SetImage(m_ActiveImageViewer.ImageLocation);
            }
        }

        /// <summary>
        /// Broadcasts the new ImageSize to every viewer that AddImage subscribed to
        /// OnImageSizeChanged.
        /// </summary>
        private void trackBarSize_ValueChanged(object sender, EventArgs e)
        {
            OnImageSizeChanged.Invoke(this, new ThumbnailImageEventArgs(this.ImageSize));
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Both actions are posted with BeginInvoke, so they run after the current handler returns
        /// and after the newly added viewer has joined the panel. They run in order: first the
        /// scroll value is set to its maximum, then layout is performed.
        /// </summary>
        public void ScrollToBottom()
        {
            if (flowLayoutPanelMain.VerticalScroll.Visible)
            {
                flowLayoutPanelMain.BeginInvoke(new Action(() => flowLayoutPanelMain.VerticalScroll.Value = flowLayoutPanelMain.VerticalScroll.Maximum));
                flowLayoutPanelMain.BeginInvoke(new Action(() => flowLayoutPanelMain.PerformLayout()));
            }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Requests one still frame and waits for it. The event is reset before m_WantOne is
        /// raised, so only a signal that arrives after this request ends the wait. The buffer holds
        /// Math.Abs(m_stride) * m_VIDEOHEIGHT bytes; for example, a stride of 1920 and a height of
        /// 480 give 921,600 bytes. Math.Abs keeps the size positive when the stride is negative.
        /// The wait allows 9,999,000 ms, about 2.8 hours.
        /// </summary>
        public IntPtr StillPinClick()
        {
            m_PictureReady.Reset();
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);
            try
            {
                m_WantOne = true;
                if (m_VidControl != null)
                {
                    // Depending on settings, the still pin is put into software-trigger or
                    // external-trigger mode through the camera's video control interface. Nothing
                    // is set when m_VidControl is null.
                    if (SymeRex.Properties.Settings.Default.EnableStillPinTrigger)
                    {
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.Trigger);
                    }
                    if (SymeRex.Properties.Settings.Default.EnableStillPinExternalTrigger)
                    {
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.ExternalTriggerEnable);
                    }
                }
                // A timeout or any exception frees the buffer and returns IntPtr.Zero. Otherwise
                // the buffer holds the frame; the caller frees it with FreeCoTaskMem.
                if (!m_PictureReady.WaitOne(9999000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }
            }
            catch
            {
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
                return m_ipBuffer;
            }
            return m_ipBuffer;
        }

        /// <summary>
        /// Follows the same buffer and wait handshake as StillPinClick, but does not change the pin
        /// mode. It rethrows on failure instead of returning IntPtr.Zero, so callers must catch
        /// exceptions. On success the caller owns the returned buffer and frees it with
        /// FreeCoTaskMem.
        /// </summary>
        public IntPtr CapturePinClick()
        {
            m_PictureReady.Reset();
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);
            try
            {
                m_WantOne = true;
                if (m_VidControl != null)
                {
                    IPin pinCapture = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    if (pinCapture != null)
                    {
                        Marshal.ReleaseComObject(pinCapture);
                    }
                }
                // As in StillPinClick, a timeout throws. Any failure here frees the buffer and
                // rethrows.
                if (!m_PictureReady.WaitOne(9999000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }

            }
            catch
            {
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
                throw;
            }
            return m_ipBuffer;
        }
    }
}
