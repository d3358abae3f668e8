using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;

namespace FastSnapshot
{
    public partial class Form1 : Form, ISampleGrabberCB, ISampleGrabber2CB
    {

        /// <summary>
        /// Builds and runs the DirectShow graph for the camera selected in comboBox1. A nonzero
        /// iWidth+iHeight+iBPP asks for a capture format; all zero keeps the device default. The
        /// graph routes one branch to the preview renderer and a second one to the "Ds.NET Grabber"
        /// that feeds snapshots. The Still-pin path may end early by rebuilding through
        /// ChangeGraph.
        /// </summary>
        private void SetupGraph(int iWidth, int iHeight, short iBPP, Control hControl)
        {
            // The finally below releases the grabbers and the shared pins even when a DsError call
            // throws partway through, so a failed build does not keep those COM references alive.
            try
            {
                graphBuilder = (IGraphBuilder)new FilterGraph();
                object o;
                // The capture graph builder is only used for SetFiltergraph and the crossbar
                // FindInterface; every connection after that is made by hand on graphBuilder.
                // Get the CaptureGraphBuilder2
                ICaptureGraphBuilder2 capGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                // The capture graph builder must be bound to this graph before FindInterface can
                // search it.
                DsError.ThrowExceptionForHR(capGraph.SetFiltergraph(graphBuilder));

                // Use the system device enumerator and class enumerator to find
                // a video capture/preview device, such as a desktop USB video camera.
                m_rot = new DsROTEntry((IFilterGraph)graphBuilder);
                // This is replaced by a direct cast further down when the plain renderer is used,
                // so the value set here only matters if that block is skipped.
                videoWindow = graphBuilder as IVideoWindow;

                // Get the selected video capture device and add it to the graph (named after the device itself)
                string dname = comboBox1.SelectedItem.ToString();
                // The filter is added under the device's own display name, which is what makes it
                // recognisable in the graph registered with the ROT.
                capFilter = CreateFilter(FilterCategory.VideoInputDevice, dname);
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(capFilter, dname));

                // If using Provide Still then the video source will be acquired from the Still pin on the video capture device
                // else, if no Still Pin is found the setting is disabled and the graph is rebuilt
                IPin sourcePin = null;
                // The Still-pin setting is checked before anything else is wired, because a
                // missing Still pin causes the whole build to be dropped and restarted.
                if (FastSnapshot.Properties.Settings.Default.EnableStillPin)
                {
                    // Still pins take the still-size constants, not iWidth and iHeight, so the
                    // caller's width and height only affect the Capture-pin branch below.
                    sourcePin = DsFindPin.ByCategory(capFilter, PinCategory.Still, 0);
                    if (sourcePin != null)
                    {
                        // If width, height or bitsperpixel is not zero, then set the capture format
                        if (iHeight + iWidth + iBPP > 0)
                        {
                            // try to set the width, height and bits-per-pixel of video
                            SetConfigParms(sourcePin, VIDEOWIDTHSTILL, VIDEOHEIGHTSTILL, iBPP);
                        }
                    }
                    // Without a Still pin the setting is switched off everywhere it is stored:
                    // user settings, the checkbox and the ini file. The graph is then rebuilt
                    // without it. The early return skips everything below, so this half-built
                    // graph is not started here.
                    if (sourcePin == null)
                    {
                        // Disable Still Pin Setting
                        FastSnapshot.Properties.Settings.Default.EnableStillPin = false;
                        FastSnapshot.Properties.Settings.Default.Save();
                        checkBox1.Checked = false;
                        // The ini file lives under the Program Files (x86) folder, so writing it
                        // may fail silently if the process has no write access there.
                        WritePrivateProfileString("FastSnapshot", "StillPin", "Disabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        ChangeGraph();
                        return;
                    }
                }

                // In this branch there is no Still pin, so frames for both preview and snapshot
                // come from a SmartTee on the Capture pin. m_VidControl stays null, and later code
                // uses that to choose this wiring.
                if (sourcePin == null)
                {
                    pRaw = null;
                    pSmart = null;

                    // VfW capture devices may not support a preview pin.  For those devices
                    // we need the following code to draw the preview ourselves...
                    m_VidControl = null;
                    // The result in o is not used. The call only lets the builder look for a
                    // crossbar upstream of the capture pin.
                    capGraph.FindInterface(PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMCrossbar).GUID, out o);

                    // Bt8x8 hack - select NTSC mode.
                    IAMAnalogVideoDecoder iAVD = capFilter as IAMAnalogVideoDecoder;
                    // Only decoders that expose IAMAnalogVideoDecoder are forced to NTSC_M. USB
                    // cameras without that interface are left untouched.
                    if (iAVD != null)
                    {
                        iAVD.put_TVFormat(AnalogVideoStandard.NTSC_M);
                    }

                    // The SmartTee splits the single Capture pin into "Capture" and "Preview"
                    // outputs. Later code picks those two pins by name.
                    IBaseFilter video = (IBaseFilter)new SmartTee();
                    try
                    {
                        pRaw = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                        // If the pin is found neither by category nor by name, pRaw stays null and
                        // the connects below fail without an exception, because their HRESULTs are
                        // not checked.
                        if (pRaw == null)
                        {
                            // Seems Vfw devices do not expose PinCategory_Capture correctly.
                            // So find the pin by its name instead
                            pRaw = DsFindPin.ByName(capFilter, "Capture");
                        }

                        // If width, height or bitsperpixel is not zero, then set the capture format
                        if (iHeight + iWidth + iBPP > 0)
                        {
                            // try to set the width, height and bits-per-pixel of video
                            SetConfigParms(pRaw, iWidth, iHeight, iBPP);
                        }

                        // The SmartTee has to be in the graph before its input pin can be looked
                        // up and connected.
                        DsError.ThrowExceptionForHR(graphBuilder.AddFilter(video, "SmartTee"));

                        pSmart = DsFindPin.ByDirection(video, PinDirection.Input, 0);

                        // A null media type lets ConnectDirect negotiate any type that both pins
                        // accept.
                        pmt = null;

                        // Grabber pins for DEXIS's per frame raw image grabbing on real-time capture
                        IBaseFilter baseGrabFlt2_fake = null;
                        // This grabber is created for every device but only added to the graph for
                        // the DEXIS CariVu. The outer finally releases it in all cases.
                        sampGrabberFake = (new SampleGrabber() as ISampleGrabber);
                        IBaseFilter baseGrabFltFake = sampGrabberFake as IBaseFilter;

                        // Device handling depends on the exact display-name string. A camera that
                        // reports a slightly different name falls through to the generic path.
                        if (dname == "DEXIS CariVu")
                        {
                            // Add sample grabber and YUV Transform for DEXIS CariVu
                            graphBuilder.AddFilter(baseGrabFltFake, "Ds.NET Grabber Fake");

                            // Find SampleGrabber pins
                            pSampleFakeIn = DsFindPin.ByDirection(baseGrabFltFake, PinDirection.Input, 0);
                            // For the CariVu the chain is raw pin, then YUV Transform, then the
                            // grabber, then the SmartTee. This chain is connected here, and then
                            // the generic Connect below is also tried on the already-used pRaw.
                            pSampleFakeOut = DsFindPin.ByDirection(baseGrabFltFake, PinDirection.Output, 0);

                            // Add YUV Transform
                            baseGrabFlt2_fake = (IBaseFilter)System.Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                            // The YUV Transform is created by CLSID through COM activation. If
                            // that class is not registered, CreateInstance throws and the whole
                            // setup aborts.
                            graphBuilder.AddFilter(baseGrabFlt2_fake, "YUV Transform");

                            // Find YUV Transform pins
                            pYUVTransformIn = DsFindPin.ByDirection(baseGrabFlt2_fake, PinDirection.Input, 0);
                            // ConnectDirect does not insert any intermediate filters, so every hop
                            // in this chain must already agree on a media type.
                            pYUVTransformOut = DsFindPin.ByDirection(baseGrabFlt2_fake, PinDirection.Output, 0);

                            // raw source to YUV Transform
                            graphBuilder.ConnectDirect(pRaw, pYUVTransformIn, pmt);

                            // YUV Transform to sample grabber
                            graphBuilder.ConnectDirect(pYUVTransformOut, pSampleFakeIn, pmt);

                            // sample grabber output to SmartTee
                            graphBuilder.ConnectDirect(pSampleFakeOut, pSmart, pmt);
                        }

                        // This if/else is separate from the CariVu block above. For a CariVu the
                        // else branch also runs and attempts a direct Connect from pRaw to the
                        // SmartTee.
                        if (dname == "DIAGNOcam 2170")
                        {
                            // Create a Colour Space Converter for DIAGNOCAM
                            pColorSpaceConverterDIAGNOCAM = (IBaseFilter)new Colour();

                            // Add the Colour Space Convertor Filter to the Graph
                            int hrColorSpConv = graphBuilder.AddFilter(pColorSpaceConverterDIAGNOCAM, "Color Space Converter");

                            // Get the input and output pins of Colour Space Convertor
                            pColorSpaceConverterDIAGNOCAMIn = DsFindPin.ByDirection(pColorSpaceConverterDIAGNOCAM, PinDirection.Input, 0);
                            // A Colour Space Converter sits between the raw pin and the SmartTee
                            // so that this camera's output type can reach the tee.
                            pColorSpaceConverterDIAGNOCAMOut = DsFindPin.ByDirection(pColorSpaceConverterDIAGNOCAM, PinDirection.Output, 0);

                            // Connect source with Colour Space Convertor input and output to smart tee
                            graphBuilder.ConnectDirect(pRaw, pColorSpaceConverterDIAGNOCAMIn, pmt);
                            // hrColorSpConv is never checked, so a failed AddFilter only shows up
                            // as failed connects.
                            graphBuilder.ConnectDirect(pColorSpaceConverterDIAGNOCAMOut, pSmart, pmt);
                        }
                        else
                        {
                            // raw source to SmartTee
                            graphBuilder.Connect(pRaw, pSmart);
                        }

                        // Find the capture output and assign the preview out as the smart tee
                        sourcePin = DsFindPin.ByName(video, "Capture");
                        // pCaptureOut here is the tee's Preview pin, not the device pin. Later
                        // code treats it as the renderer source.
                        pCaptureOut = DsFindPin.ByName(video, "Preview");
                    }
                    finally
                    {
                        // Only the local references are dropped here. Connections already made in
                        // the graph keep the filters and pins alive.
                        if (pRaw != null)
                        {
                            // Release the output pin if it exists
                            Marshal.ReleaseComObject(pRaw);
                        }
                        // pRaw and pSmart are never the same object, so SmartTee's input pin
                        // reference is always released at this point.
                        if (pRaw != pSmart)
                        {
                            // Release SmartTee's input pin
                            Marshal.ReleaseComObject(pSmart);
                        }
                        // Release the SmartTee filter reference; the graph still holds it.
                        // sourcePin and pCaptureOut were taken from it, so they stay valid through
                        // their own references.
                        if (pRaw != video)
                        {
                            // Release the SmartTee filter
                            Marshal.ReleaseComObject(video);
                        }
                    }
                }
                else
                {
                    // Find the IAMVideoControl interface on the device
                    m_VidControl = capFilter as IAMVideoControl;
                    // The trigger goes to this graph's still pin (ChangeGraph's probe released its own).
                    m_pinStill = sourcePin;

                    // Video Capture Pin, will be used to attach renderer instead of raw
                    pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    // In the Still-pin branch the Capture pin feeds preview only and is set to the
                    // capture-size constants, while the Still pin carries full-resolution
                    // snapshots.
                    if (iHeight + iWidth + iBPP > 0)
                    {
                        // try to set the width, height and bits-per-pixel of video
                        SetConfigParms(pCaptureOut, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, iBPP);
                    }
                }

                // Setup SampleGrabber to grab video frames from the camera (image from Still or Capture pin)
                sampGrabber = (ISampleGrabber)new SampleGrabber();
                // Snapshot grabber. Its input is fed from the Still pin, or from the tee's Capture
                // output, through the second pair of decompressors.
                IBaseFilter baseGrabFlt = sampGrabber as IBaseFilter;
                // The grabber has to be configured before it is connected, because its accepted
                // media type decides which decompressor can link to it.
                ConfigureSampleGrabber(sampGrabber);

                // Setup SampleGrabber2 to grab video frames on the streaming capture pin for updating the preview window
                sampGrabber2 = (ISampleGrabber2)new SampleGrabber2();
                // Preview grabber. It is only added to the graph when the plain VideoRenderer is
                // used. With VMR9 it is configured and then released without being used.
                IBaseFilter baseGrabFlt2 = sampGrabber2 as IBaseFilter;
                ConfigureSampleGrabber2(sampGrabber2);

                // Get SampleGrabber input pin to acquire image data from the graph
                pSampleIn = DsFindPin.ByDirection(baseGrabFlt, PinDirection.Input, 0);

                // Add AVI and MJPEG decompressors (many cameras and thereby drivers require them to be present)
                IBaseFilter aviDec;
                // Two of each decompressor are needed, one pair for the preview branch and one for
                // the snapshot branch, because each filter instance accepts a single input
                // connection.
                IBaseFilter aviDec2;
                IBaseFilter mjpedDec;
                IBaseFilter mjpedDec2;
                aviDec = (IBaseFilter)new AVIDec();
                aviDec2 = (IBaseFilter)new AVIDec();
                mjpedDec = (IBaseFilter)new MjpegDec();
                mjpedDec2 = (IBaseFilter)new MjpegDec();
                // The colour space converter joins the preview path to the renderer or preview
                // grabber whatever decompressor precedes it.
                pColorSpaceConverter = (IBaseFilter)new Colour();

                // If DEXIS CariVu, create YUVTransform, otherwise aviDec and mjpedDec.
                IBaseFilter baseGrabFlt3 = null;
                IBaseFilter baseGrabFlt4 = null;

                // The CariVu uses two YUV Transforms instead of the AVI and MJPEG decompressors.
                // The decompressors created above are then never added to the graph.
                if (dname == "DEXIS CariVu")
                {
                    baseGrabFlt3 = (IBaseFilter)System.Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                    baseGrabFlt4 = (IBaseFilter)System.Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
                    graphBuilder.AddFilter(baseGrabFlt3, "YUV Transform2");
                    graphBuilder.AddFilter(baseGrabFlt4, "YUV Transform3");
                }
                else
                {
                    // Every decompressor is offered to both sources on purpose. Only those that
                    // accept the source format connect. Failed ConnectDirect calls are ignored, so
                    // a camera that is MJPEG-only or uncompressed still ends up with one working
                    // path.
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(aviDec, "AVI Decompressor"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(aviDec2, "AVI Decompressor2"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(mjpedDec2, "MJPEG Decompressor for Sample Grabber"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(mjpedDec, "MJPEG Decompressor"));
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pColorSpaceConverter, "Color Space Converter"));
                }

                // For DEXIS CariVu
                if (dname == "DEXIS CariVu")
                {
                    //If DEXIS CariVu, add YUV Transforms
                    pYUVTransform2In = DsFindPin.ByDirection(baseGrabFlt3, PinDirection.Input, 0);
                    pYUVTransform2Out = DsFindPin.ByDirection(baseGrabFlt3, PinDirection.Output, 0);
                    pYUVTransform3In = DsFindPin.ByDirection(baseGrabFlt4, PinDirection.Input, 0);
                    pYUVTransform3Out = DsFindPin.ByDirection(baseGrabFlt4, PinDirection.Output, 0);
                }
                else
                { 
                    // These pins must exist before the VMR and grabbers are wired. For the CariVu
                    // they remain as they were from any earlier build.
                    pRenderAVIIn = DsFindPin.ByDirection(aviDec, PinDirection.Input, 0);
                    pRenderAVIOut = DsFindPin.ByDirection(aviDec, PinDirection.Output, 0);
                    pRenderAVI2In = DsFindPin.ByDirection(aviDec2, PinDirection.Input, 0);
                    pRenderAVI2Out = DsFindPin.ByDirection(aviDec2, PinDirection.Output, 0);
                    pRenderMJPEGIn = DsFindPin.ByDirection(mjpedDec, PinDirection.Input, 0);
                    pRenderMJPEGOut = DsFindPin.ByDirection(mjpedDec, PinDirection.Output, 0);
                    pRenderMJPEG2In = DsFindPin.ByDirection(mjpedDec2, PinDirection.Input, 0);
                    pRenderMJPEG2Out = DsFindPin.ByDirection(mjpedDec2, PinDirection.Output, 0);
                    pColorSpaceConverterIn = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Input, 0);
                    pColorSpaceConverterOut = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Output, 0);
                }
            
