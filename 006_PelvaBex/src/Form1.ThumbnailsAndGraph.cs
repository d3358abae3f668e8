using System;
using System.Drawing;
using System.Windows.Forms;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using Settings = PelvaBex.Properties.Settings;

namespace PelvaBex
{
    public partial class Form1 : Form, ISampleGrabberCB, ISampleGrabber2CB
    {

        private nint GetChildWindowHandle(string windowText, nint parentHandle)
        {
            SearchData searchData = new SearchData()
            {
                ParentHandle = parentHandle,
                WindowText = windowText
            };
            // EnumWindows goes through every top-level window. The callback stores a match in
            // searchData.ResultHandle, and that handle stays zero when nothing matches.
            EnumWindows(Callback, ref searchData);
            return searchData.ResultHandle;
        }

        public void Reliable_set_window_to_forground()
        {
            // Every process named DEXIS is brought forward, not only the first match. They are
            // asked for by name: the name of another process that ends meanwhile cannot be read.
            foreach (Process proc in Process.GetProcessesByName("DEXIS"))
            {
                if (ProcessIsDexis(proc))
                {
                    ActivateWindow(proc.MainWindowHandle);
                }
            }
        }
        public bool ProcessIsDexis (Process proc)
        {
            return proc.ProcessName.Equals("DEXIS", StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        ///  Gets the window to the foreground if it is not already.
        /// </summary>
        public static void ActivateWindow(IntPtr mainWindowHandle)
        {
            // Check if the window is already in focus
            if (mainWindowHandle == GetForegroundWindow())
                return;

            // Show window maximized in case it was minimized
            ShowWindow(mainWindowHandle, 3);

            // Set the foreground window
            SetForegroundWindow(mainWindowHandle);
        }

        private void buttonBrowseFolder_Click(object sender, EventArgs e)
        {
            AddFolder();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            m_Controller.CancelScanning = true;
        }
        private void AddFolder()
        {
            // Clear control
            flowLayoutPanelMain.Controls.Clear();
            // The panel is cleared first, so a rescan does not show the same thumbnails twice.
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
        private void m_Controller_OnAddScrollToBottom(object sender, ThumbnailControllerEventArgs e)
        {
            AddImage(e.ImageFilename);
            Invalidate();
            ScrollToBottom();
        }

        private void m_Controller_OnEnd(object sender, ThumbnailControllerEventArgs e)
        {
            // When the event arrives on a worker thread, it is re-raised on the UI thread. That
            // second call finds InvokeRequired false and does nothing more.
            if (InvokeRequired)
                Invoke(new ThumbnailControllerEventHandler(m_Controller_OnEnd), new object[] { sender, e });
        }

        private void AddImage(string imageFilename)
        {
            // Controller events fire on a scanning thread. Controls must be created and added on
            // the UI thread, so the call is marshalled across.
            if (InvokeRequired)
            {
                Invoke(m_AddImageDelegate, new object[] { imageFilename });
                return;
            }

            int size = ImageSize;

            ImageViewer viewer = new ImageViewer();
            // The image is decoded at 256 x 256 at most. The thumbnail's on-screen size comes from
            // ImageSize and can be changed later through ImageSizeChanged.
            viewer.LoadImage(imageFilename, 256, 256);
            viewer.Width = size;
            viewer.Height = size;
            viewer.IsThumbnail = true;

            viewer.MouseClick += new MouseEventHandler(imageViewer_MouseClick);
            viewer.MouseDoubleClick += new MouseEventHandler(imageViewer_MouseDoubleClick);
            // Each thumbnail stays subscribed to the size event, even after it is removed from the
            // panel.
            OnImageSizeChanged += new ThumbnailImageEventHandler(viewer.ImageSizeChanged);

            flowLayoutPanelMain.Controls.Add(viewer);
        }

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

                    // The path is copied before the viewer is deactivated and the file is deleted
                    // through the dialog.
                    string fullImageLocation = string.Copy(m_ActiveImageViewer.ImageLocation);

                    m_ActiveImageViewer.IsActive = false;

                    m_ImageDialog.DeleteImage(fullImageLocation);
                }

            }


        }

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
            OnImageSizeChanged(this, new ThumbnailImageEventArgs(ImageSize));
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

        }

