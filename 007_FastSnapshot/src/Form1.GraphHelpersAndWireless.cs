/*
 * Holds the form's video-capture helpers and its wireless photo import. DirectShow graph code
 * repaints the windowless renderer chosen by the EnableVMR9 setting, reads the negotiated frame
 * size from two sample grabbers, letterboxes the video window and tears the graph down, while each
 * grabber's BufferCB copies one frame into a shared buffer when its want-one flag is set and then
 * signals an event. Photos come in by three routes: a zip of Transfer*.jpg files, file names sent
 * to a local WebSocket server, and a digest-authenticated camera HTTP API. Each route may rotate
 * an image by its orientation tag, saves it as JPEG at quality 100 under a free name and passes
 * the path to m_Controller.AddFile. Camera SDK events are marshalled to the UI thread with Invoke,
 * and the isProcessRunning flag with progressDialogThread ties the progress dialog to the end of
 * each transfer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FastSnapshot
{
    public partial class Form1 : Form, ISampleGrabberCB, ISampleGrabber2CB
    {
        /// <summary>
        /// Windowless renderers draw only when asked, so each paint passes panel1's handle and the
        /// paint HDC to the renderer that the EnableVMR9 setting picks. GetHdc must be matched by
        /// ReleaseHdc before the Graphics object is used again.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            // A timeout of 0 makes GetState return at once, so a graph that is still changing
            // state may report an intermediate state and skip this repaint.
            FilterState state;
            (graphBuilder as IMediaControl)
            .GetState(0, out state);

            // In the Paused or Stopped state nothing is repainted here.
            if (state == DirectShowLib.FilterState.Running)
            {
                if (Properties.Settings.Default.EnableVMR9 == false)
                {
                    if (windowlessCtrlVmr7 != null)
                    {
                        var hdc = e.Graphics.GetHdc();
                        windowlessCtrlVmr7.RepaintVideo(this.panel1.Handle, hdc);
                        e.Graphics.ReleaseHdc(hdc);
                    }
                }
                else
                {
                    if (windowlessCtrlVmr9 != null)
                    {
                        IntPtr hdc = e.Graphics.GetHdc();
                        windowlessCtrlVmr9.RepaintVideo(this.panel1.Handle, hdc);
                        e.Graphics.ReleaseHdc(hdc);
                    }
                }
            }
        }

        /// <summary>
        /// Windowless renderers must be told when the display mode changes. The same EnableVMR9
        /// setting as in Form1_Paint picks which renderer receives DisplayModeChanged, and a null
        /// renderer is skipped.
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
            {
                if (windowlessCtrlVmr9 != null)
                {
                    windowlessCtrlVmr9.DisplayModeChanged();
                }
            }
        }

        /// <summary>
        /// Reads the media type negotiated on the grabber's input and stores the frame width,
        /// height and stride in fields shared with the rest of the form. It is useful only after
        /// the pins connect, and a format other than VideoInfo, or one with no format block, leaves
        /// the earlier values as they were.
        /// </summary>
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();
            sampGrabber.GetConnectedMediaType(media);

            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                return;
            }

            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            m_VIDEOWIDTH = videoInfoHeader.BmiHeader.Width;
            m_VIDEOHEIGHT = videoInfoHeader.BmiHeader.Height;
            // Stride is width times whole bytes per pixel, with no row padding. For example, 640
            // pixels at 24 bits gives 640 * 3 = 1920 bytes per row.
            m_stride = m_VIDEOWIDTH * (videoInfoHeader.BmiHeader.BitCount / 8);

            // Frees the format block that GetConnectedMediaType filled in.
            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        /// <summary>
        /// Does the same as SaveSizeInfo for the second grabber and writes the same three fields,
        /// so whichever of the two runs last sets the size.
        /// </summary>
        private void SaveSizeInfo2(ISampleGrabber2 sampGrabber2)
        {
            AMMediaType media = new AMMediaType();
            sampGrabber2.GetConnectedMediaType(media);

            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                return;
            }

            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            m_VIDEOWIDTH = videoInfoHeader.BmiHeader.Width;
            m_VIDEOHEIGHT = videoInfoHeader.BmiHeader.Height;
            m_stride = m_VIDEOWIDTH * (videoInfoHeader.BmiHeader.BitCount / 8);

            DsUtils.FreeAMMediaType(media);
            media = null;
        }
        /// <summary>
        /// Fits the video into panel1 at its own aspect ratio, with bars on two sides. It does
        /// nothing until both basicVideo and videoWindow are set.
        /// </summary>
        private void AdjustVideoPosition()
        {
            if (basicVideo != null && videoWindow != null)
            {
                int iVideoWidth, iVideoHeight;
                Rectangle rectDest;

                int width = this.panel1.ClientSize.Width;
                int height = this.panel1.ClientSize.Height;


                basicVideo.get_VideoWidth(out iVideoWidth);
                basicVideo.get_VideoHeight(out iVideoHeight);

                // Comparing the two aspect ratios decides whether the width or the height of the
                // panel limits the picture.
                double videoAspect = (double)iVideoWidth / iVideoHeight;
                double controlAspect = (double)width / height;

                // Video wider than the panel fills the full width and is centred vertically. For
                // 640x480 video (1.333) in a 400x400 panel, scaledHeight = 300 and top = 50,
                // giving the rectangle (0, 50, 400, 300).
                if (videoAspect > controlAspect)
                {
                    int scaledHeight = (int)(width / videoAspect);
                    int top = (height - scaledHeight) / 2;
                    rectDest = new Rectangle(0, top, width, scaledHeight);
                }
                else
                {
                    // Video narrower than the panel fills the full height and is centred
                    // horizontally. For 640x480 video in an 800x400 panel, scaledWidth = 533 and
                    // left = 133, giving the rectangle (133, 0, 533, 400).
                    int scaledWidth = (int)(height * videoAspect);
                    int left = (width - scaledWidth) / 2;
                    rectDest = new Rectangle(left, 0, scaledWidth, height);
                }

                // 조정된 영역으로 비디오 창 설정
                videoWindow.SetWindowPosition(rectDest.Left, rectDest.Top, rectDest.Right - rectDest.Left, rectDest.Bottom - rectDest.Top);
            }
        }

        /// <summary>
        /// Makes the graph's video window a hidden child of hControl and sizes it to that control's
        /// client area. Every HRESULT is checked, so the first failure throws and the remaining
        /// steps are skipped.
        /// </summary>
        private void HideVideoWindow(System.Windows.Forms.Control hControl)
        {
            int hr;

            IVideoWindow videoWindow = graphBuilder as IVideoWindow;

            hr = videoWindow.put_Owner(hControl.Handle);
            DsError.ThrowExceptionForHR(hr);

            // Clipping keeps the child window from drawing over sibling and child controls.
            hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings);
            DsError.ThrowExceptionForHR(hr);

            hr = videoWindow.put_Visible(DirectShowLib.OABool.False);
            DsError.ThrowExceptionForHR(hr);

            Rectangle rc = hControl.ClientRectangle;
            // The client rectangle starts at 0,0, so Right and Bottom are the width and height.
            hr = videoWindow.SetWindowPosition(0, 0, rc.Right, rc.Bottom);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Asks the grabber for RGB24 video, three bytes per pixel, which matches the stride worked
        /// out in SaveSizeInfo. The media type has to be set before the grabber's pins connect,
        /// because it is applied when they connect.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();

            int hr;

            // Set the media type to Video/RBG24
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber callback
            hr = sampGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Sets up the second grabber the same way and registers this form as its callback object,
        /// also in mode 1.
        /// </summary>
        private void ConfigureSampleGrabber2(ISampleGrabber2 sampGrabber2)
        {
            AMMediaType media = new AMMediaType();
            int hr;

            // Set the media type to Video/RBG24
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            hr = sampGrabber2.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber callback
            hr = sampGrabber2.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// iWidth, iHeight and iBPP change the pin's current format only where they are positive,
        /// so passing 0 keeps that value. A pin without IAMStreamConfig is left unchanged.
        /// </summary>
        private void SetConfigParms(IPin pin, int iWidth, int iHeight, short iBPP)
        {
            // Need to change the resolution.  To do this we get the IAMStreamConfig interface for the capture pin,
            // get the current structure, change the width/height, and apply it back to the pin.
            int hr;
            AMMediaType media;

            if (!(pin is IAMStreamConfig videoStreamConfig))
            {
                return;
            }

            // GetFormat allocates the media type that the finally block frees, even when a later
            // step throws.
            hr = videoStreamConfig.GetFormat(out media);
            DsError.ThrowExceptionForHR(hr);

            VideoInfoHeader videoInfoHeader;

            try
            {
                videoInfoHeader = new VideoInfoHeader();
                // VideoInfoHeader is a class, so this overload fills the existing instance in
                // place.
                Marshal.PtrToStructure(media.formatPtr, videoInfoHeader);
                if (iWidth > 0)
                {
                    videoInfoHeader.BmiHeader.Width = iWidth;
                }
                if (iHeight > 0)
                {
                    videoInfoHeader.BmiHeader.Height = iHeight;
                }
                if (iBPP > 0)
                {
                    videoInfoHeader.BmiHeader.BitCount = iBPP;
                }
                // The header is written back into the same format block. fDeleteOld false frees
                // nothing that the block already holds.
                Marshal.StructureToPtr(videoInfoHeader, media.formatPtr, false);
                // This must run before the MJPEG check below, because it sets the MJPEG field that
                // the check reads.
                SetAndGetAllAvailableResolution(pin);
                //Checking if MJPEG Scepcifically Enabled
                if (MJPEG == "YES")
                {
                    media.majorType = MediaType.Video;
                    media.subType = MediaSubType.MJPG;
                    media.formatType = FormatType.VideoInfo;
                }
                // When MJPEG was set, the subtype is switched to MJPG and the edited width, height
                // and bit depth are kept.
                videoStreamConfig.SetFormat(media);
            }
            finally
            {
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }

        /// <summary>
        /// Goes through the pin's stream capabilities and sets the MJPEG field from each
        /// capability's subtype in turn. If the pin reports no capabilities, MJPEG keeps its
        /// earlier value.
        /// </summary>
        public void SetAndGetAllAvailableResolution(IPin VideoOutPin)
        {
            IAMStreamConfig ConfigAs = (IAMStreamConfig)VideoOutPin;
            AMMediaType mediatype = new AMMediaType();

            ConfigAs.GetNumberOfCapabilities(out int CountCapabilities, out int CapabilitiesSize);
            // GetStreamCaps writes one capability structure into this buffer, sized by the value
            // GetNumberOfCapabilities returns.
            IntPtr Cap_Info = Marshal.AllocCoTaskMem(CapabilitiesSize);

            for (int i = 0; i < CountCapabilities; i++)
            {
                ConfigAs.GetStreamCaps(i, out mediatype, Cap_Info);
                VideoInfoHeader vi = new VideoInfoHeader();
                Marshal.PtrToStructure(mediatype.formatPtr, vi);
                MJPEG = "";
                if (mediatype.subType == MediaSubType.MJPG)
                {
                    MJPEG = "YES";
                }
            }
        }

        /// <summary>
        /// Returns false when the pin has no property pages. Otherwise it shows the OLE property
        /// frame for that single pin, captioned with the pin's name, and returns true.
        /// </summary>
        public bool DisplayPinPropertyPage(System.Windows.Forms.Form form, IPin pin)
        {

            if (!(pin is ISpecifyPropertyPages property))
            {
                return false;
            }

            DsCAUUID pPages;
            PinInfo pPinInfo;
            int hr;

            // Get the name of the pin
            DsError.ThrowExceptionForHR(pin.QueryPinInfo(out pPinInfo));

            // Get the property pages of the pin
            DsError.ThrowExceptionForHR(property.GetPages(out pPages));

            // Create and display the OlePropertyFrame
            object oPin = pin;
            // Only the one pin object is passed, so the pages edit this pin alone.
            hr = OleCreatePropertyFrame(form.Handle,              // Parent window
                0, 0,                       // Reserved
                pPinInfo.name,          // Caption for the dialog box
                1,                          // Number of pins
                ref oPin,                   // Pointer to the pins
                pPages.cElems,              // Number of property pages
                pPages.pElems,              // Pointer to property page CLSIDs
                0,                          // Locale identifier
                0, IntPtr.Zero          // Reserved
                );

            // Release memory.
            Marshal.FreeCoTaskMem(pPages.pElems);

            // The CLSID array is freed before the HRESULT is checked, so it is released even when
            // the frame fails to open.
            DsError.ThrowExceptionForHR(hr);

            return true;
        }
        /// <summary>
        ///     closes interfaces created
        /// </summary>
        private void CloseInterfaces()
        {
            // Destroy the graph
            try
            {
                // Removes the running-object-table entry, stops the graph, disconnects pins,
                // removes filters and detaches handlers. Any exception in this block is swallowed,
                // so the COM releases below still run.
                if (graphBuilder != null)
                {
                    if (m_rot != null)
                    {
                        m_rot.Dispose();
                        m_rot = null;
                    }

                    IMediaControl mediaControl = graphBuilder as IMediaControl;
                    mediaControl.Pause();
                    mediaControl.Stop();
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                    DirectShowLib.Utils.FilterGraphTools.RemoveAllFilters(graphBuilder);
                    RemoveHandlers();
                }
            }
            catch (Exception ex)
            {

            }
            // The renderer-related fields are cleared together, so the paint and display-change
            // handlers find null renderers and skip them.
            if (pRenderer != null)
            {
                Marshal.ReleaseComObject(pRenderer);
                pRenderer = null;
                windowlessCtrlVmr9 = null;
                videoWindow = null;
            }
            // Clearing graphBuilder means a second call to this method skips both the teardown
            // block and this release.
            if (graphBuilder != null)
            {
                Marshal.ReleaseComObject(graphBuilder);
                graphBuilder = null;
                mediaControl = null;
            }
            if (m_VidControl != null)
            {
                Marshal.ReleaseComObject(m_VidControl); m_VidControl = null;
            }
            if (m_pinStill != null)
            {
                Marshal.ReleaseComObject(m_pinStill); m_pinStill = null;
            }
        }

        /// <summary>
        /// Mode 1 selects BufferCB. This releases the managed reference to the sample and reports
        /// success.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        /// <summary>
        /// Runs on the streaming thread for each frame. Clearing m_WantOne before the copy means
        /// one request copies one frame. m_ipBuffer must hold BufferLen bytes, for example 1920 *
        /// 480 = 921600 for 640x480 RGB24, and setting m_PictureReady wakes whichever thread is
        /// waiting for the picture.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            if (m_WantOne)
            {
                m_WantOne = false;

                CopyMemory(m_ipBuffer, pBuffer, BufferLen);

                m_PictureReady.Set();
            }
            return 0;
        }

        int ISampleGrabber2CB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        /// <summary>
        /// Same one-shot copy for the second grabber, using its own flag, buffer and event.
        /// </summary>
        int ISampleGrabber2CB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            if (m_WantOne2)
            {
                m_WantOne2 = false;
                CopyMemory(m_ipBuffer2, pBuffer, BufferLen);

                m_PictureReady2.Set();
            }
            return 0;
        }

        /// <summary>
        /// Extracts test.zip into the local app-data folder and deletes the archive. It then
        /// handles each Transfer*.jpg in natural order, so Transfer2 comes before Transfer10.
        /// ExtractToDirectory throws if a target file already exists, which ends the method before
        /// the archive is deleted.
        /// </summary>
        private void processZipFile()
        {
            //uncompress the zip file
            System.IO.Compression.ZipFile.ExtractToDirectory(Application.LocalUserAppDataPath + "\\test.zip", Application.LocalUserAppDataPath);
            System.IO.File.Delete(Application.LocalUserAppDataPath + "\\test.zip");//delete the file afterwards

            //Sort the files and process them accordingly.
            Files.Helpers.NaturalStringComparer comparer = new Files.Helpers.NaturalStringComparer();
            DirectoryInfo directory = new DirectoryInfo(Application.LocalUserAppDataPath);
            FileInfo[] files = directory.GetFiles("Transfer*.jpg");
            foreach (var file in files.OrderBy(fi => fi.FullName, comparer))//order the files by name
            {
                //get filenames and search for duplicates. If duplicates, add +1 at the end of the filename.
                int i = 1;
                string filename = "iPhoneSnap";
                string ext = ".jpg";
                string tempFilename = filename;
                // Finds the first free name. If the base name and the base name plus 1 both exist,
                // the loop tries suffix 1 and then 2 and keeps base name 2. i starts again at 1
                // for each file.
                while (System.IO.File.Exists(Application.LocalUserAppDataPath + "\\" + tempFilename + ext))
                {
                    tempFilename = filename + i;
                    i++;
                }

                //https://stackoverflow.com/a/6801225
                //https://stackoverflow.com/a/18441018
                var input = new MemoryStream(File.ReadAllBytes(file.FullName));
                Image myImage = null;
                using (myImage = Image.FromStream(input))
                {
                    //https://stackoverflow.com/a/3751368
                    if (myImage.RawFormat.Equals(ImageFormat.Jpeg))
                    {
                        foreach (PropertyItem prop in myImage.PropertyItems)
                        {
                            // 0x0112 is the EXIF orientation tag. The first byte of its value goes
                            // to GetOrientationToFlipType, and the tag is removed after rotating
                            // so that viewers do not rotate the saved image a second time.
                            if (prop.Id == 0x0112) //value of EXIF
                            {
                                RotateFlipType rotateFlipType = GetOrientationToFlipType(myImage.GetPropertyItem(prop.Id).Value[0]);
                                myImage.RotateFlip(rotateFlipType);
                                myImage.RemovePropertyItem(0x0112);
                            }
                        }
                    }

                    // filenameArray records the original transfer name, not the new saved name.
                    filenameArray.Add(file.Name);
                    EncoderParameters myEncoderParameters = new EncoderParameters(1);
                    myEncoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
                    // Quality 100 keeps the loss from re-encoding as small as possible.
                    myImage.Save(Application.LocalUserAppDataPath + "\\" + tempFilename + ext, GetEncoder(ImageFormat.Jpeg), myEncoderParameters); //save the file
                }

                File.Delete(Application.LocalUserAppDataPath + "\\" + file.Name);//delete afterwards

                Cursor.Current = Cursors.WaitCursor;
                m_Controller.AddFile(Application.LocalUserAppDataPath + "\\" + tempFilename + ext);
                Cursor.Current = Cursors.Default;

                // Waits 200 ms between files.
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Starts a helper executable from the 32-bit Program Files folder, then a Fleck WebSocket
        /// server on port 8181 on all interfaces. Messages are told apart by their text: names
        /// beginning with Transfer are added as files, Ready to Transfer opens the progress dialog,
        /// and Complete ends the session.
        /// </summary>
        private void iPhoneListener()
        {
            ProgressDialog progressDialog = new ProgressDialog();
            System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo();
            proc.FileName = ProgramFilesx86() + @"\LANRAREL Snapshot\BroadcastMulticastDNS.exe";
            proc.Arguments = "asdf";
            System.Diagnostics.Process.Start(proc);

            // allSockets is replaced, so connections from an earlier run are no longer tracked.
            allSockets = new List<Fleck.IWebSocketConnection>();
            server = new Fleck.WebSocketServer("ws://0.0.0.0:8181", true);
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    //if it does not contain socket, it will add the value
                    if (!allSockets.Contains(socket))
                    {
                        allSockets.Add(socket);
                    }
                };
                socket.OnClose = () =>
                {
                    //remove the connection that closed
                    allSockets.Remove(socket);
                };
                socket.OnMessage = message =>
                {
                    //when there is file. Ex. Transfer1.jpg
                    if (message.StartsWith("Transfer"))
                    {
                        // A name that resolves outside the local app-data folder, such as one with
                        // ..\ parts or a rooted path, is ignored.
                        if (!IsInsideFolder(Application.LocalUserAppDataPath, message))
                        {
                            return;
                        }
                        filenameArray.Add(message);

                        Cursor.Current = Cursors.WaitCursor;
                        m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, message));
                        Cursor.Current = Cursors.Default;

                        System.Threading.Thread.Sleep(200);
                    }
                    //when transfer is ready
                    else if (message.Contains("Ready to Transfer"))
                    {
                        // The dialog gets its own thread because showProgressDialog blocks in
                        // ShowDialog.
                        progressDialogThread = new System.Threading.Thread(new System.Threading.ThreadStart(showProgressDialog));
                        progressDialogThread.Start();//show a progressDialog from another thread

                    }
                    //when transfer is complete
                    else if (message.Contains("Complete"))
                    {
                        // Clearing isProcessRunning lets the progress loop in showProgressDialog
                        // leave before the thread is aborted.
                        isProcessRunning = false;
                        progressDialogThread.Abort(); //kill the thread
                        button4.BackColor = SystemColors.Control;
                        iPhoneStopListener();
                        disableSnowy();
                        disableAirnef();
                    }

                };
            });
        }

        /// <summary>
        /// Returns true only when fileName, combined with baseFolder and normalised, still lies
        /// under baseFolder. The base gets exactly one trailing separator, so C:\data does not
        /// match C:\data2\x.jpg. With base C:\A, the name ..\B\x.jpg resolves to C:\B\x.jpg and
        /// gives false. The check ignores case, and any exception from an invalid path gives false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string fileName)
        {
            try
            {
                string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Joins the camera's Wi-Fi network, signs in with digest authentication, finds the API
        /// version, walks to the first folder and downloads every JPEG it lists. Each image is
        /// deleted on the camera, rotated, re-saved and added, and the method then runs the same
        /// shutdown steps as the WebSocket Complete branch.
        /// </summary>
        private void CanonCCAPI_Start()
        {
            //Canon CCAPI (Camera Control API)
            //Newtonsoft.Json library needs to be installed through NuGet first
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string cameraHost = null;
            // Accepts a certificate with no policy errors, or any certificate on a request whose
            // host equals cameraHost. cameraHost stays null until the address has been parsed, so
            // before that only error-free certificates pass.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                sslPolicyErrors == SslPolicyErrors.None
                || (cameraHost != null && sender is HttpWebRequest request && request.RequestUri.Host == cameraHost);
            //step 1 - connect to camera wifi hotspot
            wifi = new WifiConnection(false);
            // Execute returns the camera's base address, or null, which ends the routine.
            string wifiCanonOutput = wifi.Execute();
            if (wifiCanonOutput == null)
            {
                return;
            }
            if (Uri.TryCreate(wifiCanonOutput, UriKind.Absolute, out Uri cameraUri))
            {
                cameraHost = cameraUri.Host;
            }
            //step 2 - connect to camera digest authentication
            digest = new DigestAuthFixer(wifiCanonOutput);
            string responseBody = digest.GrabResponse("/");

            //sometimes initial authentication may fail if it's the first time. Nothing to worry if it fails. Will it often fail once
            if (responseBody == "UnAuthorized!")
            {
                responseBody = digest.GrabResponse("/");
                if (responseBody == "UnAuthorized!")
                {
                    MessageBox.Show("Canon Camera has the wrong username or password. Check the credentials or power cycle the camera.");
                    return;
                }
            }

            // url holds the JSON property name of the listings: path by default, or url when
            // ver100 answers. If ver100 gives 404, ver110 is tried and then ver120, and both keep
            // path. If ver120 also gives 404, the routine ends.
            string url = "path";

            //step 3 - get version of API
            responseBody = digest.GrabResponse("/ver100/contents");
            if (responseBody == "Directory Not Found (404)")
            {
                responseBody = digest.GrabResponse("/ver110/contents");
            }
            else
            {
                url = "url";
            }
            if (responseBody == "Directory Not Found (404)")
            {
                responseBody = digest.GrabResponse("/ver120/contents");
            }
            if (responseBody == "Directory Not Found (404)")
            {
                return;
            }

            //step 4 - get the storage and folder listings
            string json = JObject.Parse(responseBody)[url][0].ToString();
            json = json.Replace("\\/", "/");

            if(url == "url")
            {
                json = json.Replace(wifiCanonOutput, "");
            }
            else
            {
                json = json.Replace("/ccapi", "");
            }

            // The first request listed storages. This one lists the folders of the first storage,
            // and the first folder is kept in the same way.
            responseBody = digest.GrabResponse(json);
            
            json = JObject.Parse(responseBody)[url][0].ToString();
            json = json.Replace("\\/", "/");
            if (url == "url")
            {
                json = json.Replace(wifiCanonOutput, "");
            }
            else
            {
                json = json.Replace("/ccapi", "");
            }

            //step 5 - get the latest photo saved on camera
            string lastPhoto = json + "?type=jpeg";
            responseBody = digest.GrabResponse(lastPhoto);
            // An empty array under either property means there are no photos. The comparison is
            // exact, so a reply with different spacing would not match.
            if (responseBody == "{\"path\":[]}" || responseBody == "{\"url\":[]}")//if there is no photo, it will return error
            {
                return;
            }

            //start the progress dialog thread
            progressDialogThread = new System.Threading.Thread(new System.Threading.ThreadStart(showProgressDialog));
            progressDialogThread.Start();//show a progressDialog from another thread

            //for Canon C300 Mark III, it returns value "url".
            if (url == "url")
            {
                //the below method is for the url value
                //example - http://10.230.221.1:8080/ccapi/ver100/contents/dcim/100CANON/IMG_0071.JPG
                //create the definition file
                var esDefinitions = new
                {
                    url = new List<string>()
                };

                // The anonymous object is only a template, so that DeserializeAnonymousType fills
                // a list named url.
                var results = JsonConvert.DeserializeAnonymousType(responseBody, esDefinitions);
                //deserialize returned json and download the photo file
                int i = 1;
                string filename = "CCAPI_Snap";
                string ext = ".jpg";
                string tempFilename = filename;
                // tempFilename and i carry over between files, so names keep counting up. With
                // none on disk, the first photo is saved as CCAPI_Snap.jpg and the second as
                // CCAPI_Snap1.jpg.
                foreach (string x in results.url)
                {
                    //get filenames and search for duplicates. If duplicates, add +1 at the end of the filename.
                    while (System.IO.File.Exists(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext)))
                    {
                        tempFilename = filename + i;
                        i++;
                    }

                    //download the file
                    string res = x;
                    res = res.Replace(wifiCanonOutput, "");
                    digest.DownloadFile(res, Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext));
                    // The photo is deleted on the camera straight after the download, before the
                    // local copy is decoded.
                    digest.DeleteFile(res);

                    //https://stackoverflow.com/a/6801225
                    //https://stackoverflow.com/a/18441018
                    var input = new MemoryStream(File.ReadAllBytes(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext)));
                    using (Image myImage = Image.FromStream(input))
                    {
                        //https://stackoverflow.com/a/3751368
                        if (myImage.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (PropertyItem prop in myImage.PropertyItems)
                            {
                                if (prop.Id == 0x0112) //value of EXIF
                                {
                                    // Only orientations 6, 8 and 3 are rotated here. The tag is
                                    // removed first for every value, and break stops the scan
                                    // after a rotation.
                                    int orientationValue = myImage.GetPropertyItem(prop.Id).Value[0];
                                    myImage.RemovePropertyItem(0x0112);
                                    if (orientationValue == 6)
                                    {
                                        myImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    else if (orientationValue == 8)
                                    {
                                        myImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    else if (orientationValue == 3)
                                    {
                                        myImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }
                        EncoderParameters myEncoderParameters = new EncoderParameters(1);
                        myEncoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
                        myImage.Save(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext), GetEncoder(ImageFormat.Jpeg), myEncoderParameters); //save the file
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext));
                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                //the below method is for the path value
                //example - 100CANON/XTX11876.JPG
                //Deserialize the string
                var results = JsonConvert.DeserializeObject<Root>(responseBody);

                //get filenames and search for duplicates. If duplicates, add +1 at the end of the filename.
                int i = 1;
                string filename = "CCAPI_Snap";
                string ext = ".jpg";
                string tempFilename = filename;
                foreach (string x in results.Path)
                {
                    while (System.IO.File.Exists(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext)))
                    {
                        tempFilename = filename + i;
                        i++;
                    }

                    //download the file
                    string res = x;
                    res = res.Replace("\"", "");
                    res = res.Replace("/ccapi", "");
                    digest.DownloadFile(res, Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext));
                    digest.DeleteFile(res);

                    //https://stackoverflow.com/a/6801225
                    //https://stackoverflow.com/a/18441018
                    var input = new MemoryStream(File.ReadAllBytes(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext)));
                    using (Image myImage = Image.FromStream(input))
                    {
                        //https://stackoverflow.com/a/3751368
                        if (myImage.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (PropertyItem prop in myImage.PropertyItems)
                            {
                                if (prop.Id == 0x0112) //value of EXIF
                                {
                                    int orientationValue = myImage.GetPropertyItem(prop.Id).Value[0];
                                    myImage.RemovePropertyItem(0x0112);
                                    if (orientationValue == 6)
                                    {
                                        myImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    else if (orientationValue == 8)
                                    {
                                        myImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    else if (orientationValue == 3)
                                    {
                                        myImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }
                        EncoderParameters myEncoderParameters = new EncoderParameters(1);
                        myEncoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
                        myImage.Save(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext), GetEncoder(ImageFormat.Jpeg), myEncoderParameters); //save the file
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, tempFilename + ext));
                    Cursor.Current = Cursors.Default;
                }
            }

            // Ends in the same way as the Complete message: stops the progress loop and thread,
            // resets button4, stops the listener and calls disableSnowy and disableAirnef.
            isProcessRunning = false;
            progressDialogThread.Abort(); //kill the thread
            button4.BackColor = SystemColors.Control;
            iPhoneStopListener();
            disableSnowy();
            disableAirnef();
        }

        /// <summary>
        /// Runs on its own thread. A worker fills the bar from 0 to 99 in 50 ms steps, about 5
        /// seconds per pass, and starts over until isProcessRunning is cleared, while ShowDialog
        /// blocks this thread until the dialog closes.
        /// </summary>
        private void showProgressDialog()
        {
            ProgressDialog progressDialog = new ProgressDialog();
            var threadA = new System.Threading.Thread(() =>
            {
                isProcessRunning = true;
                while (isProcessRunning)
                {
                    for (int i = 0; i < 100; i++)
                    {
                        if (!isProcessRunning)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(50);
                        progressDialog.UpdateProgress(i);
                    }
                }
            });
            threadA.Start();
            progressDialog.ShowDialog();
        }

        /// <summary>
        /// Copies in 8 KB chunks until Read returns 0. It starts at each stream's current position
        /// and does not flush the output.
        /// </summary>
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }

        /// <summary>
        /// Sends the line shutdown to a listener on local port 42345, then disposes the WebSocket
        /// server. If nothing listens on that port, the TcpClient constructor throws and the server
        /// is not disposed.
        /// </summary>
        private void iPhoneStopListener()
        {
            using (var tcpClient = new System.Net.Sockets.TcpClient("127.0.0.1", 42345))
                using (var writer = new System.IO.StreamWriter(tcpClient.GetStream()))
            {
                writer.WriteLine("shutdown");
                writer.Flush();
            }
            server.Dispose();
            server = null;
        }

        /// <summary>
        /// Maps the EXIF orientation values 1 to 8 to the rotation or flip that makes the image
        /// display upright. For example, 6 gives Rotate90FlipNone and 2 gives a horizontal mirror.
        /// Any other value means no change.
        /// </summary>
        private static RotateFlipType GetOrientationToFlipType(int orientationValue)
        {
            RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;

            switch (orientationValue)
            {
                case 1:
                    rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                    break;
                case 2:
                    rotateFlipType = RotateFlipType.RotateNoneFlipX;
                    break;
                case 3:
                    rotateFlipType = RotateFlipType.Rotate180FlipNone;
                    break;
                case 4:
                    rotateFlipType = RotateFlipType.Rotate180FlipX;
                    break;
                case 5:
                    rotateFlipType = RotateFlipType.Rotate90FlipX;
                    break;
                case 6:
                    rotateFlipType = RotateFlipType.Rotate90FlipNone;
                    break;
                case 7:
                    rotateFlipType = RotateFlipType.Rotate270FlipX;
                    break;
                case 8:
                    rotateFlipType = RotateFlipType.Rotate270FlipNone;
                    break;
                default:
                    rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                    break;
            }
            return rotateFlipType;
        }

        /// <summary>
        /// Returns the codec whose FormatID equals the format's Guid, or null when no codec
        /// matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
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
        /// The camera SDK raises this on one of its own threads, so RefreshCamera is run on the UI
        /// thread through Invoke. Errors are reported as not severe.
        /// </summary>
        private void APIHandler_CameraAdded(EOSDigital.API.CanonAPI sender)
        {
            try
            {
                Invoke((Action)delegate { RefreshCamera(); });
            }
            catch (Exception ex)
            {
                ReportError(ex.Message, false);
            }
        }

        private void MainCamera_StateChanged(EOSDigital.API.Camera sender, EOSDigital.SDK.StateEventID eventID, int parameter)
        {
            try
            {
                // Only a Shutdown event, and only while IsInit is set, closes the session.
                if (eventID == EOSDigital.SDK.StateEventID.Shutdown && IsInit)
                {
                    Invoke((Action)delegate { CloseSession(); });
                }
            }
            catch (Exception ex)
            {
                ReportError(ex.Message, false);
            }
        }

        private void MainCamera_ProgressChanged(object sender, int progress)
        {
            try
            {
                // The empty delegate does no work and only waits for the UI thread to run it.
                Invoke((Action)delegate { });
            }
            catch (Exception ex)
            {
                ReportError(ex.Message, false);
            }
        }

        private void MainCamera_DownloadReady(EOSDigital.API.Camera sender, EOSDigital.API.DownloadInfo Info)
        {
            try
            {
                //find the next available file name in the local directory.
                //For example, if IMG_0001.JPG already exists, the image number is incremented to IMG_0002.JPG
                int i = 1;
                string filename = "IMG_";
                string savePath = "0001";
                string ext = ".JPG";
                string tempSavePath = savePath;
                while (System.IO.File.Exists(Path.Combine(Application.LocalUserAppDataPath, filename + tempSavePath + ext)))
                {
                    var num = (int.Parse(savePath) + i);
                    tempSavePath = num.ToString("0000");
                    i++;
                }

                // The Invoke assigns the same folder again, on the UI thread.
                string dir = Application.LocalUserAppDataPath;
                Invoke((Action)delegate { dir = Application.LocalUserAppDataPath; });
                // DownloadFile writes the image into dir, and AddFile is then given dir joined
                // with Info.FileName.
                sender.DownloadFile(Info, dir);
                Invoke((Action)delegate { });
                Cursor.Current = Cursors.WaitCursor;
                m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, Info.FileName));
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                ReportError(ex.Message, false);
            }
        }

        private void ErrorHandler_NonSevereErrorHappened(object sender, EOSDigital.SDK.ErrorCode ex)
        {
            // Shows the error code's name and its value as uppercase hexadecimal with no prefix,
            // so 0x2C appears as 2C.
            ReportError($"SDK Error code: {ex} ({((int)ex).ToString("X")})", false);
        }

        private void ErrorHandler_SevereErrorHappened(object sender, Exception ex)
        {
            ReportError(ex.Message, true);
        }

        private void CloseSession()
        {
            MainCamera.CloseSession();
        }

        /// <summary>
        /// Rebuilds the list box from the SDK's camera list. If a session is open, the current
        /// camera is selected again, and FindIndex gives -1, clearing the selection, when that
        /// camera is no longer listed. Otherwise the first camera is selected and its session
        /// opened, with images set to save to the host and the host's capacity reported. An empty
        /// list selects nothing.
        /// </summary>
        private void RefreshCamera()
        {
            CameraListBox.Items.Clear();
            CamList = APIHandler.GetCameraList();
            foreach (EOSDigital.API.Camera cam in CamList)
            {
                CameraListBox.Items.Add(cam.DeviceName);
            }
            if (MainCamera?.SessionOpen == true)
            {
                CameraListBox.SelectedIndex = CamList.FindIndex(t => t.ID == MainCamera.ID);
            }
            else if (CamList.Count > 0)
            {
                CameraListBox.SelectedIndex = 0;
                OpenSession();
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.SaveTo, (int)EOSDigital.SDK.EDSDK.EdsSaveTo.Host);
                MainCamera.SetCapacity(4096, int.MaxValue);
            }
        }

        private void OpenSession()
        {
            // Nothing happens without a selection. The camera chosen here becomes MainCamera,
            // which the other handlers use.
            if (CameraListBox.SelectedIndex >= 0)
            {
                MainCamera = CamList[CameraListBox.SelectedIndex];
                MainCamera.OpenSession();
                // The handlers are attached after OpenSession, so events from this camera reach
                // the form's download and state logic.
                MainCamera.ProgressChanged += new EOSDigital.API.ProgressHandler(MainCamera_ProgressChanged);
                MainCamera.StateChanged += new EOSDigital.API.StateChangeHandler(MainCamera_StateChanged);
                MainCamera.DownloadReady += new EOSDigital.API.DownloadHandler(MainCamera_DownloadReady);

                // The aperture, shutter and ISO lists are read once, when the session opens.
                AvList = MainCamera.GetSettingsList(EOSDigital.SDK.PropertyID.Av);
                TvList = MainCamera.GetSettingsList(EOSDigital.SDK.PropertyID.Tv);
                ISOList = MainCamera.GetSettingsList(EOSDigital.SDK.PropertyID.ISO);
            }
        }
    }
}
