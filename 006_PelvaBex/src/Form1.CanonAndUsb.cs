/*
 * Connects outside image sources to the form's image list. Canon SDK events arrive off the UI
 * thread and are marshalled with Invoke. RefreshCamera fills the camera list, and OpenSession
 * binds a camera, hooks its events and reads its exposure lists. Downloaded photos go to
 * m_Controller.AddFile. USB device broadcasts are decoded in HandleMessage, which rebuilds
 * comboBox1 from the DirectShow video inputs minus excluded names. WebSocketSession takes base64
 * JPEGs and zip bytes from socket peers, saves them under the local app data folder and hands them
 * on the same way.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Fleck;
using System.Collections;
using DirectShowLib;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using Newtonsoft.Json;

namespace PelvaBex
{
    public partial class Form1 : Form, DirectShowLib.ISampleGrabberCB, DirectShowLib.ISampleGrabber2CB, IDisposable
    {
        /// <summary>
        /// Searches the decoder list, not the encoder list, and returns the first codec whose
        /// FormatID equals the format's Guid. Returns null when no codec matches.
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
        /// Target shape for JSON that carries a "path" array of strings, mapped onto Path by the
        /// JsonProperty name.
        /// </summary>
        public class Root
        {
            [JsonProperty("path")]
            public List<string> Path { get; set; }
        }
        // Canon Events
        private void APIHandler_CameraAdded(EOSDigital.API.CanonAPI sender)
        {
            try
            {
                // CameraAdded is raised off the UI thread, so the refresh is marshalled with
                // Invoke, which blocks until RefreshCamera returns. An exception thrown there
                // surfaces here and is reported without a dialog.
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
                // Only a shutdown that arrives while IsInit is set closes the session; every other
                // state event is ignored.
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
        private void MainCamera_ProgressChanged(object sender, int progress)
        {
            try
            {
                this.Invoke(new Action(() =>
                {
                }));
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
                int suffix = 1;
                string defaultFilename = "IMG_", currentIndex = "0001", fileExtension = ".JPG", replaceIndex = currentIndex;
                while (File.Exists(Application.LocalUserAppDataPath + "\\" + defaultFilename + replaceIndex + fileExtension)) // Loops until we get to the first gap in the numbers or the first number
                {
                    int currentNumber = Int32.Parse(currentIndex);
                    currentNumber += suffix;
                    replaceIndex = currentNumber.ToString("0000");
                    suffix++;
                }
                string dir = Application.LocalUserAppDataPath;
                this.Invoke(new Action(() => { dir = Application.LocalUserAppDataPath; }));
                // DownloadFile writes into dir under the camera's Info.FileName, so the path given
                // to AddFile below must combine the same folder with that name.
                sender.DownloadFile(Info, dir);
                this.Invoke(new Action(() => { }));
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
            // Prints the code both by enum name and in hex; for example, a code of 129 ends in
            // "(81)". Passing false means no dialog is shown.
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

        /// <summary>
        /// Rebuilds the list box from the SDK's current camera list. When a session is already
        /// open, it only reselects that camera by ID. Otherwise it selects and opens the first
        /// camera, sets SaveTo to Host so shots arrive through DownloadReady, and tells the camera
        /// the host has 4096-byte sectors with Int32.MaxValue of them free.
        /// </summary>
        private void RefreshCamera()
        {
            CameraListBox.Items.Clear();
            CamList = APIHandler.GetCameraList();
            foreach (var cam in CamList)
                CameraListBox.Items.Add(cam.DeviceName);

            // The ?? false treats a null MainCamera as having no open session. FindIndex yields -1
            // when the open camera is no longer listed, and that clears the selection.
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
            // Does nothing when no camera is selected. The three handlers are added on every call,
            // so each call on the same camera adds another subscription.
            if (CameraListBox.SelectedIndex >= 0)
            {
                MainCamera = CamList[CameraListBox.SelectedIndex];
                MainCamera.OpenSession();
                MainCamera.ProgressChanged += new EOSDigital.API.ProgressHandler(MainCamera_ProgressChanged);
                MainCamera.StateChanged += new EOSDigital.API.StateChangeHandler(MainCamera_StateChanged);
                MainCamera.DownloadReady += new EOSDigital.API.DownloadHandler(MainCamera_DownloadReady);
                // Reads the aperture, shutter and ISO values the camera allows at the moment the
                // session opens; nothing here refreshes them later.
                AvList = MainCamera.GetSettingsList(EOSDigital.SDK.PropertyID.Av);
                TvList = MainCamera.GetSettingsList(EOSDigital.SDK.PropertyID.Tv);
                ISOList = MainCamera.GetSettingsList(EOSDigital.SDK.PropertyID.ISO);
            }
        }
        /// <summary>
        /// ErrCount rises on entry and falls on exit under ErrLock, so it counts reports running at
        /// once, not a total. Only lockdown reports show dialogs. The first three concurrent ones
        /// show their message, the fourth shows a summary, and later ones show nothing.
        /// MessageBox.Show blocks, so the count stays raised while a dialog is open; for example,
        /// with three dialogs up, a fourth severe error sees errc 4 and gets "Many errors
        /// happened!".
        /// </summary>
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


        /// <summary>
        /// Opens the clipboard for hWnd and adds the metafile; the finally block closes the
        /// clipboard whether or not adding succeeded. Returns false when the clipboard cannot be
        /// opened.
        /// </summary>
        public static bool PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile metafile, bool clearClipboard)
        {
            if (metafile == null)
                throw new ArgumentNullException("metafile");

            bool succeeded = false;
            if (OpenClipboard(hWnd))
            {
                try
                {
                    succeeded = AddEnhMetafileToClipboard(metafile);
                }
                finally
                {
                    CloseClipboard();
                }
            }

            return succeeded;
        }

        /// <summary>
        /// The clipboard must already be open, since SetClipboardData requires it. The handle from
        /// GetHbitmap is only a temporary: CopyImage makes the copy that is handed to the
        /// clipboard, and the finally block deletes the temporary. Because hasAlpha is fixed at
        /// false, format 2 (CF_BITMAP) is used. Success means SetClipboardData returned the same
        /// handle.
        /// </summary>
        public static bool AddBitmapToClipboard(Bitmap bitmap)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            bool succeeded = false;
            IntPtr hDestBitmap = bitmap.GetHbitmap();
            if (!hDestBitmap.Equals(IntPtr.Zero))
            {
                try
                {
                    IntPtr hBitmap;
                    bool hasAlpha = false;
                    uint flags = LR_DEFAULTSIZE;
                    if (hasAlpha)
                        flags |= LR_CREATEDIBSECTION;
                    hBitmap = CopyImage(hDestBitmap, IMAGE_BITMAP, bitmap.Width, bitmap.Height, flags);
                    if (!hBitmap.Equals(IntPtr.Zero))
                        succeeded = SetClipboardData(hasAlpha ? 8u : 2u, hBitmap).Equals(hBitmap);
                }
                finally
                {
                    DeleteObject(hDestBitmap);
                }
            }

            return succeeded;
        }
        /// <summary>
        /// The caller must have the clipboard open, as PutEnhMetafileOnClipboard does. The metafile
        /// is copied and the copy is handed to the clipboard. The handle taken from the Metafile is
        /// deleted in finally whether or not that succeeds. After GetHenhmetafile, the Metafile
        /// object itself should not be drawn again.
        /// </summary>
        public static bool AddEnhMetafileToClipboard(Metafile metafile)
        {
            if (metafile == null)
                throw new ArgumentNullException("metafile");

            bool succeeded = false;
            IntPtr hDestMetafile = metafile.GetHenhmetafile();
            if (!hDestMetafile.Equals(IntPtr.Zero))
            {
                try
                {
                    IntPtr fileMFPict = CopyEnhMetaFile(hDestMetafile, null);
                    if (!fileMFPict.Equals(IntPtr.Zero))
                        succeeded = SetClipboardData(CF_ENHMETAFILE, fileMFPict).Equals(fileMFPict);
                }
                finally
                {
                    DeleteEnhMetaFile(hDestMetafile);
                }
            }

            return succeeded;
        }
        /// <summary>
        /// Managed layout of the device-interface broadcast. The Unicode charset and the fixed
        /// 255-character name give Marshal.SizeOf a constant size for dbcc_size.
        /// </summary>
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
        /// <summary>
        /// Asks for arrival and removal broadcasts of one interface class, sent to the window as
        /// messages because the flag is 0. The struct is copied into unmanaged memory since the
        /// call takes a pointer. Throws Win32Exception with the last error when registration fails.
        /// </summary>
        private void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            DEV_BROADCAST_DEVICEINTERFACE deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = (uint)Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE
            };

            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(deviceInterface));
            Marshal.StructureToPtr(deviceInterface, buffer, true);

            _notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
            if (_notificationHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to register USB device notifications.");
            }
        }
        /// <summary>
        /// Performs the same registration for a second interface class; the returned handle
        /// replaces the one held in _notificationHandle.
        /// </summary>
        private void RegisterUsbDeviceNotification2(IntPtr windowHandle)
        {
            DEV_BROADCAST_DEVICEINTERFACE deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = (uint)Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE2
            };

            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(deviceInterface));
            Marshal.StructureToPtr(deviceInterface, buffer, true);

            _notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
            if (_notificationHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to register USB device notifications.");
            }
        }
        /// <summary>
        /// Performs the same registration for a third interface class, again storing the handle in
        /// _notificationHandle.
        /// </summary>
        private void RegisterUsbDeviceNotification3(IntPtr windowHandle)
        {
            DEV_BROADCAST_DEVICEINTERFACE deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = (uint)Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE3
            };

            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(deviceInterface));
            Marshal.StructureToPtr(deviceInterface, buffer, true);

            _notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
            if (_notificationHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to register USB device notifications.");
            }
        }

        /// <summary>
        /// Interface class GUIDs, each passed as dbcc_classguid by one of the three registration
        /// methods.
        /// </summary>
        static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");
        static readonly Guid GUID_DEVINTERFACE_USB_DEVICE2 = new Guid("207C5334-F4DC-4d28-BBE5-E8F2C6D995AA");
        static readonly Guid GUID_DEVINTERFACE_USB_DEVICE3 = new Guid("AE18AA60-7F6A-11D4-97DD-00010229B959");

        private void UnregisterUsbDeviceNotification(IntPtr windowHandle)
        {
            UnregisterDeviceNotification(windowHandle);
        }
        /// <summary>
        /// The common header at the start of every broadcast. Reading it first lets HandleMessage
        /// check the device type before reading the longer struct.
        /// </summary>
        private struct DEV_BROADCAST_HDR
        {
            public uint dbch_size;
            public uint dbch_devicetype;
            public uint dbch_reserved;
        }

        /// <summary>
        /// lParam must point at a device broadcast. Only device-interface notices act here: the
        /// current camera choice and window size are saved, the list is rebuilt, and a selection
        /// and capture filter are set up again.
        /// </summary>
        private void HandleMessage(IntPtr lParam)
        {
            var hdr = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));
            var devType = hdr.dbch_devicetype;

            switch (devType)
            {
                case DBT_DEVTYP_DEVICEINTERFACE:  // Device interface
                    var dvi = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));

                    // Skips saving while the placeholder text is shown, so the placeholder never
                    // becomes the saved camera.
                    if (comboBox1.Text != "Intraoral Camera not found!")
                    {
                        Properties.Settings.Default.CameraSelection = comboBox1.Text;
                        Properties.Settings.Default.Size = Size;
                        Properties.Settings.Default.Save();
                    }
                    // Clearing Items also clears the selection, so the SelectedItem check below
                    // finds nothing selected.
                    comboBox1.Items.Clear();

                    List<string> filterexclusion = new List<string>(); //List for camera exclusion

                    StringBuilder FilterToString = new StringBuilder(256);
                    // Reads the virtual camera's name from an ini file under Program Files (x86).
                    // If the file or key is missing, it falls back to "Virtual Camera". The name
                    // is added to the excluded list.
                    GetPrivateProfileString("VIRTUALCAMERA", "VirtualCameraName", "Virtual Camera", FilterToString, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini"); //Exclude Virtual Camera
                    filterexclusion.Add(FilterToString.ToString());

                    // The second virtual camera name is read only when that ini file exists.
                    if(File.Exists(ProgramFilesx86() + "\\PerfectCam Utility\\Settings.ini"))
                    {
                        StringBuilder PCToString = new StringBuilder(256);
                        GetPrivateProfileString("VIRTUALCAMERA", "VirtualCameraName", "PERFECT CAM Virtual Camera", PCToString, 256, ProgramFilesx86() + "\\PerfectCam Utility\\Settings.ini"); //Exclude Virtual Camera
                        filterexclusion.Add(PCToString.ToString());
                    }

                    // Excluded names are matched by List.Contains, so only exact, case-sensitive
                    // device names are left out.
                    filterexclusion.Add("USB Camera");

                    foreach (DsDevice dev in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
                    {
                        if (!filterexclusion.Contains(dev.Name))
                            comboBox1.Items.Add(dev.Name);
                    }
                    if (comboBox1.SelectedItem == null)
                    {
                        // GetDeviceName turns the arriving device into its registry name. If that
                        // name is one of the listed inputs it is selected; otherwise the first
                        // listed input is chosen.
                        if (comboBox1.Items.Contains(GetDeviceName(dvi)))
                        {
                            // FindString matches by prefix and ignores case, so it returns the
                            // first entry that starts with the name.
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
                            GetVid(dvi.dbcc_name);
                            GetPid(dvi.dbcc_name);
                            joystickTimer.Enabled = true;
                            connectToJoystick();
                        }
                        else
                        {
                            // With no inputs left, the controls are disabled, the placeholder is
                            // listed, and the interfaces are closed. The break then skips creating
                            // a filter.
                            if (comboBox1.Items.Count > 0)
                            {
                                comboBox1.SelectedIndex = 0;
                                panel1.BackColor = Color.Black;
                                button1.Enabled = true;
                                button2.Enabled = true;
                                checkBox1.Enabled = true;
                                checkBox4.Enabled = true;
                                checkBox5.Enabled = true;
                                GetVid(dvi.dbcc_name);
                                GetPid(dvi.dbcc_name);
                                joystickTimer.Enabled = true;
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
                                joystickTimer.Enabled = false;
                                connectToJoystick();
                                break;
                            }
                        }
                        // theDevice is rebuilt from the entry now shown in comboBox1.
                        string moniker = comboBox1.Text;
                        theDevice = CreateFilter(FilterCategory.VideoInputDevice, moniker);
                    }
                    break;
            }
        }

        /// <summary>
        /// Volume broadcast layout. dbcv_unitmask has one bit per drive letter, with bit 0 standing
        /// for A.
        /// </summary>
        private struct DEV_BROADCAST_VOLUME
        {
            public uint dbcv_size;
            public uint dbcv_devicetype;
            public uint dbcv_reserved;
            public uint dbcv_unitmask;
            public ushort dbcv_flags;
        }

        private enum VolumeType : ushort
        {
            Other = 0,
            Media = 1,
            Net = 2
        }



        /// <summary>
        /// Returns the positions of the set bits in value, lowest first. For example, 0x14 has bits
        /// 2 and 4 set and yields 2, 4. The cast to int keeps bit 31 readable.
        /// </summary>
        private static IEnumerable<int> FindDriveIndices(uint value)
        {
            return new BitArray(new[] { (int)value }).Cast<bool>().Select((x, index) => x ? index : -1).Where(x => x >= 0);
        }

        /// <summary>
        /// Maps indices 0 to 25 onto A to Z; for example, 2 and 4 yield C and E. Indices outside
        /// that range produce nothing.
        /// </summary>
        private static IEnumerable<char> ConvertIndicesToLetters(int[] indices)
        {
            return Enumerable
                .Range((int)'A', 26)
                .Select((x, index) => new { Letter = (char)x, Index = index })
                .Where(x => indices.Contains(x.Index))
                .Select(x => x.Letter);
        }

        /// <summary>
        /// Returns the first "VID_" followed by four digits or uppercase letters, or an empty
        /// string. The match is case-sensitive.
        /// </summary>
        private static string GetVid(string source)
        {
            var m = _patternVid.Match(source);
            return m.Success ? m.Value : String.Empty;
        }
        /// <summary>
        /// Works like GetVid but looks for "PID_" followed by four digits or uppercase letters.
        /// </summary>
        private static string GetPid(string source)
        {
            var m = _patternPid.Match(source);
            return m.Success ? m.Value : String.Empty;
        }

        private static readonly Regex _patternVid = new Regex(@"VID_[0-9A-Z]{4}", RegexOptions.Compiled);
        private static readonly Regex _patternPid = new Regex(@"PID_[0-9A-Z]{4}", RegexOptions.Compiled);


        /// <summary>
        /// Splits the interface path on '#' to build an HKLM path under
        /// SYSTEM\CurrentControlSet\Enum. The text after "?\" gives the enumerator, the second part
        /// the device ID and the third the instance. For example,
        /// \\?\USB#VID_1234&amp;PID_5678#ABC#{guid} gives USB\VID_1234&amp;PID_5678\ABC. Returns
        /// FriendlyName, else DeviceDesc, else an empty string.
        /// </summary>
        private static string GetDeviceName(Form1.DEV_BROADCAST_DEVICEINTERFACE dvi)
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

        /// <summary>
        /// Input record made of a type tag and a union. The explicit-layout union holds only a
        /// mouse record, at offset 0.
        /// </summary>
        internal struct INPUT
        {
            public UInt32 Type;
            public MOUSEKEYBDHARDWAREINPUT Data;
        }

        [StructLayout(LayoutKind.Explicit)]
        internal struct MOUSEKEYBDHARDWAREINPUT
        {
            [FieldOffset(0)]
            public MOUSEINPUT Mouse;
        }

        internal struct MOUSEINPUT
        {
            public Int32 X;
            public Int32 Y;
            public UInt32 MouseData;
            public UInt32 Flags;
            public UInt32 Time;
            public IntPtr ExtraInfo;
        }

        private struct SearchData
        {
            // You can put any dialog specific information you want into this struct.
            public string WindowText;
            public IntPtr ParentHandle;
            public IntPtr ResultHandle;
        }

        public enum SpecialHandles
        {
            HWND_DESKTOP = 0x0000,
            HWND_BROADCAST = 0xffff
        }

        delegate bool EnumWindowsCallback(IntPtr currentWindowHandle, ref SearchData searchData);

        /// <summary>
        /// Clipboard format number for enhanced metafiles, used by AddEnhMetafileToClipboard.
        /// </summary>
        public static uint CF_ENHMETAFILE = 14; // from WinUser.h

        /// <summary>
        /// Win32 rectangle given by its four edges rather than by width and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        delegate void DelegateAddImage(string imageFilename);

        /// <summary>
        /// Holds the progress dialog shown while a socket is open and the form whose socket list,
        /// flag and controller it uses. OnConnection wires the Fleck callbacks for one socket.
        /// </summary>
        private sealed class WebSocketSession
        {
            public ProgressDialog progressDialog;
            public Form1 owner;

            internal void OnConnection(IWebSocketConnection socket)
            {
                // When a socket opens, it joins owner.allSockets. A worker thread then cycles the
                // dialog's progress from 0 to 99, one step every 50 ms, which is about five
                // seconds a pass, until isProcessRunning is cleared. ShowDialog blocks this
                // callback until the dialog closes.
                socket.OnOpen = () =>
                {
                    Console.WriteLine("Open!");
                    owner.allSockets.Add(socket);
                    var worker = new Thread(() =>
                    {
                        owner.isProcessRunning = true;
                        while (owner.isProcessRunning)
                        {
                            for (int i = 0; i < 100; i++)
                            {
                                if (!owner.isProcessRunning)
                                    break;
                                Thread.Sleep(50);
                                progressDialog.UpdateProgress(i);
                            }
                        }
                    });
                    worker.Start();


                    progressDialog.ShowDialog();
                };
                socket.OnClose = () =>
                {
                    Console.WriteLine("Close!");
                    owner.allSockets.Remove(socket);
                    // Clearing the flag ends the worker within one 50 ms step. BeginInvoke asks
                    // the dialog's own thread to close it without waiting.
                    owner.isProcessRunning = false;
                    progressDialog.BeginInvoke(new Action(() => { progressDialog.Close(); }));
                };
                socket.OnMessage = message =>
                {
                    // Each text message is a base64-encoded image. Only JPEGs are saved; other
                    // formats are decoded and dropped.
                    Stream ms = new MemoryStream(Convert.FromBase64String(message));
                    Image image = null;
                    using (image = Image.FromStream(ms))
                    {
                        if (image.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (PropertyItem property in image.PropertyItems)
                            {
                                // Tag 0x0112, which is 274 in decimal, is the EXIF orientation.
                                // The image is rotated to match, and the tag is removed so the
                                // picture is not rotated a second time when shown.
                                if (property.Id == (0x0112))
                                {
                                    RotateFlipType rotateFlip = GetOrientationToFlipType(image.GetPropertyItem(property.Id).Value[0]);
                                    image.RotateFlip(rotateFlip);
                                    image.RemovePropertyItem(274);
                                }
                            }
                            // Finds the first free name: iPhoneSnap.jpg, then iPhoneSnap1.jpg,
                            // then iPhoneSnap2.jpg. For example, when the first two files exist,
                            // the loop stops at iPhoneSnap2.
                            int suffix = 1;
                            string defaultFilename = "iPhoneSnap", imageFormat = ".jpg", replaceIndex = defaultFilename;
                            while (File.Exists(Application.LocalUserAppDataPath + "\\" + replaceIndex + imageFormat)) // Loops until we get to the first gap in the numbers or the first number
                            {
                                replaceIndex = defaultFilename + suffix;
                                suffix++;
                            }
                            Cursor.Current = Cursors.WaitCursor;
                            // Saves at quality 100 with the codec from GetEncoder, then registers
                            // the saved file with the owner's controller.
                            EncoderParameters myEncoderParameters = new EncoderParameters(1);
                            myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                            image.Save(Application.LocalUserAppDataPath + "\\" + replaceIndex + imageFormat, Form1.GetEncoder(ImageFormat.Jpeg), myEncoderParameters);
                            owner.m_Controller.AddFile(Application.LocalUserAppDataPath + "\\" + replaceIndex + imageFormat);
                            Cursor.Current = Cursors.Default;
                        }
                    }
                    image.Dispose();
                    ms.Dispose();
                    // Every open socket gets the acknowledgment, not only the sender.
                    owner.allSockets.ToList().ForEach(s => s.Send("Echo: Message Received"));
                };
                // Binary messages are written to test.zip in the local app data folder, replacing
                // any earlier file of that name. processZipFile is then started on a new thread,
                // and every open socket is acknowledged.
                socket.OnBinary = binary =>
                {
                    if (File.Exists(Application.LocalUserAppDataPath + "\\test.zip"))
                        File.Delete(Application.LocalUserAppDataPath + "\\test.zip");
                    Stream ms = new MemoryStream(binary);
                    using (Stream fs = File.Create(Application.LocalUserAppDataPath + "\\test.zip"))
                        CopyStream(ms, fs);
                    ms.Dispose();
                    var worker = new Thread(new ThreadStart(owner.processZipFile));
                    worker.Start();
                    owner.allSockets.ToList().ForEach(s => s.Send("Echo: Message Received"));
                };
            }
        }
    }
}
