/*
 * Brings photos from two wireless sources into the form's thumbnail strip. A timer polls a folder
 * that an external copy tool fills, turns each new JPEG upright using its orientation tag, saves
 * it again at quality 100 under the user's app-data folder and hands the copy to m_Controller. A
 * Fleck WebSocket server receives base64 zip archives and extracts them to app data, and
 * processZipFile renames and re-saves the extracted Transfer*.jpg files the same way.
 * filenameArray records source names already imported, which the timer checks, and FileCopyNumber
 * numbers the timer's copies. Win32 imports, window centring, error dialogs and the crop handler
 * that re-saves a cropped image are also here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Fleck;

namespace MineMex
{
	// The SnowyImageCopy and phone imports, the Windows calls and the small helpers that the
	// other pieces of the capture window call, with this plug-in's folder (LANRAREL Snapshot).
	public partial class FormImageFloatP
	{
		/// <summary>
		/// Reads an INI value into a StringBuilder the caller sizes; Size is that buffer's capacity
		/// in characters.
		/// </summary>
		[DllImport("kernel32", CharSet = CharSet.Unicode)]
		static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

		[DllImport("kernel32", CharSet = CharSet.Unicode)]
		static extern bool WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

		/// <summary>
		/// RtlMoveMemory under the name CopyMemory copies Length bytes between unmanaged pointers
		/// without any bounds check, so Length must fit both buffers.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "RtlMoveMemory")]
		static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		static extern bool UnregisterDeviceNotification(IntPtr handle);

		/// <summary>
		/// Every path to the plug-in's helper executables and image folders in this class is built
		/// on this result.
		/// </summary>
		internal static string ProgramFilesx86()
		{
			return Plugin.ProgramFilesx86();
		}

		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The text entry listed when no camera is available; choosing it returns before
			// ChangeGraph, so no graph is rebuilt.
			if (comboBox1.GetItemText(comboBox1.SelectedItem) == "Intraoral Camera not found!")
			{
				return;
			}
			ChangeGraph();
		}

		/// <summary>
		/// Centres on the working area of the form's current screen, and Math.Max keeps the
		/// top-left corner on screen when the form is larger; e.g. a width of 1000 on an 800-wide
		/// area at X=0 gives max(0, 0 + (800 - 1000) / 2) = 0.
		/// </summary>
		protected void ReallyCenterToScreen()
		{
			Rectangle screen = Screen.FromControl(this).WorkingArea;
			Location = new Point()
			{
				X = Math.Max(screen.X, screen.X + (screen.Width - Width) / 2),
				Y = Math.Max(screen.Y, screen.Y + (screen.Height - Height) / 2)
			};
		}

		private void enableSnowy()
		{
			// The poll timer is a WinForms timer, so it is enabled through BeginInvoke when this
			// runs off the UI thread.
			Process.Start(ProgramFilesx86() + @"\LANRAREL Snapshot\Files\SnowyImageCopy\SnowyImageCopy.exe");
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new System.Threading.ThreadStart(() =>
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
            // Each process with this name is killed and awaited before polling stops, so the tool
            // is no longer writing when the timer goes off.
            foreach (var process in Process.GetProcessesByName("SnowyImageCopy"))
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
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

        /// <summary>
        /// Returns false only when both opens succeed; the second asks for FileShare.None, which
        /// fails while another handle is open. Any IOException, including a file that no longer
        /// exists, counts as locked.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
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
        /// The timer is switched off for the whole pass so the next tick cannot start a second pass
        /// over the same files, and it is switched back on only after the loop finishes; an
        /// exception inside the loop leaves it off.
        /// </summary>
        private void snowyfolderTimer_Tick_1(object sender, EventArgs e)
        {
            snowyfolderTimer.Enabled = false;
            const string pre = "Snowy";
            const string fileExtension = ".jpg";
            var fileName = pre + FileCopyNumber;

            var progDir = ProgramFilesx86();
            // Locked files are not recorded in filenameArray, so they are tried again on the next
            // tick; recorded ones are skipped for good.
            foreach (var file in Directory.GetFiles(progDir + "\\LANRAREL Snapshot\\Files"+ "\\SnowyImageCopy\\FlashAirImages", "*.jpg"))
            {
                var f = new FileInfo(file);
                if (IsFileLocked(f) || filenameArray.Contains(f.Name))
                {
                }
                else
                {
                    fileName = pre + FileCopyNumber;
                    // Loading through a MemoryStream of the file's bytes means the source file is
                    // not held open while the image is used.
                    var ms = new MemoryStream(File.ReadAllBytes(f.FullName));

                    Image img = null;
                    using (img = Image.FromStream(ms))
                    {
                        if (img.RawFormat.Equals(ImageFormat.Jpeg))
                        {
                            foreach (var prop in img.PropertyItems)
                            {
                                // Only orientations 6, 8 and 3 are rotated here; any other value
                                // just loses the tag. The tag is removed so viewers do not rotate
                                // the saved copy a second time, and break ends the scan once a
                                // rotation is applied.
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

                        // The source's name is recorded, not the copy's, because the next tick
                        // compares against names in the source folder.
                        filenameArray.Add(f.Name);
                        //get an ImageCodecInfo object that represents the JPEG codec.
                        var imageCodecInfo = GetEncoder(ImageFormat.Jpeg);
                        var encoderParameters = new EncoderParameters(1);
                        encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                        // The copy is named Snowy plus the counter, e.g. Snowy3.jpg when
                        // FileCopyNumber is 3.
                        var pathFilename = Path.Combine(Application.LocalUserAppDataPath, fileName + fileExtension);
                        img.Save(pathFilename, imageCodecInfo, encoderParameters);
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    // The strip gets the app-data copy. FileCopyNumber rises only after a file is
                    // saved and added, so skipped files use no number.
                    m_Controller.AddFile(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(fileName + fileExtension)));
                    Cursor.Current = Cursors.Default;
                    FileCopyNumber++;
                }
            }

            snowyfolderTimer.Enabled = true;
        }

        private void processZipFile()
        {
            /*
            * Unzip the file.
            */
            string theFilename = Application.LocalUserAppDataPath + "\\test.zip";
            // The prefix ends with a separator so a sibling folder such as "...\Data2" does not
            // pass the StartsWith test for "...\Data". An entry that resolves outside the folder,
            // such as "..\x.jpg", stops the extraction with an IOException, leaving the entries
            // already extracted and test.zip on disk.
            string _targetFolder = Path.GetFullPath(Application.LocalUserAppDataPath);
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

                    // An entry with an empty Name is a directory entry, so only the folder is
                    // created.
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(destination);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    // Overwrite is false, so an entry whose target file already exists throws.
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, destination, false);
                }
            }
            // The archive is deleted only after every entry has been extracted.
            File.Delete(theFilename);

            /*
             * List out all the jpg files in the folder.
             */
            Files.Helpers.NaturalStringComparer naturalComparer = new Files.Helpers.NaturalStringComparer();
            DirectoryInfo d = new DirectoryInfo(Application.LocalUserAppDataPath);
            // Natural ordering keeps Transfer2 ahead of Transfer10, so the snap numbers follow the
            // order of the numbers in the transfer names.
            foreach (FileInfo file in d.GetFiles("Transfer*.jpg").OrderBy(fi => fi.FullName, naturalComparer))
            {
                int counter = 1;
                string namePrefix = "iPhoneSnap";
                string extension = ".jpg";
                string fileName = namePrefix;
                // Takes the first free name. If iPhoneSnap.jpg and iPhoneSnap1.jpg already exist,
                // the loop tries iPhoneSnap1, then iPhoneSnap2, and stops there.
                while (File.Exists(Path.Combine(Application.LocalUserAppDataPath, fileName + extension)))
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
                            // 274 is the same orientation tag as 0x112, but here all eight values
                            // are mapped through GetOrientationToFlipType instead of only three.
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
                // Pauses 200 ms between files, which holds up whichever thread called this.
                System.Threading.Thread.Sleep(200);
            }
        }

        private void iPhoneListener()
        {
            // Starts the bundled broadcaster with a fixed argument, then accepts WebSocket clients
            // on every IPv4 interface at port 8181.
            ProcessStartInfo s = new ProcessStartInfo();
            s.FileName = ProgramFilesx86() + "\\LANRAREL Snapshot\\BroadcastMulticastDNS.exe";
            s.Arguments = "asdf";
            Process.Start(s);

            allSockets = new List<IWebSocketConnection>();

            server = new WebSocketServer("ws://0.0.0.0:8181");
            server.Start(socket =>
            {
                socket.OnOpen = () => Console.WriteLine("Open!");
                socket.OnClose = () => Console.WriteLine("Close!");
                // A message is either the text SHUTDOWN, which closes only that socket, or a
                // base64 zip. A non-base64 message makes FromBase64String throw a FormatException
                // before anything is written.
                socket.OnMessage = receivedMessage =>
                {
                    if (receivedMessage == "SHUTDOWN")
                    {
                        socket.Close();
                    }
                    else
                    {
                        Byte[] bytes = Convert.FromBase64String(receivedMessage);
                        File.WriteAllBytes(Application.LocalUserAppDataPath + "\\test.zip", bytes);

                        /*
                         *  Process the .zip file.
                         */
                        processZipFile();

                        button3.BackColor = System.Drawing.SystemColors.Control;
                        // Connections that are no longer available are dropped from the list
                        // before the rest are handled.
                        allSockets = allSockets.Where(x => x.IsAvailable).ToList();
                        foreach (var connection in allSockets)
                        {
                            if (connection.IsAvailable)
                            {
                                connection.Close();
                                connection.Send("RESULT:" + System.Convert.ToBase64String(System.IO.File.ReadAllBytes(Application.LocalUserAppDataPath + "\\test.zip")));
                            }
                        }
                        // After an import, both the copy-tool poller and the other folder poller
                        // are stopped.
                        disableSnowy();
                        disableAirnef();
                    }
                };
            });
        }

        /// <summary>
        /// Sends "shutdown" to a local TCP listener on port 42345, then disposes the WebSocket
        /// server. server must be set, so iPhoneListener has to have run first.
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
        /// Maps each orientation value 1 to 8 to the RotateFlip that undoes it; e.g. 6 gives
        /// Rotate90FlipNone, and any value outside 1 to 8 leaves the image unchanged.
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

		/// <summary>
		/// ErrCount is the number of ReportError calls currently in progress, and ErrLock guards
		/// every change to it.
		/// </summary>
		object ErrLock = new object();
		int ErrCount;

        /// <summary>
        /// The count goes up on entry and down on exit, and MessageBox.Show blocks until the box is
        /// closed, so errc counts dialogs open at once. Up to three show their own message, the
        /// fourth shows a summary, and later ones show nothing until some close. With lockdown
        /// false nothing is shown.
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


        private void UnregisterUsbDeviceNotification(IntPtr windowHandle)
        {
            UnregisterDeviceNotification(windowHandle);
        }

        /// <summary>
        /// Does nothing unless a viewer is active. Otherwise it writes the crop as a quality-100
        /// JPEG to e.fileName, reloads the active viewer from that file at 256 by 256 and repaints
        /// the form; First throws if no JPEG encoder is installed.
        /// </summary>
        private void ImageDialog_CropImageChanged(object sender, CropImageChangedArgs e)
        {
            if (m_ActiveImageViewer != null)
            {
                Bitmap img = new Bitmap(e.CropImage);

                ImageCodecInfo myImageCodecInfo;
                System.Drawing.Imaging.Encoder myEncoder;
                EncoderParameters myEncoderParameters;

                myImageCodecInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

                // Create an Encoder object based on the GUID

                // for the Quality parameter category.
                myEncoder = System.Drawing.Imaging.Encoder.Quality;

                // Create an EncoderParameters object.

                //An EncoderParameters object has an array of EncoderParameter

                // objects. In this case, there is only one

                // EncoderParameter object in the array.
                myEncoderParameters = new EncoderParameters();

                myEncoderParameters.Param = new[] { new EncoderParameter(myEncoder, 100L) };




                img.Save(e.fileName, myImageCodecInfo, myEncoderParameters);

                m_ActiveImageViewer.LoadImage(e.fileName, 256, 256);
                this.Invalidate();
            }
        }
	}
}
