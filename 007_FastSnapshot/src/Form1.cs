/*
 * Runs a camera capture window. It builds a DirectShow graph for the device picked in comboBox1,
 * at a resolution saved per device name, and lets the user change device and pin settings through
 * property pages before rebuilding the graph. Two folder timers poll download folders filled by
 * external tools. They rotate new JPEGs by their orientation tag, save them under the user's local
 * app data, and pass them to m_Controller. Shared state ties the parts together: graphBuilder,
 * capFilter, the VIDEOWIDTHCAPTURE/VIDEOHEIGHTCAPTURE pair, filenameArray (names already imported)
 * and FileCopyNumber (the next output number). Checkbox handlers persist options to Settings and,
 * for some, an INI file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FastSnapshot.Properties;

namespace FastSnapshot
{
    /// <summary> 
    /// Summary description for Form1.
    /// </summary>
    public partial class Form1 : System.Windows.Forms.Form, ISampleGrabberCB, ISampleGrabber2CB
    {
        /// <summary>
        /// Starts the background download tool and then switches on its folder timer. Stale images
        /// are removed first, so the timer only picks up files that arrive after the tool starts.
        /// </summary>
        private void enableAirnef()
        {
            // preclear the image directory from disk before enabling
            var diAirnefImages = Directory.GetFiles(ProgramFilesx86() + "\\LANRAREL Snapshot\\Files\\airnef\\Images", "*.*");
            // A file that IsFileLocked reports as in use is left where it is. Every other file is
            // deleted.
            foreach (var fi in diAirnefImages)
            {
                var finfo = new FileInfo(fi);
                if (IsFileLocked(finfo) == false)
                {
                    System.IO.File.Delete(fi);
                }
            }

            // fetch the ip address of the camera
            StringBuilder RetVal = new StringBuilder(256);
            // Reads the camera address from the AIRNEF section of the INI file with the Win32
            // profile API. If the key is missing, the literal "Default" is returned, and a value
            // longer than the 256-character buffer is cut short.
            GetPrivateProfileString("AIRNEF", "IpAddress", "Default", RetVal, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

            // check that it's Windows OS64 before checking program files
            string ProgramFiles;
            // Two cases give the x86 folder: a 64-bit process (pointer size 8), or a 32-bit
            // process on 64-bit Windows, where PROCESSOR_ARCHITEW6432 is set. Only the output
            // directory argument uses this path. The executable and the cleanup above use
            // ProgramFilesx86().
            if (8 == IntPtr.Size
            || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                ProgramFiles = "C:\\Program Files (x86)";
            }
            else
            {
                ProgramFiles = "C:\\Program Files";
            }

            // start the thread for airnef
            var startInfo = new ProcessStartInfo
            {
                FileName =ProgramFilesx86() + "\\LANRAREL Snapshot\\Files\\airnef\\airnefcmd.exe",
                Arguments =
                    "--action getfiles --ipaddress \"" + RetVal.ToString().Replace("\"", string.Empty).TrimEnd('\\') + "\" --realtimedownload only --logginglevel normal --extlist JPG --outputdir \"" + ProgramFiles + "\\LANRAREL Snapshot\\Files\\airnef\\Images" + "\" --ifexists uniquename --slot firstfound --transferorder oldestfirst --cameratransferlist ignore",
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // The address goes inside quotes, so embedded quotes are stripped and any trailing
            // backslash is trimmed. Under Windows command-line parsing, a backslash right before
            // the closing quote would escape it.
            var process = new Process {StartInfo = startInfo, EnableRaisingEvents = true};
            process.Start();

            

            // The timer is a form component, so when this runs off the UI thread the change is
            // posted with BeginInvoke and is not made in place.
            if (InvokeRequired)
            {
                BeginInvoke((ThreadStart)(() => { airneffolderTimer.Enabled = true; }));
            }
            else
            {
                airneffolderTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Kills every running process named airnefcmd, not only the one started above. Each one is
        /// waited on and disposed before the folder timer is switched off.
        /// </summary>
        private void disableAirnef()
        {
            foreach (var p in Process.GetProcessesByName("airnefcmd"))
            {
                p.Kill();
                p.WaitForExit();
                p.Dispose();
            }

            if (InvokeRequired)
            {
                BeginInvoke((ThreadStart)(() => { airneffolderTimer.Enabled = false; }));
            }
            else
            {
                airneffolderTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Sets a one-second interval and starts the timer that toggles white balance. As in the
        /// other helpers, it marshals to the UI thread when needed.
        /// </summary>
        private void enableMD1070Timer()
        {
            if (InvokeRequired)
            {
                BeginInvoke((ThreadStart)(() =>
                {
                    MD1070Timer.Interval = 1000;
                    MD1070Timer.Enabled = true;
                }));
            }
            else
            {
                MD1070Timer.Interval = 1000;
                MD1070Timer.Enabled = true;
            }
        }

        private void disableMD1070Timer()
        {
            if (InvokeRequired)
            {
                BeginInvoke((ThreadStart)(() => { MD1070Timer.Enabled = false; }));
            }
            else
            {
                MD1070Timer.Enabled = false;
            }
        }

        /// <summary>
        /// Acts only while the graph is running and only for the two listed device names. A null
        /// graphBuilder or a stopped graph makes the tick a no-op.
        /// </summary>
        private void MD1070Timer_Tick_1(object sender, EventArgs e)
        {
            if (graphBuilder != null)
            {
                FilterState state; 
                ((IMediaControl) graphBuilder).GetState(0, out state);

                if (state == FilterState.Running)
                {
                    // SelectedItem must be non-null here. ToString on an empty selection throws.
                    string s = comboBox1.SelectedItem.ToString();
                    if (s == "USB 28xxx Device" || s == "UVC Video Device")
                    {
                        VideoProcAmpFlags flags;
                        int Min;
                        int Max;
                        int Delta;
                        int Default;
                        int Value;
                        IAMVideoProcAmp VideoProcAmp = (IAMVideoProcAmp)capFilter;

                        if (VideoProcAmp != null)
                        {
                            VideoProcAmp.GetRange(VideoProcAmpProperty.WhiteBalance, out Min, out Max, out Delta, out Default, out flags);
                            VideoProcAmp.Get(VideoProcAmpProperty.WhiteBalance, out Value, out flags);

                            // When white balance reads 25, the mode flips once per tick: Manual
                            // becomes Auto, and Auto becomes Manual on the next tick. The second
                            // check still sees the flags read before the first Set, so at most one
                            // Set runs per tick. With the 1000 ms interval the mode changes every
                            // second.
                            if (Value == 25 && flags == VideoProcAmpFlags.Manual)
                            {
                                VideoProcAmp.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Auto);
                            }
                            
                            if (Value == 25 && flags == VideoProcAmpFlags.Auto)
                            {
                                VideoProcAmp.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Manual);
                            }
                        } 
                    } 
                } 
            }
        }

        /// <summary>
        /// Reports whether another handle blocks access. The file is opened once with default
        /// sharing and then again for exclusive read. Any IOException from either open, including a
        /// missing file, counts as locked. Other exception types are not caught and reach the
        /// caller.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                using (File.Open(file.FullName, FileMode.Open))
                {
                }

                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return false;
        }

        /// <summary>
        /// Imports new JPEGs from the card-reader folder. The timer is stopped for the scan and
        /// restarted at the end, so the next tick is measured from the end of this scan.
        /// </summary>
        private void snowyfolderTimer_Tick_1(object sender, EventArgs e)
        {
            snowyfolderTimer.Enabled = false;
            const string pre = "Snowy";
            const string fileExtension = ".jpg";
            var fileName = pre + FileCopyNumber;

            var progDir = ProgramFilesx86();
            foreach (var file in Directory.GetFiles(progDir + "\\LANRAREL Snapshot\\Files"+ "\\SnowyImageCopy\\FlashAirImages", "*.jpg"))
            {
                var f = new FileInfo(file);
                // filenameArray is shared with the other folder timer and holds bare file names. A
                // name already imported from either folder is skipped here too, and so is a file
                // that is still being written.
                if (IsFileLocked(f) || filenameArray.Contains(f.Name))
                {
                }
                else
                {
                    fileName = pre + FileCopyNumber;
                    // The bytes are copied into memory first so that GDI+ holds the MemoryStream,
                    // not the source file. The file then stays free for the download tool.
                    var ms = new MemoryStream(File.ReadAllBytes(f.FullName));

                    Image img = null;
                    using (img = Image.FromStream(ms))
                    {
                        if (img.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (var prop in img.PropertyItems)
                            {
                                // EXIF orientation 6 means rotate 90° clockwise, 8 means 270° and
                                // 3 means 180°. The tag is removed before rotating, so viewers do
                                // not apply it a second time to the already-rotated pixels. Any
                                // other value still loses the tag but leaves the pixels as they
                                // are.
                                if (prop.Id == 0x112) //PropertyTagOrientation
                                {
                                    var val = prop.Value[0];
                                    img.RemovePropertyItem(0x112);
                                    if (val == 6)
                                    {
                                        img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    else if (val == 8)
                                    {
                                        img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    else if (val == 3)
                                    {
                                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }

                        // The name is recorded before saving. If a file fails to save, it is still
                        // treated as imported on later ticks.
                        filenameArray.Add(f.Name);
                        //get an ImageCodecInfo object that represents the JPEG codec.
                        var imageCodecInfo = GetEncoder(ImageFormat.Jpeg);
                        var encoderParameters = new EncoderParameters(1);
                        encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                        // Output is numbered by the shared FileCopyNumber, so names never repeat
                        // across both folders within a run. For example, with the counter at 5
                        // this writes Snowy5.jpg and the counter becomes 6.
                        var pathFilename = Path.Combine(Application.LocalUserAppDataPath, fileName + fileExtension);
                        img.Save(pathFilename, imageCodecInfo, encoderParameters);
                    }
                    // The wait cursor is shown only while the controller takes the file.
                    Cursor.Current = Cursors.WaitCursor;
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(fileName + fileExtension)));
                    Cursor.Current = Cursors.Default;
                    FileCopyNumber++;
                }
            }

            snowyfolderTimer.Enabled = true;
        }

        /// <summary>
        /// Does the same work as the other folder timer, for the download tool's Images folder and
        /// with the "Airnef" prefix. It shares filenameArray and FileCopyNumber with that timer.
        /// </summary>
        private void airneffolderTimer_Tick_1(object sender, EventArgs e)

        {
            airneffolderTimer.Enabled = false;
            const string pre = "Airnef";
            const string fileExtension = ".jpg";
            var fileName = pre + FileCopyNumber;

            var progDir = ProgramFilesx86();
            foreach (var file in Directory.GetFiles(progDir + "\\LANRAREL Snapshot\\Files" + "\\airnef\\Images", "*.jpg"))
            {
                var f = new FileInfo(file);
                if (IsFileLocked(f) || filenameArray.Contains(f.Name))
                {
                }
                else
                {
                    fileName = pre + FileCopyNumber;
                    var ms = new MemoryStream(File.ReadAllBytes(f.FullName));

                    Image img = null;
                    using (img = Image.FromStream(ms))
                    {
                        if (img.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (var prop in img.PropertyItems)
                            {
                                if (prop.Id == 0x112) //PropertyTagOrientation
                                {
                                    var val = prop.Value[0];
                                    img.RemovePropertyItem(0x112);
                                    if (val == 6)
                                    {
                                        img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    else if (val == 8)
                                    {
                                        img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    else if (val == 3)
                                    {
                                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }

                        filenameArray.Add(f.Name);
                        //get an ImageCodecInfo object that represents the JPEG codec.
                        var imageCodecInfo = GetEncoder(ImageFormat.Jpeg);
                        var encoderParameters = new EncoderParameters(1);
                        encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                        var pathFilename = Path.Combine(Application.LocalUserAppDataPath, fileName + fileExtension);
                        img.Save(pathFilename, imageCodecInfo, encoderParameters);
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(fileName + fileExtension)));
                    Cursor.Current = Cursors.Default;
                    FileCopyNumber++;
                }
            }

            airneffolderTimer.Enabled = true;
        }

        /// <summary>
        /// The C key takes a snapshot only when a graph exists. The key is still passed on to the
        /// base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData.Equals(Keys.C) && (graphBuilder != null))

                {
                    var i = 1;
                    const string pre = "FastSnapshot";
                    const string fileExtension = ".jpg";
                    var fileName = pre;
                    // Finds the first free name: FastSnapshot, then FastSnapshot1, FastSnapshot2,
                    // and so on. If FastSnapshot.jpg and FastSnapshot1.jpg exist, the loop ends
                    // with FastSnapshot2.
                    while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + fileExtension)))
                    {
                        fileName = pre + i;
                        i++;
                    }

                    Cursor.Current = Cursors.WaitCursor;
                    snapImage();

                    // This path is chosen before snapImage runs and is handed to the controller
                    // afterwards, so it must match the name under which the snapshot lands.
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, fileName + fileExtension));
                    Cursor.Current = Cursors.Default;


                }

            return base.ProcessCmdKey(ref msg, keyData);
        }


        /// <summary>
        /// Creates an empty filter graph and binds a capture graph builder to it. It also creates
        /// both picture-ready events, unsignalled. If any step fails, everything is released and
        /// the exception is rethrown.
        /// </summary>
        private void PreCapture()
        {
            DsDevice[] capDevices;

            // Get the collection of video capture devices
            capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);


            try
            {
                // Get the graphbuilder object
                graphBuilder = new FilterGraph() as IGraphBuilder;

                // Get the ICaptureGraphBuilder2
                var captureGraphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
                // ReSharper disable once PossibleNullReferenceException
                captureGraphBuilder.SetFiltergraph(graphBuilder);

                m_PictureReady = new ManualResetEvent(false);
                m_PictureReady2 = new ManualResetEvent(false);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Builds the capture graph for the selected device. Saved resolutions take priority over
        /// the width and height passed in.
        /// </summary>
        private void Capture(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl)
        {
            // iFrameRate, iHeight & iWidth of 0 means dont change

            DsDevice[] capDevices;

            // Get the collection of video devices
            capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            // The device index is zero-based, so this catches an index past the end. With no
            // devices and index 0, 1 > 0 holds, and the process exits after the message box.
            if (iDeviceNum + 1 > capDevices.Length)
            {
                MessageBox.Show("No video capture devices found!");
                Environment.Exit(0);
            }


            try
            {
                // Entries have the form "device name,width,height". Every matching entry
                // overwrites the size, so the last match wins. An entry "Cam,1280,720" for the
                // selected device Cam gives 1280×720. A non-numeric field makes int.Parse throw,
                // which runs the Dispose-and-rethrow path.
                foreach (var item in Properties.Settings.Default.CameraResolutionList)
                {
                    var split = item.Split(',');
                    if (split.First() == comboBox1.SelectedItem.ToString())
                    {
                        var tempWidth = int.Parse(split[1]);
                        iWidth = tempWidth;
                        VIDEOWIDTHCAPTURE = tempWidth;
                        var tempHeight = int.Parse(split[2]);
                        iHeight = tempHeight;
                        VIDEOHEIGHTCAPTURE = tempHeight;
                    } 
                }
            
                // Set up the capture graph
                SetupGraph(iWidth, iHeight, iBPP, hControl);
                // The events are recreated after the graph is set up, replacing the ones made in
                // PreCapture.
                m_PictureReady = new ManualResetEvent(false);
                m_PictureReady2 = new ManualResetEvent(false);
            }
            catch
            {
                Dispose();
                throw;
            }

            // A CariVu value of 1 ends the process here.
            if (CariVu == 1)
            {
                Environment.Exit(0);
                Dispose();

                if (m_ip != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(m_ip);
                    m_ip = IntPtr.Zero;
                }
                if (m_ip2 != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(m_ip2);
                    m_ip2 = IntPtr.Zero;
                }
            }

        }
        #region Destructors

        /// <summary>
        /// Releases the graph interfaces through CloseInterfaces and closes both events. The
        /// finalizer takes the same path, and the null checks let it run before the events exist.
        /// </summary>
        public void Dispose()
        {
            CloseInterfaces();

            if (m_PictureReady != null)
                m_PictureReady.Close();

            if (m_PictureReady2 != null)
                m_PictureReady2.Close();
        }

        ~Form1()
        {
            Dispose();
        }

        #endregion

        #region Utility

        /// <summary>
        /// Walks every capability of the pin and keeps the width and height of the widest format. A
        /// later format of equal width does not replace it. For capabilities 640×480, 1920×1080 and
        /// 1280×720 the result is 1920×1080.
        /// </summary>
        private Point GetMaxFrameSize(IPin m_pinCapture)
        {

            VideoInfoHeader v;

            var videoStreamConfig = m_pinCapture as IAMStreamConfig;

            int count, size;

            videoStreamConfig.GetNumberOfCapabilities(out count, out size);
            // GetStreamCaps fills a capability structure of the reported size into this buffer.
            // One buffer serves every index and is freed once after the loop.
            var TaskMemPointer = Marshal.AllocCoTaskMem(size);
            var iMaxHeight = 0;
            var iMaxWidth = 0;
            for (var i = 0; i < count; i++)
            {
                AMMediaType sc = null;
                
                videoStreamConfig.GetStreamCaps(i, out sc, TaskMemPointer);
                v = (VideoInfoHeader)Marshal.PtrToStructure(sc.formatPtr, typeof(VideoInfoHeader));
                if (v.BmiHeader.Width > iMaxWidth)
                {
                    iMaxWidth = v.BmiHeader.Width;
                    iMaxHeight = v.BmiHeader.Height;
                }
                DsUtils.FreeAMMediaType(sc);
            }
            Marshal.FreeCoTaskMem(TaskMemPointer);

            return new Point(iMaxWidth, iMaxHeight);
        }

        /// <summary>
        /// Frees the format block and releases the IUnknown held by a media type. The fields are
        /// zeroed afterwards, so a second call on the same object does nothing. A null argument is
        /// ignored.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType != null)
            {
                if (mediaType.formatSize != 0)
                {
                    Marshal.FreeCoTaskMem(mediaType.formatPtr);
                    mediaType.formatSize = 0;
                    mediaType.formatPtr = IntPtr.Zero;
                }
                if (mediaType.unkPtr != IntPtr.Zero)
                {
                    Marshal.Release(mediaType.unkPtr);
                    mediaType.unkPtr = IntPtr.Zero;
                }
            }
        }
        #endregion
        /// <summary>
        /// Saves the still-pin option and the current window size to Settings, mirrors the option
        /// into the INI file, and rebuilds the graph so the change takes effect.
        /// </summary>
        private void checkBox1_Click(object sender, EventArgs e)
        {
            if (checkBox1.Checked == true)
            {
                Settings.Default.EnableStillPin = true;
                Settings.Default.Size = Size;
                Settings.Default.Save();

                WritePrivateProfileString("FASTSNAPSHOT", "StillPin", "Enabled", ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");
                ChangeGraph();
            }
            if (checkBox1.Checked == false)
            {
                Settings.Default.EnableStillPin = false;
                Settings.Default.Size = Size;
                Settings.Default.Save();
                WritePrivateProfileString("FASTSNAPSHOT", "StillPin", "Disabled", ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");
                ChangeGraph();
            }
        }

        /// <summary>
        /// The software trigger and the external trigger exclude each other. Checking this box
        /// while the external trigger is on unchecks it again and saves nothing.
        /// </summary>
        private void checkBox2_Click(object sender, EventArgs e)
        {
            if (checkBox3.Checked != true)
            {
                if (checkBox2.Checked == true)
                {
                    Settings.Default.EnableStillPinTrigger = true;
                    Settings.Default.Save();
                }
                if (checkBox2.Checked == false)
                {
                    Settings.Default.EnableStillPinTrigger = false;
                    Settings.Default.Save();
                }
            }
            else
                checkBox2.Checked = false;
        }

        /// <summary>
        /// Mirrors the rule in checkBox2_Click: this box cannot be turned on while the software
        /// trigger is on.
        /// </summary>
        private void checkBox3_Click(object sender, EventArgs e)
        {
            if (checkBox2.Checked != true)
            {
                if (checkBox3.Checked == true)
                {
                    Settings.Default.EnableStillPinExternalTrigger = true;
                    Settings.Default.Save();
                }
                if (checkBox3.Checked == false)
                {
                    Settings.Default.EnableStillPinExternalTrigger = false;
                    Settings.Default.Save();
                }
            }
            else
                checkBox3.Checked = false;
        }

        private void checkBox4_Click(object sender, EventArgs e)
        {
            if (checkBox4.Checked == true)
            {
                Settings.Default.EnableOneClickCapture = true;
                Settings.Default.Save();
            }
            if (checkBox4.Checked == false)
            {
                Settings.Default.EnableOneClickCapture = false;
                Settings.Default.Save();
            }
        }

        private void checkBox5_Click(object sender, EventArgs e)
        {
            if (checkBox5.Checked == true)
            {
                Settings.Default.DeleteImagesAtStartup = true;
                Settings.Default.Save();
            }
            if (checkBox5.Checked == false)
            {
                Settings.Default.DeleteImagesAtStartup = false;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Saves the renderer choice together with the window size, then rebuilds the graph so the
        /// new renderer is used.
        /// </summary>
        private void checkBox6_Click(object sender, EventArgs e)
        {
            if (checkBox6.Checked == true)
            {
                Settings.Default.EnableVMR9 = true;
                Settings.Default.Size = Size;
                Settings.Default.Save();
                ChangeGraph();
                }
            if (checkBox6.Checked == false)
            {
                Settings.Default.EnableVMR9 = false;
                Settings.Default.Size = Size;
                Settings.Default.Save();
                ChangeGraph();
            }
        }

        private void panel1_Click(object sender, EventArgs e)
        {
            comboBox1.GetItemText(comboBox1.SelectedItem);
            // A width of 0 means no capture size has been set up yet, so no property pages are
            // shown.
            if (VIDEOWIDTHCAPTURE == 0)
            {
                return;
            }
            // Bring up the property pages for the capture device
            DisplayFilterPropertyPage(capFilter);
            // Removes the graph's running-object-table entry before the graph is torn down.
            if (m_rot != null)
            {
                m_rot.Dispose();
                m_rot = null;
            }

            // Stop and release the video preview
            var mediaControl = graphBuilder as IMediaControl;
            FilterState state;
            mediaControl.GetState(0, out state);
            // All the work below, including the pin dialog and the rebuild, runs only when the
            // graph was paused or running. A stopped graph leaves the method after the filter
            // page.
            if (state == FilterState.Paused || state == FilterState.Running)
            {
                if (mediaControl != null)
                {
                    mediaControl.Pause();
                    mediaControl.Stop();
                }    

            // ReSharper disable once AssignNullToNotNullAttribute
            pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
            // All pins are disconnected so that the capture pin's format can be changed in its
            // property page.
            DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);

            // The graph is rebuilt in either case. Confirming the pin page first reads the new
            // format and saves it. Cancelling rebuilds at the previous size.
            if (DisplayPinPropertyPage(this, pCaptureOut))
            {
                var length = 0;
                var height = 0;
                AMMediaType mediaType;
                ((IAMStreamConfig)pCaptureOut).GetFormat(out mediaType);
                var v = new VideoInfoHeader();
                Marshal.PtrToStructure(mediaType.formatPtr, v);
                length = v.BmiHeader.Width;
                height = v.BmiHeader.Height;

                CloseInterfaces();
                if (length != VIDEOWIDTHCAPTURE || height != VIDEOHEIGHTCAPTURE)
                {
                    // printorder is the 1-based position of the last entry for the selected
                    // device, and 0 means there is none. With entries [A, B] and A selected, order
                    // is 1, so index 0 is removed and the new A entry is appended. An updated
                    // device always moves to the end of the list.
                    var printorder = 0;
                    var order = 0;
                    foreach (var item in Properties.Settings.Default.CameraResolutionList)
                    {
                        printorder += 1;
                        var split = item.Split(',');
                        if (split.First() == comboBox1.SelectedItem.ToString())
                        {
                            order = printorder;
                        }
                    }

                    if (order == 0)
                    {
                        Properties.Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem+","+length+","+height);
                        Properties.Settings.Default.Save();   
                    }
                    else
                    {

                        Properties.Settings.Default.CameraResolutionList.RemoveAt(order-1);
                        Properties.Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem + "," + length + "," + height);
                        Properties.Settings.Default.Save();   
                    }
                }

                VIDEOWIDTHCAPTURE = length;
                VIDEOHEIGHTCAPTURE = height;

                SetupGraph(length, height, 24, panel1);
            }
            else
            {
                 SetupGraph(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 24, panel1);    
                
            }
            }
        
    }

        /// <summary>
        /// Opens the device's configuration dialog. A filter without property pages falls back to
        /// the VfW compression config dialog, if it supports one.
        /// </summary>
        private void DisplayFilterPropertyPage(IBaseFilter dev)
        {
            // Get the ISpecifyPropertyPages for the filter
            var pProp = dev as ISpecifyPropertyPages;

            if(pProp == null)
            {
                var pDlg = dev as IAMVfwCompressDialogs;

                pDlg?.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                return;
            }
            int hr;
            FilterInfo filterInfo;
            // Get the name of the filter from the FilterInfo struct
            hr = dev.QueryFilterInfo(out filterInfo);
            DsError.ThrowExceptionForHR(hr);

            // Get the propertypages from the property bag
            DsCAUUID caGUID;
            hr = pProp.GetPages(out caGUID);
            DsError.ThrowExceptionForHR(hr);

            SetForegroundWindow(GetDesktopWindow());
            // Create and display the OlePropertyFrame
            object oDevice = dev;
            // OleCreatePropertyFrame shows the pages for this single object modally, owned by the
            // form. Everything after it runs once the dialog closes.
            hr = OleCreatePropertyFrame(Handle, 0, 0, filterInfo.achName, 1,
                ref oDevice, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
            DsError.ThrowExceptionForHR(hr);

            // Release COM objects
            Marshal.FreeCoTaskMem(caGUID.pElems);
            Marshal.ReleaseComObject(pProp);
            if (filterInfo.pGraph != null)
            {
                Marshal.ReleaseComObject(filterInfo.pGraph);
            }
        }

        /// <summary>
        /// Disposes the designer components and the base form, then frees the two unmanaged
        /// buffers. Each pointer is zeroed after freeing, so Capture's cleanup and this method
        /// never free the same block twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);

            if (m_ip != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }
            if (m_ip2 != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip2);
                m_ip2 = IntPtr.Zero;
            }

        }
    }
}
