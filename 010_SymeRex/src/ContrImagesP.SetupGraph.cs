/*
 * Builds and runs the DirectShow capture graph for the video device picked in comboBox1, and
 * handles the live preview around it. SetupGraph adds the device filter and takes two feeds from
 * it: either its still pin plus its capture pin, or the two outputs of a Smart Tee placed on its
 * capture pin. One feed goes through decoders or transform filters to a windowless VMR-7 or VMR-9
 * renderer, and the other goes to an RGB24 sample grabber whose callback is this form; SetupGraph
 * then records the frame size and runs the graph. The EnableVMR9 setting picks the renderer, and
 * snapImage, resizing, painting and display-change handling follow that same setting to choose a
 * windowless control. ShowCapturePinProps tears the graph down, shows the capture pin's property
 * page and leaves rebuilding to ChangeGraph.
 */
namespace SymeRex
{
    using DirectShowLib;
    using Microsoft.Win32;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class ContrImagesP : Form, ISampleGrabberCB
    {
        /// <summary>
        /// Builds the whole graph into graphBuilder and starts it. The size arguments mostly act as
        /// a switch: when iHeight + iWidth + iBPP is positive the pins get a format through
        /// SetConfigParms, and 0, 0, 0 leaves every pin at the device's current format. Only the
        /// Smart Tee path uses iWidth and iHeight; the still pin and the directly used capture pin
        /// get the class's size constants.
        /// </summary>
        private void SetupGraph(int iWidth, int iHeight, short iBPP, Control hControl)
        {
            try
            {
                object crossbar;
                graphBuilder = (IGraphBuilder)new FilterGraph();
                ICaptureGraphBuilder2 captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                // Attaching the capture builder to the new graph lets FindInterface below search
                // that graph.
                DsError.ThrowExceptionForHR(captureGraphBuilder.SetFiltergraph(graphBuilder));
                // The display text of the selected combo item finds the device, names its filter
                // in the graph and picks the device-specific wiring below; with no selection this
                // line throws.
                string name = comboBox1.SelectedItem.ToString();
                capFilter = this.CreateFilter(FilterCategory.VideoInputDevice, name);
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(capFilter, name));

                IPin pin = null;
                // With the still-pin setting on, the device's first still pin becomes the feed for
                // the sample grabber.
                if (Properties.Settings.Default.EnableStillPin)
                {
                    pin = DsFindPin.ByCategory(capFilter, PinCategory.Still, 0);
                    if ((pin != null) && ((iHeight + iWidth) + iBPP > 0))
                    {
                        this.SetConfigParms(pin, VIDEOWIDTHSTILL, VIDEOHEIGHTSTILL, iBPP);
                    }
                    // A device without a still pin turns the setting off in the user settings and
                    // in the INI file, unticks checkBox1 and hands rebuilding to ChangeGraph. The
                    // return still passes through the outer finally.
                    if (pin == null)
                    {
                        Properties.Settings.Default.EnableStillPin = false;
                        Properties.Settings.Default.Save();
                        this.checkBox1.Checked = false;
                        WritePrivateProfileString("PRIRINIX", "StillPin", "Disabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        this.ChangeGraph();
                        return;
                    }
                }
                // No still pin is in use, so a Smart Tee splits the capture pin. Its Capture
                // output is stored back into pin and its Preview output into pCaptureOut, so the
                // later wiring can treat both paths alike. m_VidControl stays null here, which
                // sends the later wiring into its first branch.
                if (pin == null)
                {
                    this.pRaw = null;
                    this.pSmart = null;
                    this.m_VidControl = null;
                    captureGraphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMCrossbar).GUID, out crossbar);
                    // Only a device filter that exposes an analog video decoder is set to NTSC-M.
                    IAMAnalogVideoDecoder decoder = capFilter as IAMAnalogVideoDecoder;
                    if (decoder != null)
                    {
                        decoder.put_TVFormat(AnalogVideoStandard.NTSC_M);
                    }
                    IBaseFilter smartTee = (IBaseFilter)new SmartTee();
                    try
                    {
                        // Takes the first pin in the Capture category, and falls back to the pin
                        // named "Capture" when no pin reports that category.
                        this.pRaw = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                        if (this.pRaw == null)
                        {
                            this.pRaw = DsFindPin.ByName(capFilter, "Capture");
                        }
                        if ((iHeight + iWidth) + iBPP > 0)
                        {
                            this.SetConfigParms(this.pRaw, iWidth, iHeight, iBPP);
                        }
                        DsError.ThrowExceptionForHR(graphBuilder.AddFilter(smartTee, "SmartTee"));
                        this.pSmart = DsFindPin.ByDirection(smartTee, PinDirection.Input, 0);
                        // A null media type in the ConnectDirect calls leaves the format to
                        // negotiation between the two pins.
                        this.pmt = null;
                        IBaseFilter yuvTransform = null;
                        // The extra grabber is added to the graph only for the device name tested
                        // next. There it sits between the YUV transform and the tee, and
                        // pSample2In is also the target of that device's still-feed wiring further
                        // down.
                        sampGrabberFake = new SampleGrabber() as ISampleGrabber;
                        IBaseFilter grabberFake = (IBaseFilter)sampGrabberFake;
                        // For this device name the chain runs capture pin, YUV transform, extra
                        // grabber, then the tee input.
                        if (name == "DEXIS CariVu")
                        {

                            graphBuilder.AddFilter(grabberFake, "Ds.NET Grabber Fake");
                            this.pSample2In = DsFindPin.ByDirection(grabberFake, PinDirection.Input, 0);
                            this.pSample2Out = DsFindPin.ByDirection(grabberFake, PinDirection.Output, 0);
                            //create the YUV Transform Filter
                            yuvTransform = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                            graphBuilder.AddFilter(yuvTransform, "YUV Transform");
                            this.pYUVTransformIn = DsFindPin.ByDirection(yuvTransform, PinDirection.Input, 0);
                            this.pYUVTransformOut = DsFindPin.ByDirection(yuvTransform, PinDirection.Output, 0);

                            graphBuilder.ConnectDirect(this.pRaw, pYUVTransformIn, this.pmt);
                            graphBuilder.ConnectDirect(this.pYUVTransformOut, pSample2In, this.pmt);
                            graphBuilder.ConnectDirect(this.pSample2Out, this.pSmart, this.pmt);
                        }
                        if (name == "DIAGNOcam 2170")
                        {
                            // For this device name a colour space converter sits between the
                            // capture pin and the tee input.
                            this.pColorSpaceConverterDIAGNOCAM = (IBaseFilter)new Colour();
                            graphBuilder.AddFilter(this.pColorSpaceConverterDIAGNOCAM, "Color Space Converter");
                            this.pColorSpaceConverterDIAGNOCAMIn = DsFindPin.ByDirection(this.pColorSpaceConverterDIAGNOCAM, PinDirection.Input, 0);
                            this.pColorSpaceConverterDIAGNOCAMOut = DsFindPin.ByDirection(this.pColorSpaceConverterDIAGNOCAM, PinDirection.Output, 0);

                            graphBuilder.ConnectDirect(this.pRaw, this.pColorSpaceConverterDIAGNOCAMIn, this.pmt);
                            graphBuilder.ConnectDirect(this.pColorSpaceConverterDIAGNOCAMOut, this.pSmart, this.pmt);
                        }
                        else
                        {
                            // Connect, unlike ConnectDirect, lets the graph manager insert
                            // intermediate filters to join the capture pin to the tee.
                            graphBuilder.Connect(this.pRaw, this.pSmart);
                        }
                        // The tee's Capture output takes the place of the still pin and feeds the
                        // grabber branch; its Preview output feeds the renderer branch.
                        pin = DsFindPin.ByName(smartTee, "Capture");
                        this.pCaptureOut = DsFindPin.ByName(smartTee, "Preview");
                    }
                    finally
                    {
                        // Releases this block's runtime wrappers for the raw pin, the tee input
                        // pin and the tee filter. The graph keeps its own reference to every
                        // filter added to it.
                        if (this.pRaw != null)
                        {
                            Marshal.ReleaseComObject(this.pRaw);
                        }
                        if (this.pRaw != this.pSmart)
                        {
                            Marshal.ReleaseComObject(this.pSmart);
                        }
                        if (this.pRaw != smartTee)
                        {
                            Marshal.ReleaseComObject(smartTee);
                        }
                    }
                }
                else
                {
                    // IAMVideoControl is null when the device does not support it. A non-null
                    // value sends the later wiring into the branch that puts a second Smart Tee on
                    // the capture pin.
                    this.m_VidControl = capFilter as IAMVideoControl;
                    // The trigger goes to this graph's still pin, not to the one ChangeGraph probed.
                    this.m_pinStill = pin;
                    this.pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    if ((iHeight + iWidth) + iBPP > 0)
                    {
                        this.SetConfigParms(this.pCaptureOut, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, iBPP);
                    }
                }
                // The main grabber accepts RGB24 video and calls back into this form. m holds its
                // filter interface and pSampleIn its input pin.
                this.sampGrabber = new SampleGrabber() as ISampleGrabber;
                m = this.sampGrabber as IBaseFilter;
                this.ConfigureSampleGrabber(this.sampGrabber);
                pSampleIn = DsFindPin.ByDirection(this.m, PinDirection.Input, 0);

                //add YUV VFW Decompressors
                IBaseFilter pAVIDec = new AVIDec() as IBaseFilter;
                IBaseFilter pAVIDec2 = new AVIDec() as IBaseFilter;
                //add MJPEG VFW Decompressors
                IBaseFilter pMJPEGDec = new MjpegDec() as IBaseFilter;
                IBaseFilter pMJPEGDec2 = new MjpegDec() as IBaseFilter;

                //add Color Space Converter Filter
                pColorSpaceConverter = (IBaseFilter)new Colour();

                //YUV transform for the CaryVu sensor

                IBaseFilter YUVTransformCarivu2 = null;
                IBaseFilter YUVTransformCarivu3 = null;
                if (name == "DEXIS CariVu")
                {
                    YUVTransformCarivu2 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                    YUVTransformCarivu3 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                    //try to add the YUV Transform Filter
                    graphBuilder.AddFilter(YUVTransformCarivu2, "YUV Transform2");
                    graphBuilder.AddFilter(YUVTransformCarivu3, "YUV Transform3");
                } else { 
                    // Each filter's input pin takes one connection, so two of each decoder are
                    // needed: one pair serves the preview feed and the other serves the still or
                    // Capture feed toward the sample grabber.
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pAVIDec, "AVI Decompressor"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pAVIDec2, "AVI Decompressor2"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pMJPEGDec2, "MJPEG Decompressor for Sample Grabber"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pMJPEGDec, "MJPEG Decompressor"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pColorSpaceConverter, "Color Space Converter"));
                }

                if (name == "DEXIS CariVu")
                {
                    //try to find the as input pin the YUV Tranfrom 
                    pYUVTransform2In = DsFindPin.ByDirection(YUVTransformCarivu2, PinDirection.Input, 0);
                    pYUVTransform2Out = DsFindPin.ByDirection(YUVTransformCarivu2, PinDirection.Output, 0);
                    pYUVTransform3In = DsFindPin.ByDirection(YUVTransformCarivu3, PinDirection.Input, 0);
                    pYUVTransform3Out = DsFindPin.ByDirection(YUVTransformCarivu3, PinDirection.Output, 0);
                }
                else { 
                    //get decomp pin handles
                    pRenderAVIIn = DsFindPin.ByDirection(pAVIDec, PinDirection.Input, 0);
                    pRenderAVIOut = DsFindPin.ByDirection(pAVIDec, PinDirection.Output, 0);
                    pRenderAVI2In = DsFindPin.ByDirection(pAVIDec2, PinDirection.Input, 0);
                    pRenderAVI2Out = DsFindPin.ByDirection(pAVIDec2, PinDirection.Output, 0);

                    pRenderMJPEGIn = DsFindPin.ByDirection(pMJPEGDec, PinDirection.Input, 0);
                    pRenderMJPEGOut = DsFindPin.ByDirection(pMJPEGDec, PinDirection.Output, 0);
                    pRenderMJPEG2In = DsFindPin.ByDirection(pMJPEGDec2, PinDirection.Input, 0);
                    pRenderMJPEG2Out = DsFindPin.ByDirection(pMJPEGDec2, PinDirection.Output, 0);

                    // find the Color Space Converter pins
                    pColorSpaceConverterIn = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Input, 0);
                    pColorSpaceConverterOut = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Output, 0);
                }

                
                // The Configure call sets windowless mode before AddFilter and before any pin
                // connects, because the VMR accepts a rendering mode change only while
                // unconnected.
                if (!Properties.Settings.Default.EnableVMR9)
                {
                    pRenderer = (IBaseFilter)new VideoRendererDefault();
                    this.ConfigureVMR7InWindowlessMode();
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer 7"));
                }
                else
                {
                    pRenderer = (IBaseFilter)new VideoMixingRenderer9();
                    this.ConfigureVMR9InWindowlessMode();
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer 9"));
                }

                // Setting four streams gives the renderer several input pins; the preview feed
                // goes to index 0.
                pRenderIn = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 0);
                pRenderIn2 = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 1);

                //add the Sample Grabber
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(this.m, "Ds.NET Grabber"));
                
                // The wiring works by trial connections. ConnectDirect results are not checked,
                // and each pin holds only one connection, so the first pairing whose media types
                // agree stays and later attempts on an already connected pin fail without effect.
                // This is how the fitting decoder, or none, ends up between a feed and the
                // converter or grabber for the device's format.
                if (this.m_VidControl == null)
                {
                    //connect the video pin to both MJPEG and VFW Decompressors, the Renderer and the SampleGrabber
                    if (name == "DEXIS CariVu") {
                        graphBuilder.ConnectDirect(this.pCaptureOut, this.pYUVTransform2In, this.pmt);
                        graphBuilder.ConnectDirect(this.pYUVTransform2Out, this.pRenderIn, this.pmt);
                        graphBuilder.ConnectDirect(pin, this.pYUVTransform3In, this.pmt);
                        graphBuilder.ConnectDirect(this.pYUVTransform3Out, this.pSample2In, this.pmt);
                    }
                    else
                    {
                        // For example, with an MJPEG camera the first attempt claims the capture
                        // pin, so the next two attempts fail and the MJPEG decoder's output then
                        // claims the converter input. With an uncompressed RGB source the decoders
                        // may refuse, and the direct link to the converter wins.
                        graphBuilder.ConnectDirect(this.pCaptureOut, pRenderMJPEGIn, this.pmt);
                        graphBuilder.ConnectDirect(this.pCaptureOut, pRenderAVIIn, this.pmt);
                        //connect video pin to the Color Space Converter MJPEG and VFW Decompressors
                        graphBuilder.ConnectDirect(this.pCaptureOut, pColorSpaceConverterIn, this.pmt);
                        graphBuilder.ConnectDirect(this.pRenderMJPEGOut, pColorSpaceConverterIn, this.pmt);
                        graphBuilder.ConnectDirect(this.pRenderAVIOut, pColorSpaceConverterIn, this.pmt);
                        //connect the Color Space Converter to the Renderer filter (will always be the same)
                        graphBuilder.ConnectDirect(pColorSpaceConverterOut, this.pRenderIn, this.pmt);
                        //connect still pin to the SampleGrabber
                        graphBuilder.ConnectDirect(pin, pRenderMJPEG2In, this.pmt);
                        graphBuilder.ConnectDirect(pin, pRenderAVI2In, this.pmt);
                        graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, this.pmt);
                        graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, this.pmt);
                    }

                }
                else
                {
                    // Here the capture pin passes through a second Smart Tee. Its Preview output
                    // is tried against both decoders on the way to the converter and renderer, and
                    // the still pin is tried against the other two decoders on the way to the
                    // grabber.
                    AMMediaType type = null;
                    IBaseFilter smartTee = (IBaseFilter)new SmartTee();
                    graphBuilder.AddFilter(smartTee, "SmartTee");
                    this.pSmart = DsFindPin.ByDirection(smartTee, PinDirection.Input, 0);
                    this.pSmartOut = DsFindPin.ByName(smartTee, "Preview");
                    graphBuilder.ConnectDirect(this.pCaptureOut, this.pSmart, type);
                    graphBuilder.ConnectDirect(this.pSmartOut, pRenderMJPEGIn, type);
                    graphBuilder.ConnectDirect(this.pSmartOut, pRenderAVIIn, type);

                    //connect the Color Space Converter to the Renderer filter (will always be the same)
                    graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, type);
                    graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, type);
                    graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, type);

                    graphBuilder.ConnectDirect(pin, pRenderAVI2In, type);
                    graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, type);
                    graphBuilder.ConnectDirect(pin, pRenderMJPEG2In, type);
                    graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, type);

                }
                // Runs only after all connections exist, because the frame size comes from the
                // grabber's connected media type.
                this.SaveSizeInfo(this.sampGrabber);


                IMediaControl control = graphBuilder as IMediaControl;
                // Once running, each frame reaching the grabber is delivered to this form's
                // callback.
                control.Run();
            }
            finally
            {
                // These four references are released and set to null whether the build succeeds,
                // throws or returns early, so the fields are null again after every call.
                if (this.sampGrabber != null)
                {
                    Marshal.ReleaseComObject(this.sampGrabber);
                    this.sampGrabber = null;
                }
                if (this.pCaptureOut != null)
                {
                    Marshal.ReleaseComObject(this.pCaptureOut);
                    this.pCaptureOut = null;
                }
                if (this.pRenderIn != null)
                {
                    Marshal.ReleaseComObject(this.pRenderIn);
                    this.pRenderIn = null;
                }
                if (this.pSampleIn != null)
                {
                    Marshal.ReleaseComObject(this.pSampleIn);
                    this.pSampleIn = null;
                }
            }
        }

        /// <summary>
        /// Saves the renderer's current frame as a JPEG in the user's local application data folder
        /// under the first free name. It tries the base name first, then the base name with 1, 2
        /// and so on appended; with the first two names taken, the file gets suffix 2.
        /// </summary>
        public void snapImage()
        {
            int i = 1;
            string filename = "IOC_Image";
            string fileExt = ".jpg";
            string temp = filename;

            while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, temp + fileExt)))
            {
                temp = filename + i;
                i++;
            }

            // Reads from the windowless control of the renderer chosen by the same setting in
            // SetupGraph. If that control is null, nothing is saved.
            if (!Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    IntPtr ptrBuffer = IntPtr.Zero;
                    Bitmap image = null;
                    try
                    {
                        // GetCurrentImage returns a packed DIB allocated with CoTaskMemAlloc: a
                        // 40-byte BITMAPINFOHEADER followed by the pixels. That is why the pixel
                        // pointer is the buffer address plus 40 and why the finally uses
                        // FreeCoTaskMem. A failing HRESULT throws and is swallowed below, so no
                        // file is written and the caller sees no error.
                        DsError.ThrowExceptionForHR(windowlessCtrlVmr7.GetCurrentImage(out ptrBuffer));

                        if (ptrBuffer != IntPtr.Zero)
                        {
                            BitmapInfoHeader structure = new BitmapInfoHeader();
                            Marshal.PtrToStructure(ptrBuffer, structure);
                            // This Bitmap constructor uses the caller's memory rather than copying
                            // it, so the finally disposes the bitmap before freeing the buffer.
                            // Stride is bytes per pixel times width; for example, 32 bits at 640
                            // pixels gives 4 × 640 = 2560.
                            image = new Bitmap(structure.Width, structure.Height, (structure.BitCount / 8) * structure.Width, System.Drawing.Imaging.PixelFormat.Format32bppArgb, new IntPtr(ptrBuffer.ToInt64() + 40L));
                            // DIB rows are stored bottom-up. A 180° rotation plus a horizontal
                            // flip amounts to a vertical flip, which stands the image upright.
                            image.RotateFlip(RotateFlipType.Rotate180FlipX);

                            // Encoder parameter for image quality
                            EncoderParameters myEncoderParameters = new EncoderParameters(1);
                            // A quality value of 100 asks the JPEG encoder for its highest
                            // quality.
                            EncoderParameter myEncoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                            myEncoderParameters.Param[0] = myEncoderParameter;

                            image.Save(Path.Combine(Application.LocalUserAppDataPath, temp + fileExt), GetEncoder(ImageFormat.Jpeg), myEncoderParameters);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        if (image != null)
                        {
                            image.Dispose();
                        }
                        // FreeCoTaskMem does nothing while ptrBuffer is still zero, so this also
                        // covers a failure before any buffer came back.
                        Marshal.FreeCoTaskMem(ptrBuffer);
                    }
                }

            }
            else
            {
                if (windowlessCtrlVmr9 != null)
                {
                    IntPtr ptrBuffer = IntPtr.Zero;
                    Bitmap bitmap = null;
                    try
                    {
                        // Same steps as the VMR-7 branch, against the VMR-9 windowless control.
                        // Here a failure returns from the catch, and the finally still disposes
                        // the bitmap and frees the buffer.
                        DsError.ThrowExceptionForHR(windowlessCtrlVmr9.GetCurrentImage(out ptrBuffer));

                        if (ptrBuffer != IntPtr.Zero)
                        {
                            BitmapInfoHeader header = new BitmapInfoHeader();
                            Marshal.PtrToStructure(ptrBuffer, header);
                            bitmap = new Bitmap(header.Width, header.Height, (header.BitCount / 8) * header.Width, System.Drawing.Imaging.PixelFormat.Format32bppArgb, new IntPtr(ptrBuffer.ToInt64() + 40L));
                            bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                            // Encoder parameter for image quality
                            EncoderParameters myEncoderParameters = new EncoderParameters(1);
                            EncoderParameter myEncoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                            myEncoderParameters.Param[0] = myEncoderParameter;

                            bitmap.Save(Path.Combine(Application.LocalUserAppDataPath, temp + fileExt), GetEncoder(ImageFormat.Jpeg), myEncoderParameters);
                        }
                    }
                    catch (Exception ex)
                    {
                        return;
                    }
                    finally
                    {
                        if (bitmap != null)
                        {
                            bitmap.Dispose();
                        }
                        Marshal.FreeCoTaskMem(ptrBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the format's GUID against each codec from GetImageDecoders and returns null when
        /// none matches. The result is passed to Bitmap.Save as the encoder.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] decoders = ImageCodecInfo.GetImageDecoders();
            foreach (System.Drawing.Imaging.ImageCodecInfo info in decoders)
            {
                if (info.FormatID == format.Guid)
                {
                    return info;
                }
            }
            return null;
        }
        #region Interaction functions.

        /// <summary>
        /// Somewhat obviously raised when the user presses the Play button.
        /// </summary>
        /// <param name="sender">The standard param normally used for event delegates,
        /// not used.</param>
        /// <param name="e">The standard param normally used for event delegates, not
        /// used.</param>
        private void button2_Click(object sender, EventArgs e)
        {
            //run the graph
            IMediaControl control = graphBuilder as IMediaControl;
            FilterState state;
            // The state is read once with a zero timeout. A paused graph is run and a running one
            // is paused, and because the second test still sees the old state, one click never
            // does both. A stopped graph is left as it is.
            control.GetState(0, out state);
            if (state == FilterState.Paused)
            {
                control.Run();
            }
            if (state == FilterState.Running)
            {
                control.Pause();
            }
        }

        //iPhone Functions
        private void button3_Click(object sender, EventArgs e)
        {
            // The button's back colour serves as its on/off state. Control means off, so a click
            // darkens it and calls the three start methods; ControlDark means on, so a click
            // restores it and calls the three stop methods. Any other colour does nothing.
            if (button3.BackColor == SystemColors.Control)
            {
                button3.BackColor = SystemColors.ControlDark;
                this.iPhoneListener();
                this.enableSnowy();
                this.enableAirnef();
            }
            else if (button3.BackColor == SystemColors.ControlDark)
            {
                button3.BackColor = SystemColors.Control;
                this.iPhoneStopListener();
                this.disableSnowy();
                this.disableAirnef();
            }
        }

        /// <summary>
        /// This method shows the current video property page
        /// </summary>
        private void ShowCapturePinProps()
        {
            this.m_WantOne = false;
            this.panel1.Visible = true;
            this.textBox1.Text = "0";
            ButtonPressed = 0;
            //stop the graph
            IMediaControl control = graphBuilder as IMediaControl;
            FilterState state;
            control.GetState(0, out state);
            // A running or paused graph is stopped and stripped of its pins and filters. A stopped
            // graph is not touched; it is simply replaced by the new FilterGraph below.
            if (state == FilterState.Running)
            {
                control.Stop();
                DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
            }
            if (state == FilterState.Paused)
            {
                control.Stop();
                DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
            }
            // The new graph holds only the device filter and is never run here, so the capture
            // pin's page is shown while nothing streams; ChangeGraph then rebuilds the full graph.
            graphBuilder = (IGraphBuilder)new FilterGraph();

            //setup graph, then display the pin props of the Capture pin
            DsError.ThrowExceptionForHR(((ICaptureGraphBuilder2)new CaptureGraphBuilder2()).SetFiltergraph(graphBuilder));
            // Bind Device Filter
            string name = this.comboBox1.SelectedItem.ToString();
            this.capFilter = this.CreateFilter(FilterCategory.VideoInputDevice, name);
            DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(this.capFilter, name));
            this.pCaptureOut = DsFindPin.ByCategory(this.capFilter, PinCategory.Capture, 0);
            //show the pin property pages
            DisplayPinPropertyPage(this, this.pCaptureOut);
            this.ChangeGraph();
        }
        #endregion

        #region Local Host code

        // The next two methods are copied and lightly modified from
        // a sample app in the Windows SDK.

        // Using IVMRFilterConfig to set the VMR to windowless mode
        // is necessary to get most features of the VMR to work.
        private void ConfigureVMR9InWindowlessMode()
        {
            // SetNumberOfStreams(4) puts the renderer into mixing mode with four inputs, which
            // gives SetupGraph an input pin at index 1, and SetRenderingMode must come before any
            // connection. Aspect ratio mode None stretches the video to the rectangle from
            // Form1_ResizeMove, which is called at once so the first frames already fill panel1.
            IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)pRenderer;
            filterConfig.SetNumberOfStreams(4);
            filterConfig.SetRenderingMode(VMR9Mode.Windowless);
            windowlessCtrlVmr9 = (IVMRWindowlessControl9)pRenderer;
            windowlessCtrlVmr9.SetVideoClippingWindow(panel1.Handle);
            windowlessCtrlVmr9.SetAspectRatioMode(VMR9AspectRatioMode.None);
            // Add our event handlers
            this.AddHandlers();
            this.Form1_ResizeMove(null, null);
        }
        private void ConfigureVMR7InWindowlessMode()
        {
            // Same settings as the VMR-9 version. Both methods cast pRenderer, so it must already
            // hold the matching renderer when they are called.
            IVMRFilterConfig filterConfig = (IVMRFilterConfig)pRenderer;
            filterConfig.SetNumberOfStreams(4);
            filterConfig.SetRenderingMode(VMRMode.Windowless);
            windowlessCtrlVmr7 = (IVMRWindowlessControl)pRenderer;
            windowlessCtrlVmr7.SetVideoClippingWindow(panel1.Handle);
            windowlessCtrlVmr7.SetAspectRatioMode(VMRAspectRatioMode.None);
            // Add our event handlers
            this.AddHandlers();
            this.Form1_ResizeMove(null, null);
        }

        /// <summary>
        /// RemoveHandlers undoes these four subscriptions with the same handler methods.
        /// SystemEvents is static, so its subscription keeps the form reachable until it is
        /// removed.
        /// </summary>
        private void AddHandlers()
        {
            // Monitor some events that don't occur on an EC_NOTIFY pin
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.Resize += new System.EventHandler(this.Form1_ResizeMove);
            this.Move += new System.EventHandler(this.Form1_ResizeMove);
            // Monitor the monitor resolution. If it changes, we need to make some adjustments.
            // Before .Net 2.0 WM_DISPLAYCHANGE would work here.
            SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);
        }

        private void RemoveHandlers()
        {
            // Monitor some events that don't occur on an EC_NOTIFY pin
            this.Paint -= new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.Resize -= new System.EventHandler(this.Form1_ResizeMove);
            this.Move -= new System.EventHandler(this.Form1_ResizeMove);
            // Monitor the monitor resolution. If it changes, we need to make some adjustments.
            // Before .Net 2.0 WM_DISPLAYCHANGE would work here.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
        }

        // Adjust the size of the video when the window changes size.
        // Note that panel1 is Dock=Fill
        private void Form1_ResizeMove(object sender, EventArgs e)
        {

            //Scale the video evenly
            int intVideoWidth = VIDEOWIDTHCAPTURE;
            int intVideoHeight = VIDEOHEIGHTCAPTURE;
            // widthRatio and heightRatio are chosen by comparing the ToString text of the capture
            // constants' ratio. For example, 1280 by 1024 gives "1.25" and so 5 and 4, and 720 by
            // 480 gives "1.5" and so 3 and 2. A ratio matching none of the strings leaves both
            // fields as they were.
            float ratio = (float)intVideoWidth / (float)intVideoHeight;
            if (ratio.ToString() == "1.333333")
            {
                widthRatio = 4.0;
                heightRatio = 3.0;
            }
            if (ratio.ToString() == "1.25")
            {
                widthRatio = 5.0;
                heightRatio = 4.0;
            }
            if (ratio.ToString() == "1.777778")
            {
                widthRatio = 16.0;
                heightRatio = 9.0;
            }
            if (ratio.ToString() == "1.566667")
            {
                widthRatio = 3.0;
                heightRatio = 2.0;
            }
            if (ratio.ToString() == "1.5")
            {
                widthRatio = 3.0;
                heightRatio = 2.0;
            }

            // Whatever the ratio, the video fills panel1's client rectangle, since the aspect
            // ratio mode is None. Before any renderer exists the control is null and nothing
            // happens.
            if (!Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    windowlessCtrlVmr7.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
                }
            }
            else
            {
                if (windowlessCtrlVmr9 != null)
                {
                    windowlessCtrlVmr9.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
                }
            }
        }

        // Let the VMR handle repaint messages.
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            FilterState state;
            ((IMediaControl)graphBuilder).GetState(0, out state);
            // Repaints only a running graph. The device context taken from the paint Graphics must
            // be released before that Graphics is used again, so ReleaseHdc follows each
            // RepaintVideo.
            if (state == FilterState.Running)
            {

                if (!Properties.Settings.Default.EnableVMR9)
                {
                    if (windowlessCtrlVmr7 != null)
                    {
                        IntPtr hdc = e.Graphics.GetHdc();
                        windowlessCtrlVmr7.RepaintVideo(panel1.Handle, hdc);
                        e.Graphics.ReleaseHdc(hdc);
                    }
                }
                else
                {
                    if (windowlessCtrlVmr9 != null)
                    {
                        IntPtr hdc = e.Graphics.GetHdc();
                        windowlessCtrlVmr9.RepaintVideo(panel1.Handle, hdc);
                        e.Graphics.ReleaseHdc(hdc);
                    }
                }
            }
        }

        // If the display mode changes, we need to update the VMR
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only the windowless control matching the current setting is told that the display
            // mode changed, so it can adapt to the new display settings.
            if (!Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    windowlessCtrlVmr7.DisplayModeChanged();
                }
            }
            else
            {
                if (windowlessCtrlVmr9 != null)
                {
                    windowlessCtrlVmr9.DisplayModeChanged();
                }
            }
        }

        // Read the image size
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            sampGrabber.GetConnectedMediaType(media);
            // Reads only a VideoInfo format with a format block; otherwise the earlier width,
            // height and stride stay. For example, a 640 by 480 RGB24 connection gives 24 / 8 = 3
            // bytes per pixel and a stride of 640 × 3 = 1920. Height is stored as given, and in a
            // BITMAPINFOHEADER it is negative for top-down frames.
            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                return;
            }
            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            m_VIDEOWIDTH = videoInfoHeader.BmiHeader.Width;
            m_VIDEOHEIGHT = videoInfoHeader.BmiHeader.Height;
            m_stride = m_VIDEOWIDTH * (videoInfoHeader.BmiHeader.BitCount / 8);
            // Frees the format block that GetConnectedMediaType allocated inside media.
            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        // Setup the Video window
        private void ConfigVideoWindow(Control hControl)
        {
            // Makes the graph's video window a visible child of hControl filling its client area;
            // HideVideoWindow below does the same but leaves the window hidden.
            IVideoWindow pWindow = graphBuilder as IVideoWindow;
            DsError.ThrowExceptionForHR(pWindow.put_Owner(hControl.Handle));
            DsError.ThrowExceptionForHR(pWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren));
            DsError.ThrowExceptionForHR(pWindow.put_Visible(DirectShowLib.OABool.True));
            Rectangle rc = hControl.ClientRectangle;
            // SetWindowPosition takes left, top, width and height, so with the origin at 0, 0
            // Right and Bottom serve as width and height.
            DsError.ThrowExceptionForHR(pWindow.SetWindowPosition(0, 0, rc.Right, rc.Bottom));
        }
        private void HideVideoWindow(Control hControl)
        {
            IVideoWindow pWindow = graphBuilder as IVideoWindow;
            DsError.ThrowExceptionForHR(pWindow.put_Owner(hControl.Handle));
            DsError.ThrowExceptionForHR(pWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren));
            DsError.ThrowExceptionForHR(pWindow.put_Visible(DirectShowLib.OABool.False));
            Rectangle rc = hControl.ClientRectangle;
            DsError.ThrowExceptionForHR(pWindow.SetWindowPosition(0, 0, rc.Right, rc.Bottom));
        }

        // Set the options on the sample grabber
        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            // Only major type, subtype and format type are set, so the grabber accepts RGB24 video
            // of any size. The decoders or converter ahead of pSampleIn must deliver RGB24 for
            // that connection to succeed.
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media));
            DsUtils.FreeAMMediaType(media);
            media = null;
            // Configure the samplegrabber callback
            DsError.ThrowExceptionForHR(sampGrabber.SetCallback(this, 1));
        }
        #endregion
    }
}