        public void ScrollToBottom()
        {
            if (flowLayoutPanelMain.VerticalScroll.Visible)
            {

                // Both steps are posted with BeginInvoke, so they run after the new thumbnail has
                // been laid out. The maximum then includes the new row.
                flowLayoutPanelMain.BeginInvoke(new Action(() => flowLayoutPanelMain.VerticalScroll.Value = flowLayoutPanelMain.VerticalScroll.Maximum));
                flowLayoutPanelMain.BeginInvoke(new Action(() => flowLayoutPanelMain.PerformLayout()));
            }
        }
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        public IntPtr StillPinClick()
        {


            m_PictureReady.Reset();
            // The buffer is sized for one full frame, abs(stride) * height. For example, a stride
            // of 3840 and a height of 720 give 2,764,800 bytes. The sample callback fills it and
            // then signals m_PictureReady.
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);

            try
            {
                m_WantOne = true;

                if (m_VidControl != null)
                {
                    if (Settings.Default.EnableStillPinTrigger == true)
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.Trigger);
                    if (Settings.Default.EnableStillPinExternalTrigger == true)
                        m_VidControl.SetMode(m_pinStill, VideoControlFlags.ExternalTriggerEnable);
                }
                // The wait is 9,999,000 ms, about 2.8 hours. A timeout goes to the catch below.
                if (!m_PictureReady.WaitOne(9999000, false))
                    throw new Exception("Timeout waiting to get picture");

            }
            catch
            {
                // On failure the buffer is freed and zero is returned, so callers must test for
                // IntPtr.Zero.
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = (IntPtr)0;
                return m_ipBuffer;
            }

            return m_ipBuffer;
        }

        public IntPtr CapturePinClick()
        {

            m_PictureReady2.Reset();
            m_ipBuffer2 = Marshal.AllocCoTaskMem(Math.Abs(m_stride) * m_VIDEOHEIGHT);

            try
            {
                m_WantOne2 = true;


                if (m_VidControl != null)
                {
                    IPin capturePin = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    if (capturePin != null)
                        Marshal.ReleaseComObject(capturePin);

                }

                // Unlike StillPinClick, a timeout here throws. The catch below frees the buffer
                // and rethrows to the caller.
                if (!m_PictureReady2.WaitOne(9999000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }

            }
            catch
            {
                Marshal.FreeCoTaskMem(m_ipBuffer2);
                m_ipBuffer2 = (IntPtr)0;
                throw;
            }

            return m_ipBuffer2;
        }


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
        // ////////////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Sets up our graph
        /// </summary>
        private void SetupGraph(int iWidth, int iHeight, short iBPP, Control hControl)
        {

            try
            {
                graphBuilder = new FilterGraph() as IGraphBuilder;

                object o;
                ICaptureGraphBuilder2 icgb2 = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                DsError.ThrowExceptionForHR(icgb2.SetFiltergraph(graphBuilder));

                m_rot = new DsROTEntry(graphBuilder);


                videoWindow = graphBuilder as IVideoWindow;


                String tempSelectedItem = comboBox1.SelectedItem.ToString();
                capFilter = CreateFilter(FilterCategory.VideoInputDevice, tempSelectedItem);

                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(capFilter, tempSelectedItem));

                IPin pStill = null;

                // if its a tv tuner AND you want to capture via analog OR it has no still pin
                if (Settings.Default.EnableStillPin == true)
                {
                    pStill = DsFindPin.ByCategory(capFilter, PinCategory.Still, 0);

                    if (pStill != null)
                    {
                        // Formats are applied only when some size or depth was given; with all
                        // three at zero, the pin keeps its default format.
                        if (iHeight + iWidth + iBPP > 0)
                            SetConfigParms(pStill, VIDEOWIDTHSTILL, VIDEOHEIGHTSTILL, iBPP);
                    }

                    if (pStill == null)
                    {
                        // When no still pin exists, the setting is switched off and saved, the
                        // checkbox and ini file are updated, and ChangeGraph rebuilds the graph
                        // without a still pin. This method then returns without running the graph.
                        Settings.Default.EnableStillPin = false;
                        Settings.Default.Save(); // Save our settings for this new program

                        checkBox1.Checked = false;
                        WritePrivateProfileString("DEXIS", "StillPin", "Disabled", ProgramFilesx86() + @"\IOC Snapshot\Settings.ini"); //<write a key 
                        ChangeGraph();

                        return;
                    }
                }

                // Without a hardware still pin, a Smart Tee splits the capture stream. Its Capture
                // output stands in for the still pin and its Preview output feeds the renderer.
                if (pStill == null)
                {

                    pRaw = null;
                    pSmart = null;
                    m_VidControl = null;

                    // The result of this lookup is not used. The call itself lets the capture
                    // graph builder add any crossbar upstream of the device, and the capture path
                    // depends on it.
                    icgb2.FindInterface(PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMCrossbar).GUID, out o); // Don't Comment this Out!


                    IAMAnalogVideoDecoder pVideoDec = capFilter as IAMAnalogVideoDecoder;

                    // adjust this for analog capture card users
                    if (pVideoDec != null)
                        pVideoDec.put_TVFormat(AnalogVideoStandard.NTSC_M);


                    // create a smart tee filter to preview while we capture stills
                    IBaseFilter m_smartTee = (IBaseFilter)new SmartTee();

                    try
                    {
                        pRaw = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

                        if (pRaw == null)
                            pRaw = DsFindPin.ByName(capFilter, "Capture");

                        if (iHeight + iWidth + iBPP > 0)
                            SetConfigParms(pRaw, iWidth, iHeight, iBPP);

                        DsError.ThrowExceptionForHR(graphBuilder.AddFilter(m_smartTee, "SmartTee"));

                        pSmart = DsFindPin.ByDirection(m_smartTee, PinDirection.Input, 0);

                        pmt = null;

                        IBaseFilter pSampleFake = null;

                        sampGrabberFake = (new SampleGrabber() as ISampleGrabber);
                        IBaseFilter m_IBFSampleGrabberFake = (IBaseFilter)sampGrabberFake;

                        if (tempSelectedItem == "DEXIS CariVu")
                        {
                            // Add the fake sample grabber filter
                            graphBuilder.AddFilter(m_IBFSampleGrabberFake, "Ds.NET Grabber Fake");

                            // Fake sample grabber input
                            pSampleFakeIn = DsFindPin.ByDirection(m_IBFSampleGrabberFake, PinDirection.Input, 0);

                            // Fake sample grabber output
                            pSampleFakeOut = DsFindPin.ByDirection(m_IBFSampleGrabberFake, PinDirection.Output, 0);

                            // Make the YUV to RGB transform pin
                            pSampleFake = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));

                            // Add the YUV to RGB transform filter
                            graphBuilder.AddFilter(pSampleFake, "YUV Transform");

                            // YUV to RGB transform input
                            pYUVTransformIn = DsFindPin.ByDirection(pSampleFake, PinDirection.Input, 0);

                            // YUV to RGB transform output
                            pYUVTransformOut = DsFindPin.ByDirection(pSampleFake, PinDirection.Output, 0);

                            // For this device, frames pass through a YUV transform and a
                            // pass-through sample grabber before reaching the Smart Tee. The media
                            // type is null, so the filters negotiate the format.
                            graphBuilder.ConnectDirect(pRaw, pYUVTransformIn, pmt);
                            graphBuilder.ConnectDirect(pYUVTransformOut, pSampleFakeIn, pmt);
                            graphBuilder.ConnectDirect(pSampleFakeOut, pSmart, pmt);
                        }

                        if (tempSelectedItem == "DIAGNOcam 2170")
                        {
                            // Make the Color Space Converter filter
                            pColorSpaceConverterDIAGNOCAM = (IBaseFilter)new Colour();

                            // Add the Color Space Converter filter
                            graphBuilder.AddFilter(pColorSpaceConverterDIAGNOCAM, "Color Space Converter");

                            // Color Space Converter input
                            pColorSpaceConverterDIAGNOCAMIn = DsFindPin.ByDirection(pColorSpaceConverterDIAGNOCAM, PinDirection.Input, 0);

                            // Color Space Converter output
                            pColorSpaceConverterDIAGNOCAMOut = DsFindPin.ByDirection(pColorSpaceConverterDIAGNOCAM, PinDirection.Output, 0);

                            // Connect the DIAGNOcam to the Color Space Converter
                            graphBuilder.ConnectDirect(pRaw, pColorSpaceConverterDIAGNOCAMIn, pmt);

                            // Connect the Color Space Converter to the SmartTee filter
                            graphBuilder.ConnectDirect(pColorSpaceConverterDIAGNOCAMOut, pSmart, pmt);
                        }

                        else
                        {
                            // Connect the capture pin to the SmartTee input
                            graphBuilder.Connect(pRaw, pSmart);
                        }

                        // find the SmartTee "Capture" output pin for later
                        pStill = DsFindPin.ByName(m_smartTee, "Capture");

                        // find the SmartTee "Preview" output pin for later
                        pCaptureOut = DsFindPin.ByName(m_smartTee, "Preview");
                    }
                    finally
                    {
                        // release it since it was AddRef'ed while getting assigned
                        if (pRaw != null)
                        {
                            Marshal.ReleaseComObject(pRaw);
                        }

                        // This only guards against the two fields being the same object, so the
                        // pin is not released twice.
                        if (pRaw != pSmart)
                        {
                            Marshal.ReleaseComObject(pSmart);
                        }

                        if (pRaw != m_smartTee)
                        {
                            Marshal.ReleaseComObject(m_smartTee);
                        }
                    }

                    // end of true analog capture
                }
                else
                {
                    // A device with a real still pin is driven through IAMVideoControl. A non-null
                    // m_VidControl later selects the second wiring branch below.
                    m_VidControl = capFilter as IAMVideoControl;
                    // The trigger goes to this graph's still pin (ChangeGraph's probe released its own).
                    m_pinStill = pStill;
                    // Find it's Capture pin
                    pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

                    if (iHeight + iWidth + iBPP > 0)
                        SetConfigParms(pCaptureOut, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, iBPP);

                }
                // end of true digital capture


                sampGrabber = new SampleGrabber() as ISampleGrabber;
                IBaseFilter m_sampGrabber = (IBaseFilter)sampGrabber;

                ConfigureSampleGrabber(sampGrabber);


                sampGrabber2 = new SampleGrabber2() as ISampleGrabber2;
                IBaseFilter m_sampGrabber2 = (IBaseFilter)sampGrabber2;
                ConfigureSampleGrabber2(sampGrabber2);

                // Get the input pin from the sample grabber
                pSampleIn = DsFindPin.ByDirection(m_sampGrabber, PinDirection.Input, 0);

                // Create the render AVI decompressor

                IBaseFilter pRenderAVI = (IBaseFilter)new AVIDec();
                IBaseFilter pRenderAVI2 = (IBaseFilter)new AVIDec();

                // Create the render MJPEG decompressor for the renderer
                IBaseFilter pRenderMJPEG = (IBaseFilter)new MjpegDec();

                // Create the render MJPEG decompressor for the sample grabber
                IBaseFilter pRenderMJPEG2 = (IBaseFilter)new MjpegDec();

                // Create the color space converter filter (for the renderer)
                pColorSpaceConverter = (IBaseFilter)new Colour();


                IBaseFilter pYUVTransform2 = null;
                IBaseFilter pYUVTransform3 = null;

                // For DEXIS CariVu ONLY
                if (tempSelectedItem == "DEXIS CariVu")
                {
                    // Make the first YUV to RGB transform filter
                    pYUVTransform2 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));

                    // Make the second YUV to RGB transform filter
                    pYUVTransform3 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));

                    // Add the first YUV to RGB transform filter
                    graphBuilder.AddFilter(pYUVTransform2, "YUV Transform2");

                    // Add the second YUV to RGB transform filter
                    graphBuilder.AddFilter(pYUVTransform3, "YUV Transform3");
                }
                else
                {
                    // Add the AVI decompressor filter (for the renderer)
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderAVI, "AVI Decompressor"));

                    // Add the AVI decompressor filter (for the sample grabber)
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderAVI2, "AVI Decompressor2"));

                    // Add the MJPEG decompressor filter (for the sample grabber)
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderMJPEG2, "MJPEG Decompressor for Sample Grabber"));

                    // Add the MJPEG decompressor filter (for the renderer)
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderMJPEG, "MJPEG Decompressor"));

                    // Add the color space converter filter
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pColorSpaceConverter, "Color Space Converter"));
                }


                if (tempSelectedItem == "DEXIS CariVu")
                {
                    // For DEXIS CariVu only

                    // Get the first YUV to RGB transform pin input
                    pYUVTransform2In = DsFindPin.ByDirection(pYUVTransform2, PinDirection.Input, 0);

                    // Get the first YUV to RGB transform pin output
                    pYUVTransform2Out = DsFindPin.ByDirection(pYUVTransform2, PinDirection.Output, 0);

                    // Get the second YUV to RGB transform pin input
                    pYUVTransform3In = DsFindPin.ByDirection(pYUVTransform3, PinDirection.Input, 0);

                    // Get the second YUV to RGB transform pin output
                    pYUVTransform3Out = DsFindPin.ByDirection(pYUVTransform3, PinDirection.Output, 0);
                }
                // END of DEXIS CariVu only
                else
                {
                    // Get the AVI decompressor input pin (for the renderer)
                    pRenderAVIIn = DsFindPin.ByDirection(pRenderAVI, PinDirection.Input, 0);

                    // Get the AVI decompressor output pin (for the renderer)
                    pRenderAVIOut = DsFindPin.ByDirection(pRenderAVI, PinDirection.Output, 0);

                    // Get the AVI decompressor input pin (for the sample grabber)
                    pRenderAVI2In = DsFindPin.ByDirection(pRenderAVI2, PinDirection.Input, 0);

                    // Get the AVI decompressor output pin (for the sample grabber)
                    pRenderAVI2Out = DsFindPin.ByDirection(pRenderAVI2, PinDirection.Output, 0);

                    // Get the MJPEG decompressor input pin (for the renderer)
                    pRenderMJPEGIn = DsFindPin.ByDirection(pRenderMJPEG, PinDirection.Input, 0);

                    // Get the MJPEG decompressor output pin (for the renderer)
                    pRenderMJPEGOut = DsFindPin.ByDirection(pRenderMJPEG, PinDirection.Output, 0);

                    // Get the MJPEG decompressor input pin (for the sample grabber)
                    pRenderMJPEG2In = DsFindPin.ByDirection(pRenderMJPEG2, PinDirection.Input, 0);

                    // Get the MJPEG decompressor output pin (for the sample grabber)
                    pRenderMJPEG2Out = DsFindPin.ByDirection(pRenderMJPEG2, PinDirection.Output, 0);

                    // Get the color space converter input pin
                    pColorSpaceConverterIn = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Input, 0);

                    // Get the color space converter output pin
                    pColorSpaceConverterOut = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Output, 0);
                }


                if (!Settings.Default.EnableVMR9) { pRenderer = (IBaseFilter)new VideoRenderer(); DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer OLD")); }
                else
                {
                    // initialise the VMR9 in windowless mode
                    pRenderer = (IBaseFilter)new VideoMixingRenderer9();
                    // Windowless mode must be set up before the filter is added and connected, or
                    // the VMR9 falls back to windowed mode.
                    ConfigureVMR9InWindowlessMode();
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer 9"));
                }

                // Get the renderer input pins
                pRenderIn = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 0);
                // Input index 1 exists only on renderers with more than one input; if there is
                // none, this is null.
                pRenderIn2 = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 1);

                // Add the sample grabber filter for the renderer
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(m_sampGrabber, "Ds.NET Grabber"));

                // The second sample grabber exists only on the old-renderer path. That path takes
                // snapshots from grabber frames instead of from the renderer's current image.
                if (!Settings.Default.EnableVMR9)
                {
                    // Add the sample grabber filter for the sample grabber
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(m_sampGrabber2, "Ds.NET Grabber2"));
                    // Get the input pin from the sample grabber
                    pSample2In = DsFindPin.ByDirection(m_sampGrabber2, PinDirection.Input, 0);
                    pSample2Out = DsFindPin.ByDirection(m_sampGrabber2, PinDirection.Output, 0);
                }

                // Several decoders are wired to one pin in turn with ConnectDirect, and their
                // return codes are not checked. Whichever decoder accepts the stream's format
                // wins, and the others simply fail to connect.
                if (m_VidControl == null)
                {
                    if (tempSelectedItem == "DEXIS CariVu")
                    {
                        // Connect MJPEG capture to First YUV to RGB Transform
                        graphBuilder.ConnectDirect(pCaptureOut, pYUVTransform2In, pmt);
                        // Connect First YUV to RGB Transform to VMR renderer input
                        graphBuilder.ConnectDirect(pYUVTransform2Out, pRenderIn, pmt);
                        // Connect Still Capture to Second YUV to RGB Transform
                        graphBuilder.ConnectDirect(pStill, pYUVTransform3In, pmt);
                        // Connect Second YUV to RGB Transform to the sample grabber
                        graphBuilder.ConnectDirect(pYUVTransform3Out, pSample2In, pmt);
                    }
                    else
                    {
                        // Connect capture to MJPEG Decompressor (renderer)
                        graphBuilder.ConnectDirect(pCaptureOut, pRenderMJPEGIn, pmt);
                        // Connect capture to AVI Decompressor (renderer)
                        graphBuilder.ConnectDirect(pCaptureOut, pRenderAVIIn, pmt);
                        // Connect capture to Color Space Converter
                        graphBuilder.ConnectDirect(pCaptureOut, pColorSpaceConverterIn, pmt);
                        // Connect MJPEG (renderer) output to color space sConverter
                        graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, pmt);
                        // Connect AVI (renderer) output to color space sConverter
                        graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, pmt);
                        if (!Settings.Default.EnableVMR9)
                        {
                            // Connect colour space converter to the sample grabber  
                            graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, pmt);
                            // and the sample grabber to the renderer
                            graphBuilder.ConnectDirect(pSample2Out, pRenderIn, pmt);
                        }

                        else
                        {
                            // Connect mjpeg colour space converter to VMR renderer
                            graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, pmt);
                        }

                        // Connect Still Capture to MJPEG Decompressor (sample grabber)
                        graphBuilder.ConnectDirect(pStill, pRenderMJPEG2In, pmt);
                        // Connect Still Capture to  AVI Decompressor (sample grabber)
                        graphBuilder.ConnectDirect(pStill, pRenderAVI2In, pmt);
                        // Connect still decompressors to the sample grabber
                        graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, pmt);
                        graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, pmt);
                    }
                }
                else
                {
                    AMMediaType mt = null;
                    // add Smart Tee to split the preview into the 2 inputs for AVI decompressor and MJPEG decompressor
                    IBaseFilter m_smartTee = (IBaseFilter)new SmartTee();
                    graphBuilder.AddFilter(m_smartTee, "SmartTee");
                    // Get the input pin from the first smart tee
                    pSmart = DsFindPin.ByDirection(m_smartTee, PinDirection.Input, 0);
                    // Get the preview output pin from the first smart tee
                    pSmartOut = DsFindPin.ByName(m_smartTee, "Preview");

                    // Connect MJPEG capture to Smart Tee
                    graphBuilder.ConnectDirect(pCaptureOut, pSmart, mt);

                    // connect preview pin to MJPEG decompresser (renderer)
                    graphBuilder.ConnectDirect(pSmartOut, pRenderMJPEGIn, mt);
                    // connect preview pin to AVI decompresser (renderer)
                    graphBuilder.ConnectDirect(pSmartOut, pRenderAVIIn, mt);
                    // Connect MJPEG (renderer) output to color space sConverter
                    graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, mt);
                    // Connect AVI (renderer) output to color space sConverter
                    graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, mt);

                    if (!Settings.Default.EnableVMR9)
                    {

                        // Connect colour space converter to the sample grabber  
                        graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, mt);
                        // and the sample grabber to the renderer
                        graphBuilder.ConnectDirect(pSample2Out, pRenderIn, mt);
                    }

                    else
                    {
                        // Connect colour space converter to the renderer
                        graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, mt);
                    }

                    // Connect Still Capture to  AVI Decompressor (sample grabber)
                    graphBuilder.ConnectDirect(pStill, pRenderAVI2In, mt);
                    // Connect AVI (sample grabber) to the sample grabber
                    graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, mt);
                    // Connect Still Capture to MJPEG Decompressor (sample grabber)
                    graphBuilder.ConnectDirect(pStill, pRenderMJPEG2In, mt);
                    // Connect MJPEG (sample grabber) to the sample grabber
                    graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, mt);
                }



                SaveSizeInfo(sampGrabber);

                if (!Settings.Default.EnableVMR9)
                {
                    SaveSizeInfo2(sampGrabber2);

                    // Only the old renderer is placed in a child window of hControl. Its messages
                    // are routed to that control so mouse and keyboard input reach the form.
                    videoWindow = graphBuilder as IVideoWindow;
                    basicVideo = graphBuilder as IBasicVideo;
                    videoWindow.put_Owner(hControl.Handle);
                    videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings);
                    DsError.ThrowExceptionForHR(videoWindow.put_MessageDrain(hControl.Handle));
                }

                // Start the graph

                var mediaControl = graphBuilder as IMediaControl;
                mediaControl.Run();

                if (!Settings.Default.EnableVMR9)
                {
                    // Positioning happens after Run so the video window has its native size.
                    AdjustVideoPosition();
                }
            }

            finally
            {

                if (sampGrabber != null)
                {


                    Marshal.ReleaseComObject(sampGrabber);
                    sampGrabber = null;

                }

                if (sampGrabberFake != null)
                {

                    Marshal.ReleaseComObject(sampGrabberFake);
                    sampGrabberFake = null;

                }

                if (sampGrabber2 != null)
                {

                    Marshal.ReleaseComObject(sampGrabber2);
                    sampGrabber2 = null;

                }


                if (pCaptureOut != null)
                {
                    Marshal.ReleaseComObject(pCaptureOut);
                    pCaptureOut = null;
                }
                if (pRenderIn != null)
                {
                    Marshal.ReleaseComObject(pRenderIn);
                    pRenderIn = null;
                }
                if (pSampleIn != null)
                {
                    Marshal.ReleaseComObject(pSampleIn);
                    pSampleIn = null;
                }
            }
        }

        // ////////////////////////////////////////////////////////////////////////////////////////////////////
        // END OF DIRECTSHOW
        // ////////////////////////////////////////////////////////////////////////////////////////////////////



        /// <summary>
        /// Saves a snapshot of the current video image
        /// </summary>
        public void snapImage()
        {
            // Picks the first free name: DEXIS.BMP, then DEXIS1.BMP, DEXIS2.BMP and so on.
            // Existing files are never overwritten.
            int imgCount = 1;

            string mysnapAppender = "DEXIS";
            string mysnapSuffix = ".BMP";
            string mySnap = mysnapAppender;

            while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, mySnap + mysnapSuffix)))
            {
                mySnap = mysnapAppender + imgCount;
                imgCount += 1;
            }

            if (Settings.Default.EnableVMR9 == false)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    IntPtr pictureData = IntPtr.Zero;
                    Bitmap bm = null;
                    try
                    {



                        DsError.ThrowExceptionForHR(windowlessCtrlVmr7.GetCurrentImage(out pictureData));
                        if (pictureData != IntPtr.Zero)
                        {
                            var structure = new BitmapInfoHeader();
                            Marshal.PtrToStructure(pictureData, structure);

                            // Stride is bytes per pixel times width; a 640-wide 32-bit frame gives
                            // 4 * 640 = 2560 bytes per row. The bitmap wraps pictureData without
                            // copying, so it must be disposed before the block is freed in the
                            // finally below.
                            bm = new Bitmap(
                            structure.Width,
                            structure.Height,
                            (structure.BitCount / 8) * structure.Width,
                            PixelFormat.Format32bppArgb,
                            new IntPtr(pictureData.ToInt64() + 40));

                            // DIB rows are stored bottom-up; rotating 180 degrees and flipping on
                            // X amounts to a vertical flip, which puts the image right way up.
                            bm.RotateFlip(RotateFlipType.Rotate180FlipX);

                            bm.Save(Path.Combine(Application.LocalUserAppDataPath, mySnap + mysnapSuffix), System.Drawing.Imaging.ImageFormat.Bmp);

                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        if (bm != null)
                        {
                            bm.Dispose();
                        }
                        Marshal.FreeCoTaskMem(pictureData);
                    }
                }
                else
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // Frees the previous snapshot's buffer before CapturePinClick allocates a new
                    // one, so only one frame buffer is held at a time.
                    if (m_ip2 != (IntPtr)0)
                    {
                        Marshal.FreeCoTaskMem(m_ip2);
                        m_ip2 = (IntPtr)0;
                    }

                    // Snap a shot

                    m_ip2 = CapturePinClick();
                    // Callback runs in another thread. Wait a max of 9,999 seconds

                    if (m_ip2 != (IntPtr)0)
                    {
                        // The buffer is read as 24-bit RGB with a stride of 3 * width, so a
                        // 1280-wide frame gives 3840 bytes per row. The rows are taken without
                        // padding, so this only lines up when that width times 3 is a multiple of
                        // 4.
                        Bitmap b = new Bitmap(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 3 * VIDEOWIDTHCAPTURE,
                            PixelFormat.Format24bppRgb, m_ip2);

                        b.RotateFlip(RotateFlipType.Rotate180FlipX);

                        b.Save(Path.Combine(Application.LocalUserAppDataPath, mySnap + mysnapSuffix), System.Drawing.Imaging.ImageFormat.Bmp);

                    }



                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                if (windowlessCtrlVmr9 != null)
                {
                    IntPtr pictureData = IntPtr.Zero;
                    Bitmap bm = null;



                    try
                    {
                        // Same packed-DIB layout as the VMR7 path: 40-byte header, then pixels at
                        // 32 bits per pixel.
                        DsError.ThrowExceptionForHR(windowlessCtrlVmr9.GetCurrentImage(out pictureData));
                        if (pictureData != IntPtr.Zero)
                        {
                            var structure = new BitmapInfoHeader();
                            Marshal.PtrToStructure(pictureData, structure);

                            bm = new Bitmap(
                            structure.Width,
                            structure.Height,
                            (structure.BitCount / 8) * structure.Width,
                            PixelFormat.Format32bppArgb,
                            new IntPtr(pictureData.ToInt64() + 40));

                            bm.RotateFlip(RotateFlipType.Rotate180FlipX);

                            bm.Save(Path.Combine(Application.LocalUserAppDataPath, mySnap + mysnapSuffix), System.Drawing.Imaging.ImageFormat.Bmp);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        if (bm != null)
                        {
                            bm.Dispose();
                        }

                        // FreeCoTaskMem is called even when GetCurrentImage failed; pictureData is
                        // still IntPtr.Zero in that case.
                        Marshal.FreeCoTaskMem(pictureData);
                    }
                }


            }


        }

        private void button2_Click(object sender, EventArgs e)
        {
            var mediaControl = graphBuilder as IMediaControl; // Toggle pause
            FilterState state;
            mediaControl.GetState(0, out state);
            // Both states are checked in turn. A running graph is paused and a paused graph
            // resumes; any other state is left unchanged.
            if (state == FilterState.Paused)
            {
                mediaControl.Run();
            }
            if (state == FilterState.Running)
            {
                mediaControl.Pause();
            }
        }
        private void button3_Click(object sender, EventArgs e)
        {

            // The button's back colour records whether the listeners are on: Control means off and
            // ControlDark means on.
            if (button3.BackColor == System.Drawing.SystemColors.Control)
            {
                button3.BackColor = System.Drawing.SystemColors.ControlDark;
                iPhoneListener();
                // Listening for wireless cameras runs on its own thread, because starting it
                // blocks.
                ccapi = new System.Threading.Thread(CanonCCAPI_Start); //start listening for wifi cameras
                ccapi.Start();
                // Initialize and start the Snowy server 
                enableSnowy();
                // Initialize and start the Airnef server
                enableAirnef();
            }
            else if (button3.BackColor == System.Drawing.SystemColors.ControlDark)
            {
                button3.BackColor = System.Drawing.SystemColors.Control;
                iPhoneStopListener();
                // Thread.Abort stops the listener thread. This requires that button3 was pressed
                // once before, so that ccapi is set.
                ccapi.Abort();
                wifi.AbortDiscovery();
                digest = null;
                if (isProcessRunning == true) isProcessRunning = false;
                // Stop and dispose the server
                disableSnowy();
                disableAirnef();
            }
        }
    }
}
