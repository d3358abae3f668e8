/*
 * Rebuilds the DirectShow capture graph for the camera picked in comboBox1, works out the capture
 * and still frame sizes, sizes the form and video panel to match, then starts capture and saves
 * the choice. ChangeGraph drives the whole path. It finds the device through CreateFilter and
 * reads frame sizes from the device's pins or from a fixed table keyed by device name. It then
 * takes one of two layout branches, depending on whether the device equals the saved
 * CameraSelection. The VIDEO*CAPTURE fields it leaves behind are shared with Capture and with the
 * next ChangeGraph call, which tests them to decide whether an old graph must be torn down.
 * CameraTimer and CameraTimer2 start one-shot timers only when the EnableStillPin setting is on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenDentBusiness;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Timers;
using DirectShowLib;
using System.Runtime.InteropServices;
using CodeBase;
using Syncfusion.WinForms.Controls;

namespace MineMex
{
    public partial class FormImageFloatP:SfForm,ISampleGrabberCB, ISampleGrabber2CB
    {

        /// <summary>
        /// Reads comboBox1.SelectedItem, so an item must be selected or ToString on null throws. On
        /// a device that yields a 0x0 size it disables button1, button2 and three check boxes and
        /// returns without calling Capture or saving settings. That leaves VIDEOWIDTHCAPTURE at 0,
        /// so the next call skips the teardown step.
        /// </summary>
        void ChangeGraph()
        {
            // Per-graph UI state goes back to its starting values before the new device is set up:
            // both m_WantOne flags off, textBox1 and ButtonPressed at zero, panel1 visible.
            m_WantOne = false;
            m_WantOne2 = false;
            panel1.Visible = true;
            textBox1.Text = "0";
            ButtonPressed = 0;
            IPin pinStill = null;
            // A nonzero capture width means an earlier call reached a usable size. That run's
            // m_rot is disposed and cleared and CloseInterfaces runs before a fresh graph replaces
            // graphBuilder.
            if (VIDEOWIDTHCAPTURE != 0)
            {
                if (m_rot != null) m_rot.Dispose();
                m_rot = null;
                this.CloseInterfaces();
            }
            // mediaControl is the same graph object viewed through IMediaControl. The capture
            // graph builder is only needed to attach to graphBuilder, so its COM reference is
            // released right after SetFiltergraph. DsError.ThrowExceptionForHR turns a failed
            // HRESULT into an exception, which ends the method.
            graphBuilder = (IGraphBuilder)new FilterGraph();
            ICaptureGraphBuilder2 captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            mediaControl = (IMediaControl)graphBuilder;
            DsError.ThrowExceptionForHR(captureGraphBuilder.SetFiltergraph(graphBuilder));
            Marshal.ReleaseComObject(captureGraphBuilder);
            // The combo box text is the device's friendly name. It is used to find the filter, as
            // the filter's name inside the graph, and later as the value saved in CameraSelection.
            string IChoose = comboBox1.SelectedItem.ToString();
            theDevice = CreateFilter(FilterCategory.VideoInputDevice, IChoose);
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(theDevice, IChoose));
            // Size probing prefers the first Capture-category pin and falls back to the first
            // output pin when the device exposes none.
            pinStill = DsFindPin.ByCategory(theDevice, PinCategory.Capture, 0);
            if (pinStill == null)
                pinStill = DsFindPin.ByDirection(theDevice, PinDirection.Output, 0);
            // Devices on this list skip probing and get fixed sizes below. Every other device,
            // including the three FHD names further down, is probed with GetMaxFrameSize first.
            // The FHD names then have the probed result overwritten with 1920x1088.
            if (IChoose != "USB_2860" && IChoose != "Icon Cam" && IChoose != "Iris" && IChoose != "Iris HD" && 
                IChoose != "Hi-Speed USB Video Grabber" && IChoose != "DEXIS CariVu" && IChoose != "DIAGNOcam 2170")
            {
                Point point = GetMaxFrameSize(pinStill);
                VIDEOWIDTHCAPTURE = point.X;
                VIDEOHEIGHTCAPTURE = point.Y;
            }
            // pinStill is only needed for the probe, so its reference is released here.
            if (pinStill != null) Marshal.ReleaseComObject(pinStill);
            // Fixed sizes by friendly name. These assignments run after probing, so they win over
            // any probed value.
            if (IChoose == "DEXIS CariVu" || IChoose == "DIAGNOcam 2170")
            {
                VIDEOWIDTHCAPTURE = 640;
                VIDEOHEIGHTCAPTURE = 480;
            }
            if (IChoose == "USB_2860")
            {
                VIDEOWIDTHCAPTURE = 720;
                VIDEOHEIGHTCAPTURE = 480;
            }
            if (IChoose == "Icon Cam" || IChoose == "Iris" || IChoose == "Hi-Speed USB Video Grabber")
            {
                VIDEOWIDTHCAPTURE = 720;
                VIDEOHEIGHTCAPTURE = 576;
            }
            if (IChoose == "Iris HD")
            {
                VIDEOWIDTHCAPTURE = 1280;
                VIDEOHEIGHTCAPTURE = 1024;
            }
            if (IChoose == "FHD USB CAMERA" || IChoose == "FHD USB Camera" || IChoose == "510PF Camera")
            {
                VIDEOWIDTHCAPTURE = 1920;
                VIDEOHEIGHTCAPTURE = 1088;
            }
                // The still pin is kept in m_pinStill rather than released. When the device has no
                // still pin, VIDEOWIDTHSTILL and VIDEOHEIGHTSTILL keep whatever an earlier call
                // stored.
                m_pinStill = DsFindPin.ByCategory(theDevice, PinCategory.Still, 0);
            if (m_pinStill != null)
            {
                Point point = GetMaxFrameSize(m_pinStill);
                VIDEOWIDTHSTILL = point.X;
                VIDEOHEIGHTSTILL = point.Y;
            }
            // For the same camera as last time, the form gets back the Size saved at the end of
            // the previous call, and only MinimumSize is derived from the video. A different
            // camera gets a computed size instead and is centered on screen. The checks in both
            // branches are separate ifs, so a block that rewrites the size can let a later block
            // match too.
            if (IChoose == Properties.Settings.Default.CameraSelection)
            {
                // With no usable size, CloseInterfaces runs, the controls are disabled, and the
                // minimum falls back to 813x646. That is 640x480 plus the 173x166 margin used in
                // the blocks below.
                if ((VIDEOWIDTHCAPTURE == 0 & VIDEOHEIGHTCAPTURE == 0))
                {
                    this.CloseInterfaces();
                    button1.Enabled = false;
                    button2.Enabled = false;
                    checkBox1.Enabled = false;
                    checkBox4.Enabled = false;
                    checkBox5.Enabled = false;
                    this.MinimumSize = new System.Drawing.Size(813, 646);
                    return;
                }
                // For sizes up to 752 wide, the minimum form size is the full video plus a 173x166
                // margin; for 640x480 that is 813x646.
                if ((VIDEOWIDTHCAPTURE == 640 & VIDEOHEIGHTCAPTURE == 480))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    // Size is set after MinimumSize, so a saved size smaller than the new minimum
                    // is raised to that minimum by WinForms.
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // A 720x416 report is treated as 720x576. The 720x576 block further down then
                // matches as well and sets the same minimum again.
                if ((VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 416))
                {
                    VIDEOWIDTHCAPTURE = 720; VIDEOHEIGHTCAPTURE = 576;
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 480))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 576))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 752 & VIDEOHEIGHTCAPTURE == 480))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // From 1280 wide up, the minimum uses half the video size plus the margin. For
                // example, 1280x720 gives 640+173 by 360+166, which is 813x526.
                if ((VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 720))
                {
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 1024))
                {
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // A 1600x1200 report from a device named USB Video Device is cut to 1280x1024
                // first, so its minimum is 813x678. The 1280x1024 block has already been checked,
                // so no other block matches afterwards.
                if ((VIDEOWIDTHCAPTURE == 1600 & VIDEOHEIGHTCAPTURE == 1200))
                {
                    if (IChoose == "USB Video Device") { VIDEOWIDTHCAPTURE = 1280; VIDEOHEIGHTCAPTURE = 1024; }
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1440))
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1440;
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // The reassignments here store the values already held, so the size stays
                // 1920x1080 and the minimum is 1133x706.
                if ((VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1080))
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1080;
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 1920x1088 uses a 146 vertical margin instead of 166: 960+173 by 544+146 gives
                // 1133x690.
                if ((VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1088))
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1088;
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 146);
                    Size = Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
            }//if camera selection
            else
            {
                // For a camera other than the saved one, the 0x0 case is handled the same way as
                // above.
                if ((VIDEOWIDTHCAPTURE == 0 && VIDEOHEIGHTCAPTURE == 0))
                {
                    this.CloseInterfaces();
                    button1.Enabled = false;
                    button2.Enabled = false;
                    checkBox1.Enabled = false;
                    checkBox4.Enabled = false;
                    checkBox5.Enabled = false;
                    this.MinimumSize = new System.Drawing.Size(813, 646);
                    return;
                }
                // In this branch the form is sized to the video plus the margin, and panel1 and
                // pictureBox1 take the full video size. For example, 640x480 gives an 813x646 form
                // around a 640x480 panel.
                if ((VIDEOWIDTHCAPTURE == 640 && VIDEOHEIGHTCAPTURE == 480))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 720x416 is again changed to 720x576. This block's half-width minimum of 533x742
                // is then replaced when the 720x576 block below also matches and sets 893x742.
                if ((VIDEOWIDTHCAPTURE == 720 && VIDEOHEIGHTCAPTURE == 416))
                {
                    VIDEOWIDTHCAPTURE = 720; VIDEOHEIGHTCAPTURE = 576;
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE) + 166);
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 720 && VIDEOHEIGHTCAPTURE == 480))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 720 && VIDEOHEIGHTCAPTURE == 576))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if ((VIDEOWIDTHCAPTURE == 752 && VIDEOHEIGHTCAPTURE == 480))
                {
                    this.MinimumSize = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    Size = new System.Drawing.Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // For large modes, the height of the screen holding the form decides the scale. If
                // the video is taller than the screen it is halved; if it equals the screen height
                // it is divided by 1.2; if it is shorter it is shown at full size. Exactly one of
                // the three tests is true. Convert.ToInt32 rounds to nearest, so 1280/1.2 gives
                // 1067.
                if ((VIDEOWIDTHCAPTURE == 1280 && VIDEOHEIGHTCAPTURE == 720))
                {
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Screen screen = Screen.FromControl(this);
                    int width = screen.Bounds.Width;
                    int height = screen.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE > height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / (double)2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / (double)2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE == height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE < height)
                    {
                        Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // For 1280x1024 on a 1024-high screen, 1280/1.2 and 1024/1.2 round to 1067x853, so
                // the form becomes 1240x1019.
                if ((VIDEOWIDTHCAPTURE == 1280 && VIDEOHEIGHTCAPTURE == 1024))
                {
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Screen screen = Screen.FromControl(this);
                    int width = screen.Bounds.Width;
                    int height = screen.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE > height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / (double)2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / (double)2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE == height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE < height)
                    {
                        Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // The USB Video Device rewrite happens before the screen test, so that device is
                // scaled as 1280x1024.
                if ((VIDEOWIDTHCAPTURE == 1600 && VIDEOHEIGHTCAPTURE == 1200))
                {
                    if (IChoose == "USB Video Device") { VIDEOWIDTHCAPTURE = 1280; VIDEOHEIGHTCAPTURE = 1024; }
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Screen screen = Screen.FromControl(this);
                    int width = screen.Bounds.Width;
                    int height = screen.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE > height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / (double)2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / (double)2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE == height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE < height)
                    {
                        Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 1920x1440 on a 1080-high screen takes the halving path: the panel is 960x720 and
                // the form is 1133x886.
                if ((VIDEOWIDTHCAPTURE == 1920 && VIDEOHEIGHTCAPTURE == 1440))
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1440;
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Screen screen = Screen.FromControl(this);
                    int width = screen.Bounds.Width;
                    int height = screen.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE > height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / (double)2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / (double)2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE == height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE < height)
                    {
                        Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // This block alone divides by 1.25 when the video height equals the screen height.
                // On a 1080-high screen, 1920x1080 becomes 1536x864 in a 1709x1030 form.
                if ((VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1080))
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1080;
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 166);
                    Screen screen = Screen.FromControl(this);
                    int width = screen.Bounds.Width;
                    int height = screen.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE > height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / (double)2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / (double)2);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE == height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.25);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.25);
                        Size = new Size(Xnew + 173, Ynew + 166);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE < height)
                    {
                        Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 1920x1088 also uses the 146 vertical margin for the form. On a 1080-high screen,
                // 1088 is taller, so the panel is 960x544 in a 1133x690 form.
                if ((VIDEOWIDTHCAPTURE == 1920 && VIDEOHEIGHTCAPTURE == 1088))
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1088;
                    this.MinimumSize = new System.Drawing.Size((VIDEOWIDTHCAPTURE / 2) + 173, (VIDEOHEIGHTCAPTURE / 2) + 146);
                    Screen screen = Screen.FromControl(this);
                    int width = screen.Bounds.Width;
                    int height = screen.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE > height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / (double)2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / (double)2);
                        Size = new Size(Xnew + 173, Ynew + 146);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE == height)
                    {
                        int Xnew = Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2);
                        int Ynew = Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2);
                        Size = new Size(Xnew + 173, Ynew + 146);
                        panel1.Size = new Size(Xnew, Ynew);
                        pictureBox1.Size = new Size(Xnew, Ynew);
                    }
                    if (VIDEOHEIGHTCAPTURE < height)
                    {
                        Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 146);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // Centering happens only in the new-camera branch; the returning-camera branch
                // keeps the restored size and does not recenter.
                this.ReallyCenterToScreen();
            }
            // CloseInterfaces runs just before Capture, which is called with the settled capture
            // size, 24 as its fourth argument, and panel1. A resolution that none of the blocks
            // matched still reaches this point with its probed size, leaving the form size as it
            // was.
            this.CloseInterfaces();
            this.Capture(0, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 24, panel1);
            CameraTimer();
            // The chosen name and the final form Size are stored only after capture has started.
            // The next call for this camera therefore takes the restore branch at the
            // CameraSelection test.
            Properties.Settings.Default.CameraSelection = IChoose;
            Properties.Settings.Default.Size = Size;
            Properties.Settings.Default.Save();
		}
    

        /// <summary>
        /// Walks every device in the category and binds the first one whose Name compares equal to
        /// friendlyname (culture-sensitive string CompareTo) to an IBaseFilter through its moniker.
        /// If no name matches, source stays null and null is returned.
        /// </summary>
        IBaseFilter CreateFilter(Guid category, string friendlyname)
        {
            object source = null;
            Guid iid = typeof(IBaseFilter).GUID;
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                if (device.Name.CompareTo(friendlyname) == 0)
                {
                    device.Mon.BindToObject(null, null, ref iid, out source);
                    break;
                }
            }
            return (IBaseFilter)source;
        }
        /// <summary>
        /// When the EnableStillPin setting is on, starts a one-shot System.Timers.Timer that raises
        /// OnTimedEvent once after 200 ms; AutoReset false stops it repeating. No
        /// SynchronizingObject is set, so Elapsed is raised on a thread-pool thread rather than the
        /// UI thread. With the setting off, nothing is scheduled.
        /// </summary>
        public void CameraTimer()
        {
            if (Properties.Settings.Default.EnableStillPin == true)
            {
                System.Timers.Timer t = new System.Timers.Timer();
                t.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                t.AutoReset = false;
                t.Interval = 200;
                t.Start();
            }
        }
        /// <summary>
        /// Works like CameraTimer, but waits 2000 ms and raises OnTimedEvent2 instead.
        /// </summary>
        public void CameraTimer2()
        {
            if (MineMex.Properties.Settings.Default.EnableStillPin == true)
            {
                System.Timers.Timer t = new System.Timers.Timer();
                t.Elapsed += new ElapsedEventHandler(OnTimedEvent2);
                t.AutoReset = false;
                t.Interval = 2000;
                t.Start();
            }
        }
    }
}
