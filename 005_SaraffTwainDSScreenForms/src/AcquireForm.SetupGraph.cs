/*
 * Builds and starts a DirectShow capture graph for the device chosen in comboBox1, saves the shown
 * frame as a JPEG, and keeps the windowless video renderer fitted to panel1. SetupGraph takes one
 * of two routes: when the device has a still pin, the capture pin feeds the preview and the still
 * pin feeds a sample grabber; otherwise a smart tee splits the capture pin into a preview stream
 * and a stream for the sample grabber. On both routes, decoders and a colour converter sit in
 * front of the renderer, which is either the old video renderer with a second grabber or VMR9 in
 * windowless mode, depending on EnableVMR9. snapImage writes a frame into the TempImages folder
 * under the first free name, and the resize, move and paint handlers set by AddHandlers keep the
 * video inside panel1.
 */
using DirectShowLib;
using System.IO;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Microsoft.Win32;
using System.Drawing;
using System.Globalization;

namespace Saraff.Twain.DS.Screen.Forms {
    internal sealed partial class AcquireForm : Form, ISampleGrabberCB, ISampleGrabber2CB {
        /// <summary>
        /// Returns the m_VIDEOHEIGHT field unchanged.
        /// </summary>
        public int Height2 {
            get { return m_VIDEOHEIGHT; }
        }

