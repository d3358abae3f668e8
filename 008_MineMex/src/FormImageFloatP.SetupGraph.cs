/*
 * Builds and runs a DirectShow capture graph for the device chosen in comboBox1, shows its video
 * in panel1 and saves snapshots as JPEG files. SetupGraph wires the capture filter either through
 * a smart tee (when no still pin is used) or through the device's own still pin. From there the
 * video passes to decoders, a colour converter, sample grabbers and either the old video renderer
 * or a windowless VMR9, and then the graph runs. graphBuilder, the pin fields, pRenderer and the
 * windowless controls are set here and later read by snapImage and the paint, resize and
 * display-change handlers. Each handler reads the EnableVMR9 setting again, so they all follow its
 * current value.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using DirectShowLib;
using System.Linq;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing.Imaging;
using OpenDentBusiness;
using System.Globalization;
using System.IO.Compression;
using Microsoft.Win32;

namespace MineMex
{
	public partial class FormImageFloatP : Syncfusion.WinForms.Controls.SfForm, ISampleGrabberCB, ISampleGrabber2CB
	{

		/// <summary>
		/// Builds the whole graph and starts it running. When iWidth + iHeight + iBPP is 0 (for
		/// example 0, 0, 0), every SetConfigParms call is skipped and each pin keeps the device's
		/// default format. Any positive sum applies the requested or fixed sizes. hControl is only
		/// used by ConfigVideoWindow, which runs only with the old renderer.
		/// </summary>
		private void SetupGraph(int iWidth, int iHeight, short iBPP, Control hControl)
		{
			try
			{
				// A new graph is created on every call and replaces the graphBuilder field, so all
				// filters below belong to this new graph.
				graphBuilder = (IGraphBuilder)new FilterGraph();

				IBaseFilter pRenderAVI = null;
				IBaseFilter pRenderAVI2 = null;
				IBaseFilter pRenderMJPEG = null;
				IBaseFilter pRenderMJPEG2 = null;

				object o;
				ICaptureGraphBuilder2 captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

				// The capture graph builder must be bound to the graph before FindInterface is
				// called on it below.
				DsError.ThrowExceptionForHR(captureGraphBuilder.SetFiltergraph(graphBuilder));

				// Registers the graph in the running object table so external graph tools can
				// inspect the running graph.
				m_rot = new DsROTEntry(graphBuilder);

				// With the old renderer, Form1_ResizeMove falls back to this interface when no
				// VMR7 windowless control is set.
				videoWindow = graphBuilder as IVideoWindow;

				// A device must be selected, because SelectedItem is dereferenced. Its text serves
				// both as the device name for CreateFilter and as the filter's name in the graph,
				// and is compared below to pick device-specific wiring.
				string comboBoxText = comboBox1.SelectedItem.ToString();

				capFilter = CreateFilter(FilterCategory.VideoInputDevice, comboBoxText);

				DsError.ThrowExceptionForHR(graphBuilder.AddFilter(capFilter, comboBoxText));

				IPin still = null;
				// With the still-pin option on, the device's still pin is used for snapshots and
				// is sized to the fixed still dimensions.
				if (Properties.Settings.Default.EnableStillPin)
				{
					still = DsFindPin.ByCategory(capFilter, PinCategory.Still, 0);
					if (still != null && iHeight + iWidth + iBPP > 0)
					{
						SetConfigParms(still, VIDEOWIDTHSTILL, VIDEOHEIGHTSTILL, iBPP);
					}

					// The device has no still pin, so the option is switched off in the saved
					// settings, the checkbox and the ini file, and ChangeGraph takes over. The
					// return still runs the finally block at the end.
					if (still == null)
					{
						Properties.Settings.Default.EnableStillPin = false;
						Properties.Settings.Default.Save();
						checkBox1.Checked = false;
						WritePrivateProfileString("FastSnapShot", "StillPin", "Disabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						ChangeGraph();
						return;
					}
				}


				//Builds the graph through a smart tee when no special still pin was found.
				if (still == null)
				{

					// Clears the pins from an earlier build. m_VidControl left null is what later
					// selects the smart-tee wiring under "Connect everything together".
					pRaw = null;
					pSmart = null;
					m_VidControl = null;

					// Searches the capture path of the capture filter for a crossbar interface.
					captureGraphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMCrossbar).GUID, out o);

					var ad = capFilter as IAMAnalogVideoDecoder;
					if (ad != null)
					{
						// Only analog decoder devices are affected; they are forced to the NTSC M
						// standard.
						ad.put_TVFormat(AnalogVideoStandard.NTSC_M);
					}

					// The smart tee splits one input into a "Capture" and a "Preview" output.
					// These become still and pCaptureOut further down, so the rest of the method
					// can treat the tee like a device with a still pin.
					IBaseFilter l_pTee = (IBaseFilter)new SmartTee();

					try
					{
						// Some devices expose no pin tagged with the capture category, so the pin
						// named "Capture" is tried as a fallback.
						pRaw = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
						if (pRaw == null)
						{
							pRaw = DsFindPin.ByName(capFilter, "Capture");
						}

						if (iHeight + iWidth + iBPP > 0)
						{
							SetConfigParms(pRaw, iWidth, iHeight, iBPP);
						}


						// Must be added to the graph before its pins are looked up and connected.
						DsError.ThrowExceptionForHR(graphBuilder.AddFilter(l_pTee, "SmartTee")); //inserting a smart tee filter in the middle of the graph to carry the capture pin image to the video pin

						pSmart = DsFindPin.ByDirection(l_pTee, PinDirection.Input, 0);

						// A null media type lets each ConnectDirect call negotiate the format
						// between the two pins.
						pmt = null;

						// Created for every device but added to the graph only for this camera;
						// the outer finally releases it in either case.
						sampGrabberFake = (ISampleGrabber)new SampleGrabber();
						IBaseFilter pBaseGrabFake = (IBaseFilter)sampGrabberFake;
						// For this camera the chain is raw capture pin → YUV transform → fake
						// grabber → smart tee input.
						if (comboBoxText == "DEXIS CariVu")
						{

							graphBuilder.AddFilter(pBaseGrabFake, "Ds.NET Grabber Fake");

							pSampleFakeIn = DsFindPin.ByDirection(pBaseGrabFake, PinDirection.Input, 0);
							pSampleFakeOut = DsFindPin.ByDirection(pBaseGrabFake, PinDirection.Output, 0);

							IBaseFilter pYUVTransform = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
							graphBuilder.AddFilter(pYUVTransform, "YUV Transform");
							pYUVTransformIn = DsFindPin.ByDirection(pYUVTransform, PinDirection.Input, 0);
							pYUVTransformOut = DsFindPin.ByDirection(pYUVTransform, PinDirection.Output, 0);

							graphBuilder.ConnectDirect(pRaw, pYUVTransformIn, pmt);
							graphBuilder.ConnectDirect(pYUVTransformOut, pSampleFakeIn, pmt);

							graphBuilder.ConnectDirect(pSampleFakeOut, pSmart, pmt);

						}


						// For this camera a colour space converter sits between the raw pin and
						// the tee. For every other device the else branch joins the raw pin
						// straight to the tee with Connect, which may insert intermediate filters.
						if (comboBoxText == "DIAGNOcam 2170")
						{
							pColorSpaceConverterDIAGNOCAM = (IBaseFilter)new Colour();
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

						//s// Go find the end of the chain.
						still = DsFindPin.ByName(l_pTee, "Capture");
						// The tee's Preview output feeds the display chain; its Capture output,
						// stored in still, feeds the snapshot grabber.
						pCaptureOut = DsFindPin.ByName(l_pTee, "Preview");

					}
					finally
					{
						// Only the local references are released. The graph keeps its own
						// references to the tee and to connected pins' filters, so the connections
						// stay in place.
						if (pRaw != null)
						{
							Marshal.ReleaseComObject(pRaw);
						}
						if (pRaw != pSmart)
						{
							Marshal.ReleaseComObject(pSmart);
						}
						if (pRaw != l_pTee)
						{
							Marshal.ReleaseComObject(l_pTee);
						}
					}
				}
				else
				{
					// Still-pin path: a non-null video control selects the second wiring block
					// below.
					m_VidControl = capFilter as IAMVideoControl;
					// The trigger goes to this graph's still pin (ChangeGraph's probe released its own).
					m_pinStill = still;

					//s// Go find the end of the chain.
					pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

					// In this path the capture pin is sized to the fixed capture dimensions rather
					// than to iWidth and iHeight.
					if (iHeight + iWidth + iBPP > 0)
					{
						SetConfigParms(pCaptureOut, VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, iBPP);
					}
				}

				// Each grabber is configured before it joins the graph. The first always receives
				// the still/snapshot stream; the second is added only with the old renderer.
				sampGrabber = (ISampleGrabber)new SampleGrabber();
				IBaseFilter pBaseGrab = (IBaseFilter)sampGrabber;
				ConfigureSampleGrabber(sampGrabber);

				sampGrabber2 = (ISampleGrabber2)new SampleGrabber2();
				IBaseFilter pBaseGrab2 = (IBaseFilter)sampGrabber2;
				ConfigureSampleGrabber2(sampGrabber2);

				pSampleIn = DsFindPin.ByDirection(pBaseGrab, PinDirection.Input, 0);


				// Two AVI and two MJPEG decoders are created: one of each for the preview stream
				// and one for the still stream. Only the decoder matching the pin's compressed
				// format will accept a connection.
				pRenderAVI = (IBaseFilter)new AVIDec();
				pRenderAVI2 = (IBaseFilter)new AVIDec();
				pRenderMJPEG = (IBaseFilter)new MjpegDec();
				pRenderMJPEG2 = (IBaseFilter)new MjpegDec();

				pColorSpaceConverter = (IBaseFilter)new Colour();
				IBaseFilter pt2 = null;
				IBaseFilter pt3 = null;

				// This camera gets two YUV transforms instead of the decoders and colour
				// converter, which are created but never added to its graph.
				if (comboBoxText == "DEXIS CariVu")
				{
					pt2 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
					pt3 = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_YUVTransform));
					graphBuilder.AddFilter(pt2, "YUV Transform2");
					graphBuilder.AddFilter(pt3, "YUV Transform3");
				}
				else
				{
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderAVI, "AVI Decompressor"));
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderAVI2, "AVI Decompressor2"));
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderMJPEG2, "MJPEG Decompressor for Sample Grabber"));
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderMJPEG, "MJPEG Decompressor"));
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pColorSpaceConverter, "Color Space Converter"));


				}




				if (comboBoxText == "DEXIS CariVu")
				{
					pYUVTransform2In = DsFindPin.ByDirection(pt2, PinDirection.Input, 0);
					pYUVTransform2Out = DsFindPin.ByDirection(pt2, PinDirection.Output, 0);
					pYUVTransform3In = DsFindPin.ByDirection(pt3, PinDirection.Input, 0);
					pYUVTransform3Out = DsFindPin.ByDirection(pt3, PinDirection.Output, 0);
				}
				else
				{
					pRenderAVIIn = DsFindPin.ByDirection(pRenderAVI, PinDirection.Input, 0);
					pRenderAVIOut = DsFindPin.ByDirection(pRenderAVI, PinDirection.Output, 0);
					pRenderAVI2In = DsFindPin.ByDirection(pRenderAVI2, PinDirection.Input, 0);
					pRenderAVI2Out = DsFindPin.ByDirection(pRenderAVI2, PinDirection.Output, 0);
					pRenderMJPEGIn = DsFindPin.ByDirection(pRenderMJPEG, PinDirection.Input, 0);
					pRenderMJPEGOut = DsFindPin.ByDirection(pRenderMJPEG, PinDirection.Output, 0);
					pRenderMJPEG2In = DsFindPin.ByDirection(pRenderMJPEG2, PinDirection.Input, 0);
					pRenderMJPEG2Out = DsFindPin.ByDirection(pRenderMJPEG2, PinDirection.Output, 0);
					pColorSpaceConverterIn = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Input, 0);
					pColorSpaceConverterOut = DsFindPin.ByDirection(pColorSpaceConverter, PinDirection.Output, 0);

				}


				// The EnableVMR9 setting picks the renderer here and again in every wiring and
				// display step below.
				if (Properties.Settings.Default.EnableVMR9 == false) //Uses old video renderer
				{
					///////// RENDERER FOR OLD
					pRenderer = (IBaseFilter)new VideoRenderer();
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer OLD"));
				}
				else//uses new VMR9 mode
				{
					////// FOR NEW VMR9
					pRenderer = (IBaseFilter)new VideoMixingRenderer9();
					// The VMR9 rendering mode and stream count are set before the filter joins the
					// graph and before any of its pins connect.
					ConfigureVMR9InWindowlessMode();

					///// RENDERER FOR NEW
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pRenderer, "Video Mixing Renderer 9"));
				}

				// pRenderIn2 is null when the renderer exposes only one input pin.
				pRenderIn = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 0);
				pRenderIn2 = DsFindPin.ByDirection(pRenderer, PinDirection.Input, 1);


				DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pBaseGrab, "Ds.NET Grabber"));


				/////SAMPLE GRABBER
				if (Properties.Settings.Default.EnableVMR9 == false) //old renderer has sample grabber 2 but vmr9 does not
				{
					// Grabber 2 sits between the colour converter and the renderer, so it sees
					// each displayed frame.
					DsError.ThrowExceptionForHR(graphBuilder.AddFilter(pBaseGrab2, "Ds.NET Grabber2"));
					pSample2In = DsFindPin.ByDirection(pBaseGrab2, PinDirection.Input, 0);
					pSample2Out = DsFindPin.ByDirection(pBaseGrab2, PinDirection.Output, 0);
				}


				// Connect everything together
				if (m_VidControl == null)
				{
					// This camera's preview goes through one YUV transform to the renderer, and
					// its still stream through another YUV transform into grabber 2. pSample2In is
					// only set when the old renderer is in use.
					if (comboBoxText == "DEXIS CariVu")
					{
						graphBuilder.ConnectDirect(pCaptureOut, pYUVTransform2In, pmt);
						graphBuilder.ConnectDirect(pYUVTransform2Out, pRenderIn, pmt);

						graphBuilder.ConnectDirect(still, pYUVTransform3In, pmt);
						graphBuilder.ConnectDirect(pYUVTransform3Out, pSample2In, pmt);
					}
					else
					{
						// The same output is offered to the MJPEG decoder, the AVI decoder and the
						// colour converter in turn. Once one accepts, the output pin is already
						// connected and later attempts fail. None of these HRESULTs are checked,
						// so the first format match decides the route.
						graphBuilder.ConnectDirect(pCaptureOut, pRenderMJPEGIn, pmt);
						graphBuilder.ConnectDirect(pCaptureOut, pRenderAVIIn, pmt);
						graphBuilder.ConnectDirect(pCaptureOut, pColorSpaceConverterIn, pmt);


						// Only the decoder that actually connected upstream can deliver to the
						// converter; the other attempt fails and is ignored.
						graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, pmt);
						graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, pmt);

						if (Properties.Settings.Default.EnableVMR9 == false) //old renderer gets the converted image via pSample2In
						{
							graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, pmt);
							graphBuilder.ConnectDirect(pSample2Out, pRenderIn, pmt);
						}
						else //vmr9 gets the converted image directly
						{
							graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, pmt);
						}

						// The still stream likewise tries the MJPEG decoder first, then the AVI
						// decoder. Whichever connected then feeds the snapshot grabber.
						graphBuilder.ConnectDirect(still, pRenderMJPEG2In, pmt);
						graphBuilder.ConnectDirect(still, pRenderAVI2In, pmt);
						graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, pmt);
						graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, pmt);
					}

				}
				else
				{
					// The device's capture pin goes through a new smart tee whose Preview output
					// drives the display chain. The still pin feeds the snapshot grabber through
					// the second decoder pair.
					AMMediaType pmtVC = null;

					IBaseFilter pStillRender = (IBaseFilter)new SmartTee();
					graphBuilder.AddFilter(pStillRender, "SmartTee");
					pSmart = DsFindPin.ByDirection(pStillRender, PinDirection.Input, 0);
					pSmartOut = DsFindPin.ByName(pStillRender, "Preview");
					graphBuilder.ConnectDirect(pCaptureOut, pSmart, pmtVC);
					graphBuilder.ConnectDirect(pSmartOut, pRenderMJPEGIn, pmtVC);
					graphBuilder.ConnectDirect(pSmartOut, pRenderAVIIn, pmtVC);
					graphBuilder.ConnectDirect(pRenderMJPEGOut, pColorSpaceConverterIn, pmtVC);
					graphBuilder.ConnectDirect(pRenderAVIOut, pColorSpaceConverterIn, pmtVC);
					if (Properties.Settings.Default.EnableVMR9 == false) //old renderer gets the converted image via pSample2In
					{
						graphBuilder.ConnectDirect(pColorSpaceConverterOut, pSample2In, pmtVC);
						graphBuilder.ConnectDirect(pSample2Out, pRenderIn, pmtVC);
					}
					else //vmr9 gets the converted image directly
					{
						graphBuilder.ConnectDirect(pColorSpaceConverterOut, pRenderIn, pmtVC);
					}

					graphBuilder.ConnectDirect(still, pRenderAVI2In, pmtVC);
					graphBuilder.ConnectDirect(pRenderAVI2Out, pSampleIn, pmtVC);
					graphBuilder.ConnectDirect(still, pRenderMJPEG2In, pmtVC);
					graphBuilder.ConnectDirect(pRenderMJPEG2Out, pSampleIn, pmtVC);
				}

				// Reads the negotiated format, so it must follow the connections. With the old
				// renderer, SaveSizeInfo2 then overwrites the same size fields with grabber 2's
				// format.
				SaveSizeInfo(sampGrabber);
				if (Properties.Settings.Default.EnableVMR9 == false)
				{
					SaveSizeInfo2(sampGrabber2);
					ConfigVideoWindow(hControl);
				}

				IMediaControl mediaCtrl = graphBuilder as IMediaControl;
				// Starts streaming. The preview becomes visible and samples reach the grabbers
				// only from this point.
				mediaCtrl.Run();

			}
			finally
			{
				// Runs on success, early return or exception. It releases the grabber and pin
				// references and nulls their fields, while the graph keeps the filters it holds.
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

		/// <summary>
		/// Saves the current frame as a JPEG in the user's local app data folder. The name is
		/// probed upward: with IOC_Image.jpg and IOC_Image1.jpg present, the loop tries IOC_Image,
		/// then IOC_Image1, and stops at IOC_Image2.jpg.
		/// </summary>
		public void snapImage()
		{
			int i = 1;
			string name = "IOC_Image";
			string ending = ".jpg";
			string nametoUse = name;
			while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, nametoUse + ending)) == true)
			{
				nametoUse = name + i.ToString();
				i++;
			}

			if (Properties.Settings.Default.EnableVMR9 == false)
			{
				if (windowlessCtrlVmr7 != null)
				{
					IntPtr currentImage = IntPtr.Zero;
					Bitmap bmp = null;
					try
					{
						// GetCurrentImage returns a COM-allocated packed DIB. The finally block
						// frees it with FreeCoTaskMem even when saving fails.
						DsError.ThrowExceptionForHR(windowlessCtrlVmr7.GetCurrentImage(out currentImage));

						if (currentImage != IntPtr.Zero)
						{

							BitmapInfoHeader header = new BitmapInfoHeader();
							Marshal.PtrToStructure(currentImage, header);

							// The stride comes from the header. For example, 32 bits at width 640
							// gives 4 × 640 = 2560 bytes per row, with pixel data starting right
							// after the 40-byte header.
							bmp = new Bitmap(
								header.Width,
								header.Height,
								(header.BitCount / 8) * header.Width, // Stride
								PixelFormat.Format32bppArgb,
								new IntPtr(currentImage.ToInt64() + 40)); // BITMAPINFOHEADER = 40 bytes

							// Rotate180FlipX is a vertical flip, which turns the bottom-up DIB
							// rows into a top-down image.
							bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

							EncoderParameters parameters = new EncoderParameters(1);
							parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100);

							bmp.Save(Path.Combine(Application.LocalUserAppDataPath, nametoUse + ending), GetEncoder(ImageFormat.Jpeg), parameters);

						}
					}
					catch (Exception)
					{
					}
					finally
					{
						if (bmp != null)
						{
							bmp.Dispose();
						}

						Marshal.FreeCoTaskMem(currentImage);
					}
				}
				else//SnapShotDone event must be fired to fully stop and get a snap image.
				{
					Cursor.Current = Cursors.WaitCursor;
					// Frees the buffer from the previous snapshot before asking CapturePinClick
					// for a new one.
					if (m_ip2 != IntPtr.Zero)
					{
						Marshal.FreeCoTaskMem(m_ip2);
						m_ip2 = IntPtr.Zero;
					}

					m_ip2 = CapturePinClick();

					if (m_ip2 != IntPtr.Zero)
					{
						// The buffer is read as 24-bit RGB at the fixed capture size. For example,
						// width 640 gives a stride of 3 × 640 = 1920 bytes.
						Bitmap bmp = new Bitmap(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 3 * (VIDEOWIDTHCAPTURE + 0), PixelFormat.Format24bppRgb, m_ip2);
						bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

						EncoderParameters parameters = new EncoderParameters(1);
						parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100);

						bmp.Save(Path.Combine(Application.LocalUserAppDataPath, nametoUse + ending), GetEncoder(ImageFormat.Jpeg), parameters);
					}

					Cursor.Current = Cursors.Default;

				}

			}
			else
			{
				if (windowlessCtrlVmr9 != null)
				{
					IntPtr currentImage = IntPtr.Zero;

					Bitmap bmp = null;

					try
					{
						// Same steps as the VMR7 branch, taken from the VMR9 windowless control.
						DsError.ThrowExceptionForHR(windowlessCtrlVmr9.GetCurrentImage(out currentImage));

						if (currentImage != IntPtr.Zero)
						{

							BitmapInfoHeader header = new BitmapInfoHeader();
							Marshal.PtrToStructure(currentImage, header);

							bmp = new Bitmap(
								header.Width,
								header.Height,
								(header.BitCount / 8) * header.Width, // Stride
								PixelFormat.Format32bppArgb,
								new IntPtr(currentImage.ToInt64() + 40)); // BITMAPINFOHEADER = 40 bytes

							bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

							EncoderParameters parameters = new EncoderParameters(1);
							parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100);

							bmp.Save(Path.Combine(Application.LocalUserAppDataPath, nametoUse + ending), GetEncoder(ImageFormat.Jpeg), parameters);
						}
					}

					catch (Exception)
					{
					}
					finally
					{
						if (bmp != null)
						{
							bmp.Dispose();
						}

						Marshal.FreeCoTaskMem(currentImage);
					}

				}

			}


		}

		/// <summary>
		/// Returns the first codec whose FormatID equals the format's Guid, or null when none
		/// matches, searching the list returned by GetImageDecoders.
		/// </summary>
		static ImageCodecInfo GetEncoder(ImageFormat format)
		{

			ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

			foreach (ImageCodecInfo codec in codecs)
			{
				if (codec.FormatID == format.Guid)
				{
					return codec;
				}
			}
			return null;
		}

		/// <summary>
		/// Toggles between running and paused. graphState is read once, so a paused graph is only
		/// started, not paused again in the same click. A stopped graph is left alone.
		/// </summary>
		private void button2_Click(object sender, EventArgs e) //graph state/streaming state cycle
		{
			IMediaControl mediaCtrl = graphBuilder as IMediaControl;

			FilterState graphState;
			mediaCtrl.GetState(0, out graphState);

			if (graphState == FilterState.Paused)

			{
				//listen to source
				mediaCtrl.Run();
			}
			if (graphState == FilterState.Running)
			{
				//stop showing/sending
				mediaCtrl.Pause();
			}
		}

		/// <summary>
		/// iPhoneButtonPressed records which of the two states is active. Each click flips it and
		/// starts or stops the listener and the two named features together.
		/// </summary>
		private void button3_Click(object sender, EventArgs e) // Socket/local commands button.
		{
			if(iPhoneButtonPressed == false)
			{
				iPhoneButtonPressed = true;
				iPhoneListener();
				enableSnowy();
				enableAirnef();
			}
			else if (iPhoneButtonPressed == true)
			{
				iPhoneButtonPressed = false;
				iPhoneStopListener();
				disableSnowy();
				disableAirnef();
			}


		}

		/// <summary>
		/// Resets the capture flags and counters and tears down the current graph. It then builds a
		/// bare graph holding only the capture filter so the capture pin's property page can be
		/// shown, and calls ChangeGraph to rebuild the preview afterwards.
		/// </summary>
		private void ShowCapturePinProps()
		{
			m_WantOne = false;
			m_WantOne2 = false;
			panel1.Visible = true;
			textBox1.Text = "0";
			ButtonPressed = 0;

			CloseInterfaces();

			graphBuilder = (IGraphBuilder)new FilterGraph();
			ICaptureGraphBuilder2 captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

			DsError.ThrowExceptionForHR(captureGraphBuilder.SetFiltergraph(graphBuilder));

			string comboBoxText = comboBox1.SelectedItem.ToString();
			capFilter = CreateFilter(FilterCategory.VideoInputDevice, comboBoxText);
			DsError.ThrowExceptionForHR(graphBuilder.AddFilter(capFilter, comboBoxText));

			pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

			DisplayPinPropertyPage(this, pCaptureOut);

			//redraw the graph
			ChangeGraph();
		}



		/// <summary>
		/// Casts pRenderer to VMR9 interfaces, so pRenderer must already hold a
		/// VideoMixingRenderer9 before this is called.
		/// </summary>
		private void ConfigureVMR9InWindowlessMode()
		{

			IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)pRenderer;

			// Four streams give the renderer several input pins, which is why SetupGraph can look
			// up an input at index 1.
			filterConfig.SetNumberOfStreams(4);
			filterConfig.SetRenderingMode(VMR9Mode.Windowless);


			windowlessCtrlVmr9 = (IVMRWindowlessControl9)pRenderer;

			// Video is drawn inside panel1; with aspect-ratio mode None the image is stretched to
			// the target rectangle.
			windowlessCtrlVmr9.SetVideoClippingWindow(panel1.Handle);

			windowlessCtrlVmr9.SetAspectRatioMode(VMR9AspectRatioMode.None);


			AddHandlers();
			// Called with null arguments to position the video in panel1 right away, before any
			// resize or move event.
			Form1_ResizeMove(null, null);
		}

		private void ConfigureVMR7InWindowlessMode()
		{

			// VMR7 counterpart of the method above; pRenderer must hold a VMR7-compatible
			// renderer.
			IVMRFilterConfig filterConfig = (IVMRFilterConfig)pRenderer;

			filterConfig.SetNumberOfStreams(4);
			filterConfig.SetRenderingMode(VMRMode.Windowless);

			windowlessCtrlVmr7 = (IVMRWindowlessControl)pRenderer;
			windowlessCtrlVmr7.SetVideoClippingWindow(panel1.Handle);
			windowlessCtrlVmr7.SetAspectRatioMode(VMRAspectRatioMode.None);

			AddHandlers();
			Form1_ResizeMove(null, null);
		}

		private void AddHandlers()
		{
			// Each call adds another subscription. RemoveHandlers undoes exactly these four, which
			// matters for the static DisplaySettingsChanged event because it keeps the form
			// referenced.
			Paint += new PaintEventHandler(Form1_Paint);
			Resize += new EventHandler(Form1_ResizeMove);
			Move += new EventHandler(Form1_ResizeMove);
			SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
		}

		private void RemoveHandlers()
		{
			Paint -= new PaintEventHandler(Form1_Paint);
			Resize -= new EventHandler(Form1_ResizeMove);
			Move -= new EventHandler(Form1_ResizeMove);
			SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
		}

		/// <summary>
		/// Computes the aspect ratio of the fixed capture size and matches its invariant-culture
		/// text against known values. If none match, widthRatio and heightRatio keep their earlier
		/// values. The video is then fitted to panel1's client area.
		/// </summary>
		private void Form1_ResizeMove(object sender, EventArgs e)
		{

			int width = VIDEOWIDTHCAPTURE;
			int height = VIDEOHEIGHTCAPTURE;

			float Ratio = (float)width / (float)height;

			//Establishes widthRatio and heightRatio from the aspect ratio of the capture size.
			if (Ratio.ToString(CultureInfo.InvariantCulture) == "1.333333")//atleast with 640x480 image as "4:3 full screen borders"
			{
				widthRatio = 4d;
				heightRatio = 3d;
			}
			if (Ratio.ToString(CultureInfo.InvariantCulture) == "1.25")//atleast with 720x576 image as "5:4 full screen borders"
			{
				widthRatio = 5d;
				heightRatio = 4d;
			}
			if (Ratio.ToString(CultureInfo.InvariantCulture) == "1.777778")//atleast with 1280x720 image "16:9 widescreen black borders"
			{
				widthRatio = 16d;
				heightRatio = 9d;
			}
			// Both this value and 1.5 map to 3:2.
			if (Ratio.ToString(CultureInfo.InvariantCulture) == "1.566667")
			{
				widthRatio = 3d;
				heightRatio = 2d;
			}
			if (Ratio.ToString(CultureInfo.InvariantCulture) == "1.5")
			{
				widthRatio = 3d;
				heightRatio = 2d;
			}



			if (Properties.Settings.Default.EnableVMR9 == false)
			{
				if (windowlessCtrlVmr7 != null)
				{
					// Windowless VMR7 takes a destination rectangle; otherwise the graph's video
					// window is resized instead.
					windowlessCtrlVmr7.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
				}
				else if (videoWindow != null)
				{
					videoWindow.SetWindowPosition(0, 0, panel1.ClientRectangle.Width, panel1.ClientRectangle.Height);
				}


			}
			else
				if (windowlessCtrlVmr9 != null)
			{

				windowlessCtrlVmr9.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
			}



		}

		/// <summary>
		/// In windowless mode the renderer draws nothing on its own during a repaint, so it is
		/// asked to repaint panel1 only while the graph is running.
		/// </summary>
		private void Form1_Paint(object sender, PaintEventArgs e)
		{
			//display repainting video on screen

			FilterState state;
			IMediaControl mediaCtrl = graphBuilder as IMediaControl;

			mediaCtrl.GetState(0, out state);

			if (state == FilterState.Running)
			{
				if (Properties.Settings.Default.EnableVMR9 == false)
				{
					if (windowlessCtrlVmr7 != null)
					{
						// The device context must be released before the Graphics object is used
						// again, so GetHdc and ReleaseHdc stay paired around the call.
						IntPtr hdc = e.Graphics.GetHdc();
						windowlessCtrlVmr7.RepaintVideo(this.panel1.Handle, hdc);
						e.Graphics.ReleaseHdc(hdc);
					}
				}
				else
					if (windowlessCtrlVmr9 != null)
				{
					IntPtr hdc = e.Graphics.GetHdc();
					windowlessCtrlVmr9.RepaintVideo(this.panel1.Handle, hdc);
					e.Graphics.ReleaseHdc(hdc);
				}
			}
		}

		/// <summary>
		/// Tells the active windowless renderer that the display mode changed so it can adapt to
		/// the new monitor settings.
		/// </summary>
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			if (Properties.Settings.Default.EnableVMR9 == false)
			{
				if (windowlessCtrlVmr7 != null)
				{
					windowlessCtrlVmr7.DisplayModeChanged();
				}
			}
			else
			
				if (windowlessCtrlVmr9 != null)
			{
				windowlessCtrlVmr9.DisplayModeChanged();
			}
		}

		//Grabs ints m_VideoWidth m_VideoHeight and m_Stride from the connected media type
		private void SaveSizeInfo(ISampleGrabber sampGrabber)
		{
			int hr;

			// Get the media type from the SampleGrabber
			AMMediaType media = new AMMediaType();
			hr = sampGrabber.GetConnectedMediaType(media);

			if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
			{
				return;
			}

			// Grab the size info
			VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
			m_VIDEOWIDTH = videoInfoHeader.BmiHeader.Width;
			m_VIDEOHEIGHT = videoInfoHeader.BmiHeader.Height;
			// Bytes per row. For example, width 640 at 24 bits gives 640 × 3 = 1920.
			m_stride = m_VIDEOWIDTH * (videoInfoHeader.BmiHeader.BitCount / 8);

			// The media type's format block is allocated for the caller and must be freed here
			// after reading.
			DsUtils.FreeAMMediaType(media);
			media = null;
		}


		//Grabs ints m_VideoWidth m_VideoHeight and m_Stride from the connected media type for sg2
		private void SaveSizeInfo2(ISampleGrabber2 sampGrabber2)
		{
			int hr;

			// Get the media type from the SampleGrabber
			AMMediaType media = new AMMediaType();
			hr = sampGrabber2.GetConnectedMediaType(media);

			if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
			{
				return;
			}

			// Grab the size info
			VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
			m_VIDEOWIDTH = videoInfoHeader.BmiHeader.Width;
			m_VIDEOHEIGHT = videoInfoHeader.BmiHeader.Height;
			m_stride = m_VIDEOWIDTH * (videoInfoHeader.BmiHeader.BitCount / 8);

			DsUtils.FreeAMMediaType(media);
			media = null;
		}


	}


}
