/*
 * Pulls images from three sources into the same handoff: the live DirectShow capture graph (the C
 * key), JPEG files that the external SnowyImageCopy and airnefcmd tools download into fixed
 * folders under the program directory, and timers that poll those folders. Each new JPEG is
 * rotated according to its EXIF orientation, saved under a numbered name in the per-user app-data
 * folder and passed to m_Controller.AddFile. The Snowy and Airnef paths share filenameArray, which
 * lists imported source names, and FileCopyNumber, the output counter. The checkboxes and the
 * panel click persist options to application settings and Settings.ini and then rebuild the
 * capture graph.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DirectShowLib;
using System.Threading;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace PelvaBex
{
    public partial class Form1 : System.Windows.Forms.Form, ISampleGrabberCB, ISampleGrabber2CB
    {
        //--------------------------------------------------------------

        #region Constructor, destructor

        private void disableSnowy()
        {
            // Every running process with this name is killed and awaited before the polling timer
            // stops, so no further downloads land in the folder after this returns.
            foreach (var process in Process.GetProcessesByName("SnowyImageCopy"))
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            // WinForms timers belong to the UI thread, so a call from another thread queues the
            // change with BeginInvoke instead of touching the timer directly.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    snowyfolderTimer.Enabled = false;
                }));
            }
            else
            {
                snowyfolderTimer.Enabled = false;
            }
        }

        private void enableAirnef()
        {
            // Files left over from an earlier run are cleared before the download starts. Files
            // that are still locked are skipped and left in place.
            string[] files = System.IO.Directory.GetFiles(ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\Images", "*.*");

            foreach (string file in files)
            {
                if (!IsFileLocked(new System.IO.FileInfo(file))) System.IO.File.Delete(file);
            }

            StringBuilder ipaddress = new StringBuilder(256);
            // Reads the camera address from the AIRNEF section of Settings.ini into a
            // 256-character buffer. If the key is missing, the literal "Default" is passed on.
            GetPrivateProfileString("AIRNEF", "IpAddress", "Default", ipaddress, 256, ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");

            string programfilesx86;
            // A 64-bit process (IntPtr.Size 8) or a 32-bit process on 64-bit Windows
            // (PROCESSOR_ARCHITEW6432 set) gets the "Program Files (x86)" root. Otherwise it gets
            // "Program Files".
            if ((8 == IntPtr.Size)
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                programfilesx86 = @"C:\Program Files (x86)";
            }
            else
            {
                programfilesx86 = @"C:\Program Files";
            }


                var psi = new ProcessStartInfo();
            psi.FileName = ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\airnefcmd.exe";
            // Quotes are stripped from the INI value so it cannot break out of the quoted
            // argument. The output folder here must be the same folder that is cleared above and
            // that the folder timer polls.
            psi.Arguments = @"--action getfiles --ipaddress """ + ipaddress.ToString().Replace("\"", "") + @""" --realtimedownload only --logginglevel normal --extlist JPG --outputdir """ + programfilesx86 + @"\IOC Snapshot\Files\airnef\Images"" --ifexists uniquename --slot firstfound --transferorder oldestfirst --cameratransferlist ignore";
            // With no shell and no window, the download tool runs hidden. It keeps running until
            // disableAirnef kills it by process name.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
     


            var process = new Process()
            {
                StartInfo = psi,
                EnableRaisingEvents = true,
            };
            process.Start();

            // Polling starts only after the tool is launched, so the first tick sees the freshly
            // cleared folder.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    airneffolderTimer.Enabled = true;
                }));
            }
            else
            {
                airneffolderTimer.Enabled = true;
            }
        }

        private void disableAirnef()
        {
            // Matches every process named airnefcmd, including ones not started by enableAirnef.
            foreach (var process in Process.GetProcessesByName("airnefcmd"))
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    airneffolderTimer.Enabled = false;
                }));
            }
            else
            {
                airneffolderTimer.Enabled = false;
            }
        }

        /// <summary>
        /// While enabled, the timer ticks once per second (1000 ms) and runs MD1070Timer_Tick_1.
        /// </summary>
        private void enableMD1070Timer()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() =>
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
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    MD1070Timer.Enabled = false;
                }));
            }
            else
            {
                MD1070Timer.Enabled = false;
            }
        }

        /// <summary>
        /// Runs only while the graph is in the Running state and one of the two listed devices is
        /// selected. A white balance value of exactly 25 has its mode flipped between Auto and
        /// Manual on each tick. Any other value is left alone.
        /// </summary>
        private void MD1070Timer_Tick_1(object sender, EventArgs e)
        {
            if (graphBuilder != null)
            {
                DirectShowLib.FilterState filterState;
                (graphBuilder as DirectShowLib.IMediaControl).GetState(0, out filterState);
                if (filterState == FilterState.Running)
                {
                    string str = comboBox1.SelectedItem.ToString();
                    if (str == "USB 28xxx Device" || str == "UVC Video Device")
                    {
                        int min, max, steps, value, defaultvalue;
                        VideoProcAmpFlags flags;
                        DirectShowLib.IAMVideoProcAmp am = capFilter as DirectShowLib.IAMVideoProcAmp;

                        if (am != null)
                        {
                            am.GetRange(VideoProcAmpProperty.WhiteBalance, out min, out max, out steps, out defaultvalue, out flags);
                            am.Get(VideoProcAmpProperty.WhiteBalance, out value, out flags);

                            // flags is not read again after Set, so at most one of these two
                            // branches runs per tick. For example, value 25 with Auto becomes
                            // Manual this tick and goes back to Auto on the next.
                            if (value == 25 && flags == VideoProcAmpFlags.Auto)
                            {
                                am.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Manual);

                            }
                            if (value == 25 && flags == VideoProcAmpFlags.Manual)
                            {
                                am.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Auto);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports true for any IOException, which includes a file held open by another process and
        /// a file that no longer exists. Other exceptions, such as access denied, propagate to the
        /// caller.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // The first open asks for read/write access and the second for exclusive read.
                // Each stream is closed before the method returns.
                using (FileStream inputStream = File.Open(file.FullName, FileMode.Open)) { }

                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked

            return false;

        }

        /// <summary>
        /// The timer is stopped while the folder is processed and restarted at the end, so a slow
        /// batch never overlaps the next tick.
        /// </summary>
        private void snowyfolderTimer_Tick_1(object sender, EventArgs e)
        {
            snowyfolderTimer.Enabled = false;
            string namePrefix = "Snowy";
            string format = ".jpg";
            string[] files = System.IO.Directory.GetFiles(ProgramFilesx86() + @"\IOC Snapshot\Files\SnowyImageCopy\FlashAirImages", "*.jpg");

            foreach (string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);

                // A source file is imported once, when it is no longer locked and its name is not
                // yet in filenameArray. The same list is checked by the Airnef handler, so a name
                // seen from either source is skipped by both.
                if (!IsFileLocked(fileInfo) && !filenameArray.Contains(fileInfo.Name))
                {
                    // The output name comes from the shared counter. If FileCopyNumber is 4, this
                    // file becomes Snowy4.jpg and the counter moves to 5.
                    string filename = namePrefix + FileCopyNumber.ToString();
                    Image image = null;
                    // Decoding from an in-memory copy keeps the source file from being held open
                    // while the image is worked on.
                    byte[] bytes = File.ReadAllBytes(fileInfo.FullName);
                    Stream stream = new MemoryStream(bytes);

                    using (image = Image.FromStream(stream))
                    {
                        // check if jpeg
                        if (image.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            // check to see has EXIF Orientation property
                            foreach (var prop in image.PropertyItems)
                            {
                                // 0x0112 (274) is the EXIF Orientation tag. The tag is removed
                                // before rotating, so a viewer does not rotate the already-upright
                                // pixels a second time.
                                if (prop.Id == 0x0112) // value of EXIF
                                {
                                    int orientationValue = prop.Value[0];
                                    // reset EXIF orientation flag
                                    image.RemovePropertyItem(274);
                                    // flip image base on exif orientaton
                                    if (orientationValue == 6)
                                    {
                                        // Orientation 6 turns 90° clockwise, 8 turns 270°, and 3
                                        // turns 180°. Any other value keeps the pixels as they
                                        // are, but the tag is still removed.
                                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    if (orientationValue == 8)
                                    {
                                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    if (orientationValue == 3)
                                    {
                                        image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }
                        // The source name is recorded inside the using block, before the save.
                        // Once recorded, this file is not retried on later ticks even if the save
                        // that follows throws.
                        filenameArray.Add(fileInfo.Name);
                        EncoderParameters encoderParams = new EncoderParameters(1);
                        // The rotated image is re-encoded as JPEG at quality 100, overwriting any
                        // existing file of the same name in the app-data folder.
                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100);
                        image.Save(Path.Combine(Application.LocalUserAppDataPath, filename + format), GetEncoder(ImageFormat.Jpeg), encoderParams);

                    }

                    Cursor.Current = Cursors.WaitCursor;
                    // GetFileName leaves the bare name unchanged, so this is the same path the
                    // image was just saved to.
                    m_Controller.AddFile(System.IO.Path.Combine(Application.LocalUserAppDataPath, System.IO.Path.GetFileName(filename + format)));
                    Cursor.Current = Cursors.Default;

                    FileCopyNumber++;
                }
            }
            // Only reached when every file in the batch was handled without an exception.
            snowyfolderTimer.Enabled = true;
        }

        /// <summary>
        /// Does the same work as the Snowy handler for the airnef Images folder, with an "Airnef"
        /// prefix. It shares the counter, so names run on across sources: Snowy4.jpg may be
        /// followed by Airnef5.jpg.
        /// </summary>
        private void airneffolderTimer_Tick_1(object sender, EventArgs e)
        {
            airneffolderTimer.Enabled = false;
            string namePrefix = "Airnef";
            string format = ".jpg";
            string[] files = System.IO.Directory.GetFiles(ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\Images", "*.jpg");

            foreach (string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);

                // Checks the same filenameArray as the Snowy handler, so only the file name
                // matters, not the folder it came from.
                if (!IsFileLocked(fileInfo) && !filenameArray.Contains(fileInfo.Name))
                {
                    string filename = namePrefix + FileCopyNumber.ToString();
                    Image image = null;
                    byte[] bytes = File.ReadAllBytes(fileInfo.FullName);
                    Stream stream = new MemoryStream(bytes);

                    using (image = Image.FromStream(stream))
                    {
                        // check if jpeg
                        if (image.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            // check to see has EXIF Orientation property
                            foreach (var prop in image.PropertyItems)
                            {
                                if (prop.Id == 0x0112) // value of EXIF
                                {
                                    int orientationValue = prop.Value[0];
                                    // reset EXIF orientation flag
                                    image.RemovePropertyItem(274);
                                    // flip image base on exif orientaton
                                    if (orientationValue == 6)
                                    {
                                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    }
                                    if (orientationValue == 8)
                                    {
                                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                    }
                                    if (orientationValue == 3)
                                    {
                                        image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    }
                                }
                            }
                        }
                        filenameArray.Add(fileInfo.Name);
                        EncoderParameters encoderParams = new EncoderParameters(1);
                        encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100);
                        image.Save(Path.Combine(Application.LocalUserAppDataPath, filename + format), GetEncoder(ImageFormat.Jpeg), encoderParams);

                    }

                    Cursor.Current = Cursors.WaitCursor;
                    m_Controller.AddFile(System.IO.Path.Combine(Application.LocalUserAppDataPath, System.IO.Path.GetFileName(filename + format)));
                    Cursor.Current = Cursors.Default;

                    FileCopyNumber++;
                }
            }
            airneffolderTimer.Enabled = true;
        }

        #endregion

        /// <summary>
        /// Only the bare C key counts, because keyData must equal Keys.C exactly; Shift+C or Ctrl+C
        /// do not match. It also needs a built graph.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData.Equals(Keys.C) && graphBuilder != null)
            {
                int i = 1;
                string generic_filename = "DEXIS";
                string format = ".BMP";

                string filename = generic_filename;
                // Picks the first free name. If DEXIS.BMP and DEXIS1.BMP already exist, i moves on
                // and DEXIS2.BMP is chosen.
                while (System.IO.File.Exists(System.IO.Path.Combine(Application.LocalUserAppDataPath, filename + format)))
                {
                    filename = generic_filename + i;
                    i++;
                }


                Cursor.Current = Cursors.WaitCursor;
                // The file name is fixed before snapImage runs, and the resulting path is then
                // handed to the controller.
                snapImage();
                m_Controller.AddFile(System.IO.Path.Combine(Application.LocalUserAppDataPath, filename + format));
                Cursor.Current = Cursors.Default;
            }

            // The key is always passed on, so the focused control still receives C.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Creates an empty filter graph, links a capture graph builder to it and creates both
        /// picture-ready events. No device is added here.
        /// </summary>
        private void PreCapture()
        {
            DsDevice[] capDevices;

            // Get the collection of video devices
            capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            try
            {
                // Make a new filter graph
                graphBuilder = (IGraphBuilder)new FilterGraph();

                // Get the Capture Graph Builder
                DirectShowLib.ICaptureGraphBuilder2 captureGraphBuilder = (DirectShowLib.ICaptureGraphBuilder2)new DirectShowLib.CaptureGraphBuilder2();

                // Link the CaptureGraphBuilder to the filter graph
                captureGraphBuilder.SetFiltergraph(graphBuilder);

                m_PictureReady = new ManualResetEvent(false);
                m_PictureReady2 = new ManualResetEvent(false);

            }
            catch
            {
                // On any failure, all capture resources are released before the exception is
                // rethrown to the caller.
                Dispose();
                throw;
            }
        }

        private void Capture(
            int iDeviceNum,
            int iWidth,
            int iHeight,
            short iBPP,
            Control hControl
            )
        {
            DsDevice[] capDevices;

            // Get the collection of video devices
            capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            // Ends the whole process when the index is past the device list. With one device,
            // index 1 gives 2 > 1 and exits.
            if (iDeviceNum + 1 > capDevices.Length)
            {
                MessageBox.Show("No video capture devices found!");
                Environment.Exit(0);
            }

            try
            {
                // Saved entries have the form "name,width,height". A match on the selected device
                // overrides the requested size and the stored capture size, and if several entries
                // match, the last one wins. A malformed entry makes int.Parse throw, which leads
                // to Dispose and a rethrow.
                foreach (string camname in Properties.Settings.Default.CameraResolutionList)
                {
                    string[] ExistingCameraResolution = camname.Split(',');
                    string existingcameraname = ExistingCameraResolution.First();
                    if (existingcameraname == comboBox1.SelectedItem.ToString())
                    {


                        int existingcamerawidth = int.Parse(ExistingCameraResolution[1]);
                        iWidth = existingcamerawidth;
                        VIDEOWIDTHCAPTURE = existingcamerawidth;

                        int existingcameraheight = int.Parse(ExistingCameraResolution[2]);
                        iHeight = existingcameraheight;
                        VIDEOHEIGHTCAPTURE = existingcameraheight;
                    }
                }


                // Set up the capture graph
                SetupGraph(iWidth, iHeight, iBPP, hControl);

                // Fresh, unsignalled events replace whatever the fields held before, once the
                // graph is set up.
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
        /// Releases the running object table entry, the graph interfaces and both events. The
        /// finalizer calls it too, so each step checks for null first.
        /// </summary>
        public void Dispose()
        {
            if (m_rot != null)
            {
                m_rot.Dispose();
            }
            CloseInterfaces();
            if (m_PictureReady != null)
            {
                m_PictureReady.Close();
            }
            if (m_PictureReady2 != null)
            {
                m_PictureReady2.Close();
            }
        }

        // Destructor
        ~Form1()
        {
            Dispose();
        }

        #region Utility

        /// <summary>
        /// Walks every stream capability and keeps the one with the greatest width together with
        /// its own height. For caps of 640x480, 1280x720 and 1280x960 it returns 1280x720. With no
        /// caps it returns (0,0).
        /// </summary>
        Point GetMaxFrameSize(IPin m_pinCapture)
        {
            int capsCount = 0, capSize = 0;
            var videoStreamConfig = m_pinCapture as IAMStreamConfig;
            videoStreamConfig.GetNumberOfCapabilities(out capsCount, out capSize);
            // One native buffer of the reported size is reused for every GetStreamCaps call and
            // freed once after the loop.
            IntPtr capsPtr = Marshal.AllocCoTaskMem(capSize);
            int h = 0;
            int maxWidth = 0;
            for (int i = 0; i < capsCount; i++)
            {
                AMMediaType currentMediaType = null;
                videoStreamConfig.GetStreamCaps(i, out currentMediaType, capsPtr);
                VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(currentMediaType.formatPtr, typeof(VideoInfoHeader));
                // The strict comparison keeps the first capability among several of equal width.
                if (vih.BmiHeader.Width > maxWidth)
                {
                    maxWidth = vih.BmiHeader.Width;
                    h = vih.BmiHeader.Height;
                }

                DsUtils.FreeAMMediaType(currentMediaType);
                currentMediaType = null;
            }
            Marshal.FreeCoTaskMem(capsPtr);
        
	        return new Point(maxWidth, h);
        }

        /// <summary>
        /// Frees the format block and releases the extra COM pointer. Each field is zeroed
        /// afterwards, so a second call on the same media type does nothing.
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

        //--------------------------------------------------------------

        #region UI

        private void checkBox1_Click(object sender, EventArgs e)
        {
            // Stores the still-pin choice in application settings (together with the current
            // window size) and in the DEXIS section of Settings.ini, then calls ChangeGraph in
            // either state.
            if (checkBox1.Checked == true)
            {
                Properties.Settings.Default.EnableStillPin = true;
                Properties.Settings.Default.Size = this.Size;
                Properties.Settings.Default.Save();
                WritePrivateProfileString("DEXIS", "StillPin", "Enabled", (ProgramFilesx86() + @"\IOC Snapshot\Settings.ini"));

                ChangeGraph();
            }
            if (checkBox1.Checked == false)
            {
                Properties.Settings.Default.EnableStillPin = false;
                Properties.Settings.Default.Size = this.Size;
                Properties.Settings.Default.Save();
                WritePrivateProfileString("DEXIS", "StillPin", "Disabled", (ProgramFilesx86() + @"\IOC Snapshot\Settings.ini"));
                ChangeGraph();
            }

        }
        private void checkBox2_Click(object sender, EventArgs e)
        {
            // The two trigger options exclude each other. Checking this box while the external
            // trigger is on simply unchecks it again, and nothing is saved.
            if (checkBox3.Checked == false)
            {


                if (checkBox2.Checked == true)
                {
                    Properties.Settings.Default.EnableStillPinTrigger = true;
                    Properties.Settings.Default.Save();
                }
                if (checkBox2.Checked == false)
                {
                    Properties.Settings.Default.EnableStillPinTrigger = false;
                    Properties.Settings.Default.Save();

                }
            }
            else checkBox2.Checked = false;

        }

        private void checkBox3_Click(object sender, EventArgs e)
        {
            // Mirrors checkBox2_Click: this box stays unchecked while the still-pin trigger is on.
            if (checkBox2.Checked == false)
            {


                if (checkBox3.Checked == true)
                {
                    Properties.Settings.Default.EnableStillPinExternalTrigger = true;
                    Properties.Settings.Default.Save();
                }
                if (checkBox3.Checked == false)
                {
                    Properties.Settings.Default.EnableStillPinExternalTrigger = false;
                    Properties.Settings.Default.Save();

                }
            }
            else checkBox3.Checked = false;

        }

        private void checkBox4_Click(object sender, EventArgs e)
        {
            // Only persists the setting and does not touch the running graph.
            if (checkBox4.Checked == true)
            {
                Properties.Settings.Default.EnableOneClickCapture = true;
                Properties.Settings.Default.Save();
            }
            if (checkBox4.Checked == false)
            {
                Properties.Settings.Default.EnableOneClickCapture = false;
                Properties.Settings.Default.Save();

            }
        }

        private void checkBox5_Click(object sender, EventArgs e)
        {
            // Saves the VMR9 choice and window size, then calls ChangeGraph in both cases.
            if (checkBox5.Checked == true)
            {
                Properties.Settings.Default.EnableVMR9 = true;
                Properties.Settings.Default.Size = this.Size;
                Properties.Settings.Default.Save();
                ChangeGraph();
            }
            if (checkBox5.Checked == false)
            {
                Properties.Settings.Default.EnableVMR9 = false;
                Properties.Settings.Default.Size = this.Size;
                Properties.Settings.Default.Save();
                ChangeGraph();
            }
        }

        private void panel1_Click(object sender, EventArgs e)
        {
            string SelectedComboItemName = comboBox1.GetItemText(comboBox1.SelectedItem);

            // A width of 0 means no capture size has been set yet, so nothing happens.
            if(VIDEOWIDTHCAPTURE == 0)
            {
                return;
            }

            DisplayFilterPropertyPage(capFilter);
            // The running object table entry is dropped before the graph is torn down and is not
            // recreated in this method.
            if (m_rot != null)
            {
                m_rot.Dispose();
                m_rot = null;
            }
            IMediaControl mc = graphBuilder as IMediaControl;

            // Stop the graph
            FilterState state;
            mc.GetState(0, out state);
            // The graph is paused, then stopped, and all pins are disconnected before the pin's
            // format page opens. If the graph is already stopped, only the filter page is shown.
            if (state == FilterState.Running || state == FilterState.Paused)
            {
                mc.Pause();
                mc.Stop();
                    pCaptureOut = DirectShowLib.DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

                DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                bool propertychanged = DisplayPinPropertyPage(this, pCaptureOut);
                              // When the pin page reports a change, the new size is read back from
                              // the pin's current format. The interfaces are then closed and the
                              // graph is rebuilt at 24 bits per pixel in panel1.
                              if (propertychanged)
                {
                    int videooutvideowidth = 0;
                    int videooutvideoheight = 0;
                    //Get current format
                    AMMediaType mediaType;
                    ((IAMStreamConfig)pCaptureOut).GetFormat(out mediaType);
                    VideoInfoHeader v = new VideoInfoHeader();
                    Marshal.PtrToStructure(mediaType.formatPtr, v);

                    videooutvideowidth = v.BmiHeader.Width;
                    videooutvideoheight = v.BmiHeader.Height;

                    CloseInterfaces();

                    // position holds the 1-based index of the last entry for this device, or 0 if
                    // there is none. For a list ["A,640,480","B,1280,720"] with B selected,
                    // position is 2, entry 1 is removed and the new B line is appended at the end.
                    if (videooutvideowidth != VIDEOWIDTHCAPTURE || videooutvideoheight != VIDEOHEIGHTCAPTURE)
                    {
                        int count = 0;
                        int position = 0;
                        foreach (String camname in Properties.Settings.Default.CameraResolutionList)
                        {
                            count++;
                            string[] ExistingCameraResolution = camname.Split(',');
                            string existingcameraname = ExistingCameraResolution.First();
                            if (existingcameraname == comboBox1.SelectedItem.ToString())
                            {
                                position = count;
                            }
                        }
                        if (position == 0)
                        {
                            Properties.Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem.ToString() + "," + videooutvideowidth.ToString() + "," + videooutvideoheight.ToString());
                            Properties.Settings.Default.Save();
                        }
                        else
                        {
                            Properties.Settings.Default.CameraResolutionList.RemoveAt(position - 1);
                            Properties.Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem.ToString() + "," + videooutvideowidth.ToString() + "," + videooutvideoheight.ToString());
                            Properties.Settings.Default.Save();
                        }
                    }

                    VIDEOWIDTHCAPTURE = videooutvideowidth;
                    VIDEOHEIGHTCAPTURE = videooutvideoheight;

                    // The stored size is updated first, so later clicks and Capture calls see the
                    // new resolution.
                    SetupGraph(videooutvideowidth, videooutvideoheight,24, panel1);

                    

                }
                else
                {
                    // Without a change, the graph is rebuilt at the size it had before.
                    SetupGraph(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE,24, panel1);
                }
            }
        }

        /// <summary>
        /// Shows the filter's own property pages in a modal OLE frame owned by this form. A filter
        /// without pages but with Video for Windows dialogs gets its config dialog instead; any
        /// other filter gets nothing.
        /// </summary>
        private void DisplayFilterPropertyPage(IBaseFilter dev)
        {
            // See if the object supports a property page
            ISpecifyPropertyPages spec = dev as ISpecifyPropertyPages;
            // If not, display appropriate message and return
            if (spec == null)
            {
                // See if it's a VFW dialog and handle appropriately
                IAMVfwCompressDialogs dlg = dev as IAMVfwCompressDialogs;
                if (dlg != null)
                {
                    dlg.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                }
                return;
            }
            // Get the name of the filter from the FilterInfo struct
            FilterInfo info;
            DsError.ThrowExceptionForHR(dev.QueryFilterInfo(out info));
            // Get the propertypages from the property bag
            DsCAUUID caGUID;
            DsError.ThrowExceptionForHR(spec.GetPages(out caGUID));
            // Create and display the OlePropertyFrame
            SetForegroundWindow(GetDesktopWindow());
            object oDevice = dev;
            // OleCreatePropertyFrame blocks until the user closes the frame, so the cleanup below
            // runs only afterwards.
            DsError.ThrowExceptionForHR(OleCreatePropertyFrame(
                this.Handle,      // You must specify the owning HWND
                0,              // x (Reserved)
                0,              // y (Reserved)
                info.achName,   // Caption for the dialog box
                1,            // Number of filters in the following array
                ref oDevice,      // Array of filters to fetch pages from
                caGUID.cElems,  // Number of property pages to display
                caGUID.pElems,  // Array of property page CLSIDs
                0,              // Locale identifier
                0,              // Reserved
                IntPtr.Zero           // Reserved
                ));

            // Release COM objects
            Marshal.FreeCoTaskMem(caGUID.pElems);
            Marshal.ReleaseComObject(spec);
            // QueryFilterInfo returns the owning graph with an added reference, which is released
            // here.
            if (info.pGraph != null)
            {
                Marshal.ReleaseComObject(info.pGraph);
            }
            return;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Designer components are disposed only on an explicit dispose. The two native buffers are
        /// freed on every call and zeroed, so a repeated call skips them.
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

        #endregion
    }
}