        /// <summary>
        /// Returns the m_stride field unchanged.
        /// </summary>
        public int Stride {
            get { return m_stride; }
        }
        /// <summary>
        /// Builds and runs the graph. iWidth, iHeight and iBPP only change the pin format when
        /// their sum is above zero, so passing 0, 0, 0 keeps the device's current format. hControl
        /// is used only when EnableVMR9 is off. The outer finally releases the grabbers and several
        /// pins and sets their fields to null whether or not the build succeeds.
        /// </summary>
        private void SetupGraph(int iWidth, int iHeight, short iBPP, System.Windows.Forms.Control hControl) {
            try {
                // Only FindInterface uses the capture graph builder; DsROTEntry registers the
                // graph in the Running Object Table.
                this.graphBuilder = (IGraphBuilder)new FilterGraph();
                object o;
                ICaptureGraphBuilder2 dummy = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                DsError.ThrowExceptionForHR(dummy.SetFiltergraph(this.graphBuilder));
                m_rot = new DsROTEntry(graphBuilder);

                // This cast gives null when the graph does not expose IVideoWindow.
                // Form1_ResizeMove uses it only when there is no VMR7 windowless control.
                videoWindow = graphBuilder as IVideoWindow;
                // An item must be selected in comboBox1. The same text picks the device, names its
                // filter in the graph and selects the device-specific wiring below.
                string strDeviceName = comboBox1.SelectedItem.ToString();
                this.capFilter = CreateFilter(FilterCategory.VideoInputDevice, strDeviceName);
                DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(this.capFilter, strDeviceName));

                IPin pRawForStillPin = null;

                    // When still pins are enabled, the first pin in the Still category is looked
                    // for. If there is none, the preference is turned off everywhere and this
                    // build stops.
                    if (Properties.Settings.Default.EnableStillPin)
                    {
                        //it supports still pin
                        pRawForStillPin = DsFindPin.ByCategory(capFilter, PinCategory.Still, 0);
                        if (pRawForStillPin != null)
                        {
                            // The still pin gets the VIDEOWIDTHSTILL and VIDEOHEIGHTSTILL sizes.
                            // iWidth and iHeight only decide whether any format is set at all.
                            if (iHeight + iWidth + iBPP > 0) SetConfigParms(pRawForStillPin, VIDEOWIDTHSTILL, VIDEOHEIGHTSTILL, iBPP);
                        }
                        else
                        {
                            // Turns the preference off in the settings, the checkbox and
                            // StillPin=Disabled under [TWAIN] in Settings.ini. Control then passes
                            // to ChangeGraph and this call returns; the outer finally still runs.
                            Properties.Settings.Default.EnableStillPin = false;
                            Properties.Settings.Default.Save();
                            checkBox1.Checked = false;
                            WritePrivateProfileString("TWAIN", "StillPin", "Disabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini"); //remember preference
                            ChangeGraph();
                            return;
                        }
                    }
                IBaseFilter pYUVTransform2 = null;
                IBaseFilter pYUVTransform3 = null;
                // Tee route: capture pin, then optional device filters, then the SmartTee input.
                // The tee's Capture output then takes the still pin's role and its Preview output
                // becomes pCaptureOut. m_VidControl stays null, which sends the wiring step to its
                // first branch.
                if(pRawForStillPin == null)
                {
                    this.pRaw = null;
                    this.pSmart = null;
                    this.m_VidControl = null;
                    dummy.FindInterface(PinCategory.Capture, MediaType.Video, this.capFilter, typeof(IAMCrossbar).GUID, out o);

                    // Only filters that expose an analog video decoder are forced to NTSC-M; the
                    // others are left alone.
                    IAMAnalogVideoDecoder decoder = this.capFilter as IAMAnalogVideoDecoder;
                    if (decoder != null)
                    {
                        decoder.put_TVFormat(AnalogVideoStandard.NTSC_M); // force NTSC
                    }

                    IBaseFilter iTee = (IBaseFilter)new SmartTee();
                    try
                    {
                        // The pin is found by category first and by the name "Capture" as a
                        // fallback. With 640, 480 and 24 the sum is 1144, so SetConfigParms(pRaw,
                        // 640, 480, 24) runs; with 0, 0 and 0 it is skipped.
                        this.pRaw = DsFindPin.ByCategory(this.capFilter, PinCategory.Capture, 0);
                        if (this.pRaw == null) this.pRaw = DsFindPin.ByName(this.capFilter, "Capture");
                        if (iHeight + iWidth + iBPP > 0)
                            SetConfigParms(this.pRaw, iWidth, iHeight, iBPP);

                        DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(iTee, "SmartTee"));

                        this.pSmart = DsFindPin.ByDirection(iTee, PinDirection.Input, 0);
                        // A null media type lets each ConnectDirect pair negotiate its own format.
                        pmt = null;

                        IBaseFilter pYUVTransform = null;

                        // The extra grabber is created on every tee route but joins the graph only
                        // for the first named device. The outer finally releases it either way.
                        sampGrabberFake = new DirectShowLib.SampleGrabber() as ISampleGrabber;
                        IBaseFilter baseGrabFake = this.sampGrabberFake as IBaseFilter;

                        // For this device the chain is capture pin, YUV Transform, extra grabber,
                        // then the tee input. ConnectDirect results are not checked here.
                        if (strDeviceName == "DEXIS CariVu")
                        {
                            graphBuilder.AddFilter(baseGrabFake, "Ds.NET Grabber Fake");
                            pSampleFakeIn = DsFindPin.ByDirection(baseGrabFake, PinDirection.Input, 0);
                            pSampleFakeOut = DsFindPin.ByDirection(baseGrabFake, PinDirection.Output, 0);
                            //connect a YUV Transform filter and pass it through Sample Grabber Fake
                            pYUVTransform = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));

                            graphBuilder.AddFilter(pYUVTransform, "YUV Transform");
                            pYUVTransformIn = DsFindPin.ByDirection(pYUVTransform, PinDirection.Input, 0);
                            pYUVTransformOut = DsFindPin.ByDirection(pYUVTransform, PinDirection.Output, 0);
                            graphBuilder.ConnectDirect(pRaw, pYUVTransformIn, pmt);
                            graphBuilder.ConnectDirect(pYUVTransformOut, pSampleFakeIn, pmt);
                            graphBuilder.ConnectDirect(pSampleFakeOut, pSmart, pmt);
                        }
                        // For this device a Color Space Converter goes between the capture pin and
                        // the tee. Any other device name reaches Connect, which may insert
                        // intermediate filters when the pins cannot join directly.
                        if (strDeviceName == "DIAGNOcam 2170")
                        {
                            //add Color Space Converter for DIAGNOcam 2170
                            pColorSpaceConverterDIAGNOCAM = (IBaseFilter)new DirectShowLib.Colour();
                            graphBuilder.AddFilter(pColorSpaceConverterDIAGNOCAM, "Color Space Converter");
                            pColorSpaceConverterDIAGNOCAMIn = DsFindPin.ByDirection(pColorSpaceConverterDIAGNOCAM, PinDirection.Input, 0);
                            pColorSpaceConverterDIAGNOCAMOut = DsFindPin.ByDirection(pColorSpaceConverterDIAGNOCAM, PinDirection.Output, 0);
                            graphBuilder.ConnectDirect(pRaw, pColorSpaceConverterDIAGNOCAMIn, pmt);
                            graphBuilder.ConnectDirect(pColorSpaceConverterDIAGNOCAMOut, pSmart, pmt);
                        }

