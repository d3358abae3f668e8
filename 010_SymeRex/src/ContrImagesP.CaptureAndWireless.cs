/*
 * Drives the capture form's DirectShow preview and its wireless image imports. Capture looks up a
 * saved size for the selected camera in CameraResolutionList and passes it to SetupGraph.
 * panel1_Click stops the graph, shows the filter and pin pages, records any newly chosen size in
 * that list and rebuilds the graph. iPhoneListener, enableSnowy and enableAirnef each start a
 * helper process, then either receive a zip over a WebSocket or poll a download folder with a
 * timer. processZipFile and ImportFolderImages turn each JPEG upright, save a copy into
 * LocalUserAppDataPath and pass it to m_Controller.AddFile, while filenameArray records the source
 * names already taken.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using Fleck;

namespace SymeRex
{
    // Starting the capture graph, the window's own controls and property pages, and the wireless
    // sources (iPhone, SnowyImageCopy, airnef) under this plug-in's folder (IOC Snapshot).
    public partial class ContrImagesP : Form, ISampleGrabberCB
    {
        #region PreviewHelpers
        private void PreCapture()
        {
            DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            try
            {
                // Creates an empty filter graph and attaches a capture graph builder to it; the
                // builder reference is local, so only graphBuilder and the new m_PictureReady
                // event outlive the call.
                graphBuilder = (IGraphBuilder)new FilterGraph();
                ICaptureGraphBuilder2 capGraph = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
                capGraph.SetFiltergraph(graphBuilder);

                m_PictureReady = new ManualResetEvent(false);
            }
            catch
            {
                // On any failure the form is disposed and the exception is passed on to the
                // caller.
                Dispose();
                throw;
            }
        }

        private void Capture(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl)
        {
            // Get the collection of video devices
            DsDevice[] capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            // iDeviceNum is zero-based, so device 0 needs at least one entry; with too few devices
            // the message is shown and the whole process ends.
            if (iDeviceNum + 1 > capDevices.Length)
            {
                MessageBox.Show("No video capture devices found!");
                Environment.Exit(0);
            }
            try
            {
                // Entries read "camera name,width,height". A match overrides the size passed in.
                foreach (string cameraResolution in Properties.Settings.Default.CameraResolutionList)
                {
                    string[] thiscameraResolution = cameraResolution.ToString().Split(',');
                    // Every matching entry is applied in list order, so the last one for a camera
                    // wins; e.g. "Cam A,1280,720" sets iWidth to 1280 and iHeight to 720 whatever
                    // was passed in, and also sets VIDEOWIDTHCAPTURE and VIDEOHEIGHTCAPTURE, which
                    // panel1_Click later compares against.
                    if (thiscameraResolution.First() == comboBox1.SelectedItem.ToString())
                    {
                        // An entry with fewer than three parts or a non-numeric size throws here,
                        // and the catch below then disposes the form.
                        int thisvideowidthcapture = int.Parse(thiscameraResolution[1]);
                        iWidth = thisvideowidthcapture;
                        VIDEOWIDTHCAPTURE = thisvideowidthcapture;
                        int thisvideoheightcapture = int.Parse(thiscameraResolution[2]);
                        iHeight = thisvideoheightcapture;
                        VIDEOHEIGHTCAPTURE = thisvideoheightcapture;
                    }
                }
                SetupGraph(iWidth, iHeight, iBPP, hControl);

                // A fresh unsignalled event replaces whatever m_PictureReady held before.
                m_PictureReady = new ManualResetEvent(false);
            }
            catch
            {
                Dispose();
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Returns the capability with the greatest width, together with that capability's height.
        /// </summary>
        private Point GetMaxFrameSize(IPin m_pinCapture)
        {
            IAMStreamConfig videoStreamConfig = m_pinCapture as IAMStreamConfig;
            // iSize is the byte size of the capability structure that each GetStreamCaps call
            // fills, so one buffer of that size is reused for every format and freed once after
            // the loop.
            videoStreamConfig.GetNumberOfCapabilities(out int iCount, out int iSize);
            IntPtr TaskMemPointer = Marshal.AllocCoTaskMem(iSize);
            int piHeight = 0;
            int iCapabilityWidthMax = 0;
            for (int iFormat = 0; iFormat < iCount; iFormat++)
            {
                AMMediaType media = null;
                videoStreamConfig.GetStreamCaps(iFormat, out media, TaskMemPointer);

                // Every capability's format block is read as a VideoInfoHeader, and its width and
                // height come from the bitmap header.
                VideoInfoHeader v = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
                // The strict greater-than keeps the first capability among equal widths; e.g.
                // 640x480, then 1280x720, then 1280x960 returns (1280, 720).
                if (v.BmiHeader.Width > iCapabilityWidthMax)
                {
                    iCapabilityWidthMax = v.BmiHeader.Width;
                    piHeight = v.BmiHeader.Height;
                }
                // GetStreamCaps allocates a new media type for each index, so each one is freed
                // inside the loop.
                DsUtils.FreeAMMediaType(media);
            }
            Marshal.FreeCoTaskMem(TaskMemPointer);
            // X carries the width and Y the height; with no capabilities both are 0.
            return new Point(iCapabilityWidthMax, piHeight);
        }

        protected void ReallyCenterToScreen()
        {
            Rectangle screen = Screen.FromControl(this).WorkingArea;
            // Centres the form in the working area of its screen; Math.Max keeps the corner at the
            // area's origin when the form is larger, e.g. a 1000-pixel-wide form in an 800-pixel
            // area at X 0 goes to 0 rather than -100.
            Location = new Point()
            {
                X = Math.Max(screen.X, screen.X + (screen.Width - Width) / 2),
                Y = Math.Max(screen.Y, screen.Y + (screen.Height - Height) / 2)
            };
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When the not-found text is selected, the current graph is left alone; any other
            // selection calls ChangeGraph.
            if (comboBox1.GetItemText(comboBox1.SelectedItem) == "Intraoral Camera not found!")
            {
                return;
            }
            ChangeGraph();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            int i = 1;
            string namestring = "IOC_Image";
            string exten = ".jpg";
            // The name is worked out before snapImage writes; e.g. with IOC_Image.jpg and
            // IOC_Image1.jpg present, the loop stops at IOC_Image2 with i at 3.
            string combined = namestring;
            // The same first free name that snapImage saves under.
            while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, combined + exten)))
            {
                combined = namestring + i;
                i++;
            }
            Cursor.Current = Cursors.WaitCursor;
            snapImage();
            m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, combined + exten));
            Cursor.Current = Cursors.Default;
        }

        private void checkBox1_Click(object sender, EventArgs e)
        {
            // Both branches do the same work with the flag flipped: they store EnableStillPin and
            // the current window size, save, write the state to the StillPin key of section
            // PRIRINIX in Settings.ini under ProgramFilesx86(), then call ChangeGraph.
            if (checkBox1.Checked == true)
            {
                Properties.Settings.Default.EnableStillPin = true;
                Properties.Settings.Default.Size = this.Size;
                Properties.Settings.Default.Save();
                WritePrivateProfileString("PRIRINIX", "StillPin", "Enabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                ChangeGraph();
            }
            if (checkBox1.Checked == false)
            {
                Properties.Settings.Default.EnableStillPin = false;
                Properties.Settings.Default.Size = this.Size;
                Properties.Settings.Default.Save();
                WritePrivateProfileString("PRIRINIX", "StillPin", "Disabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                ChangeGraph();
            }
        }

        private void checkBox4_Click(object sender, EventArgs e)
        {
            // The option is only stored; unlike the other boxes, no graph rebuild follows.
            Properties.Settings.Default.EnableOneClickCapture = checkBox4.Checked;
            Properties.Settings.Default.Save();
        }

        private void checkBox5_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.EnableVMR9 = checkBox5.Checked;
            Properties.Settings.Default.Save();
            // The new EnableVMR9 value is saved before ChangeGraph is called.
            ChangeGraph();
        }

        private void panel1_Click(object sender, EventArgs e)
        {
            // A zero width means no capture size is known yet, and the click is ignored.
            if (VIDEOWIDTHCAPTURE == 0)
            {
                return;
            }
            // The filter page opens first, while the graph is still in whatever state it had.
            DisplayFilterPropertyPage(capFilter);

            if (m_rot != null)
            {
                m_rot.Dispose();
                m_rot = null;
            }

            IMediaControl mediaCtrl = graphBuilder as IMediaControl;
            FilterState fs;
            mediaCtrl.GetState(0, out fs);

            // Only a running or paused graph goes on to the pin page and a rebuild; with a stopped
            // graph, only the filter page was shown.
            if (fs == FilterState.Running || fs == FilterState.Paused)
            {
                // The graph is stopped and its pins disconnected before the pin page opens, so a
                // format chosen there can be applied on rebuild.
                mediaCtrl.Pause();
                mediaCtrl.Stop();

                pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
                // A true result means the pin's current format is read back; any other result
                // rebuilds the graph at the old size.
                if (DisplayPinPropertyPage(this, pCaptureOut) == true)
                {
                    AMMediaType media;
                    IAMStreamConfig videoStreamConfig = (IAMStreamConfig)pCaptureOut;
                    videoStreamConfig.GetFormat(out media);
                    VideoInfoHeader v = new VideoInfoHeader();
                    // The width and height are copied out of the pin's format block before
                    // CloseInterfaces is called.
                    Marshal.PtrToStructure(media.formatPtr, v);
                    int newvideowidthcapture = v.BmiHeader.Width;
                    int newvideoheightcapture = v.BmiHeader.Height;
                    CloseInterfaces();
                    if (newvideowidthcapture != VIDEOWIDTHCAPTURE || newvideoheightcapture != VIDEOHEIGHTCAPTURE)
                    {
                        // The camera's entry in CameraResolutionList is replaced by the new size.
                        string camera = comboBox1.SelectedItem.ToString();
                        // LastOrDefault finds the entry that Capture applies, since later
                        // duplicates win there; removing it and appending the new one keeps the
                        // new size in effect, e.g. "Cam A,640,480" becomes "Cam A,1280,720" at the
                        // end of the list.
                        string saved = Properties.Settings.Default.CameraResolutionList.Cast<string>().LastOrDefault(r => r.Split(',').First() == camera);
                        if (saved != null)
                        {
                            Properties.Settings.Default.CameraResolutionList.Remove(saved);
                        }
                        Properties.Settings.Default.CameraResolutionList.Add(camera + "," + newvideowidthcapture + "," + newvideoheightcapture);
                        Properties.Settings.Default.Save();
                    }
                    // The fields are updated even when the size is unchanged, and the graph is
                    // then rebuilt on panel1 at 24 bits per pixel.
                    VIDEOWIDTHCAPTURE = newvideowidthcapture;
                    VIDEOHEIGHTCAPTURE = newvideoheightcapture;
                    SetupGraph(newvideowidthcapture, newvideoheightcapture, 24, panel1);
                }
                else
                {
                    SetupGraph(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 24, panel1);
                }
            }
        }

        private void DisplayFilterPropertyPage(IBaseFilter dev)
        {
            ISpecifyPropertyPages pProp = dev as ISpecifyPropertyPages;
            if (pProp == null)
            {
                // If the filter doesn't implement ISpecifyPropertyPages, try displaying IAMVfwCompressDialogs instead!
                IAMVfwCompressDialogs compressDialog = dev as IAMVfwCompressDialogs;
                if (compressDialog != null)
                {
                    compressDialog.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                }
            }
            else
            {
                FilterInfo filterInfo;
                // QueryFilterInfo supplies the frame caption, and a failing HRESULT throws before
                // any page is shown.
                DsError.ThrowExceptionForHR(dev.QueryFilterInfo(out filterInfo));
                // GetPages returns a COM-allocated array of page CLSIDs, which is freed below with
                // FreeCoTaskMem once the frame has closed.
                DsError.ThrowExceptionForHR(pProp.GetPages(out DsCAUUID caGUID));

                SetForegroundWindow(GetDesktopWindow());
                object comObj = dev;
                // OleCreatePropertyFrame is modal, so the lines after it run only after the user
                // closes the frame; one object, the filter itself, is passed to the pages.
                DsError.ThrowExceptionForHR(OleCreatePropertyFrame(this.Handle, 0, 0, filterInfo.achName, 1, ref comObj, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero));

                Marshal.FreeCoTaskMem(caGUID.pElems);
                Marshal.ReleaseComObject(pProp);
                // QueryFilterInfo adds a reference to the graph it returns, so that reference is
                // released here when the filter sits in a graph.
                if (filterInfo.pGraph != null)
                {
                    Marshal.ReleaseComObject(filterInfo.pGraph);
                }
            }
        }

        #region Live: iPhone, SnowyImageCopy, airnef
        private void iPhoneListener()
        {
            ProcessStartInfo s = new ProcessStartInfo();
            s.FileName = ProgramFilesx86() + "\\IOC Snapshot\\BroadcastMulticastDNS.exe";
            s.Arguments = "asdf";
            Process.Start(s);

            allSockets = new List<IWebSocketConnection>();

            // Listens on all interfaces at port 8181, and every connection gets its own set of
            // handlers.
            server = new WebSocketServer("ws://0.0.0.0:8181");
            server.Start(socket =>
            {
                socket.OnOpen = () => Console.WriteLine("Open!");
                socket.OnClose = () => Console.WriteLine("Close!");
                // Any message other than SHUTDOWN must be base64 text, and invalid input throws
                // inside this handler.
                socket.OnMessage = receivedMessage =>
                {
                    if (receivedMessage == "SHUTDOWN")
                    {
                        socket.Close();
                    }
                    else
                    {
                        Byte[] bytes = Convert.FromBase64String(receivedMessage);
                        // Each payload is written to test.zip in the user data folder, replacing
                        // any earlier one, and processZipFile then extracts that file and deletes
                        // it.
                        File.WriteAllBytes(Path.Combine(Application.LocalUserAppDataPath, "test.zip"), bytes);

                        processZipFile();

                        button3.BackColor = SystemColors.Control;
                        allSockets = allSockets.Where(x => x.IsAvailable).ToList();
                        foreach (var connection in allSockets)
                        {
                            if (connection.IsAvailable)
                            {
                                connection.Close();
                                connection.Send("RESULT:" + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Application.LocalUserAppDataPath, "test.zip"))));
                            }
                        }
                        // After one payload is handled, all three wireless sources are stopped
                        // through iPhoneStopListener, disableSnowy and disableAirnef.
                        iPhoneStopListener();
                        disableSnowy();
                        disableAirnef();
                    }
                };
            });
        }

        private void processZipFile()
        {
            // Unzip the file.
            string theFilename = Path.Combine(Application.LocalUserAppDataPath, "test.zip");
            string _targetFolder = Path.GetFullPath(Application.LocalUserAppDataPath);
            // The prefix ends in a separator so that a sibling folder whose name only starts with
            // the target's name still fails the check; e.g. a target of C:\Data does not accept
            // C:\Data2\x.jpg.
            string _targetPrefix = _targetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? _targetFolder : _targetFolder + Path.DirectorySeparatorChar;
            using (var archive = System.IO.Compression.ZipFile.OpenRead(theFilename))
            {
                foreach (var entry in archive.Entries)
                {
                    // GetFullPath resolves ".." segments, so an entry such as ..\x.jpg resolves
                    // outside the folder and the whole extraction stops with an IOException.
                    string destination = Path.GetFullPath(Path.Combine(_targetFolder, entry.FullName));
                    if (!destination.StartsWith(_targetPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Extracting the zip entry would place it outside the target folder.");
                    }

                    // An entry with an empty Name is a folder entry, so only its directory is
                    // created.
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    // Because overwrite is false, an entry whose destination file already exists
                    // throws.
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, destination, false);
                }
            }
            File.Delete(theFilename);

            // List out all the jpg files in the folder.
            Files.Helpers.NaturalStringComparer naturalComparer = new Files.Helpers.NaturalStringComparer();
            DirectoryInfo d = new DirectoryInfo(Application.LocalUserAppDataPath);
            // Only extracted files named Transfer*.jpg are processed, in natural order, so
            // Transfer2 comes before Transfer10.
            foreach (FileInfo file in d.GetFiles("Transfer*.jpg").OrderBy(fi => fi.FullName, naturalComparer))
            {
                int counter = 1;
                string namePrefix = "iPhoneSnap";
                string extension = ".jpg";
                string fileName = namePrefix;
                // Each file gets the first free iPhoneSnap name, found the same way as in
                // button1_Click.
                while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)))
                {
                    fileName = namePrefix + counter;
                    counter++;
                }

                // The bytes are loaded into memory first, so the source file is not held open and
                // can be deleted after the copy is saved.
                MemoryStream stream = new MemoryStream(File.ReadAllBytes(file.FullName));
                Image thumb = null;
                using (thumb = Image.FromStream(stream))
                {
                    if (thumb.RawFormat.Equals(ImageFormat.Jpeg))
                    {
                        foreach (PropertyItem prop in thumb.PropertyItems)
                        {
                            // Tag 274 is the 0x0112 orientation tag that ImportFolderImages also
                            // tests; the pixels are turned with GetOrientationToFlipType and the
                            // tag is removed so the saved copy carries no second turn.
                            if (prop.Id == 274)
                            {
                                RotateFlipType flip = GetOrientationToFlipType(thumb.GetPropertyItem(prop.Id).Value[0]);
                                thumb.RotateFlip(flip);
                                thumb.RemovePropertyItem(prop.Id);
                            }
                        }
                    }

                    // Rename the jpg to iPhoneSnap.jpg, iPhoneSnap1.jpg, iPhoneSnap2.jpg and so on.
                    filenameArray.Add(file.Name);
                    EncoderParameters psParameters = new EncoderParameters(1);
                    // The copy is saved as a new JPEG at quality 100.
                    psParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                    thumb.Save(Path.Combine(Application.LocalUserAppDataPath, fileName + extension), GetEncoder(ImageFormat.Jpeg), psParameters);
                }

                // The Transfer source file is deleted once its copy is saved.
                File.Delete(Path.Combine(Application.LocalUserAppDataPath, file.Name));

                Cursor.Current = Cursors.WaitCursor;
                this.m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, fileName + extension));
                Cursor.Current = Cursors.Default;
                Thread.Sleep(200);
            }
        }

        private void iPhoneStopListener()
        {
            // A shutdown line goes to a listener on local port 42345 before the WebSocket server
            // is disposed; if nothing listens there, the connect throws and the server stays up.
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
            // Maps EXIF orientation values 2 to 8 to the turn that undoes them, e.g. 6 turns the
            // image 90 degrees clockwise; 1 and any unknown value leave it as it is.
            switch (orientationValue)
            {
                case 2: return RotateFlipType.RotateNoneFlipX;
                case 3: return RotateFlipType.Rotate180FlipNone;
                case 4: return RotateFlipType.Rotate180FlipX;
                case 5: return RotateFlipType.Rotate90FlipX;
                case 6: return RotateFlipType.Rotate90FlipNone;
                case 7: return RotateFlipType.Rotate270FlipX;
                case 8: return RotateFlipType.Rotate270FlipNone;
                default: return RotateFlipType.RotateNoneFlipNone;
            }
        }

        private void enableSnowy()
        {
            Process.Start(ProgramFilesx86() + @"\IOC Snapshot\Files\SnowyImageCopy\SnowyImageCopy.exe");
            // The timers belong to the form's thread, so a call from another thread, such as the
            // socket handler, posts the change with BeginInvoke instead of setting it directly.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ThreadStart(() =>
                {
                    snowyfolderTimer.Enabled = true;
                }));
            }
            else
            {
                snowyfolderTimer.Enabled = true;
            }
        }

        private void disableSnowy()
        {
            // Every process with this name is ended and waited for, not only one that enableSnowy
            // started.
            foreach (var process in Process.GetProcessesByName("SnowyImageCopy"))
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ThreadStart(() =>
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
            string[] files = Directory.GetFiles(ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\Images", "*.*");
            foreach (string file in files)
            {
                // Files still held by another process are kept, and the rest of the download
                // folder is emptied before the new run.
                if (!IsFileLocked(new FileInfo(file))) File.Delete(file);
            }

            System.Text.StringBuilder ipaddress = new System.Text.StringBuilder(256);
            // The camera address comes from the AIRNEF section of Settings.ini, and the text
            // Default is used when the key is missing.
            GetPrivateProfileString("AIRNEF", "IpAddress", "Default", ipaddress, 256, ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");

            string programfilesx86;
            // A 64-bit process, or a 32-bit one on 64-bit Windows where PROCESSOR_ARCHITEW6432 is
            // set, writes its output under the x86 Program Files folder.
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
            // Quotes are stripped from the address so it cannot end the quoted argument early.
            psi.Arguments = @"--action getfiles --ipaddress """ + ipaddress.ToString().Replace("\"", "") + @""" --realtimedownload only --logginglevel normal --extlist JPG --outputdir """ + programfilesx86 + @"\IOC Snapshot\Files\airnef\Images"" --ifexists uniquename --slot firstfound --transferorder oldestfirst --cameratransferlist ignore";
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            var process = new Process()
            {
                StartInfo = psi,
                EnableRaisingEvents = true,
            };
            // No reference to the process is kept; disableAirnef later finds it by name.
            process.Start();

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ThreadStart(() =>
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
            foreach (var process in Process.GetProcessesByName("airnefcmd"))
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ThreadStart(() =>
                {
                    airneffolderTimer.Enabled = false;
                }));
            }
            else
            {
                airneffolderTimer.Enabled = false;
            }
        }

        private void snowyfolderTimer_Tick_1(object sender, EventArgs e)
        {
            // The timer is paused while the folder is imported and switched back on afterwards, so
            // a slow import does not overlap the next tick; if the import throws, the timer stays
            // off.
            snowyfolderTimer.Enabled = false;
            ImportFolderImages(ProgramFilesx86() + @"\IOC Snapshot\Files\SnowyImageCopy\FlashAirImages", "Snowy");
            snowyfolderTimer.Enabled = true;
        }

        private void airneffolderTimer_Tick_1(object sender, EventArgs e)
        {
            airneffolderTimer.Enabled = false;
            ImportFolderImages(ProgramFilesx86() + @"\IOC Snapshot\Files\airnef\Images", "Airnef");
            airneffolderTimer.Enabled = true;
        }

        /// <summary>
        /// Copies each new JPEG of a download folder, upright by its EXIF orientation, into the
        /// capture folder as temp plus the shared counter (Snowy1.jpg, Airnef2.jpg ...), once per
        /// source name, and shows it in the thumbnail strip.
        /// </summary>
        private void ImportFolderImages(string folder, string temp)
        {
            string format = ".jpg";
            string[] files = Directory.GetFiles(folder, "*.jpg");

            foreach (string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);

                // A file is skipped while it is locked, and skipped for good once its name is in
                // filenameArray, which also catches a same-named file from the other folder.
                if (!IsFileLocked(fileInfo) && !filenameArray.Contains(fileInfo.Name))
                {
                    // FileCopyNumber is shared by both sources and grows only after an import,
                    // e.g. Snowy3.jpg followed by Airnef4.jpg.
                    string filename = temp + FileCopyNumber.ToString();
                    Image image = null;
                    byte[] bytes = File.ReadAllBytes(fileInfo.FullName);
                    Stream stream = new MemoryStream(bytes);

                    using (image = Image.FromStream(stream))
                    {
                        if (image.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (var prop in image.PropertyItems)
                            {
                                if (prop.Id == 0x0112) // value of EXIF
                                {
                                    // The tag is removed before any turn, and only values 3, 6 and
                                    // 8 are turned; mirrored values 2, 4, 5 and 7 are saved
                                    // without a turn and with the tag gone.
                                    int orientationValue = prop.Value[0];
                                    // reset EXIF orientation flag
                                    image.RemovePropertyItem(274);
                                    if (orientationValue == 6)
                                    {
                                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        // Each break leaves the loop over PropertyItems as soon as
                                        // a turn has been made.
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
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, filename + format));
                    Cursor.Current = Cursors.Default;

                    FileCopyNumber++;
                }
            }
        }

        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                // Two opens are tried, a read-write open and then a read open with FileShare.None,
                // which fails while any other handle is open; either failure counts as locked, and
                // so does a missing file, since FileNotFoundException is an IOException.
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
            return false;
        }
        #endregion

        private void disableMD1070Timer()
        {
            // This uses the same UI-thread handoff as the wireless timers.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ThreadStart(() =>
                {
                    MD1070Timer.Enabled = false;
                }));
            }
            else
            {
                MD1070Timer.Enabled = false;
            }
        }

        void ReportError(string message, bool lockdown)
        {
            int errc;
            // ErrCount counts the reports in progress, and the lock keeps each increment and
            // decrement whole across threads.
            lock (ErrLock)
                errc = ++ErrCount;

            // MessageBox.Show blocks, so the count stays raised while a box is open; with
            // lockdown, the first three concurrent reports show their own message, the fourth
            // shows one summary, and later ones show nothing until boxes close. Without lockdown
            // nothing is shown.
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

        private void UnregisterUsbDeviceNotification(IntPtr windowHandle)
        {
            UnregisterDeviceNotification(windowHandle);
        }
    }
}
