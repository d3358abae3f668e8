using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using DirectShowLib.Utils;
using Fleck;
using Microsoft.Win32;
using Saraff.Twain.DS.Dat;
using SharpDX.DirectInput;

namespace Saraff.Twain.DS.Screen.Forms {
    internal sealed partial class AcquireForm : Form, ISampleGrabberCB, ISampleGrabber2CB {

        /// <summary>
        /// Raised when the screen opens with captured images waiting: the data source transfers
        /// them with the values given.
        /// </summary>
        public event EventHandler<AcquireEventArgs> AcquireRequred;

        private void OnAcquireRequred(AcquireEventArgs e) {
            AcquireRequred?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the 32-bit Program Files folder, which is where Settings.ini is read from. A
        /// 64-bit process (IntPtr.Size 8), or a 32-bit process on 64-bit Windows
        /// (PROCESSOR_ARCHITEW6432 set), uses ProgramFiles(x86). A 32-bit process on 32-bit Windows
        /// uses ProgramFiles.
        /// </summary>
        static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// The Program Files folder that holds the data source's TempImages folder: the same
        /// 32-bit Program Files folder as ProgramFilesx86.
        /// </summary>
        static string ProgramFilesx86DB()
        {
            return ProgramFilesx86();
        }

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

        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();
            sampGrabber.GetConnectedMediaType(media);
            SaveSizeInfo(media);
        }

        private void SaveSizeInfo2(ISampleGrabber2 sampGrabber2)
        {
            AMMediaType media = new AMMediaType();
            sampGrabber2.GetConnectedMediaType(media);
            SaveSizeInfo(media);
        }

        // The frame size and stride of the grabber's connected media type.
        private void SaveSizeInfo(AMMediaType media)
        {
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

        private void ConfigVideoWindow(Control hControl)
        {
            DsError.ThrowExceptionForHR(videoWindow.put_Owner(hControl.Handle));
            //docs incorrectly prescribe WS_CHILD instead of its equivalent value
            videoWindow.put_WindowStyle((WindowStyle)1174405120);
            DsError.ThrowExceptionForHR(videoWindow.put_Visible(OABool.True));
            DsError.ThrowExceptionForHR(videoWindow.put_MessageDrain(hControl.Handle));
            AddHandlers();
            Form1_ResizeMove(null, null);
        }

        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            AMMediaType media = VideoRGB24();
            DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media));
            DsUtils.FreeAMMediaType(media);