                // Add Video Renderer
                if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
                {
                    // With VMR9 off the old VideoRenderer is used, which is driven through
                    // IVideoWindow below rather than through windowless control.
                    pRenderer = (IBaseFilter)new VideoRenderer();
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer OLD"));
                }
                if (FastSnapshot.Properties.Settings.Default.EnableVMR9)
                {
                    pRenderer = (IBaseFilter)new VideoMixingRenderer9();
                    // Windowless mode must be set before AddFilter. Once the renderer is in the
                    // graph, its rendering mode can no longer be changed.
                    ConfigureVMR9InWindowlessMode();
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer 9"));
                }

                pRenderIn = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 0);
                // The second input pin exists only when the VMR has more than one stream. It can
                // be null for the old renderer.
                pRenderIn2 = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 1);

                // Add Sample Grabber to Graph
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(baseGrabFlt, "Ds.NET Grabber"));

                // Add Sample Grabber 2 to Graph only when EnableVMR9 is false (using Video Renderer)
                if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
                {
                    // Grabber2 sits between the converter and the old renderer, so the preview
                    // frames pass through it.
                    DsError.ThrowExceptionForHR(graphBuilder.AddFilter(baseGrabFlt2, "Ds.NET Grabber2"));

                    // Find SampleGrabber2 pins
                    pSample2In = DsFindPin.ByDirection(baseGrabFlt2, PinDirection.Input, 0);
                    pSample2Out = DsFindPin.ByDirection(baseGrabFlt2, PinDirection.Output, 0);
                }

                // A null m_VidControl means the Smart Tee branch above was used. In that case
                // pCaptureOut is the tee's Preview pin and sourcePin is its Capture pin.
                if (m_VidControl == null)
                {
                    // Connect the Still output pin to the AVI/JPEG decompressor and sample grabber and renderer
                    // DEXIS CariVu require both YUV Transforms since its rendering uses one cycle and raw image buffer uses the other
                    if (dname == "DEXIS CariVu")
                    {
                        // pCaptureOut: Still, pRenderIn: VMR, pYUVTransformIn2: YUV Transform2, pYUVTransformIn3: YUV Transform3
                        graphBuilder.ConnectDirect(pCaptureOut, pYUVTransform2In, pmt);
                        // The first transform drives the renderer and the second feeds grabber2.
                        // pSample2In is only set when VMR9 is off.
                        graphBuilder.ConnectDirect(pYUVTransform2Out, pRenderIn, pmt);
                        graphBuilder.ConnectDirect(sourcePin, pYUVTransform3In, pmt);
                        graphBuilder.ConnectDirect(pYUVTransform3Out, pSample2In, pmt);
                    }
                    else
                    {
                        // Each of these three attempts gives the source a way to reach the
                        // converter: through MJPEG, through AVI, or directly. After one succeeds
                        // the source pin is taken, and the rest fail harmlessly.
                        graphBuilder.ConnectDirect(pCaptureOut, pRenderMJPEGIn, pmt);
                        graphBuilder.ConnectDirect(pCaptureOut, pRenderAVIIn, pmt);

                        graphBuilder.ConnectDirect(pCaptureOut, pColorSpaceConverterIn, pmt);
                        // The converter input accepts only one connection, so whichever
                        // decompressor connected first determines the preview format.
                        graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, pmt);                        
                        graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, pmt);

                        if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
                        {
                            // Converter output goes to grabber2 and then on to the old renderer.
                            graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, pmt);
                            graphBuilder.ConnectDirect(pSample2Out, pRenderIn, pmt);
                        }
                        else
                        {
                            // With VMR9 there is no grabber2, so the converter feeds the renderer
                            // directly.
                            graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, pmt);
                        }


                        // Connect MJPEG and AVI decompressor filters to take defaults set to the default for the device in Still Property Page size/resolution
                        graphBuilder.ConnectDirect(sourcePin, pRenderMJPEG2In, pmt);
                        // As with the preview path, only the decompressor that accepts the
                        // source's format connects to the snapshot grabber.
                        graphBuilder.ConnectDirect(sourcePin, pRenderAVI2In, pmt);
                        graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, pmt);
                        graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, pmt);
                    }
                }
                else
                {
                    // Go around the smart tee and connect the Video Capture Pin
                    AMMediaType amt = null;
                    // Setup a smart tee for the video capture device
                    IBaseFilter baseSmart = (IBaseFilter)new SmartTee();
                    // The Still-pin branch adds its own tee so the Capture pin can feed preview
                    // without a second connection to the device pin.
                    graphBuilder.AddFilter(baseSmart, "SmartTee");
                    pSmart = DsFindPin.ByDirection(baseSmart, PinDirection.Input, 0);
                    // Only the tee's Preview pin is used. The tee's Capture output is left
                    // unconnected.
                    pSmartOut = DsFindPin.ByName(baseSmart, "Preview");

                    // Connect capture source (to smart tee and preview)
                    graphBuilder.ConnectDirect(pCaptureOut, pSmart, amt);

                    // Connect smart tee's preview pin to the decompressors
                    graphBuilder.ConnectDirect(pSmartOut, pRenderMJPEGIn, amt);
                    // Same fallback as above: whichever decompressor accepts the format connects,
                    // and the other fails without an error.
                    graphBuilder.ConnectDirect(pSmartOut, pRenderAVIIn, amt);

                    graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, amt);
                    graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, amt);

                    if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
                    {
                        graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, amt);
                        graphBuilder.ConnectDirect(pSample2Out, pRenderIn, amt);
                    }
                    else
                    {
                        graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, amt);
                    }

                    // Connect the source pin to sample grabber for capturing full resolution image

                    graphBuilder.ConnectDirect(sourcePin, pRenderAVI2In, amt);
                    // The Still pin reaches the snapshot grabber through the second AVI or MJPEG
                    // decompressor. Both are tried so that either source format works.
                    graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, amt);

                    graphBuilder.ConnectDirect(sourcePin, pRenderMJPEG2In, amt);
                    graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, amt);
                }

                // Save sampleGrabber values for comparison
                SaveSizeInfo(sampGrabber);

                // IVideoWindow positioning and owner are only used with the plain renderer. VMR9
                // draws in windowless mode on panel1.
                if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
                {
                    // The stored sizes are used later as the reference when frame dimensions are
                    // compared.
                    SaveSizeInfo2(sampGrabber2);

                    // Display the graph in the dialog background
                    videoWindow = (IVideoWindow)graphBuilder;
                    // Casting the graph, not the renderer, lets the graph route these calls to the
                    // renderer.
                    basicVideo = (IBasicVideo)graphBuilder;

                    // Use the VideoWindow interface to position and size the playback window
                    videoWindow.put_Owner(hControl.Handle);
                    // Child and ClipSiblings keep the video window inside hControl and stop it
                    // drawing over sibling controls.
                    videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings);

                    // Make sure we process events (most importantly EcActivate, which is needed by IAMVideoControl)
                    DsError.ThrowExceptionForHR(videoWindow.put_MessageDrain(hControl.Handle));
                }

                // Start the graph
                IMediaControl mc = (graphBuilder as IMediaControl);
                // The result of Run is not checked, so a graph that fails to start shows no error
                // here.
                mc.Run();
                if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
                {
                    // The window is only sized after Run, once the renderer's video window exists.
                    AdjustVideoPosition();
                }
            }
            finally
            {
                // These releases run even after a successful build. The graph's own references
                // keep the filters and pins connected, so only the fields are cleared.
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

                // For the SmartTee branch this releases the Preview pin of the tee, which was
                // obtained by name.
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

        /// <summary>
        /// Saves the current frame as a JPEG at quality 100 in the per-user app-data folder. It
        /// does not use the chosen FolderPath. Existing files are never overwritten.
        /// </summary>
        public void snapImage()
        {
            // Check For Existing Files
            int i = 1;
            string prefix = "FastSnapshot";
            string extension = ".jpg";
            string fileName = prefix;
            // Names go FastSnapshot.jpg, then FastSnapshot1.jpg, FastSnapshot2.jpg and so on. Each
            // snapshot checks again from the start, so a gap left by a deleted file gets reused.
            while (System.IO.File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)))
            {
                fileName = prefix + i;
                i++;
            }
            // IVMRWindowlessControl interface - GetCurrentImage

            if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
            {
                // windowlessCtrlVmr7 is only set by ConfigureVMR7InWindowlessMode. Otherwise this
                // falls back to the grabber buffer.
                if (windowlessCtrlVmr7 != null)
                {
                    IntPtr currentImagePtr = IntPtr.Zero;
                    Bitmap filteredImage = null;
                    try
                    {
                        int hr = windowlessCtrlVmr7.GetCurrentImage(out currentImagePtr);
                        DsError.ThrowExceptionForHR(hr);

                        // GetCurrentImage returns a packed DIB allocated with CoTaskMem: a header
                        // followed by pixels. The finally frees it.
                        if (currentImagePtr != IntPtr.Zero)
                        {
                            // BitmapInfoHeader at the start of the returned buffer
                            BitmapInfoHeader structure = new BitmapInfoHeader();
                            // Only the header is read here. The pixel data stays in the unmanaged
                            // buffer that the Bitmap wraps.
                            Marshal.PtrToStructure(currentImagePtr, structure);

                            // Add generic 40 bytes to jump to actual Image data
                            filteredImage = new Bitmap(structure.Width, structure.Height, (structure.BitCount / 8) * structure.Width,PixelFormat.Format32bppArgb, new IntPtr(currentImagePtr.ToInt64() + 40));

                            //Flip it, get it registered
                            filteredImage.RotateFlip(RotateFlipType.Rotate180FlipX);

                            // Encode and save the screenshot
                            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                            // The Bitmap points straight into the COM buffer, so it must be saved
                            // and disposed before that buffer is freed in the finally.
                            EncoderParameters parameters = new EncoderParameters { Param = new[] { new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) } };
                            filteredImage.Save(Path.Combine(Application.LocalUserAppDataPath, fileName + extension), codec, parameters);
                        }
                    }

                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (filteredImage != null)
                        {
                            filteredImage.Dispose();
                        }
                        // FreeCoTaskMem accepts IntPtr.Zero, so this is fine when GetCurrentImage
                        // failed before allocating.
                        Marshal.FreeCoTaskMem(currentImagePtr);
                    }
                }
                else
                {

                    // Retrieve the image data from a capture pin
                    Cursor.Current = Cursors.WaitCursor;

                    // The previous grab buffer is freed before a new one is requested, so at most
                    // one buffer is held between snapshots.
                    if (m_ip2 != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(m_ip2);
                        m_ip2 = IntPtr.Zero;
                    }

                    // The buffer is kept in m_ip2 after the save, because the Bitmap below only
                    // wraps it and does not copy it.
                    m_ip2 = CapturePinClick();

                    // If not process still frames and grab the unfiltered video frame instead from a capture rendering pin
                    if (m_ip2 != IntPtr.Zero)
                    {
                        // Encode the captured image as a jpeg, saved filename cannot currently be set via a caller
                        // The stride assumes a 24-bit frame with no row padding, at 3 bytes per
                        // pixel. For example, 640 wide gives 1920 bytes per row, which is already
                        // a multiple of 4. A width whose byte stride is not a multiple of 4 is
                        // rejected by the Bitmap constructor.
                        Bitmap b = new Bitmap(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 3 * VIDEOWIDTHCAPTURE, PixelFormat.Format24bppRgb, m_ip2);

                        //RotateNoneFlipX, Default depends on the camera, if upside down from what you see in the preview then use one above

                        b.RotateFlip(RotateFlipType.Rotate180FlipX);

                        // First throws if no JPEG encoder is installed. This path has no catch
                        // around it.
                        ImageCodecInfo jgpEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                        EncoderParameters myEncoderParameters = new EncoderParameters { Param = new[] { new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) } };
                        b.Save(Path.Combine(Application.LocalUserAppDataPath, fileName + extension), jgpEncoder, myEncoderParameters);
                    }
                    Cursor.Current = Cursors.Default;
                }
            }

            if (FastSnapshot.Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr9 != null)
                {

                    IntPtr currentImagePtr = IntPtr.Zero;
                    Bitmap filteredImage = null;
                    try
                    {
                        // Same readback as the VMR7 case but through the VMR9 interface. A failure
                        // goes to the caller, as on the capture-pin path, and no file is written.
                        int hr = windowlessCtrlVmr9.GetCurrentImage(out currentImagePtr);
                        DsError.ThrowExceptionForHR(hr);

                        if (currentImagePtr != IntPtr.Zero)
                        {
                            // BitmapInfoHeader at the start of the returned buffer
                            BitmapInfoHeader structure = new BitmapInfoHeader();
                            Marshal.PtrToStructure(currentImagePtr, structure);

                            // Add generic 40 bytes to jump to actual Image data
                            filteredImage = new Bitmap(structure.Width, structure.Height, (structure.BitCount / 8) * structure.Width, PixelFormat.Format32bppArgb, new IntPtr(currentImagePtr.ToInt64() + 40));

                            //Flip it, get it registered
                            filteredImage.RotateFlip(RotateFlipType.Rotate180FlipX);

                            // Encode and save the screenshot
                            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                            EncoderParameters parameters = new EncoderParameters { Param = new[] { new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) } };
                            filteredImage.Save(Path.Combine(Application.LocalUserAppDataPath, fileName + extension), codec, parameters);
                        }
                    }

                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        if (filteredImage != null)
                        {
                            filteredImage.Dispose();
                        }
                        Marshal.FreeCoTaskMem(currentImagePtr);
                    }
                }
            }
        } 

        //start button
        private void button2_Click(object sender, EventArgs e)
        {
            // Pause/Resume Video Stream
            IMediaControl mc = graphBuilder as IMediaControl;
            // The state is read once and both ifs test that same value, so one click only toggles
            // once. A graph that is Stopped is left as it is.
            FilterState fs;
            mc.GetState(0, out fs);
            // A timeout of zero returns immediately. During a state transition fs may be neither
            // value, and the click then has no effect.
            if (fs == FilterState.Paused)
            {
                mc.Run();
            }
            if (fs == FilterState.Running)
            {
                mc.Pause();
            }
        }

        //select folder button
        private void button3_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            // The folder is only stored in settings. snapImage still saves to the app-data folder.
            if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string newFolderPath = folderDlg.SelectedPath;
                FastSnapshot.Properties.Settings.Default.FolderPath = newFolderPath;
                FastSnapshot.Properties.Settings.Default.Save();
            }
        }

            //live button (clicked)
        private void button4_Click(object sender, EventArgs e)
        {
            // The button's colour serves as the toggle state: Control means off and ControlDark
            // means live.
            if (button4.BackColor == System.Drawing.SystemColors.Control)
            {
                button4.BackColor = System.Drawing.SystemColors.ControlDark;

                iPhoneListener();

                // The Canon listener runs on its own thread so that discovery does not block the
                // UI.
                ccapi = new Thread(new ThreadStart(CanonCCAPI_Start));
                ccapi.Start();

                enableSnowy();
                enableAirnef();
            }
            else if (button4.BackColor == System.Drawing.SystemColors.ControlDark)
            {
                button4.BackColor = System.Drawing.SystemColors.Control;

                iPhoneStopListener();

                // For Canon EOS Cameras
                ccapi.Abort();
                wifi.AbortDiscovery();
                digest = null;
                if (isProcessRunning)
                {
                    isProcessRunning = false;
                }

                disableSnowy();
                disableAirnef();
                
            }
        }

        /// <summary>
        /// Opens the capture pin property page on a temporary graph, then rebuilds the live graph.
        /// The existing graph is closed first because the device can only be opened by one graph at
        /// a time.
        /// </summary>
        private void ShowCapturePinProps()
        {
            // Pending grab requests are cleared so that no callback fires while the graph is torn
            // down.
            m_WantOne = false;
            m_WantOne2 = false;
            panel1.Visible = true;
            textBox1.Text = "0";
            ButtonPressed = 0;
            // The current graph has to be released before the device filter is created again for
            // the property page.
            CloseInterfaces();

            // Get the graphbuilder object
            graphBuilder = (IGraphBuilder)new FilterGraph();
            ICaptureGraphBuilder2 capGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            DsError.ThrowExceptionForHR(capGraph.SetFiltergraph(graphBuilder));

            // Use the system device enumerator and class enumerator to find
            // a video capture/preview device, such as a desktop USB video camera.
            string dname = comboBox1.SelectedItem.ToString();
            capFilter = CreateFilter(FilterCategory.VideoInputDevice, dname);
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(capFilter, dname));

            // Find the capture pin of the device
            pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

            // Show the page.
            DisplayPinPropertyPage(this, pCaptureOut);

            // The property page is modal, so the rebuild only starts after the user closes it, and
            // the chosen format is then picked up.
            ChangeGraph();
        }

        /// <summary>
        /// Configuring the Video Mixing Renderer 9 instance in order to work on Windowless mode so displaying
        /// live video against the panel1.
        /// </summary>
        private void ConfigureVMR9InWindowlessMode()
        {
            // The mixer setup and rendering mode go through IVMRFilterConfig9 and must be set
            // before the filter joins the graph.
            IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)pRenderer;

            // Four streams load the mixer, and that also creates the extra input pins, such as
            // pRenderIn2.
            filterConfig.SetNumberOfStreams(4);

            // Windowless mode and VMR9
            filterConfig.SetRenderingMode(VMR9Mode.Windowless);
            windowlessCtrlVmr9 = (pRenderer as IVMRWindowlessControl9);

            // Set the window the VMR is drawing to, so it won't clean elsewhere
            windowlessCtrlVmr9.SetVideoClippingWindow(panel1.Handle);

            // Maintains the original aspect ratio.
            windowlessCtrlVmr9.SetAspectRatioMode(VMR9AspectRatioMode.LetterBox);

            // The handlers are added on every configure. Repeated rebuilds without RemoveHandlers
            // stack up duplicate subscriptions.
            AddHandlers();
            // Size the video once straight away, because no resize event may arrive before the
            // first frame.
            Form1_ResizeMove(null, null);
        }

        /// <summary>
        /// Configuring the Video Mixing Renderer 7 instance in order to work on Windowless mode so displaying
        /// live video against the panel1.
        /// </summary>
        private void ConfigureVMR7InWindowlessMode()
        {
            IVMRFilterConfig filterConfig = (IVMRFilterConfig)pRenderer;

            filterConfig.SetNumberOfStreams(4);

            // Windowless mode and VMR7
            filterConfig.SetRenderingMode(VMRMode.Windowless);
            windowlessCtrlVmr7 = (pRenderer as IVMRWindowlessControl);

            // Set the window the VMR is drawing to, so it won't clean elsewhere
            windowlessCtrlVmr7.SetVideoClippingWindow(panel1.Handle);

            // Maintains the original aspect ratio.
            windowlessCtrlVmr7.SetAspectRatioMode(VMRAspectRatioMode.LetterBox);
            // Same duplicate-subscription rule as for VMR9.
            AddHandlers();
            Form1_ResizeMove(null, null);
        }

        /// <summary>
        /// Adding the behaviour to the panel1 shink/enlarge.
        /// </summary>
        private void AddHandlers()
        {
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.Resize += new System.EventHandler(this.Form1_ResizeMove);
            this.Move += new System.EventHandler(this.Form1_ResizeMove);
            // DisplaySettingsChanged is a static event, so the form stays referenced until
            // RemoveHandlers runs.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// Removing the behaviour to the panel1 shink/enlarge.
        /// </summary>
        private void RemoveHandlers()
        {
            // Removal works with new delegates because delegates with the same target and method
            // compare equal.
            this.Paint -= new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.Resize -= new System.EventHandler(this.Form1_ResizeMove);
            this.Move -= new System.EventHandler(this.Form1_ResizeMove);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
        }


        /*VMR9AspectRatioMode can be
IVMRWindowlessControl9::VMR9ARMode_None; - Do not maintain the original aspect ratio of the video. Stretch the video to fit the whole clipping region.
IVMRWindowlessControl9::VMR9ARMode_LetterBox; - Maintain aspect ratio by letter boxing*/
        private void Form1_ResizeMove(object sender, EventArgs e)
        {
            int VideoWidth = VIDEOWIDTHCAPTURE;
            int VideoHeight = VIDEOHEIGHTCAPTURE;
            // The ratio is matched through its float string, which depends on the culture and on
            // float formatting. For example, 640/480 gives "1.333333", which maps to 4:3. In a
            // culture that uses a comma decimal separator nothing matches, and the previous ratios
            // are kept.
            float VideoRatio = ((float)VideoWidth) / ((float)VideoHeight);
            if (VideoRatio.ToString() == "1.333333") { widthRatio = 4d; heightRatio = 3d; }
            if (VideoRatio.ToString() == "1.25") { widthRatio = 5d; heightRatio = 4d; }
            if (VideoRatio.ToString() == "1.777778") { widthRatio = 16d; heightRatio = 9d; }
            // "1.566667" equals 470/300. It is grouped with 3:2 even though it is not exactly 1.5.
            if (VideoRatio.ToString() == "1.566667") { widthRatio = 3d; heightRatio = 2d; }
            if (VideoRatio.ToString() == "1.5") { widthRatio = 3d; heightRatio = 2d; }

            if (!FastSnapshot.Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    // The source rectangle is null, so the whole frame is used. The destination is
                    // the panel client area, and LetterBox keeps the aspect ratio.
                    windowlessCtrlVmr7.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
                }
                else if (videoWindow != null)
                {
                    // Using a IVideoWindow referenced object to resize a Video/Render Window to the whole panel
                    videoWindow.SetWindowPosition(0, 0, panel1.ClientRectangle.Width, panel1.ClientRectangle.Height);
                }
            }
            else
            {
                if (windowlessCtrlVmr9 != null)
                {
                    windowlessCtrlVmr9.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
                }
            }
        } // Form1_ResizeMove

    }
}
