/*
 * Drives a DirectShow camera preview and single-frame grabbing, and imports photos that arrive
 * over the network into the app data folder, then hands each one to m_Controller.AddFile. Preview
 * setup builds a filter graph, puts a VMR7 or VMR9 renderer in windowless mode over panel1, and
 * hooks form paint, resize, move and display-change events so the video stays positioned and
 * repainted; CloseInterfaces undoes all of this and must run before a new graph is built. Each
 * sample grabber asks for RGB24 frames and copies one frame into m_ipBuffer or m_ipBuffer2 when
 * the matching want flag is set, then signals an event. Two import paths share a pattern: write
 * each image, undo its EXIF orientation, save it as a quality-100 JPEG under the first free name,
 * and register it. One path uses a WebSocket server that receives zipped photos; the other uses
 * digest-authenticated HTTP that downloads JPEGs from a camera. Both finish by calling
 * iPhoneStopListener, disableSnowy and disableAirnef.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Linq;
using DirectShowLib;
using DirectShowLib.Utils;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Fleck;
using Newtonsoft.Json;

namespace PelvaBex
{
    public partial class Form1 : Form, ISampleGrabberCB, ISampleGrabber2CB
    {
        private void ShowCapturePinProps()
        {
            // Clearing both want flags first stops either BufferCB from copying into a buffer
            // while the graph is being torn down.
            m_WantOne = false;
            m_WantOne2 = false;
            panel1.Visible = true;
            textBox1.Text = "0";
            ButtonPressed = 0;
            // CloseInterfaces must run before graphBuilder is reassigned, or the old graph and its
            // COM references are never stopped or released.
            CloseInterfaces();
            // A temporary graph holding only the capture filter, so the device's own property page
            // can be shown for its capture pin before the full preview graph is built.
            graphBuilder = new FilterGraph() as IGraphBuilder;
            ICaptureGraphBuilder2 m_CaptureGraph = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
            DsError.ThrowExceptionForHR(m_CaptureGraph.SetFiltergraph(graphBuilder));

            // Throws if nothing is selected in comboBox1, because SelectedItem is then null.
            String theVideoCap = comboBox1.SelectedItem.ToString();
            capFilter = CreateFilter(FilterCategory.VideoInputDevice, theVideoCap);

            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(capFilter, theVideoCap));

            //Find Capture Pin
            pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

            //Display Pin Property
            DisplayPinPropertyPage(this, pCaptureOut);

            // Rebuilds the working graph after the property page has changed the capture pin's
            // settings.
            ChangeGraph();
        }

        private void ConfigureVMR9InWindowlessMode()
        {
            // Casting pRenderer to the VMR9 config interface throws InvalidCastException if the
            // renderer in pRenderer is not a VMR9 filter.
            IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)pRenderer;
            // Asking for 4 streams switches the VMR into mixing mode with four input pins; this
            // must happen before any pin is connected to the renderer.
            filterConfig.SetNumberOfStreams(4);
            filterConfig.SetRenderingMode(VMR9Mode.Windowless);

            windowlessCtrlVmr9 = (IVMRWindowlessControl9)pRenderer;
            windowlessCtrlVmr9.SetVideoClippingWindow(panel1.Handle);
            windowlessCtrlVmr9.SetAspectRatioMode(VMR9AspectRatioMode.LetterBox);

            // Handlers are added on each configure; CloseInterfaces removes them, so each graph
            // build needs a matching teardown or the events fire twice.
            AddHandlers();
            // Positions the video once right away; the handler ignores both arguments, so null is
            // accepted.
            Form1_ResizeMove(null, null);
        }


        /// <summary>
        /// Same sequence as the VMR9 setup, using the VMR7 interfaces; only one of the two
        /// windowless controls is used, depending on Settings.EnableVMR9.
        /// </summary>
        private void ConfigureVMR7InWindowlessMode()
        {
            IVMRFilterConfig filterConfig = (IVMRFilterConfig)pRenderer;
            filterConfig.SetNumberOfStreams(4);
            filterConfig.SetRenderingMode(VMRMode.Windowless);

            windowlessCtrlVmr7 = (IVMRWindowlessControl)pRenderer;
            windowlessCtrlVmr7.SetVideoClippingWindow(panel1.Handle);
            windowlessCtrlVmr7.SetAspectRatioMode(VMRAspectRatioMode.LetterBox);

            AddHandlers();
            Form1_ResizeMove(null, null);
        }

        private void AddHandlers()
        {
            this.Paint += new PaintEventHandler(Form1_Paint);
            this.Resize += new EventHandler(Form1_ResizeMove);
            this.Move += new EventHandler(Form1_ResizeMove);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        private void RemoveHandlers()
        {
            // Removal works with fresh delegates because delegates compare equal when their target
            // and method match.
            this.Paint -= new PaintEventHandler(Form1_Paint);
            this.Resize -= new EventHandler(Form1_ResizeMove);
            this.Move -= new EventHandler(Form1_ResizeMove);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// Maps the configured capture size to a width:height pair, then fits the active renderer
        /// to panel1's client area.
        /// </summary>
        private void Form1_ResizeMove(object sender, EventArgs e)
        {
            int theActualVideoWidthFromCamera = VIDEOWIDTHCAPTURE;
            int theActualVideoHeightFromCamera = VIDEOHEIGHTCAPTURE;

            // Example: VIDEOWIDTHCAPTURE 640 and VIDEOHEIGHTCAPTURE 480 give 640/480, about
            // 1.3333, which the first branch turns into 4:3; 1280×720 gives 16:9.
            float theWidthRatioHeightRatio = (float)theActualVideoWidthFromCamera / (float)theActualVideoHeightFromCamera;

            // Matching compares the ratio's default string form, so a ratio that is not listed
            // leaves widthRatio and heightRatio at whatever values they held before.
            if(theWidthRatioHeightRatio.ToString() == "1.333333")
            {
                widthRatio = 4;
                heightRatio = 3;
            }

            if (theWidthRatioHeightRatio.ToString() == "1.25")
            {
                widthRatio = 5;
                heightRatio = 4;
            }

            if (theWidthRatioHeightRatio.ToString() == "1.777778")
            {
                widthRatio = 16;
                heightRatio = 9;
            }

            if (theWidthRatioHeightRatio.ToString() == "1.566667")
            {
                widthRatio = 3;
                heightRatio = 2;
            }

            if (theWidthRatioHeightRatio.ToString() == "1.5")
            {
                widthRatio = 3;
                heightRatio = 2;
            }

            // The windowless VMR7 control takes priority; if there is none, the plain IVideoWindow
            // is stretched over the whole panel instead.
            if (!Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    windowlessCtrlVmr7.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
                }
                else if (videoWindow != null)
                {
                    videoWindow.SetWindowPosition(0, 0, panel1.ClientRectangle.Width, panel1.ClientRectangle.Height);
                }
            }
            else if (windowlessCtrlVmr9 != null)
            {
                windowlessCtrlVmr9.SetVideoPosition(null, DsRect.FromRectangle(panel1.ClientRectangle));
            }
        }

        /// <summary>
        /// A windowless renderer has no window of its own to repaint, so while the graph runs, each
        /// form paint passes a device context to RepaintVideo.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            FilterState state;
            (graphBuilder as IMediaControl).GetState(0, out state);
            if (state == FilterState.Running)
            {
                if (!Properties.Settings.Default.EnableVMR9)
                {
                    if (windowlessCtrlVmr7 != null)
                    {
                        // The HDC must be released before the Graphics object is used again;
                        // GetHdc locks it until then.
                        IntPtr hdc = e.Graphics.GetHdc();
                        windowlessCtrlVmr7.RepaintVideo(panel1.Handle, hdc);
                        e.Graphics.ReleaseHdc(hdc);
                    }
                }
                else if (windowlessCtrlVmr9 != null)
                {
                    IntPtr hdc = e.Graphics.GetHdc();
                    windowlessCtrlVmr9.RepaintVideo(panel1.Handle, hdc);
                    e.Graphics.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>
        /// Lets the windowless renderer adapt when the display mode or monitor layout changes.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (!Properties.Settings.Default.EnableVMR9)
            {
                if (windowlessCtrlVmr7 != null)
                {
                    windowlessCtrlVmr7.DisplayModeChanged();
                }
            }
            else if (windowlessCtrlVmr9 != null)
            {
                windowlessCtrlVmr9.DisplayModeChanged();
            }
        }

        /// <summary>
        /// Reads the size the grabber actually negotiated and records the frame width, height and
        /// bytes per row for later use of the copied buffer.
        /// </summary>
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();
            sampGrabber.GetConnectedMediaType(media);
            // Returns early when the connected type has no VideoInfoHeader, so m_VIDEOWIDTH,
            // m_VIDEOHEIGHT and m_stride keep their previous values.
            if (media.formatType != FormatType.VideoInfo || media.formatPtr == IntPtr.Zero)
            {
                return;
            }

            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));

            m_VIDEOWIDTH = videoInfoHeader.BmiHeader.Width;
            m_VIDEOHEIGHT = videoInfoHeader.BmiHeader.Height;
            // Bytes per row from bits per pixel; e.g. an RGB24 frame 640 wide gives 640 × (24 / 8)
            // = 1920.
            m_stride = m_VIDEOWIDTH * (videoInfoHeader.BmiHeader.BitCount / 8);

            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        /// <summary>
        /// Same as SaveSizeInfo, but for the second grabber; both write the same shared size
        /// fields, so the last grabber read wins.
        /// </summary>
        private void SaveSizeInfo2(ISampleGrabber2 sampGrabber2)
        {
            AMMediaType media = new AMMediaType();
            sampGrabber2.GetConnectedMediaType(media);
            if (media.formatType != FormatType.VideoInfo || media.formatPtr == IntPtr.Zero)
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


        // Read http://msdn.microsoft.com/library/default.asp?url=/library/en-us/directshow/htm/keepingthevideorendererwithintherectanglewhenresizing.asp
        // for details on keeping video in the specified rectangle

        private void AdjustVideoPosition()
        {
            // Letterboxes or pillarboxes the video inside panel1 while keeping its aspect ratio;
            // it does nothing unless both basicVideo and videoWindow are set.
            if ((basicVideo != null) && (videoWindow != null))
            {
                int Width, Height;
                int Client_Width = panel1.ClientSize.Width;
                int Client_Height = panel1.ClientSize.Height;
                basicVideo.get_VideoWidth(out Width);
                basicVideo.get_VideoHeight(out Height);
                double image_aspect = (double)Width / (double)Height;
                double window_aspect = (double)Client_Width / (double)Client_Height;
                Rectangle rect;

                // Example: a 640×480 video (1.333) in an 800×400 panel (2.0) takes the else
                // branch: new_width = 400 × 1.333 = 533, x = (800 − 533) / 2 = 133, giving the
                // rectangle (133, 0, 533, 400).
                if (image_aspect > window_aspect)
                {
                    int new_height = (int)(Client_Width / image_aspect);
                    int y = (Client_Height - new_height) / 2;
                    rect = new Rectangle(0, y, Client_Width, new_height);
                }
                else
                {
                    int new_width = (int)(Client_Height * image_aspect);
                    int x = (Client_Width - new_width) / 2;
                    rect = new Rectangle(x, 0, new_width, Client_Height);
                }

                // Rectangle Right − Left and Bottom − Top are simply the width and height computed
                // above.
                videoWindow.SetWindowPosition(rect.Left, rect.Top,
                                    rect.Right - rect.Left,
                                    rect.Bottom - rect.Top);
            }
        }

        /// <summary>
        /// The local videoWindow hides the field with the same name, so this method leaves the
        /// field untouched.
        /// </summary>
        private void HideVideoWindow(Control hControl)
        {
            IVideoWindow videoWindow = graphBuilder as IVideoWindow;

            // Set the video window to be a child of the given control
            DsError.ThrowExceptionForHR(videoWindow.put_Owner(hControl.Handle));

            // Set video window style
            DsError.ThrowExceptionForHR(videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings));

            // Hide the video window
            DsError.ThrowExceptionForHR(videoWindow.put_Visible(DirectShowLib.OABool.False));

            // Size the video window to the control's client area
            Rectangle hControlRect = hControl.ClientRectangle;
            // ClientRectangle starts at 0,0, so Right and Bottom are the control's client width
            // and height.
            DsError.ThrowExceptionForHR(videoWindow.SetWindowPosition(0, 0, hControlRect.Right, hControlRect.Bottom));
        }

        /// <summary>
        /// Restricts the grabber to RGB24 video, so that BufferCB always receives 3 bytes per
        /// pixel; the graph fails to connect if no upstream converter can supply that type.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media));

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber
            DsError.ThrowExceptionForHR(sampGrabber.SetCallback(this, 1));
        }

        /// <summary>
        /// Duplicate of ConfigureSampleGrabber for the second grabber; its frames arrive through
        /// the ISampleGrabber2CB callbacks.
        /// </summary>
        private void ConfigureSampleGrabber2(ISampleGrabber2 sampGrabber2)
        {
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampGrabber2.SetMediaType(media));

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber
            DsError.ThrowExceptionForHR(sampGrabber2.SetCallback(this, 1));
        }

        /// <summary>
        /// Changes the pin's current format in place: width, height and bit count are overwritten
        /// only when the argument is positive, so 0 keeps the device's current value.
        /// </summary>
        private void SetConfigParms(IPin pin, int iWidth, int iHeight, short iBPP)
        {
            AMMediaType media;
            VideoInfoHeader v;
            IAMStreamConfig videoStreamConfig = pin as IAMStreamConfig;
            // Pins that do not expose IAMStreamConfig are left unchanged.
            if (videoStreamConfig == null)
            {
                return;
            }

            DsError.ThrowExceptionForHR(videoStreamConfig.GetFormat(out media));

            try
            {
                v = new VideoInfoHeader();
                // Copies the native header into the managed VideoInfoHeader, edits it, and writes
                // it back to the same memory before SetFormat.
                Marshal.PtrToStructure(media.formatPtr, v);
                if (iWidth > 0) { v.BmiHeader.Width = iWidth; }
                if (iHeight > 0) { v.BmiHeader.Height = iHeight; }
                if (iBPP > 0) { v.BmiHeader.BitCount = iBPP; }
                Marshal.StructureToPtr(v, media.formatPtr, false);

                // Called here to refresh the MJPEG field, which decides the subtype below.
                SetAndGetAllAvailableResolution(pin);

                // When MJPEG is "YES", the subtype becomes MJPG while the edited width and height
                // stay.
                if(MJPEG == "YES")
                {
                    media.majorType = MediaType.Video;
                    media.subType = MediaSubType.MJPG;
                    media.formatType = FormatType.VideoInfo;
                }

                videoStreamConfig.SetFormat(media);
            }
            finally
            {
                // The media type from GetFormat is freed even when SetFormat or the marshaling
                // throws.
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }

        /// <summary>
        /// Walks every capability the pin reports. MJPEG is reset on each pass, so after the loop
        /// it is "YES" only when the last capability's subtype is MJPG.
        /// </summary>
        public void SetAndGetAllAvailableResolution(IPin VideoOutPin)
        {
            IAMStreamConfig streamConfig = (IAMStreamConfig)VideoOutPin;
            AMMediaType VideoMediaType = new AMMediaType();
            VideoInfoHeader VideoInfoHeader = new VideoInfoHeader();

            int VideoStreamConfigSize = 0, VideoStreamConfigCount = 0;
            IntPtr Video_Struct_Config_Ptr;

            // The size value sets how large a buffer GetStreamCaps needs for its capability
            // structure.
            streamConfig.GetNumberOfCapabilities(out VideoStreamConfigCount, out VideoStreamConfigSize);
            Video_Struct_Config_Ptr = Marshal.AllocCoTaskMem(VideoStreamConfigSize);
            for (int i = 0; i < VideoStreamConfigCount; i++)
            {
                streamConfig.GetStreamCaps(i, out VideoMediaType, Video_Struct_Config_Ptr);
                Marshal.PtrToStructure(VideoMediaType.formatPtr, VideoInfoHeader);

                MJPEG = "";
                if(VideoMediaType.subType == MediaSubType.MJPG)
                {
                    MJPEG = "YES";
                }
            }
        }

        /// <summary>
        /// Shows the standard property frame for a pin; it returns false without showing anything
        /// when the pin offers no property pages.
        /// </summary>
        public bool DisplayPinPropertyPage(Form form, IPin pin)
        {
            if (!(pin is ISpecifyPropertyPages spec))
            {
                return false;
            }

            DsError.ThrowExceptionForHR(pin.QueryPinInfo(out PinInfo info));

            DsError.ThrowExceptionForHR(spec.GetPages(out DsCAUUID cauuid));

            object objectPin = pin;

            // A single object, the pin, is passed by reference along with the array of page ids
            // returned by GetPages.
            int hr = OleCreatePropertyFrame(
                form.Handle, 0, 0, info.name, 1,
                ref objectPin, cauuid.cElems, cauuid.pElems, 0, 0, IntPtr.Zero);

            // The page-id array is freed before hr is checked, so it is released even when the
            // frame fails.
            Marshal.FreeCoTaskMem(cauuid.pElems);
            DsError.ThrowExceptionForHR(hr);

            return true;
        }

        /// <summary>
        /// Stops and dismantles the current graph, then releases the renderer, graph, video control
        /// and still pin; every field is nulled so a repeat call does nothing.
        /// </summary>
        private void CloseInterfaces()
        {
            // Stop media playback
            try
            {
                if (graphBuilder != null)
                {
                    // The running-object-table registration is disposed first, so the graph is no
                    // longer published once teardown starts.
                    if(m_rot != null)
                    {
                        m_rot.Dispose();
                        m_rot = null;
                    }

                    IMediaControl mediaCtrl = graphBuilder as IMediaControl;

                    // Pause before Stop moves the graph through the usual running → paused →
                    // stopped order.
                    mediaCtrl.Pause();
                    mediaCtrl.Stop();

                    FilterGraphTools.DisconnectAllPins(graphBuilder);
                    FilterGraphTools.RemoveAllFilters(graphBuilder);
                    FilterGraphTools.DisconnectAllPins(graphBuilder);
                    FilterGraphTools.RemoveAllFilters(graphBuilder);

                    // Removed only on this path, so an exception earlier in the try leaves the
                    // form event handlers attached.
                    RemoveHandlers();
                }
            }
            catch (Exception)
            {
            }

            // Release DirectShow interfaces
            if (pRenderer != null)
            {
                Marshal.ReleaseComObject(pRenderer);
                pRenderer = null;
                // windowlessCtrlVmr9 and videoWindow were casts of the released renderer, so they
                // are cleared with it.
                windowlessCtrlVmr9 = null;
                videoWindow = null;
            }
            if (graphBuilder != null)
            {
                Marshal.ReleaseComObject(graphBuilder);
                graphBuilder = null;
                // mediaControl is another view of graphBuilder, so it is cleared once the graph is
                // released.
                mediaControl = null;
            }

            if (m_VidControl != null)
            {
                Marshal.ReleaseComObject(m_VidControl);
                m_VidControl = null;
            }

            if (m_pinStill != null)
            {
                Marshal.ReleaseComObject(m_pinStill);
                m_pinStill = null;
            }
        }

        /// <summary>
        /// Not selected by SetCallback(this, 1). If it is called, it releases the sample and
        /// returns 0 so streaming continues.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        // Copy the frame when a picture is wanted and signal that it is ready
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // One-shot capture: the flag is cleared before copying, so each request copies exactly
            // one frame even though this runs for every frame on the streaming thread.
            if (m_WantOne)
            {
                m_WantOne = false;
                // m_ipBuffer must hold at least BufferLen bytes, which is m_stride × m_VIDEOHEIGHT
                // for the RGB24 type.
                CopyMemory(m_ipBuffer, pBuffer, BufferLen);
                // Releases the thread waiting on m_PictureReady once the copy is complete.
                m_PictureReady.Set();
            }

            return 0;
        }

        int ISampleGrabber2CB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        // Copy the frame when a picture is wanted and signal that it is ready
        int ISampleGrabber2CB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Same one-shot handshake for the second grabber, using m_WantOne2, m_ipBuffer2 and
            // m_PictureReady2.
            if (m_WantOne2)
            {
                m_WantOne2 = false;
                CopyMemory(m_ipBuffer2, pBuffer, BufferLen);
                m_PictureReady2.Set();
            }

            return 0;
        }

        /// <summary>
        /// Extracts test.zip into the app data folder, deletes it, then turns each extracted
        /// Transfer*.jpg into an upright, quality-100 iPhoneSnapN.jpg and hands it to m_Controller.
        /// </summary>
        private void processZipFile()
        {
            /*
            * Unzip the file.
            */
            string theFilename = Application.LocalUserAppDataPath + "\\test.zip";
            string _targetFolder = Path.GetFullPath(Application.LocalUserAppDataPath);
            // The trailing separator makes the prefix check match whole folder names, so a sibling
            // such as "...Data2" cannot pass as "...Data".
            string _targetPrefix = _targetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? _targetFolder : _targetFolder + Path.DirectorySeparatorChar;
            using (var archive = System.IO.Compression.ZipFile.OpenRead(theFilename))
            {
                foreach (var entry in archive.Entries)
                {
                    string destination = Path.GetFullPath(Path.Combine(_targetFolder, entry.FullName));
                    // Any entry that resolves outside the folder aborts the whole extraction with
                    // IOException; entries extracted before it stay on disk, and test.zip is not
                    // deleted.
                    if (!destination.StartsWith(_targetPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Extracting the zip entry would place it outside the target folder.");
                    }

                    // An entry with an empty Name is a directory entry, so only the folder is
                    // created.
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    // overwrite is false, so an entry whose target file already exists throws.
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, destination, false);
                }
            }
            File.Delete(theFilename);

            /*
             * List out all the jpg files in the folder.
             */
            Files.Helpers.NaturalStringComparer naturalComparer = new Files.Helpers.NaturalStringComparer();
            DirectoryInfo d = new DirectoryInfo(Application.LocalUserAppDataPath);
            // Files are handled in the order naturalComparer gives their full paths.
            foreach (FileInfo file in d.GetFiles("Transfer*.jpg").OrderBy(fi => fi.FullName, naturalComparer))
            {
                // The counter restarts for each file, so every file probes again from
                // iPhoneSnap.jpg; e.g. if iPhoneSnap.jpg and iPhoneSnap1.jpg exist, the next file
                // is saved as iPhoneSnap2.jpg.
                int counter = 1;
                string namePrefix = "iPhoneSnap";
                string extension = ".jpg";
                string fileName = namePrefix;
                while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)))
                {
                    fileName = namePrefix + counter;
                    counter++;
                }

                // Reading the bytes into memory means the image does not lock the Transfer file,
                // so it can be deleted below.
                MemoryStream stream = new MemoryStream(File.ReadAllBytes(file.FullName));
                Image thumb = null;
                using (thumb = Image.FromStream(stream))
                {
                    if (thumb.RawFormat.Equals(ImageFormat.Jpeg))
                    {
                        foreach (PropertyItem prop in thumb.PropertyItems)
                        {
                            // 274 is the EXIF Orientation tag. The image is rotated to match, and
                            // the tag is removed so viewers do not rotate it a second time.
                            if (prop.Id == 274)
                            {
                                RotateFlipType flip = GetOrientationToFlipType(thumb.GetPropertyItem(prop.Id).Value[0]);
                                thumb.RotateFlip(flip);
                                thumb.RemovePropertyItem(prop.Id);
                            }
                        }
                    }

                    /*
                     * Rename the jpg to iPhoneSnap.jpg and iPhoneSnap1.jpg and iPhoneSnap2.jpg, etc querying the filesystem
                     */
                    filenameArray.Add(file.Name);
                    EncoderParameters psParameters = new EncoderParameters(1);
                    psParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                    thumb.Save(Path.Combine(Application.LocalUserAppDataPath, fileName + extension), GetEncoder(ImageFormat.Jpeg), psParameters);
                }

                /*
                 * Delete the file.
                 */
                File.Delete(file.FullName);

                Cursor.Current = Cursors.WaitCursor;
                this.m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, fileName + extension));
                Cursor.Current = Cursors.Default;
                // Pauses 200 ms after each file is registered before the next one is processed.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Starts the helper process and a WebSocket server on port 8181 on all interfaces; each
        /// non-SHUTDOWN message is taken as a base64-encoded zip of photos.
        /// </summary>
        private void iPhoneListener()
        {
            ProcessStartInfo s = new ProcessStartInfo();
            s.FileName = ProgramFilesx86() + "\\LANRAREL Snapshot\\BroadcastMulticastDNS.exe";
            s.Arguments = "asdf";
            Process.Start(s);

            ProgressDialog progressDialog = new ProgressDialog();

            allSockets = new List<IWebSocketConnection>();

            server = new WebSocketServer("ws://0.0.0.0:8181");
            server.Start(socket =>
            {
                // Connections are tracked only on open; closed sockets stay in the list until
                // pruned after a transfer.
                socket.OnOpen = () => { Console.WriteLine("Open!"); allSockets.Add(socket); };
                socket.OnClose = () => Console.WriteLine("Close!");
                // Fleck runs this on its own threads, so UI changes below go through BeginInvoke.
                socket.OnMessage = receivedMessage =>
                {
                    if (receivedMessage == "SHUTDOWN")
                    {
                        socket.Close();
                    }
                    else
                    {
                        // A message that is neither "SHUTDOWN" nor valid base64 makes
                        // FromBase64String throw before anything is written.
                        Byte[] bytes = Convert.FromBase64String(receivedMessage);
                        File.WriteAllBytes(Application.LocalUserAppDataPath + "\\test.zip", bytes);

                        /*
                         *  Process the .zip file.
                         */
                        processZipFile();

                        // Restores button3's default color on the UI thread.
                        this.BeginInvoke(new System.Threading.ThreadStart(() => button3.BackColor = System.Drawing.SystemColors.Control));
                        // Keeps only live connections; each one is sent the same bytes back,
                        // prefixed with "RESULT:", and then closed.
                        allSockets = allSockets.Where(x => x.IsAvailable).ToList();
                        foreach (var connection in allSockets)
                        {
                            if (connection.IsAvailable)
                            {
                                connection.Send("RESULT:" + System.Convert.ToBase64String(bytes));
                                connection.Close();
                            }
                        }
                        // Tears down the listener from inside its own message handler once a
                        // single zip has been processed.
                        iPhoneStopListener();
                        disableSnowy();
                        disableAirnef();
                    }
                };
            });
        }

        /// <summary>
        /// Downloads every JPEG from the camera reached over Wi-Fi, deletes each one on the camera,
        /// rotates it upright, saves it as CCAPI_SnapN.jpg and registers it.
        /// </summary>
        private void CanonCCAPI_Start()
        {
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) =>
            {
                return true;
            };

            wifi = new WifiConnection(false);
            // A null host means no camera connection was made, and the method ends without
            // contacting anything.
            string HOST = wifi.Execute();
            if(HOST == null)
            {
                return;
            }

            digest = new DigestAuthFixer(HOST);

            string method = null;
            string responseBody = digest.GrabResponse("/");
            // A second attempt is made before asking the user to check the credentials.
            if (responseBody == "UnAuthorized!")
            {
                responseBody = digest.GrabResponse("/");
                if (responseBody == "UnAuthorized!")
                {
                    MessageBox.Show("Canon Camera has the wrong username or password. Check the credentials or power cycle the camera.");
                    return;
                }
            }

            string methodKeyName = "path";
            // Probes the API versions in order. If ver100 answers, list entries are read from the
            // "url" key; if ver100 is missing and ver110 or ver120 answers, they are read from
            // "path". If all three are missing, the method returns.
            responseBody = digest.GrabResponse("/ver100/contents");
            if (responseBody == "Directory Not Found (404)")
            {
                responseBody = digest.GrabResponse("/ver110/contents");

            }
            else
            {
                methodKeyName = "url";
            }

            if (responseBody == "Directory Not Found (404)")
            {
                responseBody = digest.GrabResponse("/ver120/contents");
            }

            if (responseBody == "Directory Not Found (404)")
            {
                return;
            }

            // Takes the first listed entry, unescapes "\/" and makes it relative: the host is
            // stripped from a url, or "/ccapi" from a path, so it can be passed back to
            // GrabResponse.
            method = Newtonsoft.Json.Linq.JObject.Parse(responseBody)[methodKeyName][0].ToString().Replace("\\/", "/");
            if (methodKeyName == "url")
            {
                method = method.Replace(HOST, "");
            }
            else
            {
                method = method.Replace("/ccapi", "");
            }

            // Descends one more level by taking the first entry of that listing the same way.
            responseBody = digest.GrabResponse(method);
            method = Newtonsoft.Json.Linq.JObject.Parse(responseBody)[methodKeyName][0].ToString().Replace("\\/", "/");
            if (methodKeyName == "url")
            {
                method = method.Replace(HOST, "");
            }
            else
            {
                method = method.Replace("/ccapi", "");
            }

            // Asks the final level for its JPEG entries only.
            string resultingPath = method + "?type=jpeg";
            responseBody = digest.GrabResponse(resultingPath);

            // An empty list returns before the progress dialog thread is started.
            if (responseBody == "{\"path\":[]}" || responseBody == "{\"url\":[]}")
            {
                return;
            }

            progressDialogThread = new Thread(showProgressDialog);
            progressDialogThread.Start();


            if (methodKeyName == "url")
            {
                var definition = new { url = new List<string>() };
                var result = JsonConvert.DeserializeAnonymousType(responseBody, definition);

                // This counter is shared across the loop, so names keep climbing: if
                // CCAPI_Snap.jpg exists, files become CCAPI_Snap1.jpg, CCAPI_Snap2.jpg and so on.
                int counter = 1;
                string namePrefix = "CCAPI_Snap";
                string extension = ".jpg";
                string fileName = namePrefix;
                foreach (string fil in result.url)
                {
                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)))
                    {
                        fileName = namePrefix + counter;
                        counter++;
                    }

                    string con = fil;
                    // The absolute url is made relative to the host before it is downloaded and
                    // then deleted on the camera.
                    con = con.Replace(HOST, "");
                    digest.DownloadFile(con, Path.Combine(Application.LocalUserAppDataPath, fileName + extension));
                    digest.DeleteFile(con);

                    //Rotate image if potential jpeg.
                    MemoryStream stream = new MemoryStream(File.ReadAllBytes(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)));
                    using (Image thumb = Image.FromStream(stream))
                    {
                        if (thumb.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (PropertyItem prop in thumb.PropertyItems)
                            {
                                if (prop.Id == 274)
                                {
                                    // Only orientations 6, 8 and 3 are rotated. The tag is removed
                                    // for any value, and the loop stops after the first rotation.
                                    int orientation = prop.Value[0];
                                    thumb.RemovePropertyItem(prop.Id);
                                    if (orientation == 6)
                                    {
                                        thumb.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    else if (orientation == 8)
                                    {
                                        thumb.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    else if (orientation == 3)
                                    {
                                        thumb.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }
                        EncoderParameters psParameters = new EncoderParameters(1);
                        psParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                        thumb.Save(Path.Combine(Application.LocalUserAppDataPath, fileName + extension), GetEncoder(ImageFormat.Jpeg), psParameters);
                    }

                    Cursor.Current = Cursors.WaitCursor;
                    this.m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, fileName + extension));
                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                // The path form is read through Root, whose Path list holds the entry strings.
                Root results = JsonConvert.DeserializeObject<Root>(responseBody);
                int counter = 1;
                string namePrefix = "CCAPI_Snap";
                string extension = ".jpg";
                string fileName = namePrefix;
                foreach (string fil in results.Path)
                {
                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)))
                    {
                        fileName = namePrefix + counter;
                        counter++;
                    }

                    string con = fil;
                    // Quotes and the "/ccapi" prefix are stripped so the entry becomes a path
                    // DigestAuthFixer accepts.
                    con = con.Replace("\"", "");
                    con = con.Replace("/ccapi", "");
                    digest.DownloadFile(con, Path.Combine(Application.LocalUserAppDataPath, fileName + extension));
                    digest.DeleteFile(con);

                    //Rotate image if potential jpeg.
                    MemoryStream stream = new MemoryStream(File.ReadAllBytes(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)));
                    using (Image thumb = Image.FromStream(stream))
                    {
                        if (thumb.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (PropertyItem prop in thumb.PropertyItems)
                            {
                                if (prop.Id == 274)
                                {
                                    int orientation = prop.Value[0];
                                    thumb.RemovePropertyItem(prop.Id);
                                    if (orientation == 6)
                                    {
                                        thumb.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    else if (orientation == 8)
                                    {
                                        thumb.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    else if (orientation == 3)
                                    {
                                        thumb.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }
                        EncoderParameters psParameters = new EncoderParameters(1);
                        psParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                        thumb.Save(Path.Combine(Application.LocalUserAppDataPath, fileName + extension), GetEncoder(ImageFormat.Jpeg), psParameters);
                    }

                    Cursor.Current = Cursors.WaitCursor;
                    this.m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, fileName + extension));
                    Cursor.Current = Cursors.Default;
                }
            }
            // Clearing the flag ends the progress updater's loop before the dialog thread is
            // aborted.
            isProcessRunning = false;
            progressDialogThread.Abort();

            this.BeginInvoke(new System.Threading.ThreadStart(() => button3.BackColor = System.Drawing.SystemColors.Control));
            iPhoneStopListener();
            disableSnowy();
            disableAirnef();
        }

        /// <summary>
        /// Runs on its own thread. ShowDialog blocks that thread with its own message loop, while
        /// an inner thread moves the bar from 0 to 99 every 50 ms, 5 seconds per sweep, until
        /// isProcessRunning is false.
        /// </summary>
        private void showProgressDialog()
        {
            ProgressDialog progressDialog = new ProgressDialog();
            Thread progDiagUpdateThread = new Thread(() =>
            {
                isProcessRunning = true;
                while (isProcessRunning)
                {
                    for (int i = 0; i < 100; i++)
                    {
                        if (isProcessRunning)
                        {
                            Thread.Sleep(50);
                            progressDialog.UpdateProgress(i);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            });
            progDiagUpdateThread.Start();

            progressDialog.ShowDialog();
        }

        /// <summary>
        /// Copies in 8 KB chunks until Read returns 0; output is neither flushed nor rewound.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }

        /// <summary>
        /// Sends "shutdown" to whatever listens on local port 42345, then disposes the WebSocket
        /// server and nulls it. TcpClient throws if nothing accepts the connection.
        /// </summary>
        private void iPhoneStopListener()
        {
            using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", 42345))
            using (var sw = new StreamWriter(client.GetStream()))
            {
                sw.WriteLine("shutdown");
                sw.Flush();
            }

            server.Dispose();
            server = null;
        }

        /// <summary>
        /// Maps an EXIF orientation value from 1 to 8 to the RotateFlip that shows the image
        /// upright; e.g. 6 gives Rotate90FlipNone and 7 gives Rotate270FlipX. Unknown values leave
        /// the image as is.
        /// </summary>
        private static RotateFlipType GetOrientationToFlipType(int orientationValue)
        {
            RotateFlipType flipType = RotateFlipType.RotateNoneFlipNone;
            switch (orientationValue)
            {
                case 1:
                    flipType = RotateFlipType.RotateNoneFlipNone;
                    break;
                case 2:
                    flipType = RotateFlipType.RotateNoneFlipX;
                    break;
                case 3:
                    flipType = RotateFlipType.Rotate180FlipNone;
                    break;
                case 4:
                    flipType = RotateFlipType.Rotate180FlipX;
                    break;
                case 5:
                    flipType = RotateFlipType.Rotate90FlipX;
                    break;
                case 6:
                    flipType = RotateFlipType.Rotate90FlipNone;
                    break;
                case 7:
                    flipType = RotateFlipType.Rotate270FlipX;
                    break;
                case 8:
                    flipType = RotateFlipType.Rotate270FlipNone;
                    break;

                default:
                    flipType = RotateFlipType.RotateNoneFlipNone;
                    break;
            }
            return flipType;
        }
    }
}