            // Configure the samplegrabber
            DsError.ThrowExceptionForHR(sampGrabber.SetCallback(this, 1));
        }

        private void ConfigureSampleGrabber2(ISampleGrabber2 sampGrabber2)
        {
            AMMediaType media = VideoRGB24();
            DsError.ThrowExceptionForHR(sampGrabber2.SetMediaType(media));
            DsUtils.FreeAMMediaType(media);

            // Configure the samplegrabber
            DsError.ThrowExceptionForHR(sampGrabber2.SetCallback(this, 1));
        }

        // The grabbers take their frames as 24-bit RGB video.
        private static AMMediaType VideoRGB24()
        {
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            return media;
        }

        private void SetConfigParms(IPin pin, int iWidth, int iHeight, short iBPP)
        {
            AMMediaType media;
            VideoInfoHeader v;
            IAMStreamConfig videoStreamConfig = pin as IAMStreamConfig;
            if (videoStreamConfig == null)
            {
                return;
            }

            DsError.ThrowExceptionForHR(videoStreamConfig.GetFormat(out media));

            try
            {
                v = new VideoInfoHeader();
                Marshal.PtrToStructure(media.formatPtr, v);
                if (iWidth > 0) { v.BmiHeader.Width = iWidth; }
                if (iHeight > 0) { v.BmiHeader.Height = iHeight; }
                if (iBPP > 0) { v.BmiHeader.BitCount = iBPP; }
                Marshal.StructureToPtr(v, media.formatPtr, false);

                SetAndGetAllAvailableResolution(pin);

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
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }

        public void SetAndGetAllAvailableResolution(IPin VideoOutPin)
        {
            IAMStreamConfig streamConfig = (IAMStreamConfig)VideoOutPin;
            AMMediaType VideoMediaType = new AMMediaType();
            VideoInfoHeader VideoInfoHeader = new VideoInfoHeader();

            int VideoStreamConfigSize = 0, VideoStreamConfigCount = 0;
            IntPtr Video_Struct_Config_Ptr;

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

        public bool DisplayPinPropertyPage(Form form, IPin pin)
        {
            if (!(pin is ISpecifyPropertyPages spec))
            {
                return false;
            }

            DsError.ThrowExceptionForHR(pin.QueryPinInfo(out PinInfo info));

            DsError.ThrowExceptionForHR(spec.GetPages(out DsCAUUID cauuid));

            object objectPin = pin;

            int hr = OleCreatePropertyFrame(
                form.Handle, 0, 0, info.name, 1,
                ref objectPin, cauuid.cElems, cauuid.pElems, 0, 0, IntPtr.Zero);

            Marshal.FreeCoTaskMem(cauuid.pElems);
            DsError.ThrowExceptionForHR(hr);

            return true;
        }

        private void CloseInterfaces()
        {
            // Stop media playback
            try
            {
                if (graphBuilder != null)
                {
                    if(m_rot != null)
                    {
                        m_rot.Dispose();
                        m_rot = null;
                    }

                    IMediaControl mediaCtrl = graphBuilder as IMediaControl;

                    mediaCtrl.Pause();
                    mediaCtrl.Stop();

                    FilterGraphTools.DisconnectAllPins(graphBuilder);
                    FilterGraphTools.RemoveAllFilters(graphBuilder);
                    FilterGraphTools.DisconnectAllPins(graphBuilder);
                    FilterGraphTools.RemoveAllFilters(graphBuilder);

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
                windowlessCtrlVmr9 = null;
                videoWindow = null;
            }
            if (graphBuilder != null)
            {
                Marshal.ReleaseComObject(graphBuilder);
                graphBuilder = null;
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

        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }

        // Copy the frame when a picture is wanted and signal that it is ready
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
            return ((ISampleGrabberCB)this).SampleCB(SampleTime, pSample);
        }

        // Copy the frame when a picture is wanted and signal that it is ready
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

        private void processZipFile()
        {
            /*
            * Unzip the file.
            */
            string tempImages = ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages";
            string theFilename = Path.Combine(tempImages, "test.zip");
            string _targetFolder = Path.GetFullPath(tempImages);
            string _targetPrefix = _targetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? _targetFolder : _targetFolder + Path.DirectorySeparatorChar;
            using (var archive = System.IO.Compression.ZipFile.OpenRead(theFilename))
            {
                foreach (var entry in archive.Entries)
                {
                    string destination = Path.GetFullPath(Path.Combine(_targetFolder, entry.FullName));
                    if (!destination.StartsWith(_targetPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Extracting the zip entry would place it outside the target folder.");
                    }

                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, destination, false);
                }
            }
            File.Delete(theFilename);

            /*
             * List out all the jpg files in the folder.
             */
            Files.Helpers.NaturalStringComparer naturalComparer = new Files.Helpers.NaturalStringComparer();
            DirectoryInfo d = new DirectoryInfo(tempImages);
            foreach (FileInfo file in d.GetFiles("Transfer*.jpg").OrderBy(fi => fi.FullName, naturalComparer))
            {
                int counter = 1;
                string namePrefix = "iPhoneSnap";
                string extension = ".jpg";
                string fileName = namePrefix;
                while (File.Exists(Path.Combine(tempImages, fileName + extension)))
                {
                    fileName = namePrefix + counter;
                    counter++;
                }

                MemoryStream stream = new MemoryStream(File.ReadAllBytes(file.FullName));
                Image thumb = null;
                using (thumb = Image.FromStream(stream))
                {
                    if (thumb.RawFormat.Equals(ImageFormat.Jpeg))
                    {
                        foreach (PropertyItem prop in thumb.PropertyItems)
                        {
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
                    thumb.Save(Path.Combine(tempImages, fileName + extension), GetEncoder(ImageFormat.Jpeg), psParameters);
                }

                /*
                 * Delete the file.
                 */
                File.Delete(file.FullName);

                Cursor.Current = Cursors.WaitCursor;
                this.m_Controller.AddFile(Path.Combine(tempImages, fileName + extension));
                Cursor.Current = Cursors.Default;
                Thread.Sleep(200);
            }
        }

        private void iPhoneListener()
        {
            ProcessStartInfo s = new ProcessStartInfo();
            s.FileName = ProgramFilesx86() + "\\IOC Snapshot\\BroadcastMulticastDNS.exe";
            s.Arguments = "asdf";
            Process.Start(s);

            allSockets = new List<IWebSocketConnection>();

            server = new WebSocketServer("ws://0.0.0.0:8181");
            server.Start(socket =>
            {
                socket.OnOpen = () => Console.WriteLine("Open!");
                socket.OnClose = () => Console.WriteLine("Close!");
                socket.OnMessage = receivedMessage =>
                {
                    if (receivedMessage == "SHUTDOWN")
                    {
                        socket.Close();
                    }
                    else
                    {
                        string zipFile = Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", "test.zip");
                        Byte[] bytes = Convert.FromBase64String(receivedMessage);
                        File.WriteAllBytes(zipFile, bytes);

                        /*
                         *  Process the .zip file.
                         */
                        processZipFile();

                        button3.BackColor = System.Drawing.SystemColors.Control;
                        allSockets = allSockets.Where(x => x.IsAvailable).ToList();
                        foreach (var connection in allSockets)
                        {
                            if (connection.IsAvailable)
                            {
                                connection.Close();
                                connection.Send("RESULT:" + System.Convert.ToBase64String(System.IO.File.ReadAllBytes(zipFile)));
                            }
                        }
                        iPhoneStopListener();
                        disableSnowy();
                        disableAirnef();
                    }
                };
            });
        }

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

        private static RotateFlipType GetOrientationToFlipType(int orientationValue)
        {
            RotateFlipType flipType = RotateFlipType.RotateNoneFlipNone;
            switch (orientationValue)
            {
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
            }
            return flipType;
        }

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

        private void enableSnowy()
        {
            Process.Start(ProgramFilesx86() + @"\IOC Snapshot\Files\SnowyImageCopy\SnowyImageCopy.exe");
            EnableTimer(snowyfolderTimer, true);
        }

        private void disableSnowy()
        {
            foreach (var process in Process.GetProcessesByName("SnowyImageCopy"))
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            EnableTimer(snowyfolderTimer, false);
        }

        // A Windows Forms timer is changed on the UI thread: from other threads the change is posted there.
        private void EnableTimer(System.Windows.Forms.Timer timer, bool enabled)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(() => timer.Enabled = enabled));
            }
            else
            {
                timer.Enabled = enabled;
            }
        }

        private void enableAirnef()
        {
            string[] files = System.IO.Directory.GetFiles(ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\Images", "*.*");

            foreach (string file in files)
            {
                if (!IsFileLocked(new System.IO.FileInfo(file))) System.IO.File.Delete(file);
            }

            StringBuilder ipaddress = new StringBuilder(256);
            GetPrivateProfileString("AIRNEF", "IpAddress", "Default", ipaddress, 256, ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");

            var psi = new ProcessStartInfo();
            psi.FileName = ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\airnefcmd.exe";
            // The output folder is the folder cleared above and polled by airneffolderTimer.
            psi.Arguments = @"--action getfiles --ipaddress """ + ipaddress.ToString().Replace("\"", "") + @""" --realtimedownload only --logginglevel normal --extlist JPG --outputdir """ + ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\Images"" --ifexists uniquename --slot firstfound --transferorder oldestfirst --cameratransferlist ignore";
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            var process = new Process()
            {
                StartInfo = psi,
                EnableRaisingEvents = true,
            };
            process.Start();

            EnableTimer(airneffolderTimer, true);
        }

        private void connectToJoystick()
        {
            joystick?.Dispose(); joystick = null;
            var directInput = new DirectInput();
            DeviceInstance device = directInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AllDevices)
                .Concat(directInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AllDevices)).FirstOrDefault();
            if (device == null) return;
            joystick = new Joystick(directInput, device.InstanceGuid);
            joystick.Properties.BufferSize = 128;
            joystick.Acquire();
        }

        private void ReallyCenterToScreen()
        {
            Rectangle screen = System.Windows.Forms.Screen.FromControl(this).WorkingArea;
            Location = new Point()
            {
                X = Math.Max(screen.X, screen.X + (screen.Width - Width) / 2),
                Y = Math.Max(screen.Y, screen.Y + (screen.Height - Height) / 2)
            };
        }

        /// <summary>Whether any part of the rectangle lies on a connected screen.</summary>
        private bool IsVisibleOnAnyScreen(Rectangle rect)
        {
            return System.Windows.Forms.Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(rect));
        }

        // Canon Events
        private void APIHandler_CameraAdded(EOSDigital.API.CanonAPI sender)
        {
            try
            {
                this.Invoke(new Action(() => RefreshCamera()));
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
                if (eventID == EOSDigital.SDK.StateEventID.Shutdown && IsInit)
                {
                    this.Invoke(new Action(() => CloseSession()));
                }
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
                string dir = ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages";
                sender.DownloadFile(Info, dir);
                Cursor.Current = Cursors.WaitCursor;
                m_Controller.AddFile(Path.Combine(dir, Info.FileName));
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                ReportError(ex.Message, false);
            }
        }
        private void ErrorHandler_NonSevereErrorHappened(object sender, EOSDigital.SDK.ErrorCode ex)
        {
            ReportError("SDK Error code: " + ex + " (" + ((int)ex).ToString("X") + ")", false);
        }
        private void ErrorHandler_SevereErrorHappened(object sender, Exception ex)
        {
            ReportError(ex.Message, true);
        }

        private void CloseSession()
        {
            MainCamera.CloseSession();
        }

        private void RefreshCamera()
        {
            CameraListBox.Items.Clear();
            CamList = APIHandler.GetCameraList();
            foreach (var cam in CamList)
                CameraListBox.Items.Add(cam.DeviceName);

            if (MainCamera?.SessionOpen ?? false)
                CameraListBox.SelectedIndex = CamList.FindIndex(t => t.ID == MainCamera.ID);
            else if (CamList.Count > 0)
            {
                CameraListBox.SelectedIndex = 0;
                OpenSession();
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.SaveTo, (int)EOSDigital.SDK.SaveTo.Host, 0);
                MainCamera.SetCapacity(4096, Int32.MaxValue);
            }
        }

        private void OpenSession()
        {
            if (CameraListBox.SelectedIndex >= 0)
            {
                MainCamera = CamList[CameraListBox.SelectedIndex];
                MainCamera.OpenSession();
                MainCamera.StateChanged += new EOSDigital.API.StateChangeHandler(MainCamera_StateChanged);
                MainCamera.DownloadReady += new EOSDigital.API.DownloadHandler(MainCamera_DownloadReady);
            }
        }
        void ReportError(string message, bool lockdown)
        {
            int errc;
            lock (ErrLock)
                errc = ++ErrCount;

            if (lockdown)
            {
                if (errc < 4)
                    MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (errc == 4)
                    MessageBox.Show("Many errors happened!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            lock (ErrLock)
                ErrCount--;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public uint dbcc_size;
            public uint dbcc_devicetype;
            public uint dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }
        private void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            RegisterUsbDeviceNotification(windowHandle, GUID_DEVINTERFACE_USB_DEVICE);
        }
        private void RegisterUsbDeviceNotification2(IntPtr windowHandle)
        {
            RegisterUsbDeviceNotification(windowHandle, GUID_DEVINTERFACE_USB_DEVICE2);
        }
        private void RegisterUsbDeviceNotification3(IntPtr windowHandle)
        {
            RegisterUsbDeviceNotification(windowHandle, GUID_DEVINTERFACE_USB_DEVICE3);
        }
        private void RegisterUsbDeviceNotification(IntPtr windowHandle, Guid classGuid)
        {
            DEV_BROADCAST_DEVICEINTERFACE deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = (uint)Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = classGuid
            };

            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(deviceInterface));
            Marshal.StructureToPtr(deviceInterface, buffer, true);

            _notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
            if (_notificationHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to register USB device notifications.");
            }
        }

        static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");
        static readonly Guid GUID_DEVINTERFACE_USB_DEVICE2 = new Guid("207C5334-F4DC-4d28-BBE5-E8F2C6D995AA");
        static readonly Guid GUID_DEVINTERFACE_USB_DEVICE3 = new Guid("AE18AA60-7F6A-11D4-97DD-00010229B959");

        private void UnregisterUsbDeviceNotification(IntPtr windowHandle)
        {
            UnregisterDeviceNotification(windowHandle);
        }
        private struct DEV_BROADCAST_HDR
        {
            public uint dbch_size;
            public uint dbch_devicetype;
            public uint dbch_reserved;
        }

        // A camera plugged in or out: the registered notifications come as WM_DEVICECHANGE.
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_DEVICECHANGE && m.LParam != IntPtr.Zero && ((int)m.WParam == DBT_DEVICEARRIVAL || (int)m.WParam == DBT_DEVICEREMOVECOMPLETE))
            {
                HandleMessage(m.LParam);
            }
        }

        private void HandleMessage(IntPtr lParam)
        {
            var hdr = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));
            var devType = hdr.dbch_devicetype;

            switch (devType)
            {
                case DBT_DEVTYP_DEVICEINTERFACE:
                    var dvi = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));

                    if (comboBox1.Text != "Intraoral Camera not found!")
                    {
                        Properties.Settings.Default.CameraSelection = comboBox1.Text;
                        Properties.Settings.Default.Size = Size;
                        Properties.Settings.Default.Save();
                    }
                    comboBox1.Items.Clear();

                    List<string> filterexclusion = new List<string>(); //List for camera exclusion

                    StringBuilder FilterToString = new StringBuilder(256);
                    GetPrivateProfileString("VIRTUALCAMERA", "VirtualCameraName", "Virtual Camera", FilterToString, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini"); //Exclude Virtual Camera
                    filterexclusion.Add(FilterToString.ToString());

                    if(File.Exists(ProgramFilesx86() + "\\PerfectCam Utility\\Settings.ini"))
                    {
                        StringBuilder PCToString = new StringBuilder(256);
                        GetPrivateProfileString("VIRTUALCAMERA", "VirtualCameraName", "PERFECT CAM Virtual Camera", PCToString, 256, ProgramFilesx86() + "\\PerfectCam Utility\\Settings.ini"); //Exclude Virtual Camera
                        filterexclusion.Add(PCToString.ToString());
                    }

                    filterexclusion.Add("USB Camera");

                    foreach (DsDevice dev in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
                    {
                        if (!filterexclusion.Contains(dev.Name))
                            comboBox1.Items.Add(dev.Name);
                    }
                    if (comboBox1.SelectedItem == null)
                    {
                        if (comboBox1.Items.Contains(GetDeviceName(dvi)))
                        {
                            int selectedIndex = comboBox1.FindString(GetDeviceName(dvi));
                            if (selectedIndex != -1)
                            {
                                comboBox1.SelectedIndex = selectedIndex;
                            }
                            button1.Enabled = true;
                            button2.Enabled = true;
                            checkBox1.Enabled = true;
                            checkBox4.Enabled = true;
                            checkBox5.Enabled = true;
                            connectToJoystick();
                        }
                        else
                        {
                            if (comboBox1.Items.Count > 0)
                            {
                                comboBox1.SelectedIndex = 0;
                                panel1.BackColor = Color.Black;
                                button1.Enabled = true;
                                button2.Enabled = true;
                                checkBox1.Enabled = true;
                                checkBox4.Enabled = true;
                                checkBox5.Enabled = true;
                                connectToJoystick();
                            }
                            else
                            {
                                button1.Enabled = false;
                                button2.Enabled = false;
                                checkBox1.Enabled = false;
                                checkBox4.Enabled = false;
                                checkBox5.Enabled = false;
                                comboBox1.Items.Add("Intraoral Camera not found!");
                                comboBox1.SelectedIndex = 0;
                                panel1.Refresh();
                                panel1.BackColor = SystemColors.Control;
                                CloseInterfaces();
                                connectToJoystick();
                                break;
                            }
                        }
                        theDevice = CreateFilter(FilterCategory.VideoInputDevice, comboBox1.SelectedText);
                    }
                    break;
            }
        }

        private static string GetDeviceName(DEV_BROADCAST_DEVICEINTERFACE dvi)
        {
            string[] s = dvi.dbcc_name.Split('#');
            if (s.Length >= 3)
            {
                string typeName = s[0].Substring(s[0].IndexOf("?\\") + 2);
                string idName = s[1];
                string cls = s[2];

                string fullPath = @"SYSTEM\CurrentControlSet\Enum\" + typeName + @"\" + idName + @"\" + cls;
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(fullPath);
                if (rk != null)
                {
                    object name = rk.GetValue("FriendlyName");
                    if (name != null) return name.ToString();

                    name = rk.GetValue("DeviceDesc");
                    if (name != null) return name.ToString();
                }
            }
            return String.Empty;
        }

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const uint DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);
        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