                        else
                        {
                            graphBuilder.Connect(pRaw, pSmart);
                        }
                        
                        
                        // Tee outputs are looked up by name. Capture feeds the still-side chain
                        // and Preview feeds the display chain.
                        pRawForStillPin = DsFindPin.ByName(iTee, "Capture");
                        this.pCaptureOut = DsFindPin.ByName(iTee, "Preview");
                    }
                    finally
                    {
                        // Releases the managed wrappers for the capture pin, the tee input and the
                        // tee filter. The tee's output pins found above stay in use for wiring.
                        if (this.pRaw != null)
                            Marshal.ReleaseComObject(this.pRaw);
                        if (this.pRaw != this.pSmart)
                            Marshal.ReleaseComObject(this.pSmart);
                        if (this.pRaw != iTee)
                            Marshal.ReleaseComObject(iTee);
                    }
                }
                else
                {
                    // m_VidControl becomes non-null only when the device exposes IAMVideoControl,
                    // and its null state picks the wiring branch at the connection step. Its
                    // capture pin is given the VIDEOWIDTHCAPTURE and VIDEOHEIGHTCAPTURE size.
                    m_VidControl = this.capFilter as IAMVideoControl;
                    // The trigger goes to this graph's still pin (ChangeGraph's probe released its own).
                    m_pinStill = pRawForStillPin;

                    //it supports still pin

                    pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    if (iHeight + iWidth + iBPP > 0)
                        SetConfigParms(pCaptureOut, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, iBPP);

                }

                // sampGrabber receives the still or second-stream frames through pSampleIn.
                // sampGrabber2 only joins the preview chain when EnableVMR9 is off.
                this.sampGrabber = new DirectShowLib.SampleGrabber() as ISampleGrabber;
                var baseGrab = this.sampGrabber as IBaseFilter;
                ConfigureSampleGrabber(this.sampGrabber);

                this.sampGrabber2 = new DirectShowLib.SampleGrabber2() as ISampleGrabber2;
                var baseGrab2 = this.sampGrabber2 as IBaseFilter;
                ConfigureSampleGrabber2(this.sampGrabber2);

                pSampleIn = DsFindPin.ByDirection(baseGrab, PinDirection.Input, 0);

                // Two AVI decompressors and two MJPEG decompressors are made, one of each for the
                // preview chain and one of each for the still chain. They and the colour converter
                // are added for every device except the first named one.
                IBaseFilter iFilter = new AVIDec() as IBaseFilter;
                IBaseFilter iFilter2 = new AVIDec() as IBaseFilter;
                IBaseFilter mjpegDec = new MjpegDec() as IBaseFilter;
                IBaseFilter mjpegDec2 = new MjpegDec() as IBaseFilter;
                pColorSpaceConverter = (IBaseFilter)new DirectShowLib.Colour();

                // The first named device gets two YUV Transforms instead: one for the preview and
                // one for the second grabber.
                if (strDeviceName == "DEXIS CariVu")
                    {
                        pYUVTransform2 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                        pYUVTransform3 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                        graphBuilder.AddFilter(pYUVTransform2, "YUV Transform2");
                        graphBuilder.AddFilter(pYUVTransform3, "YUV Transform3");
                    }
                else
                    {
                    DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(iFilter, "AVI Decompressor"));
                    DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(iFilter2, "AVI Decompressor2"));
                    DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(mjpegDec2, "MJPEG Decompressor for Sample Grabber"));
                    DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(mjpegDec, "MJPEG Decompressor"));
                    DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(pColorSpaceConverter, "Color Space Converter"));
                    }    

                    if (strDeviceName == "DEXIS CariVu")
                        {   //workaround for DEXIS CariVu
                            pYUVTransform2In = DsFindPin.ByDirection(pYUVTransform2, PinDirection.Input, 0);
                            pYUVTransform2Out = DsFindPin.ByDirection(pYUVTransform2, PinDirection.Output, 0);
                            pYUVTransform3In = DsFindPin.ByDirection(pYUVTransform3, PinDirection.Input, 0);
                            pYUVTransform3Out = DsFindPin.ByDirection(pYUVTransform3, PinDirection.Output, 0);
                        }
                    else
                        { 
                            //rest of capture devices
                            pRenderAVIIn = DsFindPin.ByDirection(iFilter, PinDirection.Input, 0);
                            pRenderAVIOut = DsFindPin.ByDirection(iFilter, PinDirection.Output, 0);
                            pRenderAVI2In = DsFindPin.ByDirection(iFilter2, PinDirection.Input, 0);
                            pRenderAVI2Out = DsFindPin.ByDirection(iFilter2, PinDirection.Output, 0);

                            pRenderMJPEGIn = DsFindPin.ByDirection(mjpegDec, PinDirection.Input, 0);
                            pRenderMJPEGOut = DsFindPin.ByDirection(mjpegDec, PinDirection.Output, 0);
                            pRenderMJPEG2In = DsFindPin.ByDirection(mjpegDec2, PinDirection.Input, 0);
                            pRenderMJPEG2Out = DsFindPin.ByDirection(mjpegDec2, PinDirection.Output, 0);

                            pColorSpaceConverterIn = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Input, 0);
                            pColorSpaceConverterOut = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Output, 0);
                        }
                    
                    // With EnableVMR9 off, the old video renderer is added. With it on, VMR9 is
                    // set to windowless mode before AddFilter, because the rendering mode must be
                    // chosen before any of its pins connect.
                    if (!Properties.Settings.Default.EnableVMR9)
                    {
                        pRenderer = new VideoRenderer() as IBaseFilter;
                        DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(this.pRenderer, "Video Mixing Renderer OLD"));
                    }
                    else 
                    {
                        pRenderer = new VideoMixingRenderer9() as IBaseFilter;
                        ConfigureVMR9InWindowlessMode();
                        DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(this.pRenderer, "Video Mixing Renderer 9"));
                    }


                // Index 1 gives a pin only when the renderer has more than one input; VMR9 set to
                // four streams does.
                pRenderIn = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 0);
                pRenderIn2 = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 1);

                // The still grabber is added on every route. The second grabber and its pins are
                // only set up without VMR9.
                DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(baseGrab, "Ds.NET Grabber"));

                if (!Properties.Settings.Default.EnableVMR9)
                {
                    DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(baseGrab2, "Ds.NET Grabber2"));
                    pSample2In = DsFindPin.ByDirection(baseGrab2, PinDirection.Input, 0);
                    pSample2Out = DsFindPin.ByDirection(baseGrab2, PinDirection.Output, 0);
                }

                // Each output pin can hold one connection, and ConnectDirect results are not
                // checked, so a pin is offered to several decoders in turn and the first one that
                // accepts its format keeps it. For example, an MJPEG capture pin joins the MJPEG
                // decoder, the AVI and converter attempts fail, and then only the MJPEG decoder's
                // output reaches the converter.
                if (this.m_VidControl == null) //we didnt had still pin
                {
                    if (strDeviceName == "DEXIS CariVu")
                    {
                        //workaround for DEXIS CariVu
                        graphBuilder.ConnectDirect(pCaptureOut, pYUVTransform2In, pmt);
                        graphBuilder.ConnectDirect(pYUVTransform2Out, pRenderIn, pmt);
                        graphBuilder.ConnectDirect(pRawForStillPin, pYUVTransform3In, pmt);
                        graphBuilder.ConnectDirect(pYUVTransform3Out, pSample2In, pmt);
                    }
                    else
                    {
                        //rest of capture devices
                        graphBuilder.ConnectDirect(pCaptureOut, pRenderMJPEGIn, pmt);
                        graphBuilder.ConnectDirect(pCaptureOut, pRenderAVIIn, pmt);
                        // This direct link to the converter is for uncompressed formats that
                        // neither decoder took.
                        graphBuilder.ConnectDirect(pCaptureOut, pColorSpaceConverterIn, pmt);

                            graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, pmt);
                            graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, pmt);



                        if (!Properties.Settings.Default.EnableVMR9)
                        {
                            graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, pmt);
                            graphBuilder.ConnectDirect(pSample2Out, pRenderIn, pmt);
                        }
                        else 
                        {
                            graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, pmt);
                        }

                        //added for event scanning
                        graphBuilder.ConnectDirect(pRawForStillPin, pRenderMJPEG2In, pmt);
                        graphBuilder.ConnectDirect(pRawForStillPin, pRenderAVI2In, pmt);
                        //end of added for event scanning
                        graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, pmt);
                        graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, pmt);
                    }

                }
                else
                {
                    // Still-pin route: a new SmartTee sits on the capture pin, and its Preview
                    // output drives the same first-accepting decoder chain to the converter and
                    // renderer. The device's own still pin feeds the still grabber through AVI2 or
                    // MJPEG2. A null consoleFormat lets the pins negotiate, as pmt does.
                    AMMediaType consoleFormat = null;
                    IBaseFilter iTee = (IBaseFilter)new SmartTee();
                    graphBuilder.AddFilter(iTee, "SmartTee");
                    pSmart = DsFindPin.ByDirection(iTee, PinDirection.Input, 0);
                    pSmartOut = DsFindPin.ByName(iTee, "Preview");

                    graphBuilder.ConnectDirect(pCaptureOut, pSmart, consoleFormat);
                    graphBuilder.ConnectDirect(pSmartOut, pRenderMJPEGIn, consoleFormat);
                    graphBuilder.ConnectDirect(pSmartOut, pRenderAVIIn, consoleFormat);
                    graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, consoleFormat);
                    graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, consoleFormat);

                    if (!Properties.Settings.Default.EnableVMR9)
                    {
                        graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, consoleFormat);
                        graphBuilder.ConnectDirect(pSample2Out, pRenderIn, consoleFormat);
                    }
                    else 
                    {
                        graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, consoleFormat);
                    }
                    graphBuilder.ConnectDirect(pRawForStillPin, pRenderAVI2In, consoleFormat);
                    graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, consoleFormat);
                    graphBuilder.ConnectDirect(pRawForStillPin, pRenderMJPEG2In, consoleFormat);
                    graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, consoleFormat);
                }

                // The frame sizes have to be read after all connections are made, because the
                // negotiated media type only exists once the grabber is connected. The still
                // grabber's size is read last: StillPinClick and the still's bitmap use it.
                if (!Properties.Settings.Default.EnableVMR9)
                {
                    // The second grabber's size and the video window are set only on the route
                    // that contains them.
                    SaveSizeInfo2(this.sampGrabber2);
                    ConfigVideoWindow(hControl);
                }
                SaveSizeInfo(this.sampGrabber);
                (this.graphBuilder as IMediaControl).Run();
            }
            finally
            {
                // On success as well as failure, sampGrabber, sampGrabberFake, sampGrabber2,
                // pCaptureOut, pRenderIn and pSampleIn are null after SetupGraph returns. Code
                // running later must not depend on these fields.
                if (this.sampGrabber != null)
                {
                    Marshal.ReleaseComObject(this.sampGrabber);
                    this.sampGrabber = null;
                }
                if (this.sampGrabberFake != null)
                {
                    Marshal.ReleaseComObject(this.sampGrabberFake);
                    this.sampGrabberFake = null;
                }
                if (this.sampGrabber2 != null)
                {
                    Marshal.ReleaseComObject(this.sampGrabber2);
                    this.sampGrabber2 = null;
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
        /// Saves one frame as a quality-100 JPEG into TempImages. The first name tried is always
        /// IOC.JPG, then prefix plus 1, 2, and so on. For example, if IOC.JPG and IOC1.JPG exist
        /// and IOC9.JPG does not, it saves IOC2.JPG. If IOC9.JPG exists, the numbered names become
        /// IOC_1, IOC_2 and so on.
        /// </summary>
        public void snapImage()
        {
            ///snapShot
            int i = 1;
            string prefix = "IOC";
            string extension = ".JPG";
            string fileName = prefix;
            if(File.Exists(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", "IOC9.JPG")))
            {
                prefix = "IOC_";
            }
            while (File.Exists(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", fileName + extension)))
            {
                fileName = prefix + i;
                i++;
            }
            // Without VMR9, a VMR7 windowless control is preferred. Without one, the buffer from
            // CapturePinClick is used.
            if (!Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    //phase 1 - extract current image from vmr
                    IntPtr currentImagePtr = IntPtr.Zero;
                    Bitmap b = null;
                    try
                    {
                        // GetCurrentImage returns CoTaskMem memory holding a 40-byte
                        // BITMAPINFOHEADER followed by the pixels, hence the +40 offset. The
                        // stride is BitCount/8 times Width, for example 4 × 640 = 2560 bytes. DIB
                        // rows are stored bottom-up, and Rotate180FlipX turns them upright.
                        DsError.ThrowExceptionForHR(windowlessCtrlVmr7.GetCurrentImage(out currentImagePtr));
                        if (currentImagePtr != IntPtr.Zero)
                        {
                            BitmapInfoHeader header = new BitmapInfoHeader();
                            Marshal.PtrToStructure(currentImagePtr, header);
                            b = new Bitmap(header.Width, header.Height, (((header.BitCount / 8) * header.Width)), PixelFormat.Format32bppArgb, new IntPtr(currentImagePtr.ToInt64() + 40));
                            b.RotateFlip(RotateFlipType.Rotate180FlipX);
                            ImageCodecInfo jgpEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                            EncoderParameters currentImageJpegFormat = new EncoderParameters { Param = new[] { new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) } };
                            b.Save(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", fileName + extension), jgpEncoder, currentImageJpegFormat);

                        }
                        // Any exception ends the method without a file. The finally disposes the
                        // bitmap and frees the buffer; freeing IntPtr.Zero does nothing.
                        return;
                    }
                    catch (Exception)
                    {

                        return;
                    }
                    finally
                    {
                        if (b != null)
                        {
                            b.Dispose();
                        }
                        Marshal.FreeCoTaskMem(currentImagePtr);
                    }
                }
                
                // The buffer from the previous snapshot is freed before a new one is taken. The
                // new buffer stays in m_ip2 until the next call. It is read as VIDEOHEIGHTCAPTURE
                // rows of 24-bit pixels, each row 3 × VIDEOWIDTHCAPTURE bytes, so 640 wide gives
                // 1920 bytes per row.
                Cursor.Current = Cursors.WaitCursor;
                if (m_ip2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(m_ip2); 
                    m_ip2 = IntPtr.Zero;
                }
                m_ip2 = CapturePinClick();
                if (m_ip2 != IntPtr.Zero)
                {
                    Bitmap b = null;
                        {
                            b = new Bitmap(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, (3 * VIDEOWIDTHCAPTURE), PixelFormat.Format24bppRgb, m_ip2);
                            b.RotateFlip(RotateFlipType.Rotate180FlipX);
                            ImageCodecInfo jgpEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                            EncoderParameters myEncoderParameters = new EncoderParameters { Param = new[] { new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) } };
                            b.Save(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", fileName + extension), jgpEncoder, myEncoderParameters);
                        }
                }
                Cursor.Current = Cursors.Default;
            }
            else
            {
                // The VMR9 route has no fallback: with no windowless control, nothing is saved.
                if (windowlessCtrlVmr9 != null)
                {
                    //phase 1 - extract current image from vmr
                    IntPtr currentImagePtr = IntPtr.Zero;
                    Bitmap b = null;
                    try
                    {
                        DsError.ThrowExceptionForHR(windowlessCtrlVmr9.GetCurrentImage(out currentImagePtr));
                        if (currentImagePtr != IntPtr.Zero)
                        {
                            BitmapInfoHeader header = new BitmapInfoHeader();
                            Marshal.PtrToStructure(currentImagePtr, header);
                            b = new Bitmap(header.Width, header.Height, (((header.BitCount / 8) * header.Width)), PixelFormat.Format32bppArgb, new IntPtr(currentImagePtr.ToInt64() + 40));
                            b.RotateFlip(RotateFlipType.Rotate180FlipX);
                            ImageCodecInfo jgpEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                            EncoderParameters currentImageJpegFormat = new EncoderParameters{ Param = new[] { new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L)} }; 
                            b.Save(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", fileName + extension), jgpEncoder, currentImageJpegFormat);

                        }
                        return;
                    }
                    catch (Exception)
                    {

                        return;
                    }
                    finally
                    {
                        if (b != null)
                        {
                            b.Dispose();
                        }
                        Marshal.FreeCoTaskMem(currentImagePtr);
                    }
                }
            }

        }

        /// <summary>
        /// Toggles between pause and run. GetState with timeout 0 returns at once. Both tests read
        /// the same snapshot, so a paused graph is run and not paused again in the same click. A
        /// stopped graph, or one still changing state, is left as it is.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            IMediaControl mc = this.graphBuilder as IMediaControl;
            FilterState Pstate;
            mc.GetState(0, out Pstate);
            if (Pstate == FilterState.Paused) { mc.Run(); }
            if (Pstate == FilterState.Running) { mc.Pause(); } 
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // The button's back colour holds the on or off state. Control switches to ControlDark
            // and calls the three enabling methods; ControlDark switches back and calls the three
            // stopping methods. Any other colour does nothing.
            if (this.button3.BackColor == SystemColors.Control)
            {
                this.button3.BackColor = SystemColors.ControlDark;
                iPhoneListener();
                enableSnowy();
                enableAirnef();
            }
            else if (this.button3.BackColor == SystemColors.ControlDark)
            {
                this.button3.BackColor = SystemColors.Control;
                iPhoneStopListener();
                disableSnowy();
                disableAirnef();
            }
        }

        /// <summary>
        /// Resets the hint flags and counters, closes the running graph, and builds a graph holding
        /// only the capture filter. The capture pin's property page then opens with no stream
        /// active, and ChangeGraph runs after the page returns.
        /// </summary>
        private void ShowCapturePinProps()
        {
            //hints
            m_WantOne = false;
            m_WantOne2 = false;
            panel1.Visible = true;
            textBox1.Text = "0";
            ButtonPressed = 0;

            //there is no point to keep objects with an active stream opened.
            this.CloseInterfaces();

            this.graphBuilder = (IGraphBuilder)new FilterGraph();
            DsError.ThrowExceptionForHR(((ICaptureGraphBuilder2)new CaptureGraphBuilder2()).SetFiltergraph(this.graphBuilder));


            String strDeviceName = comboBox1.SelectedItem.ToString();
            this.capFilter = CreateFilter(FilterCategory.VideoInputDevice, strDeviceName);
            DsError.ThrowExceptionForHR(this.graphBuilder.AddFilter(this.capFilter, strDeviceName));

            this.pCaptureOut = DsFindPin.ByCategory(this.capFilter, PinCategory.Capture, 0);

            DisplayPinPropertyPage(this, this.pCaptureOut);

            ChangeGraph();
        }

        /// <summary>
        /// Sets up four input streams and windowless rendering into panel1. With the aspect mode
        /// set to None, the video is stretched to the panel. The handlers are hooked up and the
        /// first ResizeMove call sets the initial video position.
        /// </summary>
        private void ConfigureVMR9InWindowlessMode()
        {
            IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)this.pRenderer;
            filterConfig.SetNumberOfStreams(4);
            filterConfig.SetRenderingMode(VMR9Mode.Windowless);
            this.windowlessCtrlVmr9 = (IVMRWindowlessControl9)this.pRenderer;
            windowlessCtrlVmr9.SetVideoClippingWindow(this.panel1.Handle);
            windowlessCtrlVmr9.SetAspectRatioMode(VMR9AspectRatioMode.None);
            // Add event handlers 
            AddHandlers();
            // Set Repaint the video for the first time
            Form1_ResizeMove(null, null);
        }

        /// <summary>
        /// The same setup for VMR7. The pRenderer cast only works when it holds a filter exposing
        /// the VMR7 configuration interfaces.
        /// </summary>
        private void ConfigureVMR7InWindowlessMode()
        {
            IVMRFilterConfig filterConfig = (IVMRFilterConfig)this.pRenderer;
            filterConfig.SetNumberOfStreams(4);
            filterConfig.SetRenderingMode(VMRMode.Windowless);
            this.windowlessCtrlVmr7 = (IVMRWindowlessControl)this.pRenderer;
            windowlessCtrlVmr7.SetVideoClippingWindow(this.panel1.Handle);
            windowlessCtrlVmr7.SetAspectRatioMode(VMRAspectRatioMode.None);
            AddHandlers();
            Form1_ResizeMove(null, null);
        }


        /// <summary>
        /// Each call adds one more subscription of each handler, and each RemoveHandlers call
        /// removes one. DisplaySettingsChanged is a static event, so it keeps the form referenced
        /// until it is removed.
        /// </summary>
        private void AddHandlers()
        {
            this.Paint += new PaintEventHandler(this.Form1_Paint);
            this.Resize += new EventHandler(this.Form1_ResizeMove);
            this.Move += new EventHandler(this.Form1_ResizeMove);
            SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);
        }

        private void RemoveHandlers()
        {
            this.Paint -= new PaintEventHandler(this.Form1_Paint);
            this.Resize -= new EventHandler(this.Form1_ResizeMove);
            this.Move -= new EventHandler(this.Form1_ResizeMove);
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// Keeps the video filling panel1's client area. The aspect-ratio step matches the
        /// formatted VIDEOWIDTHCAPTURE/VIDEOHEIGHTCAPTURE quotient against fixed strings: 1280×1024
        /// gives 1.25 and sets 5:4, and 720×480 gives 1.5 and sets 3:2. A ratio that matches none
        /// of them leaves widthRatio and heightRatio as they were. The positioning below does not
        /// read them.
        /// </summary>
        void Form1_ResizeMove(object sender, System.EventArgs e)
        {
            //begin of 16:9; 4:3; etc. aspect ratio detection support
            int VWidth = VIDEOWIDTHCAPTURE;
            int VHeight = VIDEOHEIGHTCAPTURE;
            float realRatio = (float)VWidth / VHeight;
            string realRatioText = realRatio.ToString(CultureInfo.InvariantCulture);

            if (realRatioText == "1.333333")
            {
                widthRatio = 4;
                heightRatio = 3;
            }
            if (realRatioText == "1.25")
            {
                widthRatio = 5;
                heightRatio = 4;
            }
            if (realRatioText == "1.777778")
            {
                widthRatio = 16;
                heightRatio = 9;
            }
            if (realRatioText == "1.566667")
            {
                widthRatio = 3;
                heightRatio = 2;
            }
            if (realRatioText == "1.5")
            {
                widthRatio = 3;
                heightRatio = 2;
            }

            //end of detection stuff

            if (!Properties.Settings.Default.EnableVMR9)
            {
                // The VMR7 windowless control is preferred; the plain video window is resized only
                // when there is no such control.
                if (this.windowlessCtrlVmr7 != null)
                {
                    windowlessCtrlVmr7.SetVideoPosition(null, DsRect.FromRectangle(this.panel1.ClientRectangle));
                }
                else if (this.videoWindow != null)
                {
                    videoWindow.SetWindowPosition(0, 0, this.panel1.ClientRectangle.Width, this.panel1.ClientRectangle.Height);
                }
            }
            else 
            {
                if (this.windowlessCtrlVmr9 != null)
                {
                    windowlessCtrlVmr9.SetVideoPosition(null, DsRect.FromRectangle(this.panel1.ClientRectangle));
                }
            }
        }
        /// <summary>
        /// Repaints the windowless video only while the graph runs, using the form's paint DC with
        /// panel1 as the target window. The HDC must be released before the Graphics object is used
        /// again.
        /// </summary>
        void Form1_Paint(object sender, PaintEventArgs e)
        {
            FilterState state;
            (this.graphBuilder as IMediaControl).GetState(0, out state);
            if (state == FilterState.Running)
            {
                if (!Properties.Settings.Default.EnableVMR9)
                {
                    if (this.windowlessCtrlVmr7 != null)
                    {
                        IntPtr hdc = e.Graphics.GetHdc();
                        this.windowlessCtrlVmr7.RepaintVideo(this.panel1.Handle, hdc);
                        e.Graphics.ReleaseHdc(hdc);
                    }
                }
                else 
                {
                    if (this.windowlessCtrlVmr9 != null)
                    {
                        IntPtr hdc = e.Graphics.GetHdc();
                        this.windowlessCtrlVmr9.RepaintVideo(this.panel1.Handle, hdc);
                        e.Graphics.ReleaseHdc(hdc);
                    }
                }
            }
        }
    }
}
