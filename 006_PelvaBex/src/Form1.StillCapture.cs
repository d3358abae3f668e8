/*
 * Turns stills from the capture graph's still pin into images, then shows them or saves them.
 * OnTimedEvent pulls a still into unmanaged memory through StillPinClick and copies it into
 * StillPinImage. It then either saves the copy at once (one-click mode) or previews it, and
 * OnTimedEvent2 later saves or drops that preview. ButtonPressed and StillPinImage are the state
 * the two handlers share: 1 means a preview is shown, 2 means save it, 3 or 4 mean drop it, and
 * each save or drop resets the count to 0. Two static helpers draw 256x256 test bitmaps, and the
 * load and closing handlers write an ini flag, persist settings and shut devices down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;

namespace PelvaBex
{
    public partial class Form1 : Form, ISampleGrabberCB, ISampleGrabber2CB
    {
        private void OnTimedEvent(Object myObject, EventArgs myEventArgs)
        {
            Cursor.Current = Cursors.WaitCursor;

            //release previous still image:
            if (m_ip != IntPtr.Zero)
            {
                // The previous still's buffer is released before m_ip is overwritten; otherwise
                // each tick would leave one frame of unmanaged memory behind.
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }

            //Capture New still image:
            m_ip = StillPinClick();
            // No still came (the catch in StillPinClick freed the buffer): wait for the next one.
            if (m_ip == IntPtr.Zero)
            {
                // No new still arrived, so the count and the preview stay as they are; like every
                // other way out of this handler, this one ends by calling CameraTimer.
                CameraTimer();
                return;
            }

            // This is a process-wide switch that stops WinForms from throwing when controls are
            // touched from a thread other than the one that created them; the textBox1 and
            // pictureBox1 updates below rely on it.
            Control.CheckForIllegalCrossThreadCalls = false;
            // Each still bumps the count shown in textBox1, but only the first one in a cycle is
            // turned into a bitmap; a second still only moves the count to 2.
            ButtonPressed++;
            textBox1.Text = ButtonPressed.ToString();
            if (ButtonPressed == 1)
            {
                int count = 1;
                // The Bitmap built over m_ip only wraps the unmanaged pixels at the given Stride.
                // Clone gives StillPinImage pixels of its own, which it needs because m_ip is
                // freed on the next tick. Rotate180FlipX has the same effect as a vertical flip
                // alone.
                StillPinImage = null;
                //Construct Still image
                StillPinImage = new System.Drawing.Bitmap(Width2, Height2, Stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, m_ip).Clone(new Rectangle(0, 0, Width2, Height2), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                //flip image to correct orientation
                StillPinImage.RotateFlip(RotateFlipType.Rotate180FlipX);

                // In one-click mode the first still is saved and the cycle ends at once, so no
                // preview is shown and OnTimedEvent2 has nothing to act on.
                if (PelvaBex.Properties.Settings.Default.EnableOneClickCapture)
                {
                    string filename = "DEXIS";
                    string extension = ".BMP";
                    string tmp = filename;
                    // The name search works like this: with DEXIS.BMP and DEXIS1.BMP present and
                    // no DEXIS9.BMP, the loop tries DEXIS, then DEXIS1, and settles on DEXIS2.
                    // Once DEXIS9.BMP exists, the numbered names become DEXIS_1, DEXIS_2 and so
                    // on, but only after DEXIS.BMP itself is taken.
                    if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "DEXIS9.BMP")))
                    {
                        filename = "DEXIS_";
                    }
                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, tmp + extension)))
                    {
                        tmp = filename + count;
                        count++;
                    }

                    System.Drawing.Image img = StillPinImage;
                    // First throws InvalidOperationException if no JPEG encoder is installed. The
                    // file is written with the JPEG encoder at quality 100 under the .BMP name
                    // chosen above.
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
                    // The path is handed to m_Controller only after Save has returned, so the file
                    // already exists when it is added.
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, tmp + extension));

                    pictureBox1.Visible = false;
                    panel1.Visible = true;

                    Cursor.Current = Cursors.Default;
                    textBox1.Text = "0";
                    ButtonPressed = 0;
                    // The count is reset here before CameraTimer is called, so the next still
                    // starts a new cycle at 1.
                    CameraTimer();
                    return;
                }

                // Without one-click mode the first still stays on screen, stretched to
                // pictureBox1, until OnTimedEvent2 saves or drops it.
                pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
                pictureBox1.Image = StillPinImage;
                panel1.Visible = false;
                pictureBox1.Visible = true;
            }
            if (ButtonPressed == 2)
            {
                // A second still only leads to CameraTimer2 being called; the image that ends up
                // saved is still the one built on the first press.
                CameraTimer2();
            }
            CameraTimer();
        }

        /// <summary>
        /// Acts on whatever count OnTimedEvent has left. At 0 or 1 it only refreshes textBox1, and
        /// unlike OnTimedEvent it never calls CameraTimer.
        /// </summary>
        private void OnTimedEvent2(Object myObject, EventArgs myEventArgs)
        {
            textBox1.Text = ButtonPressed.ToString();
            if (ButtonPressed == 2)
            {
                int count = 1;
                CameraTimer2();
                // SAVING IMAGE FOR PELVABEX
                string filename = "DEXIS";
                string extension = ".BMP";
                string tmp = filename;
                // The name is chosen the same way as in OnTimedEvent: DEXIS, then DEXIS1, DEXIS2
                // and so on, or DEXIS_1, DEXIS_2 once DEXIS9.BMP exists.
                if (File.Exists(Path.Combine(Application.LocalUserAppDataPath, "DEXIS9.BMP")))
                {
                    filename = "DEXIS_";
                }
                while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, tmp + extension)))
                {
                    tmp = filename + count;
                    count++;
                }

                // StillPinImage is the copy cloned on the first press, so that capture is saved,
                // as JPEG at quality 100 under the .BMP name.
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
                ButtonPressed = 0;
            }
            // The save branch sets the count to 0, so at most one branch runs per call. Counts 3
            // and 4 hide the preview and drop StillPinImage without writing any file.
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
        /// Returns a 256x256 24-bit image whose background is colorKey. "Some text..." is drawn in
        /// colorKey over the green circle, so wherever that color is keyed out, both the background
        /// and that text become see-through. The caller owns the returned Bitmap.
        /// </summary>
        public static Bitmap GenerateColorKeyBitmap(
    System.Drawing.Color colorKey,
    bool useAntiAlias)
        {
            System.Drawing.Pen Pen = new System.Drawing.Pen(System.Drawing.Color.Black, 2);
            System.Drawing.Brush Ellipse = new SolidBrush(System.Drawing.Color.Green);
            System.Drawing.Font Font = new System.Drawing.Font("Tahoma", 16);
            System.Drawing.Brush ColorKeyText = new SolidBrush(colorKey);
            System.Drawing.Brush WhiteText = new SolidBrush(System.Drawing.Color.White);
            System.Drawing.Bitmap Bitmap = new System.Drawing.Bitmap(256, 256, PixelFormat.Format24bppRgb);
            System.Drawing.Graphics Graphics = System.Drawing.Graphics.FromImage(Bitmap);

            // Anti-aliasing blends edge pixels with the key color, so those pixels no longer match
            // colorKey exactly. SingleBitPerPixelGridFit and SmoothingMode.None keep the edges
            // hard, so every pixel is either the key color or not.
            if (useAntiAlias)
            {
                Graphics.SmoothingMode =
                    System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                Graphics.TextRenderingHint =
                    System.Drawing.Text.TextRenderingHint.AntiAlias;
            }
            else
            {
                Graphics.SmoothingMode =
                    System.Drawing.Drawing2D.SmoothingMode.None;
                Graphics.TextRenderingHint =
                    System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            }

            Graphics.Clear(colorKey);
            Graphics.FillEllipse(Ellipse, 50, 50, 155, 155);
            Graphics.DrawEllipse(Pen, 50, 50, 155, 155);
            // The text starts at 70,120, which lies inside the circle spanning 50 to 205 on both
            // axes, so the keyed-out text cuts holes in the green.
            Graphics.DrawString("Some text...", Font, ColorKeyText, 70, 120);
            Graphics.DrawString("Other text...", Font, WhiteText, 10, 10);
            Graphics.DrawString("Text again...", Font, WhiteText, 120, 220);

            Pen.Dispose();
            Ellipse.Dispose();
            Font.Dispose();
            WhiteText.Dispose();
            Graphics.Dispose();

            return Bitmap;
        }

        /// <summary>
        /// Returns a 256x256 image with a transparent background and four circles, one at each
        /// alpha level, each labelled in white. The caller owns the returned Bitmap.
        /// </summary>
        public static Bitmap GenerateAlphaBitmap()
        {
            // The alpha levels are 63, 127, 191 and 255 out of 255, which is roughly 25%, 50%, 75%
            // and 100%, matching the labels drawn on the circles.
            int Quarter = 0x3F;
            int Half = 0x7F;
            int ThreeQuarters = 0xBF;
            int FullOpaque = 0xFF;

            System.Drawing.Pen Pen = new System.Drawing.Pen(System.Drawing.Color.Black, 2);
            System.Drawing.Brush Quarter_Brush = new SolidBrush(System.Drawing.Color.FromArgb(Quarter, System.Drawing.Color.Violet));
            System.Drawing.Brush Half_Brush = new SolidBrush(System.Drawing.Color.FromArgb(Half, System.Drawing.Color.Red));
            System.Drawing.Brush ThreeQuarters_Brush = new SolidBrush(System.Drawing.Color.FromArgb(ThreeQuarters, System.Drawing.Color.Green));
            System.Drawing.Brush Full_Brush = new SolidBrush(System.Drawing.Color.FromArgb(FullOpaque, System.Drawing.Color.Blue));
            System.Drawing.Font Font = new System.Drawing.Font("Tahoma", 16);
            System.Drawing.Brush WhiteText_Brush = new SolidBrush(System.Drawing.Color.FromArgb(255, System.Drawing.Color.White));
            System.Drawing.Bitmap Bitmap = new System.Drawing.Bitmap(256, 256, PixelFormat.Format32bppArgb);
            System.Drawing.Graphics Graphics = System.Drawing.Graphics.FromImage(Bitmap);
            Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            Graphics.Clear(System.Drawing.Color.Transparent);
            // The circles form a 2x2 grid, each 110 pixels wide. The first column runs 9 to 119,
            // there is an 18-pixel gap, and the second runs 137 to 247, leaving a 9-pixel margin
            // on each side of 256.
            Graphics.FillEllipse(Quarter_Brush, 9, 9, 110, 110);
            Graphics.DrawEllipse(Pen, 9, 9, 110, 110);
            Graphics.DrawString("25%", Font, WhiteText_Brush, 40, 50);

            Graphics.FillEllipse(Half_Brush, 137, 9, 110, 110);
            Graphics.DrawEllipse(Pen, 137, 9, 110, 110);
            Graphics.DrawString("50%", Font, WhiteText_Brush, 170, 50);

            Graphics.FillEllipse(ThreeQuarters_Brush, 9, 137, 110, 110);
            Graphics.DrawEllipse(Pen, 9, 137, 110, 110);
            Graphics.DrawString("75%", Font, WhiteText_Brush, 40, 180);

            Graphics.FillEllipse(Full_Brush, 137, 137, 110, 110);
            Graphics.DrawEllipse(Pen, 137, 137, 110, 110);
            Graphics.DrawString("100%", Font, WhiteText_Brush, 170, 180);

            Pen.Dispose();
            Quarter_Brush.Dispose();
            Half_Brush.Dispose();
            ThreeQuarters_Brush.Dispose();
            Full_Brush.Dispose();
            Font.Dispose();
            WhiteText_Brush.Dispose();
            Graphics.Dispose();

            return Bitmap;
        }

        private void Form1_FormLoad(object sender, EventArgs e)
        {
            // WritePrivateProfileString sets TakeFocus=yes in the [DEXIS] section of the
            // Settings.ini found under the folder ProgramFilesx86 returns.
            WritePrivateProfileString("DEXIS", "TakeFocus", "yes", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The registration is tied to the window Handle, so it is released first, while the
            // handle still exists.
            UnregisterUsbDeviceNotification(Handle);

            // CloseInterfaces runs only when VIDEOWIDTHCAPTURE is nonzero.
            if (VIDEOWIDTHCAPTURE != 0)
            {
                CloseInterfaces();
            }

            PelvaBex.Properties.Settings.Default.Size = Size;

            // Null when no item is selected in comboBox1; the next start then takes the first camera.
            string name = comboBox1.SelectedItem?.ToString();
            PelvaBex.Properties.Settings.Default.CameraSelection = name;
            // Save writes Size and CameraSelection to the user settings so they are restored on
            // the next start.
            PelvaBex.Properties.Settings.Default.Save();

            // The ControlDark back color of button3 is the only check here for whether the
            // listener, ccapi and wifi discovery are shut down.
            if (button3.BackColor == SystemColors.ControlDark)
            {
                iPhoneStopListener();

                ccapi.Abort();
                wifi.AbortDiscovery();
                digest = null;

                if (isProcessRunning == true)
                {
                    isProcessRunning = false;
                }
            }

            // Unlike the block above, these three calls run on every close.
            disableSnowy();
            disableAirnef();
            disableMD1070Timer();

            //Camera
            try
            {
                // IsInit is cleared before disposing; the null-conditional calls skip any camera
                // or handler that was never created.
                IsInit = false;
                MainCamera?.Dispose();
                APIHandler?.Dispose();
            }
            catch (Exception ex)
            {
                // Errors from disposing are passed to ReportError and not rethrown, so the form
                // still closes.
                ReportError(ex.Message, false);
            }
        }
    }
}
