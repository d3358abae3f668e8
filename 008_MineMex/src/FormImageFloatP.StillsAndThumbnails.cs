/*
 * Captures still frames from a DirectShow camera, saves them as JPEG files in the user's local
 * app-data folder, and shows them as thumbnails; it also runs the form's startup and shutdown and
 * builds two test bitmaps. A timer tick runs OnTimedEvent, which calls StillPinClick to get a
 * pixel buffer, turns it into StillPinImage and counts the frame in ButtonPressed. OnTimedEvent2
 * reads that same counter to save or discard the pending image. Saved and imported files go to
 * m_Controller, whose add events reach AddImage, which puts an ImageViewer into
 * flowLayoutPanelMain. Form load sets a DidCrash setting that only FormClosed clears.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;				// Needed for Marshal
using System.Drawing.Imaging;                       // Needed for Bitmap
using DirectShowLib;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using SysCol = System.Drawing.Color;
using EOSDigital.API;
using EOSDigital.SDK;
using System.Drawing.Drawing2D;

namespace MineMex
{   public partial class FormImageFloatP : Syncfusion.WinForms.Controls.SfForm, ISampleGrabberCB, ISampleGrabber2CB
	{ 
		#region Constructor

    /// <summary>
    /// Runs on each capture tick and takes one still frame. Every path, including a failed capture,
    /// calls CameraTimer before leaving.
    /// </summary>
    private void OnTimedEvent(Object myObject, EventArgs myEventArgs)
    {
      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
      // The buffer from the previous tick belongs to this form and is freed here before the next
      // one is allocated, so only one frame buffer is held at a time.
      if (m_ip != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(m_ip); m_ip = IntPtr.Zero;
      }
      // StillPinClick returns IntPtr.Zero if the trigger fails or times out: no frame this tick.
      m_ip = StillPinClick();
      if (m_ip == IntPtr.Zero) { CameraTimer(); return; }

     Control.CheckForIllegalCrossThreadCalls = false;

      // ButtonPressed counts the ticks that produced a frame since the last reset to 0;
      // OnTimedEvent2 reads it to decide what to do with StillPinImage.
      this.ButtonPressed++;

      textBox1.Text = ButtonPressed.ToString();

      if (ButtonPressed == 1)
      {
        int c = 1;
        // Clone copies the pixels out of m_ip into a bitmap that owns its memory, so StillPinImage
        // stays valid after m_ip is freed on the next tick.
        StillPinImage = null;

        // find next file name
        StillPinImage = new Bitmap(Width2, Height2, Stride, PixelFormat.Format24bppRgb, m_ip).Clone(new Rectangle(0, 0, Width2, Height2), PixelFormat.Format24bppRgb);
        // Rotate180FlipX has the same effect as a vertical flip alone, so this reverses the row
        // order of the frame.
        StillPinImage.RotateFlip(RotateFlipType.Rotate180FlipX);
        if (Properties.Settings.Default.EnableOneClickCapture)
        {
          string fileroot = "IOC_Image";
          string fileext = ".jpg";
          string Filename = fileroot;
          // Name choice: with IOC_Image.jpg and IOC_Image1.jpg present, the loop tries IOC_Image,
          // then IOC_Image1, and saves IOC_Image2.jpg. Once IOC_Image9.jpg exists, numbered names
          // switch to the IOC_Image_1, IOC_Image_2 pattern.
          if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "IOC_Image9.jpg")))
          {
            fileroot = "IOC_Image_";
          }
          while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext)))
          {
            Filename = fileroot + c.ToString();
            c++;
          }
          StillPinImage.Save(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext), ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), new EncoderParameters
          {
            Param = new[] { new EncoderParameter(Encoder.Quality, 100L) }
          });
          // Passing the saved path to the controller is how the new picture reaches the thumbnail
          // panel.
          m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext));
          this.pictureBox1.Visible = false;
          this.panel1.Visible = true;
          System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
          // Resets the counter so the next tick starts a fresh capture instead of reaching the
          // ButtonPressed == 2 branch.
          this.textBox1.Text = "0";
          this.ButtonPressed = 0;
					CameraTimer();
					return;
        }
        else
        {
          /// show image in picture box for JPEG and capture
          pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
          // In this mode the frame is only previewed; OnTimedEvent2 later saves it or drops it.
          pictureBox1.Image = StillPinImage;
          panel1.Visible = false;
          pictureBox1.Visible = true;
        }
      }

      // A second captured frame while a preview is pending calls CameraTimer2.
      if (ButtonPressed == 2)
      {
        this.CameraTimer2();
      }

      this.CameraTimer();
    }

    /// <summary>
    /// Finishes a pending preview. Counter value 2 saves StillPinImage, and 3 or 4 discard it. Each
    /// branch resets ButtonPressed to 0, so at most one branch runs per call. Values 0 and 1 only
    /// refresh textBox1.
    /// </summary>
    private void OnTimedEvent2(Object myObject, EventArgs myEventArgs)
    {

      textBox1.Text = this.ButtonPressed.ToString();


      if (ButtonPressed == 2)
      {
        // The file name is chosen with the same IOC_Image rule as in OnTimedEvent.
        int c = 1;
        this.CameraTimer2();

        string fileroot = "IOC_Image";
        string fileext = ".jpg";
        string Filename = fileroot;

        // determine if a target filename staring with the speciifcied name exists
        if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "IOC_Image9.jpg")))
        {
          fileroot = "IOC_Image_";
        }

        while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext)))
        {
          Filename = fileroot + c.ToString();
          c++;
        }

        // StillPinImage holds its own copy of the pixels, so m_ip may be freed by then.
        StillPinImage.Save(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext), ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), new EncoderParameters
        {
          Param = new[] { new EncoderParameter(Encoder.Quality, 100L) }
        });
        m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext));
        this.pictureBox1.Visible = false;
        this.panel1.Visible = true;
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        this.textBox1.Text = "0";
        this.ButtonPressed = 0;
      }

      // Values 3 and 4 drop the preview without saving; setting StillPinImage to null lets the
      // bitmap be collected.
      if (ButtonPressed == 3)
      {
        this.CameraTimer2();
        this.pictureBox1.Visible = false;
        this.panel1.Visible = true;
        textBox1.Text = "0";
        this.ButtonPressed = 0;
        this.StillPinImage = null;
      }

			if (ButtonPressed == 4)
			{
				this.CameraTimer2();
				this.pictureBox1.Visible = false;
				this.panel1.Visible = true;
				textBox1.Text = "0";
				this.ButtonPressed = 0;
				this.StillPinImage = null;
			}
		}

    /// <summary>
    /// Builds a 256×256 24-bit test image whose background is colorKey. It has a green circle with
    /// a black outline and three lines of text.
    /// </summary>
    public static Bitmap GenerateColorKeyBitmap(SysCol colorKey, bool useAntiAlias)
    {
      Pen blackPen = new Pen(SysCol.Black, 2);
      Brush blueBrush = new SolidBrush(SysCol.Green);
      Font drawingFont = new Font("Tahoma", 16);
      Brush colorKeyBrush = new SolidBrush(colorKey);
      Brush whiteBrush = new SolidBrush(SysCol.White);

      Bitmap bmp = new Bitmap(256, 256, PixelFormat.Format24bppRgb);
      Graphics g = Graphics.FromImage(bmp);
      // Anti-aliasing blends edge pixels with the colorKey background, which makes near-key colors
      // that do not match the key exactly. SingleBitPerPixelGridFit and SmoothingMode.None keep
      // every pixel either exactly the key or exactly the drawn color.
      if (useAntiAlias)
      {
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
      }
      else
      {
        g.SmoothingMode = SmoothingMode.None;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
      }

      // paint the colorKey onto the entire Image
      g.Clear(colorKey);

      // Green Circle is drawn on top of colorKey background
      g.FillEllipse(blueBrush, 50, 50, 155, 155);
      g.DrawEllipse(blackPen, 50, 50, 155, 155);

      // This line is drawn in the key color itself over the green circle, so its letters carry the
      // key value inside the circle.
      g.DrawString("Some text...", drawingFont, colorKeyBrush, 70, 120);
      g.DrawString("Other text...", drawingFont, whiteBrush, 10, 10);
      g.DrawString("Text again...", drawingFont, whiteBrush, 120, 220);

      blackPen.Dispose();
      blueBrush.Dispose();
      drawingFont.Dispose();
      whiteBrush.Dispose();
      g.Dispose();

      return bmp;
    }

    /// <summary>
    /// Builds a 256×256 32-bit ARGB test image on a transparent background with four circles, one
    /// per quadrant, each at a different opacity.
    /// </summary>
    public static Bitmap GenerateAlphaBitmap()
    {
      // Alpha values out of 255 that match the labels: 63/255 ≈ 25%, 127/255 ≈ 50%, 191/255 ≈ 75%,
      // 255 = 100%.
      int dimmest = 63;
      int dim = 127;
      int lite = 191;
      int brightest = 255;

      Pen blackPen = new Pen(SysCol.Black, 2);
      Brush dimVioletBrush = new SolidBrush(SysCol.FromArgb(dimmest, SysCol.Violet));
      Brush dimRedBrush = new SolidBrush(SysCol.FromArgb(dim, SysCol.Red));
      Brush dimGreenBrush = new SolidBrush(SysCol.FromArgb(lite, SysCol.Green));
      Brush dimBlueBrush = new SolidBrush(SysCol.FromArgb(brightest, SysCol.Blue));
      Font drawingFont = new Font("Tahoma", 16);
      Brush whiteBrush = new SolidBrush(SysCol.FromArgb(255, SysCol.White));

      Bitmap bmp = new Bitmap(256, 256, PixelFormat.Format32bppArgb);
      Graphics g = Graphics.FromImage(bmp);
      g.SmoothingMode = SmoothingMode.AntiAlias;
      g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

      g.Clear(SysCol.Transparent);

      // Each circle is 110 pixels wide at offset 9 or 137: 9 + 110 = 119 and 137 + 110 = 247,
      // which leaves an 18-pixel gap between circles and a 9-pixel margin to the 256 edge.
      g.FillEllipse(dimVioletBrush, 9, 9, 110, 110);
      g.DrawEllipse(blackPen, 9, 9, 110, 110);
      g.DrawString("25%", drawingFont, whiteBrush, 40, 50);

      g.FillEllipse(dimRedBrush, 137, 9, 110, 110);
      g.DrawEllipse(blackPen, 137, 9, 110, 110);
      g.DrawString("50%", drawingFont, whiteBrush, 170, 50);

      g.FillEllipse(dimGreenBrush, 9, 137, 110, 110);
      g.DrawEllipse(blackPen, 9, 137, 110, 110);
      g.DrawString("75%", drawingFont, whiteBrush, 40, 180);

      g.FillEllipse(dimBlueBrush, 137, 137, 110, 110);
      g.DrawEllipse(blackPen, 137, 137, 110, 110);
      g.DrawString("100%", drawingFont, whiteBrush, 170, 180);

      blackPen.Dispose();
      dimVioletBrush.Dispose();
      dimRedBrush.Dispose();
      dimGreenBrush.Dispose();
      dimBlueBrush.Dispose();
      drawingFont.Dispose();
      whiteBrush.Dispose();
      g.Dispose();

      return bmp;
    }

    /// <summary>
    /// Startup: handles the crash flag, wires the image dialog and the thumbnail controller, copies
    /// the settings into the checkboxes and fills the camera list.
    /// </summary>
    private void Form1_FormLoad(object sender, EventArgs e)
    {
      // DidCrash is cleared only in FormClosed. If it is still set, the last window did not
      // close normally, so VMR9 rendering is turned off for this one.
      if (Properties.Settings.Default.DidCrash == true)
      {
        Properties.Settings.Default.EnableVMR9 = false;
      }
      // Saved at once, so the flag is on disk even if the process ends before FormClosed.
      Properties.Settings.Default.DidCrash = true;
      Properties.Settings.Default.Save();

      FileCopyNumber = 1;
      m_ImageDialog = new ImageDialog();
      m_ImageDialog.CropImageChanged += new EventHandler<CropImageChangedArgs>(ImageDialog_CropImageChanged);
      // AddImage uses m_AddImageDelegate to marshal calls from other threads, so it must be set
      // before the controller can raise events.
      m_AddImageDelegate = new DelegateAddImage(AddImage);

      m_Controller = new ThumbnailController();
      m_Controller.OnStart += new ThumbnailControllerEventHandler(m_Controller_OnStart);
      m_Controller.OnAdd += new ThumbnailControllerEventHandler(m_Controller_OnAdd);
      m_Controller.OnAddScrollToBottom += new ThumbnailControllerEventHandler(m_Controller_OnAddScrollToBottom);
      m_Controller.OnEnd += new ThumbnailControllerEventHandler(m_Controller_OnEnd);

      checkBox1.Checked = Properties.Settings.Default.EnableStillPin;
      checkBox2.Checked = Properties.Settings.Default.EnableStillPinTrigger;
      checkBox3.Checked = Properties.Settings.Default.EnableStillPinExternalTrigger;
      checkBox4.Checked = Properties.Settings.Default.EnableOneClickCapture;
      checkBox5.Checked = Properties.Settings.Default.EnableVMR9;

      foreach (DsDevice device in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
      {
        comboBox1.Items.Add(device.Name);
      }
      // With no video input device, capture controls are disabled and a single placeholder item is
      // added. SelectedIndex = 0 below then selects that placeholder.
      if (comboBox1.Items.Count == 0)
      {
        button1.Enabled = false;
        button2.Enabled = false;
        checkBox1.Enabled = false;
        checkBox4.Enabled = false;
        checkBox5.Enabled = false;
        comboBox1.Items.Add("Intraoral Camera not found!");
      }
      // Selecting the camera saved last time, else the first one, builds its graph
      // (comboBox1_SelectedIndexChanged).
      comboBox1.SelectedItem = Properties.Settings.Default.CameraSelection;
      // Setting SelectedItem to a string that is not in the list leaves the selection null, for
      // example when the saved camera is unplugged; the first entry is then used.
      if (comboBox1.SelectedItem == null)
      {
        comboBox1.SelectedIndex = 0;
      }
      enableMD1070Timer();
    }
    /// <summary>
    /// Shutdown: releases the camera, USB notification, listener and timers, and saves the camera
    /// choice. Canon SDK disposal errors are reported instead of stopping the close.
    /// </summary>
    private void Form1_FormClosing(object sender, FormClosingEventArgs e)
    {
      UnregisterUsbDeviceNotification(this.Handle);

      // close connection to camera
      if (VIDEOWIDTHCAPTURE != 0)
      {
        // The DirectShow interfaces are closed only when a capture width has been set.
        CloseInterfaces();
      }

      // Size is only written here; it reaches disk through one of the Save calls, either in this
      // method or in FormClosed.
      Properties.Settings.Default.Size = this.Size;

			// If a camera is selected, save it for next time plugin is launched
			if (comboBox1.SelectedIndex != -1)
			{
				string selectedDevice = comboBox1.SelectedItem.ToString();
				Properties.Settings.Default.CameraSelection = selectedDevice;
				Properties.Settings.Default.Save();
			}

			// If the iOC_listener thread is running, stop it
			if(button3._buttonState == NewButton.ODButtonState.Pressed)
      {
        // The listener is stopped only while button3 shows the pressed state.
        iPhoneStopListener();
      }

      disableSnowy();
			disableAirnef();
			disableMD1070Timer();
			// Close Canon camera connection
			try
			{
				// IsInit is cleared before the camera and API handler are disposed.
				IsInit = false;
				MainCamera?.Dispose();
				APIHandler?.Dispose();
			}
			catch (Exception ex)
			{
				ReportError(ex.Message, false);
			}
		}

    /// <summary>
    /// Frees any still or capture buffer that is still held, then clears DidCrash.
    /// </summary>
    private void Form1_FormClosed (object sender, FormClosedEventArgs e)
		{
      Dispose();
      if (m_ip != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(m_ip); m_ip = IntPtr.Zero;
      }
      if (m_ip2 != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(m_ip2); m_ip2 = IntPtr.Zero;
      }
      //Remove Did crash flag
      Properties.Settings.Default.DidCrash=false;
      // Saving here persists the cleared flag, together with any settings changed during closing.
      Properties.Settings.Default.Save();
		}

		#endregion

		#region Events

		private void buttonBrowseFolder_Click(object sender, EventArgs e)
		{
			ImportFile();
		}

		private void buttonCategory_Click(object sender, EventArgs e)
		{
			new Category().ShowDialog();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			m_Controller.CancelScanning = true;
		}

		/// <summary>
		/// Rebuilds the thumbnail panel by clearing it and letting the controller rescan the
		/// app-data folder.
		/// </summary>
		private void AddFolder()
		{
			flowLayoutPanelMain.Controls.Clear();
			m_Controller.AddFolder(Application.LocalUserAppDataPath);
		}

		/// <summary>
		/// Copies each file picked by the user into the app-data folder as a quality-100 JPEG,
		/// whatever its source format, and hands the copy to the controller.
		/// </summary>
		private void ImportFile()
		{
			int c = 1;
			string fileroot = "ImportedImage";
			string Filename = fileroot;
			string fileext = ".jpg";

				Filename = fileroot + c.ToString();
	
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Multiselect = true;

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				foreach (string filename in ofd.FileNames)
				{
					// The first candidate is ImportedImage1. If it exists, the loop first sets the
					// same name again (c = 1), then tries ImportedImage2, and so on. c carries
					// over between the selected files, so one import uses rising numbers.
					while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext)))
					{
						Filename = fileroot + c.ToString();
						c++;
					}

					Image img = Image.FromFile(filename);
					// Save the image in the specified persistent storage location
					EncoderParameters myEncoderParameters = new EncoderParameters(1);
					myEncoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
					img.Save(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext), GetEncoder(ImageFormat.Jpeg), myEncoderParameters);
					img.Dispose();//Needed to prevent file locking.
					m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, Filename + fileext));
				}
			}
		}

		private void m_Controller_OnStart(object sender, ThumbnailControllerEventArgs e)
		{
		}

		/// <summary>
		/// AddImage handles its own marshaling, so this handler may run on the controller's thread.
		/// </summary>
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
		/// Only moves to the UI thread; once there it does nothing more.
		/// </summary>
		private void m_Controller_OnEnd(object sender, ThumbnailControllerEventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new ThumbnailControllerEventHandler(m_Controller_OnEnd), sender, e);
				return;
			}
		}

		/// <summary>
		/// Adds one thumbnail control to the panel. It re-invokes itself on the UI thread when
		/// called from elsewhere.
		/// </summary>
		private void AddImage(string imageFilename)
		{
			if (InvokeRequired)
			{
				Invoke(m_AddImageDelegate, imageFilename);
				return;
			}

			int size = ImageSize;

			// Creating control
			ImageViewer imageViewer = new ImageViewer();

			// Loading
			imageViewer.LoadImage(imageFilename, 256, 256);
			// The picture is loaded at 256×256, and the control is then sized to ImageSize, the
			// current thumbnail size.
			imageViewer.Width = size;
			imageViewer.Height = size;

			imageViewer.IsThumbnail = true;
			//Clicking? Sets as active
			imageViewer.MouseClick += imageViewer_MouseClick;
			// Single click selects the viewer and double click opens it; right click is handled in
			// imageViewer_MouseClick as delete.
			imageViewer.MouseDoubleClick += imageViewer_MouseDoubleClick;

			// Resizing event
			OnImageSizeChanged += imageViewer.ImageSizeChanged;

      // Adding to form
      flowLayoutPanelMain.Controls.Add(imageViewer);
		}

    /// <summary>
    /// Both buttons first move the active mark to the clicked viewer; a right click then asks
    /// before deleting.
    /// </summary>
    private void imageViewer_MouseClick(object sender, MouseEventArgs e)
    {
      // Reseting Is active of an older control
      if (e.Button == MouseButtons.Left)
      {
        if (m_ActiveImageViewer != null)
          m_ActiveImageViewer.IsActive = false;
        // Setting control active
        m_ActiveImageViewer = (ImageViewer)sender;
        m_ActiveImageViewer.IsActive = true;
      }
      if (e.Button == MouseButtons.Right)
      {
        // Reseting Is active of an older control
        if (m_ActiveImageViewer != null)
          m_ActiveImageViewer.IsActive = false;
        // Setting control active
        m_ActiveImageViewer = (ImageViewer)sender;
        m_ActiveImageViewer.IsActive = true;
        var result = System.Windows.Forms.MessageBox.Show("Do you really want to delete the image?", "Confirm Image Deletion", MessageBoxButtons.YesNo);
        if(result==DialogResult.Yes)
        {
          ImageViewer viewer = sender as ImageViewer;
          if(viewer != null)
          {
            flowLayoutPanelMain.Controls.Remove(viewer);
          }
          // The path is copied before the viewer is deactivated, and the image dialog deletes the
          // file by that path. m_ActiveImageViewer still refers to the removed control afterwards.
          string filepath = string.Copy(m_ActiveImageViewer.ImageLocation);
          m_ActiveImageViewer.IsActive = false;
          m_ImageDialog.DeleteImage(filepath);
        }
      }
    }

    /// <summary>
    /// Opens the clicked image in the shared ImageDialog.
    /// </summary>
    private void imageViewer_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      // show image dialog if double click
      if (e.Button == MouseButtons.Left)
      {       
        // Reseting Is active of an older control
        if (m_ActiveImageViewer != null)
          m_ActiveImageViewer.IsActive = false;
        // Setting control active
        m_ActiveImageViewer = (ImageViewer)sender;
        m_ActiveImageViewer.IsActive = true;

        // A closed dialog is disposed, so a new one is made and its CropImageChanged handler
        // attached again.
        if (m_ImageDialog.IsDisposed)
        {
          m_ImageDialog = new ImageDialog();
          m_ImageDialog.CropImageChanged += ImageDialog_CropImageChanged;
        }
        if (!m_ImageDialog.Visible)
          m_ImageDialog.Show();

        m_ImageDialog.SetImage(m_ActiveImageViewer.ImageLocation);
        
      }
    }

    /// <summary>
    /// Every thumbnail subscribed in AddImage receives the new size through OnImageSizeChanged.
    /// </summary>
    private void trackBarSize_ValueChanged(object sender, EventArgs e)
    {
      OnImageSizeChanged?.Invoke(this, new ThumbnailImageEventArgs(ImageSize));
    }
    #endregion

    private void MainForm_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Does nothing unless the vertical scrollbar is showing.
    /// </summary>
    public void ScrollToBottom()
    {
      if (flowLayoutPanelMain.VerticalScroll.Visible)
      {
        //two methods of sending the scroll background nothing worked untill the
        //invoke beginnokes syntaxe was applied for some reason
        flowLayoutPanelMain.BeginInvoke((Action)(() =>
        {
          // Scroll to bottom
          flowLayoutPanelMain.VerticalScroll.Value = flowLayoutPanelMain.VerticalScroll.Maximum;
        }));
        // Posted after the scroll, so layout runs once the scroll value is set.
        flowLayoutPanelMain.BeginInvoke((Action)(() =>
        {
          flowLayoutPanelMain.PerformLayout();
        }));
      }

    }

    private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Returns a newly allocated buffer of Math.Abs(m_stride) × m_VIDEOHEIGHT bytes, for example
    /// 1920 × 480 = 921,600 for a 640-pixel 24-bit frame. The caller owns the buffer and must free
    /// it with FreeCoTaskMem.
    /// </summary>
    public nint StillPinClick()
    {
      
      m_PictureReady.Reset();

      // m_PictureReady is reset before the buffer is allocated and m_WantOne is set; the code that
      // fills m_ipBuffer must signal m_PictureReady for this method to return the buffer.
      m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);

      try
      {
        m_WantOne = true;
        //perform trigger

        if (m_VidControl != null)
        {
          // Trigger modes are applied only when the settings enable them; with neither set, the
          // method waits for a frame without sending a trigger.
          if (Properties.Settings.Default.EnableStillPinTrigger)
          {
            m_VidControl.SetMode(m_pinStill, VideoControlFlags.Trigger);
          }

          if (Properties.Settings.Default.EnableStillPinExternalTrigger)
          {
            m_VidControl.SetMode(m_pinStill, VideoControlFlags.ExternalTriggerEnable);
          }
        }

        //wait for iamge
        if (!m_PictureReady.WaitOne(9999000, false))
          throw new Exception("Timeout waiting to get picture");
      }
      catch
      {
        // If triggering fails or times out, the buffer is freed and IntPtr.Zero is returned
        // instead of throwing.
        Marshal.FreeCoTaskMem(m_ipBuffer); 
        m_ipBuffer = IntPtr.Zero;
        return m_ipBuffer;

      }

      { return m_ipBuffer; }

    }

    /// <summary>
    /// Same handshake as StillPinClick, but it uses m_ipBuffer2, m_WantOne2 and m_PictureReady2. On
    /// failure it frees the buffer and rethrows instead of returning zero.
    /// </summary>
    public nint CapturePinClick()
    {

      m_PictureReady2.Reset();

      m_ipBuffer2 = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);

      try
      {
        m_WantOne2 = true;

        if (m_VidControl != null)
        {
          //switch from preview pin to capture pin
          IPin capturePin = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
          // The pin is found and released at once; no reference to it is kept.
          if (capturePin != null) Marshal.ReleaseComObject(capturePin);
        }


        //wait for iamge
        if (!m_PictureReady2.WaitOne(9999000, false))
          throw new Exception("Timeout waiting to get picture");
      }
      catch
      {
        Marshal.FreeCoTaskMem(m_ipBuffer2);
        m_ipBuffer2 = IntPtr.Zero;
        throw;
      }

      { return m_ipBuffer2; }

    }

    #region properties
    /// <summary>
    /// Frame width, height and stride used by OnTimedEvent to interpret the pixel buffer as a
    /// 24-bit bitmap.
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
    #endregion
  }
}
