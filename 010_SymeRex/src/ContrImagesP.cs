/*
 * Rebuilds the DirectShow capture setup for the camera picked in comboBox1. It tears down the
 * current filter graph and creates a new one registered in the running object table. It then adds
 * the device to read its capture-pin and still-pin frame sizes, with fixed sizes for some device
 * names. Next it sizes the form, panel1 and pictureBox1 from the capture size and calls Capture
 * and CameraTimer. If the device matches the saved camera, the saved window size is reused;
 * otherwise the window is fitted to the screen. Shared fields such as graphBuilder, m_rot,
 * mediaControl, theDevice, m_pinStill and the VIDEOWIDTH/VIDEOHEIGHT values carry state between
 * this method and the rest of the form.
 */
using System;
using System.Windows.Forms;
using DirectShowLib;
using System.Drawing;
using Utils = DirectShowLib.Utils;

namespace SymeRex
{
    public partial class ContrImagesP : Form, ISampleGrabberCB
    {
        /// <summary>
        /// Replaces the graph in order: stop and empty the old graph, build a new one, probe the
        /// device's frame sizes, lay out the window, empty the new graph, then call Capture and
        /// save the settings. When the size comes out as 0x0, it lays out a 640x480 fallback and
        /// returns early. In that case Capture and CameraTimer are not called and nothing is saved.
        /// </summary>
        private void ChangeGraph()
        {
            // Resets per-camera UI and capture state before anything is rebuilt, so a partially
            // built graph never sees the old counters.
            m_WantOne = false;
            panel1.Visible = true;
            textBox1.Text = "0";
            ButtonPressed = 0;
            // icntrl is taken from the graph that exists on entry. It is read before graphBuilder
            // is reassigned, and it keeps referring to that earlier object for the rest of the
            // method.
            IMediaControl icntrl = graphBuilder as IMediaControl;
            FilterState cntrlstate;
            // Drops the old graph's running object table registration so that only the new graph
            // is registered further down.
            if (m_rot != null)
                m_rot.Dispose();
            // A timeout of 0 asks for the current state without waiting. The old graph is stopped
            // and emptied only when it is Running or Paused; a Stopped graph is left as it is.
            icntrl.GetState(0, out cntrlstate);
            if (cntrlstate == FilterState.Running)
            {
                icntrl.Stop();
                Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
            }
            if (cntrlstate == FilterState.Paused)
            {
                icntrl.Stop();
                Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
            }
            // A fresh FilterGraph replaces graphBuilder, and mediaControl is pointed at it below.
            // Later code that uses mediaControl therefore controls the new graph.
            graphBuilder = (IGraphBuilder)new FilterGraph();
            //Adds the graph to the ROT to allow us to connect to the graph from GraphEdit for troubleshooting 
            m_rot = new DsROTEntry(graphBuilder);
            // The capture graph builder must be bound to the new graph with SetFiltergraph before
            // it can build on it. A failing HRESULT throws here.
            ICaptureGraphBuilder2 capGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            mediaControl = graphBuilder as IMediaControl;
            DsError.ThrowExceptionForHR(capGraph.SetFiltergraph(graphBuilder));
            #region Add the capture device to the graph
            // SelectedItem must not be null, or ToString throws. The name serves both to find the
            // device and as the filter's name in the graph.
            var devicename = comboBox1.SelectedItem.ToString();
            theDevice = CreateFilter(FilterCategory.VideoInputDevice, devicename);
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(theDevice, devicename));
            // set the size
            IPin pinout = DsFindPin.ByCategory(theDevice, PinCategory.Capture, 0);
            if (pinout == null)
                pinout = DsFindPin.ByDirection(theDevice, PinDirection.Output, 0);
            // Only devices outside this list are asked for their largest frame size. Every listed
            // name gets a fixed size in the blocks below instead. The non-short-circuit |
            // evaluates all comparisons but gives the same result as ||.
            if (!(devicename == "USB_2860"
                   | devicename == "Icon Cam"
                   | devicename == "Iris"
                   | devicename == "Iris HD"
                    | devicename == "Hi-Speed USB Video Grabber"
                   | devicename == "DEXIS CariVu"
                   | devicename == "DIAGNOcam 2170")
               )
            {
                Point maxsize = GetMaxFrameSize(pinout);
                VIDEOWIDTHCAPTURE = maxsize.X;
                VIDEOHEIGHTCAPTURE = maxsize.Y;
            }
            // Each of these fixed-size assignments overrides whatever the probe or an earlier
            // block produced, so the last matching block wins.
            if (devicename == "DEXIS CariVu" ||
                devicename == "DIAGNOcam 2170")
            {
                VIDEOWIDTHCAPTURE = 640;
                VIDEOHEIGHTCAPTURE = 480;
            }
            if (devicename == "USB_2860")
            {
                VIDEOWIDTHCAPTURE = 720;
                VIDEOHEIGHTCAPTURE = 480;
            }
            if (devicename == "Icon Cam"
                || devicename == "Iris"
                || devicename == "Hi-Speed USB Video Grabber")
            {
                VIDEOWIDTHCAPTURE = 720;
                VIDEOHEIGHTCAPTURE = 576;
            }
            if (devicename == "Iris HD")
            {
                VIDEOWIDTHCAPTURE = 1280;
                VIDEOHEIGHTCAPTURE = 1024;
            }
            // These names are not in the exclusion list above. Their size is probed first and then
            // always replaced with 1920x1088.
            if (devicename == "FHD USB CAMERA"
                || devicename == "FHD USB Camera"
                || devicename == "510PF Camera")
            {
                VIDEOWIDTHCAPTURE = 1920;
                VIDEOHEIGHTCAPTURE = 1088;
            }
            
