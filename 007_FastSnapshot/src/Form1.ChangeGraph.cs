/*
 * Switches live video to the camera chosen in comboBox1 and sizes the form around its picture.
 * ChangeGraph tears down any earlier graph and builds a DirectShow filter graph for the named
 * device. It reads the capture size and still-pin size from the device's pins, or uses fixed sizes
 * for certain device names. It then resizes the form and panels, calls CloseInterfaces and
 * Capture, starts CameraTimer and saves the camera name and form size to settings. The timer
 * helpers further down bring windows to the front, center the form and start the one-shot timers
 * that call OnTimedEvent and OnTimedEvent2.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;
using System.Diagnostics;
using DirectShowLib;

namespace FastSnapshot
{
    //------------------^^ Don't remove or change anything above
    public partial class Form1 : System.Windows.Forms.Form, ISampleGrabberCB, ISampleGrabber2CB
    {
        //Change video source graph
        private void ChangeGraph()
        {
            // Each switch starts from a cleared state: both m_WantOne flags go false, panel1 is
            // shown, the counter text box reads "0" and ButtonPressed is reset, before any
            // DirectShow work that may throw.
            m_WantOne = false;
            m_WantOne2 = false;

            panel1.Visible = true;

            this.textBox1.Text = "0";
            ButtonPressed = 0;

            IPin pPin = null;

            // A nonzero capture width is left over from an earlier run of this method. In that
            // case the running-object-table entry is disposed and nulled and CloseInterfaces runs
            // before a new graph is made. On the very first call the width is still zero and this
            // teardown is skipped.
            if (VIDEOWIDTHCAPTURE != 0)
            {
                if (m_rot != null)
                {
                    m_rot.Dispose();
                    m_rot = null;
                }
                else { }
                CloseInterfaces();
            }
            else { }

            // A fresh FilterGraph and CaptureGraphBuilder2 are created on every call. mediaControl
            // is the same COM object as graphBuilder, cast to IMediaControl.
            graphBuilder = (IGraphBuilder)new FilterGraph();

            ICaptureGraphBuilder2 icgb2 = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

            mediaControl = (IMediaControl)graphBuilder;   

            int hr;
            // SetFiltergraph attaches the builder to the new graph. DsError.ThrowExceptionForHR
            // turns a failing HRESULT into an exception, so the rest of the method runs only on
            // success.
            hr = icgb2.SetFiltergraph(graphBuilder); 
            DsError.ThrowExceptionForHR(hr);

            // comboBox1 must have a selected item. A null SelectedItem throws here, before the
            // device is looked up. The string is used both to find the device and as the filter's
            // name inside the graph.
            string friendlyname = comboBox1.SelectedItem.ToString();  

            // CreateFilter returns the first video input device whose name matches exactly, or
            // null when none does.
            theDevice = CreateFilter(FilterCategory.VideoInputDevice, friendlyname);

            hr = graphBuilder.AddFilter(theDevice, friendlyname);  
            DsError.ThrowExceptionForHR(hr);

            // The capture-category pin is preferred. Devices that expose no such pin fall back to
            // their first output pin, so pPin is whichever of the two was found.
            pPin = DsFindPin.ByCategory(theDevice, PinCategory.Capture, 0);
            
            if (pPin == null)
            {
                pPin = DsFindPin.ByDirection(theDevice, PinDirection.Output, 0);
            }
            else { }

            // joystickTimer is turned off for one named device and turned on for every other
            // device.
            if (friendlyname == "CS1500 UVC")
            {
                joystickTimer.Enabled = false;
            }
            else { joystickTimer.Enabled = true; }

            // Devices not in this list have their capture size read from pPin through
            // GetMaxFrameSize. Devices in the list skip that probe and get fixed sizes in the
            // checks below.
            if (friendlyname != "USB_2860" && friendlyname != "Icon Cam" && friendlyname != "Iris" && friendlyname != "Iris HD" && friendlyname != "Hi-Speed USB Video Grabber" && friendlyname != "DEXIS CariVu" && friendlyname != "DIAGNOcam 2170")
            {
                System.Drawing.Point currentMaxFrameSize = GetMaxFrameSize(pPin);
                VIDEOWIDTHCAPTURE = currentMaxFrameSize.X;
                VIDEOHEIGHTCAPTURE = currentMaxFrameSize.Y;
            }
            else { }

            // These name checks run in order and each one assigns both dimensions. Whatever the
            // last matching check sets is the size that the layout code below sees.
            if (friendlyname == "DEXIS CariVu" || friendlyname == "DIAGNOcam 2170")
            {
                VIDEOWIDTHCAPTURE = 640;
                VIDEOHEIGHTCAPTURE = 480;
            }
            else { }
            if (friendlyname == "USB_2860")
            {
                VIDEOWIDTHCAPTURE = 720;
                VIDEOHEIGHTCAPTURE = 480;
            }
            else { }
            if (friendlyname == "Icon Cam" || friendlyname == "Iris" || friendlyname == "Hi-Speed USB Video Grabber")
            {
                VIDEOWIDTHCAPTURE = 720;
                VIDEOHEIGHTCAPTURE = 576;
            }
            else { }
            if (friendlyname == "Iris HD")
            {
                VIDEOWIDTHCAPTURE = 1280;
                VIDEOHEIGHTCAPTURE = 1024;
            }
            else { }            
            // These three names are not in the skip list above, so GetMaxFrameSize is called for
            // them first. Its result is then overwritten with 1920x1088 here.
            if (friendlyname == "FHD USB CAMERA" || friendlyname == "FHD USB Camera" || friendlyname == "510PF Camera")
            {
                VIDEOWIDTHCAPTURE = 1920;
                VIDEOHEIGHTCAPTURE = 1088;
            }
            else { }

            // A still-category pin is optional. When present, its largest frame size goes into
            // VIDEOWIDTHSTILL and VIDEOHEIGHTSTILL. When absent, m_pinStill stays null and those
            // fields keep their earlier values.
            m_pinStill = DsFindPin.ByCategory(theDevice, PinCategory.Still, 0);                        

            if (m_pinStill != null)
            {
                System.Drawing.Point currentStillMaxFrameSize = GetMaxFrameSize(m_pinStill);
                VIDEOWIDTHSTILL = currentStillMaxFrameSize.X;
                VIDEOHEIGHTSTILL = currentStillMaxFrameSize.Y;
            }
            else { }

            //Method error checking begins below - Do not delete (other than supported screen sizes)            
            if (friendlyname == FastSnapshot.Properties.Settings.Default.CameraSelection)
            {
                // A 0x0 size means no usable frame size was found. The interfaces are closed, the
                // capture buttons and check boxes are disabled, and the method returns. Capture
                // and CameraTimer do not run, and the settings are not saved, so the previous
                // camera selection stays stored.
                if (VIDEOWIDTHCAPTURE == 0 & VIDEOHEIGHTCAPTURE == 0)
                {
                    CloseInterfaces();
                    button1.Enabled = false;
                    button2.Enabled = false;
                    checkBox1.Enabled = false;
                    checkBox4.Enabled = false;
                    checkBox6.Enabled = false;
                    SetMinimumFormSize(1);
                    return;
                }

                // This branch runs when the chosen camera equals the one saved last time. The form
                // takes its saved Size instead of one computed from the video size, and panel1 and
                // pictureBox1 keep their current sizes. The checks are separate ifs, not else-if,
                // so every one is tested. A size that matches none of them leaves the form as it
                // is.
                if (VIDEOWIDTHCAPTURE == 640 & VIDEOHEIGHTCAPTURE == 480)
                {
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(1);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // A 720x416 size is replaced by 720x576. Since the later 720x576 check is a
                // separate if, it also matches and runs its block again with the same values.
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 416)
                {
                    VIDEOWIDTHCAPTURE = 720;
                    VIDEOHEIGHTCAPTURE = 576;
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(1);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 480)
                {
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(1);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 576)
                {
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(1);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 752 & VIDEOHEIGHTCAPTURE == 480)
                {
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(1);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // From this size upward the checks pass 2 to SetMinimumFormSize, while the smaller
                // sizes above pass 1.
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 720)
                {
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 960)
                {
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 1024)
                {
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // A 1600x1200 report from the device named "USB Video Device" is replaced by
                // 1280x1024 before layout. The 1280x1024 check has already run by this point, so
                // it is not reached a second time.
                if (VIDEOWIDTHCAPTURE == 1600 & VIDEOHEIGHTCAPTURE == 1200)
                {
                    if (friendlyname == "USB Video Device")
                    {
                        VIDEOWIDTHCAPTURE = 1280;
                        VIDEOHEIGHTCAPTURE = 1024;
                    }
                    else { }
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // The values written here equal the ones just tested, so the size passed to
                // Capture stays 1920x1440.
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1440)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1440;
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1080)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1080;
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1088)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1088;
                    Size = FastSnapshot.Properties.Settings.Default.Size;
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
            }
            else
            {
                // This branch runs for a camera other than the saved one. The form size is derived
                // from the video size, and panel1 and pictureBox1 are sized to the picture. The
                // 0x0 case exits early in the same way as in the saved-camera branch.
                if (VIDEOWIDTHCAPTURE == 0 & VIDEOHEIGHTCAPTURE == 0)
                {
                    CloseInterfaces();
                    button1.Enabled = false;
                    button2.Enabled = false;
                    checkBox1.Enabled = false;
                    checkBox4.Enabled = false;
                    checkBox6.Enabled = false;
                    SetMinimumFormSize(1);
                    return;
                }

                // The form gets a fixed margin of 173 pixels in width and 170 in height around the
                // picture. For example, 640x480 gives a form of 813x650 with a 640x480 panel and
                // picture box.
                if (VIDEOWIDTHCAPTURE == 640 & VIDEOHEIGHTCAPTURE == 480)
                {
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                    SetMinimumFormSize(1);
                    panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // As in the saved-camera branch, 720x416 becomes 720x576 and then also matches the
                // 720x576 check that follows.
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 416)
                {
                    VIDEOWIDTHCAPTURE = 720;
                    VIDEOHEIGHTCAPTURE = 576;
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                    SetMinimumFormSize(1);
                    panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 480)
                {
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                    SetMinimumFormSize(1);
                    panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 576)
                {
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                    SetMinimumFormSize(1);
                    panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 752 & VIDEOHEIGHTCAPTURE == 480)
                {
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                    SetMinimumFormSize(1);
                    panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // For 1280-wide and larger sizes, the display size depends on the height of the
                // screen that holds the form. The three comparisons with screenHeight (greater,
                // equal, less) exclude one another, so exactly one of them sets the form, panel
                // and picture-box sizes. The capture size itself is left unchanged.
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 720)
                {
                    Screen screen = Screen.FromControl(this);
                    int screenWidth = screen.Bounds.Width;
                    int screenHeight = screen.Bounds.Height;

                    // When the video is taller than the screen, it is shown at half size. For
                    // example, 1280x720 on a 600-pixel-high screen gives a 640x360 picture in an
                    // 813x530 form.
                    if (VIDEOHEIGHTCAPTURE > screenHeight)
                    {
                        int halfVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 2.0));
                        int halfVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 2.0));
                        Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE + 173, halfVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    // When the video height equals the screen height, it is divided by 1.2. For
                    // example, 1280x720 on a 720-high screen becomes 1067x600, because
                    // Convert.ToInt32 rounds 1066.67 to 1067, giving a 1240x770 form.
                    if (VIDEOHEIGHTCAPTURE == screenHeight)
                    {
                        int fiveSixthsVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 1.2));
                        int fiveSixthsVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 1.2));
                        Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE + 173, fiveSixthsVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    // A video shorter than the screen is shown at full size with the usual 173x170
                    // margin.
                    if (VIDEOHEIGHTCAPTURE < screenHeight)
                    {
                        Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 960)
                {
                    Screen screen = Screen.FromControl(this);
                    int screenWidth = screen.Bounds.Width;
                    int screenHeight = screen.Bounds.Height;

                    if (VIDEOHEIGHTCAPTURE > screenHeight)
                    {
                        int halfVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 2.0));
                        int halfVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 2.0));
                        Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE + 173, halfVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE == screenHeight)
                    {
                        int fiveSixthsVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 1.2));
                        int fiveSixthsVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 1.2));
                        Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE + 173, fiveSixthsVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE < screenHeight)
                    {
                        Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 1024)
                {
                    Screen screen = Screen.FromControl(this);
                    int screenWidth = screen.Bounds.Width;
                    int screenHeight = screen.Bounds.Height;

                    if (VIDEOHEIGHTCAPTURE > screenHeight)
                    {
                        int halfVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 2.0));
                        int halfVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 2.0));
                        Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE + 173, halfVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE == screenHeight)
                    {
                        int fiveSixthsVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 1.2));
                        int fiveSixthsVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 1.2));
                        Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE + 173, fiveSixthsVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE < screenHeight)
                    {
                        Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // The 1600x1200 remap for "USB Video Device" happens before the screen comparison.
                // The 1024 height, not 1200, is what gets compared with screenHeight and sized.
                if (VIDEOWIDTHCAPTURE == 1600 & VIDEOHEIGHTCAPTURE == 1200)
                {
                    if (friendlyname == "USB Video Device")
                    {
                        VIDEOWIDTHCAPTURE = 1280;
                        VIDEOHEIGHTCAPTURE = 1024;
                    }
                    else { }
                    Screen screen = Screen.FromControl(this);
                    int screenWidth = screen.Bounds.Width;
                    int screenHeight = screen.Bounds.Height;

                    if (VIDEOHEIGHTCAPTURE > screenHeight)
                    {
                        int halfVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 2.0));
                        int halfVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 2.0));
                        Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE + 173, halfVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE == screenHeight)
                    {
                        int fiveSixthsVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 1.2));
                        int fiveSixthsVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 1.2));
                        Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE + 173, fiveSixthsVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE < screenHeight)
                    {
                        Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // A 1920x1440 video is taller than a 1080-high screen, so it takes the half-size
                // path: a 960x720 picture in a 1133x890 form.
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1440)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1440;
                    Screen screen = Screen.FromControl(this);
                    int screenWidth = screen.Bounds.Width;
                    int screenHeight = screen.Bounds.Height;

                    if (VIDEOHEIGHTCAPTURE > screenHeight)
                    {
                        int halfVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 2.0));
                        int halfVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 2.0));
                        Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE + 173, halfVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE == screenHeight)
                    {
                        int fiveSixthsVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 1.2));
                        int fiveSixthsVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 1.2));
                        Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE + 173, fiveSixthsVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE < screenHeight)
                    {
                        Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // For example, on a 1080-high screen the equal case applies: 1920/1.2 = 1600 and
                // 1080/1.2 = 900, so the form is 1773x1070. On a 768-high screen the half-size
                // case gives 960x540 in a 1133x710 form.
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1080)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1080;
                    Screen screen = Screen.FromControl(this);
                    int screenWidth = screen.Bounds.Width;
                    int screenHeight = screen.Bounds.Height;

                    if (VIDEOHEIGHTCAPTURE > screenHeight)
                    {
                        int halfVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 2.0));
                        int halfVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 2.0));
                        Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE + 173, halfVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE == screenHeight)
                    {
                        int fiveSixthsVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 1.2));
                        int fiveSixthsVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 1.2));
                        Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE + 173, fiveSixthsVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE < screenHeight)
                    {
                        Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // 1088 is never equal to a 1080-high screen, so on such a screen this size takes
                // the half-size path: 960x544 in a 1133x714 form. On a screen exactly 1088 high,
                // 1088/1.2 = 906.67 rounds to 907, giving 1600x907.
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1088)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1088;
                    Screen screen = Screen.FromControl(this);
                    int screenWidth = screen.Bounds.Width;
                    int screenHeight = screen.Bounds.Height;

                    if (VIDEOHEIGHTCAPTURE > screenHeight)
                    {
                        int halfVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 2.0));
                        int halfVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 2.0));
                        Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE + 173, halfVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(halfVIDEOWIDTHCAPTURE, halfVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE == screenHeight)
                    {
                        int fiveSixthsVIDEOWIDTHCAPTURE = Convert.ToInt32((VIDEOWIDTHCAPTURE / 1.2));
                        int fiveSixthsVIDEOHEIGHTCAPTURE = Convert.ToInt32((VIDEOHEIGHTCAPTURE / 1.2));
                        Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE + 173, fiveSixthsVIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(fiveSixthsVIDEOWIDTHCAPTURE, fiveSixthsVIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    if (VIDEOHEIGHTCAPTURE < screenHeight)
                    {
                        Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 170);
                        panel1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    else { }
                    SetMinimumFormSize(2);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                else { }
                // Only this branch recenters the form after resizing. The saved-camera branch
                // keeps the form where it is.
                ReallyCenterToScreen();
            }

            // CloseInterfaces runs just before Capture on every path that gets this far. Capture
            // receives the final, possibly remapped, capture size, 24 and panel1.
            CloseInterfaces();
            Capture(0, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 24, panel1);

            //Method error checking ends above - Do not delete
            CameraTimer();
            //Save video source selection
            FastSnapshot.Properties.Settings.Default.CameraSelection = friendlyname;
            // The camera name and the current form Size are stored together. On the next switch to
            // the same camera, the saved-camera branch restores this Size.
            FastSnapshot.Properties.Settings.Default.Size = Size;            
            FastSnapshot.Properties.Settings.Default.Save();                        

        }  

        /// <summary>
        /// Enumerates the devices of the given category and binds the first one whose name matches
        /// into an IBaseFilter. The caller adds the result to the graph and reads pins from it.
        /// </summary>
        private IBaseFilter CreateFilter(Guid category, string friendlyname)
        {
            // Enumerate all filters of the selected category

            object source = null;
            Guid iid = typeof(IBaseFilter).GUID;
            DsDevice[] devices = DsDevice.GetDevicesOfCat(category);
            foreach (DsDevice device in devices)
            {
                // CompareTo is a culture-aware, case-sensitive ordinal-free comparison, and 0
                // means an exact match. Only the first matching device is bound, because the loop
                // breaks after it.
                if (device.Name.CompareTo(friendlyname) == 0)
                {
                    device.Mon.BindToObject(null, null, ref iid, out source);
                    break;
                }
            }
            // Every enumerated DsDevice is disposed once the loop finishes, whether or not it
            // matched. The bound filter in source is a separate object and is returned to the
            // caller.
            foreach (DsDevice device in devices)
            {
                device.Dispose();
            }

            // When no device name matched, source is still null and the method returns null.
            return (IBaseFilter)source;

        }

        //Find window by process, activate it, show it in normal mode and set focus to it
        public void WindowTimer()
        {
            // This is a one-shot timer that fires once after 1 s. Its Elapsed handler runs on the
            // UI thread, since it sets this form's properties.
            System.Timers.Timer myTimer = new System.Timers.Timer();
            // SynchronizingObject is set to the form, so the Elapsed handler is marshalled onto
            // the form's UI thread. AutoReset false makes the timer fire only once.
            myTimer.SynchronizingObject = this;
            myTimer.Elapsed += new ElapsedEventHandler(ActiveWindowTimer);
            myTimer.AutoReset = false;
            myTimer.Interval = 1000;   
            myTimer.Start();
        }
        /// <summary>
        /// Runs once, one second after WindowTimer. It makes two passes over the same process list.
        /// The first brings forward each process named like this program. The second brings forward
        /// each process with the other fixed name, so on return that process is the one activated
        /// last.
        /// </summary>
        private void ActiveWindowTimer(object myObject, EventArgs myEventArgs)
        {
            // Retrieve the list of all running processes.

            // Check each process in the list if it represents the current executable.
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (ProcessIsSelf(process))
                {
                    // Activate this instance
                    ActivateSelf(process.MainWindowHandle);
                }
            }
            // The same processes array is reused, so both passes see the same snapshot of running
            // processes.
            foreach (Process wdm32Process in processes)
            {
                if (ProcessIsWdm32(wdm32Process))
                {
                    ActivateSelf(wdm32Process.MainWindowHandle);
                }
            }
        }
        /// <summary>
        /// The comparison ignores case and uses invariant-culture rules, so any casing of the fixed
        /// name counts as a match.
        /// </summary>
        public bool ProcessIsSelf(Process proc)
        {
            // The running process has the same name as the current one.
            return proc.ProcessName.Equals("FastSnapshot", StringComparison.InvariantCultureIgnoreCase);
        }
        public bool ProcessIsWdm32(Process proc2)
        {
            return proc2.ProcessName.Equals("wdm32", StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Restores the given window and tries to make it the foreground window with focus. It then
        /// restores this form's state and position from settings. It returns early when that handle
        /// is already the foreground window, and in that case none of the form changes below
        /// happen.
        /// </summary>
        public void ActivateSelf(IntPtr mainWindowHandle)
        {
            if (mainWindowHandle == GetForegroundWindow())
                return; // don't do anything - already foreground
            // The value 9 is the Win32 SW_RESTORE show command, which un-minimizes the window to
            // its normal size and position.
            ShowWindow(mainWindowHandle, 9); // Set to normal mode
            SetForegroundWindow(mainWindowHandle);
            SetFocus(mainWindowHandle);

            // These are form members set on the UI thread through the callers above. They apply
            // to this form whichever process handle was passed in.
            WindowState = FormWindowState.Normal;
            StartPosition = FormStartPosition.WindowsDefaultBounds;
            // A saved rectangle is used only if it is non-empty and IsVisibleOnAnyScreen accepts
            // it. Then DesktopBounds applies both its location and its size.
            if (FastSnapshot.Properties.Settings.Default.WindowPosition != Rectangle.Empty && IsVisibleOnAnyScreen(FastSnapshot.Properties.Settings.Default.WindowPosition))
            {
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = FastSnapshot.Properties.Settings.Default.WindowPosition;
            }
            else
            {
                // A saved rectangle that is non-empty but not visible on any screen still supplies
                // its Size. An empty one leaves the size unchanged.
                StartPosition = FormStartPosition.WindowsDefaultLocation;
                if (FastSnapshot.Properties.Settings.Default.WindowPosition != Rectangle.Empty)
                {
                    Size = FastSnapshot.Properties.Settings.Default.WindowPosition.Size;
                }
            }
            
            // Centering runs after the saved bounds are applied. As a result, the saved location
            // is replaced by a centered one, while the saved size stays.
            ReallyCenterToScreen();

            // windowInitialized is set only when activation went past the early foreground return.
            windowInitialized = true;
        }

        /// <summary>
        /// Centers the form in the working area of the screen that holds it. Math.Max keeps the
        /// top-left corner inside that area when the form is larger than it. For example, in a
        /// 1920x1040 working area at 0,0 a 1133x710 form goes to 393,165. A 2093-wide form would
        /// compute X = -86, which is raised to 0.
        /// </summary>
        protected void ReallyCenterToScreen()
        {
            Rectangle screen = Screen.FromControl(this).WorkingArea;
            Location = new Point()
            {
                X = Math.Max(screen.X, screen.X + (screen.Width - Width) / 2),
                Y = Math.Max(screen.Y, screen.Y + (screen.Height - Height) / 2)
            };
        }

        //CameraTimer - Start Performing tasks
        public void CameraTimer()
        {
            // The one-shot timer is created only when EnableStillPin is set, and it fires
            // OnTimedEvent after 200 ms. It has no SynchronizingObject, so the handler runs on a
            // thread-pool thread, not the UI thread.
            if (FastSnapshot.Properties.Settings.Default.EnableStillPin)
            {
                System.Timers.Timer myTimer = new System.Timers.Timer();
                myTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);            
                myTimer.AutoReset = false;            
                myTimer.Interval = 200;            
                myTimer.Start();
            }
        }        
        /// <summary>
        /// Same pattern as CameraTimer, also gated on EnableStillPin, but it waits 2000 ms and
        /// calls OnTimedEvent2. Its handler likewise runs off the UI thread.
        /// </summary>
        public void CameraTimer2()
        {
            if (FastSnapshot.Properties.Settings.Default.EnableStillPin)
            {
                System.Timers.Timer myTimer = new System.Timers.Timer();
                myTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent2);            
                myTimer.AutoReset = false;            
                myTimer.Interval = 2000;
                myTimer.Start();
            }
        }        
    } //------------------^^ Don't remove or change anything below
}