            // Now for the Still pin
            m_pinStill = DsFindPin.ByCategory(theDevice, PinCategory.Still, 0);
            if (m_pinStill != null)
            {
                Point maxsize = GetMaxFrameSize(m_pinStill);
                VIDEOWIDTHSTILL = maxsize.X;
                VIDEOHEIGHTSTILL = maxsize.Y;
            }
            #endregion
            // Same device as the saved selection. The window takes the saved Size, and panel1 and
            // pictureBox1 keep their current sizes except in the 0x0 case.
            if (devicename ==
                SymeRex.Properties.Settings.Default.CameraSelection)
            {
                // A 0x0 result means no frame size was found. Both sides are tested with the
                // non-short-circuit &, which gives the same result as &&.
                if (VIDEOWIDTHCAPTURE == 0 & VIDEOHEIGHTCAPTURE == 0)
                {
                    //default 640x480 for no video cameras
                    if (m_rot != null)
                        m_rot.Dispose();
                    // Empties graphBuilder, which is now the new graph holding only the device
                    // filter, before the fallback layout is applied.
                    icntrl.Stop();
                    Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                    Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                    Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                    Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);

                    // Fallback layout for 640x480: MinimumSize 320+173 by 240+241 = 493x481,
                    // window 813x721, with panel and picture at native size.
                    VIDEOWIDTHCAPTURE = 640;
                    VIDEOHEIGHTCAPTURE = 480;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 241);
                    this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 241);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);

                    // Capture controls are disabled and the method returns. Capture, CameraTimer
                    // and the settings save further down are all skipped, so this device is not
                    // stored as the selection.
                    button1.Enabled = false;
                    button2.Enabled = false;
                    checkBox1.Enabled = false;
                    checkBox4.Enabled = false;
                    checkBox5.Enabled = false;
                    return;
                }
                // For the sizes up to 752 wide, MinimumSize uses half the width but the full
                // height. For 640x480 that is 493x646.
                if (VIDEOWIDTHCAPTURE == 640 && VIDEOHEIGHTCAPTURE == 480)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 720x416 is treated as 720x576. The 720x576 block further down then matches as
                // well and sets the same values again. MinimumSize is 533x742.
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 416)
                {
                    VIDEOWIDTHCAPTURE = 720;
                    VIDEOHEIGHTCAPTURE = 576;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 480)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 576)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 752 & VIDEOHEIGHTCAPTURE == 480)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // From 1280 wide, both sides are halved for MinimumSize. 1280x720 gives 813x526,
                // and 1280x1024 gives 813x678.
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 720)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 1024)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 1600 & VIDEOHEIGHTCAPTURE == 1200)
                {
                    // A 1600x1200 report from this device name is reduced to 1280x1024. The
                    // 1280x1024 block has already been passed, so only this block's sizing
                    // applies, giving MinimumSize 813x678. Other devices keep 1600x1200, giving
                    // 973x766.
                    if (devicename == "USB Video Device")
                    {
                        VIDEOWIDTHCAPTURE = 1280;
                        VIDEOHEIGHTCAPTURE = 1024;
                    }
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // The reassignments keep the same values. 1920x1440 gives MinimumSize 1133x886,
                // and 1920x1080 gives 1133x706.
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1440)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1440;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1080)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1080;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 1920x1088 uses a height margin of 146 instead of 166, giving MinimumSize
                // 1133x690.
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1088)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1088;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 146);
                    this.Size = SymeRex.Properties.Settings.Default.Size;
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
            }
            else
            {
                // New device. The window is sized from the capture size and then centred; the
                // saved Size is not used.
                if (VIDEOWIDTHCAPTURE == 0 & VIDEOHEIGHTCAPTURE == 0)
                {
                    //default 640x480 for no video cameras
                    if (m_rot != null)
                        m_rot.Dispose();
                    icntrl.Stop();
                    Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                    Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                    Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                    Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);

                    VIDEOWIDTHCAPTURE = 640;
                    VIDEOHEIGHTCAPTURE = 480;
                    this.MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 241);
                    this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 241);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);

                    button1.Enabled = false;
                    button2.Enabled = false;
                    checkBox1.Enabled = false;
                    checkBox4.Enabled = false;
                    checkBox5.Enabled = false;
                    return;
                }
                // For these smaller sizes the video is shown at native size with both MinimumSize
                // sides halved. 640x480 gives MinimumSize 493x406, a window of 813x646 and a
                // 640x480 panel.
                if (VIDEOWIDTHCAPTURE == 640 & VIDEOHEIGHTCAPTURE == 480)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 720x416 is again treated as 720x576, and the later 720x576 block repeats the
                // same layout. The window is 893x742.
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 416)
                {
                    VIDEOWIDTHCAPTURE = 720;
                    VIDEOHEIGHTCAPTURE = 576;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 480)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 720 & VIDEOHEIGHTCAPTURE == 576)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 752x480 gives MinimumSize 549x406 and a window of 925x646.
                if (VIDEOWIDTHCAPTURE == 752 & VIDEOHEIGHTCAPTURE == 480)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                    panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // Larger sizes are fitted against the full bounds height of the screen holding
                // most of the form, not its working area. If the window at native size (the video
                // and its height margin) is taller, the video is shown at half size, else at
                // native size. A video exactly as high as the screen is shown at 1/1.2.
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 720)
                {
                    // On a 720-high screen, 886 exceeds 720, so the video is halved to 640x360 and
                    // then replaced by the equal-height case. Convert.ToInt32 rounds 1066.67 to
                    // 1067, giving a 1067x600 panel in a 1240x766 window. On a 1080-high screen,
                    // 886 fits, so the window is 1453x886.
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    Screen s = Screen.FromControl(this);
                    int sWidth = s.Bounds.Width;
                    int sHeight = s.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE + 166 > sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                    }
                    // An exact height match also satisfies the halving test above. This test comes
                    // second, so its 1/1.2 scaling replaces the halved size; the third test is
                    // then false.
                    if (VIDEOHEIGHTCAPTURE == sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                    }
                    if (VIDEOHEIGHTCAPTURE + 166 <= sHeight)
                    {
                        this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 1280 & VIDEOHEIGHTCAPTURE == 1024)
                {
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    Screen s = Screen.FromControl(this);
                    int sWidth = s.Bounds.Width;
                    int sHeight = s.Bounds.Height;
                    // On a 768- or 1080-high screen, 1280x1024 is halved to a 640x512 panel and an
                    // 813x678 window. From a 1190-high screen on it is shown at native size in a
                    // 1453x1190 window.
                    if (VIDEOHEIGHTCAPTURE + 166 > sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                    }
                    if (VIDEOHEIGHTCAPTURE == sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                    }
                    if (VIDEOHEIGHTCAPTURE + 166 <= sHeight)
                    {
                        this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 1600 & VIDEOHEIGHTCAPTURE == 1200)
                {
                    // Same reduction as in the saved-camera branch. For other devices, 1600x1200
                    // on a 1080-high screen is halved to 800x600 in a 973x766 window, and on a
                    // 1440-high screen it fits at native size in 1773x1366.
                    if (devicename == "USB Video Device")
                    {
                        VIDEOWIDTHCAPTURE = 1280;
                        VIDEOHEIGHTCAPTURE = 1024;
                    }
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    Screen s = Screen.FromControl(this);
                    int sWidth = s.Bounds.Width;
                    int sHeight = s.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE + 166 > sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                    }
                    if (VIDEOHEIGHTCAPTURE == sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                    }
                    if (VIDEOHEIGHTCAPTURE + 166 <= sHeight)
                    {
                        this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // 1920x1440 on a 1080-high screen is halved to 960x720 in a 1133x886 window. On a
                // 1440-high screen it becomes 1600x1200 in a 1773x1366 window.
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1440)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1440;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    Screen s = Screen.FromControl(this);
                    int sWidth = s.Bounds.Width;
                    int sHeight = s.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE + 166 > sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                    }
                    if (VIDEOHEIGHTCAPTURE == sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                    }
                    if (VIDEOHEIGHTCAPTURE + 166 <= sHeight)
                    {
                        this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1080)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1080;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 166);
                    Screen s = Screen.FromControl(this);
                    int sWidth = s.Bounds.Width;
                    int sHeight = s.Bounds.Height;
                    if (VIDEOHEIGHTCAPTURE + 166 > sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                    }
                    // This size alone uses 1.25 for the equal-height case. On a 1080-high screen,
                    // 1246 exceeds 1080, so it is first halved and then set to 1536x864 in a
                    // 1709x1030 window.
                    if (VIDEOHEIGHTCAPTURE == sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.25) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.25) + 166);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.25), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.25));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.25), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.25));
                    }
                    if (VIDEOHEIGHTCAPTURE + 166 <= sHeight)
                    {
                        this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 166);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                if (VIDEOWIDTHCAPTURE == 1920 & VIDEOHEIGHTCAPTURE == 1088)
                {
                    VIDEOWIDTHCAPTURE = 1920;
                    VIDEOHEIGHTCAPTURE = 1088;
                    MinimumSize = new Size(VIDEOWIDTHCAPTURE / 2 + 173, VIDEOHEIGHTCAPTURE / 2 + 146);
                    Screen s = Screen.FromControl(this);
                    int sWidth = s.Bounds.Width;
                    int sHeight = s.Bounds.Height;
                    // The 146 margin is used both for the fit test and for the window height. On a
                    // 1080-high screen, 1234 exceeds 1080, so the video is halved to 960x544 in a
                    // 1133x690 window. On a 1088-high screen it becomes 1600x907 in a 1773x1053
                    // window.
                    if (VIDEOHEIGHTCAPTURE + 146 > sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d) + 146);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 2d), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 2d));
                    }
                    if (VIDEOHEIGHTCAPTURE == sHeight)
                    {
                        this.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2) + 173, Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2) + 146);
                        panel1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                        pictureBox1.Size = new Size(Convert.ToInt32(VIDEOWIDTHCAPTURE / 1.2), Convert.ToInt32(VIDEOHEIGHTCAPTURE / 1.2));
                    }
                    if (VIDEOHEIGHTCAPTURE + 146 <= sHeight)
                    {
                        this.Size = new Size(VIDEOWIDTHCAPTURE + 173, VIDEOHEIGHTCAPTURE + 146);
                        panel1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                        pictureBox1.Size = new Size(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE);
                    }
                    panel1.Location = new Point(0, 0);
                    pictureBox1.Location = new Point(0, 0);
                }
                // Only a newly selected device is re-centred. A size that matches none of the
                // blocks leaves the form size unchanged but is still centred and captured.
                ReallyCenterToScreen();
            }
            // The device filter was added only to read pin sizes. It is removed here, so
            // graphBuilder holds no filters when Capture is called.
            Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
            Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
            Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
            Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
            // Capture receives the final capture size, including any remapping above, together
            // with panel1.
            Capture(0, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 24, panel1);
            CameraTimer();
            // The device name and the window size after layout are saved. Opening the same device
            // next time therefore takes the saved-camera branch and restores this Size.
            SymeRex.Properties.Settings.Default.CameraSelection = devicename;
            SymeRex.Properties.Settings.Default.Size = this.Size;
            SymeRex.Properties.Settings.Default.Save();
        }
    }
}
