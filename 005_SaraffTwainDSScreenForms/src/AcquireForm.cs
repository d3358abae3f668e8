/*
 * Part of the acquisition form that runs a DirectShow capture graph behind the UI and turns images
 * into JPEG files in one temp image folder, passing each path to m_Controller.AddFile. Two folder
 * timers poll download folders of external tools, straighten each new image by its EXIF
 * orientation, and save it under a shared running counter. The C key and button1 pick the first
 * free numbered name and then call snapImage. Checkbox handlers save user settings and call
 * ChangeGraph where the preview pipeline is affected. panel1 reopens the device and pin property
 * pages and rebuilds the graph at the chosen size.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace Saraff.Twain.DS.Screen.Forms {
	internal sealed partial class AcquireForm: Form, ISampleGrabberCB, ISampleGrabber2CB, IDisposable {
		/// <summary>
		/// Kills every running process with this name and waits for each to exit, then stops the
		/// folder timer. GetProcessesByName gives an empty array when none run, so the loop is then
		/// skipped. The timer is switched through BeginInvoke from other threads because a WinForms
		/// timer belongs to the form's UI thread.
		/// </summary>
		private void disableAirnef()
		{
			foreach (var process in Process.GetProcessesByName("airnefcmd"))
			{
				process.Kill();
				process.WaitForExit();
				process.Dispose();
			}
			if (InvokeRequired)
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
		/// Starts the timer at a 1000 ms interval, so MD1070Timer_Tick_1 runs about once a second,
		/// marshalled to the UI thread like disableAirnef.
		/// </summary>
		private void enableMD1070Timer()
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new System.Threading.ThreadStart(() =>
				{
					MD1070Timer.Interval = 1000; MD1070Timer.Enabled = true;
				}));
			}
			else
			{
				MD1070Timer.Interval = 1000; MD1070Timer.Enabled = true;
			}
		}
		private void disableMD1070Timer()
		{
			if (InvokeRequired)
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
		/// Acts only while the graph exists, reports Running, and one of the two listed device
		/// names is selected. When the white-balance value reads 25, each tick flips its flag. From
		/// Auto, the first branch sets Manual, and the second test still sees the old Auto flag, so
		/// it is skipped. From Manual, only the second branch runs and sets Auto.
		/// </summary>
		private void MD1070Timer_Tick_1(object sender, EventArgs e)
		{
			if (graphBuilder != null)
			{
				FilterState pfs;
				(graphBuilder as IMediaControl).GetState(0, out pfs);
				if (pfs == FilterState.Running)
				{
					string cameraname = comboBox1.SelectedItem.ToString();
					if (cameraname == "USB 28xxx Device" || cameraname == "UVC Video Device")
					{
						Int32 Min, Max, SteppingDelta, Default;
						VideoProcAmpFlags Flags;
						Int32 val = 0;
						IAMVideoProcAmp m_targetDevice = (IAMVideoProcAmp)capFilter;
						if (m_targetDevice != null)
						{
							m_targetDevice.GetRange(VideoProcAmpProperty.WhiteBalance, out Min, out Max, out SteppingDelta, out Default, out Flags);
							m_targetDevice.Get(VideoProcAmpProperty.WhiteBalance, out val, out Flags);
							if (val == 25 && Flags == VideoProcAmpFlags.Auto)
							{
								m_targetDevice.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Manual);
							}
							if (val == 25 && Flags == VideoProcAmpFlags.Manual)
							{
								m_targetDevice.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Auto);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Opening with FileShare.None fails while any other handle is open, and every IOException
		/// counts as locked. That includes FileNotFoundException, which derives from IOException.
		/// Other exceptions, such as UnauthorizedAccessException, propagate. A successful open is
		/// closed in finally and yields false.
		/// </summary>
		public static bool IsFileLocked(FileInfo file)
		{
			FileStream stream = null;
			try
			{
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
		/// The timer is stopped for the whole pass so a slow scan cannot overlap the next tick, and
		/// it is restarted at the end. Each unlocked .jpg whose file name is not yet in
		/// filenameArray is decoded, rotated upright, re-saved as prefix plus FileCopyNumber, and
		/// handed to AddFile. Example: with FileCopyNumber 3, a new "DSC_0001.jpg" becomes
		/// "Snowy3.jpg" and the counter moves to 4.
		/// </summary>
		private void snowyfolderTimer_Tick_1(object sender, EventArgs e)
		{
			snowyfolderTimer.Enabled = false;
			// The destination is the same temp folder that the snapshot handlers write into. The
			// source is the external tool's download folder.
			string savePath = ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages";
			string filepath = ProgramFilesx86() + "\\IOC Snapshot\\Files\\SnowyImageCopy\\FlashAirImages";
			string savename = "Snowy";
			string exten = ".jpg";
			string[] srcFiles = Directory.GetFiles(filepath, "*.jpg");
			foreach (var newFile in srcFiles)
			{
				FileInfo fileInfo = new FileInfo(newFile);
				// Membership is by source file name only, and filenameArray is shared with
				// airneffolderTimer_Tick_1. A later file with an already-seen name, in either
				// folder, is skipped.
				if (!IsFileLocked(fileInfo) && !filenameArray.Contains(fileInfo.Name))
				{
					string finalfilename = savename + FileCopyNumber.ToString();
					// The bytes are read into memory first so the source file is not held open.
					// GDI+ needs the stream for the image's lifetime, so it stays alive as long as
					// img.
					MemoryStream FileBytes = new MemoryStream(System.IO.File.ReadAllBytes(fileInfo.FullName));
					System.Drawing.Image img = null;
					using (img = System.Drawing.Image.FromStream(FileBytes))
					{
						// Orientation is only handled for data that decodes as JPEG. Anything else
						// is saved without rotation.
						if (img.RawFormat.Equals(ImageFormat.Jpeg))
						{
							foreach (System.Drawing.Imaging.PropertyItem propItem in img.PropertyItems)
							{
								if (propItem.Id == 0x0112)
								{
									int orientationValue = propItem.Value[0];
									// 274 is the same Orientation tag (0x0112). It is removed so
									// viewers do not rotate the saved copy again.
									img.RemovePropertyItem(274);
									// Orientation values other than 6, 8 and 3, such as 1 or the
									// mirrored cases, leave the pixels as they are, but the tag
									// has already been removed.
									if (orientationValue == 6)
									{
										img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
										break;
									}
									else if (orientationValue == 8)
									{
										img.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
										break;
									}
									else if (orientationValue == 3)
									{
										img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
										break;
									}
								}
							}
						}

						// The source is marked as handled before saving, so later ticks never pick
						// it up again.
						filenameArray.Add(fileInfo.Name);
						// Encoder.Quality takes a long from 0 to 100. The maximum is used to keep
						// re-encoding loss low.
						System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
						System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter
							(System.Drawing.Imaging.Encoder.Quality, 100L);
						myEncoderParameters.Param[0] = myEncoderParameter;
						img.Save(Path.Combine(savePath, finalfilename + exten), GetEncoder(ImageFormat.Jpeg), myEncoderParameters);
					}
					Cursor.Current = Cursors.WaitCursor;
					m_Controller.AddFile(Path.Combine(savePath, Path.GetFileName(finalfilename + exten)));
					Cursor.Current = Cursors.Default;
					// The counter is shared by both folder timers, so their prefixes draw from one
					// sequence. For example, Snowy3 may be followed by Airnef4.
					FileCopyNumber++;
				}
			}
			snowyfolderTimer.Enabled = true;
		}
		/// <summary>
		/// Same scan, rotate, save and AddFile pass as snowyfolderTimer_Tick_1, over a different
		/// download folder with its own name prefix. It shares filenameArray and FileCopyNumber
		/// with that pass. disableAirnef stops this timer.
		/// </summary>
		private void airneffolderTimer_Tick_1(object sender, EventArgs e)
		{
			airneffolderTimer.Enabled = false;
			string savePath = ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages";
			string filepath = ProgramFilesx86() + "\\IOC Snapshot\\Files\\airnef\\Images";
			string savename = "Airnef";
			string exten = ".jpg";
			string[] srcFiles = Directory.GetFiles(filepath, "*.jpg");
			foreach (var newFile in srcFiles)
			{
				FileInfo fileInfo = new FileInfo(newFile);
				if (!IsFileLocked(fileInfo) && !filenameArray.Contains(fileInfo.Name))
				{
					string finalfilename = savename + FileCopyNumber.ToString();
					MemoryStream FileBytes = new MemoryStream(System.IO.File.ReadAllBytes(fileInfo.FullName));
					System.Drawing.Image img = null;
					using (img = System.Drawing.Image.FromStream(FileBytes))
					{
						if (img.RawFormat.Equals(ImageFormat.Jpeg))
						{
							foreach (System.Drawing.Imaging.PropertyItem propItem in img.PropertyItems)
							{
								if (propItem.Id == 0x0112)
								{
									// EXIF Orientation, first byte only: 6 means 90°, 8 means
									// 270°, 3 means 180°. The tag is dropped (274 == 0x0112).
									int orientationValue = propItem.Value[0];
									img.RemovePropertyItem(274);
									if (orientationValue == 6)
									{
										img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
										break;
									}
									else if (orientationValue == 8)
									{
										img.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
										break;
									}
									else if (orientationValue == 3)
									{
										img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
										break;
									}
								}
							}
						}

						filenameArray.Add(fileInfo.Name);
						System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
						System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter
							(System.Drawing.Imaging.Encoder.Quality, 100L);
						myEncoderParameters.Param[0] = myEncoderParameter;
						img.Save(Path.Combine(savePath, finalfilename + exten), GetEncoder(ImageFormat.Jpeg), myEncoderParameters);
					}
					Cursor.Current = Cursors.WaitCursor;
					m_Controller.AddFile(Path.Combine(savePath, Path.GetFileName(finalfilename + exten)));
					Cursor.Current = Cursors.Default;
					FileCopyNumber++;
				}
			}
			airneffolderTimer.Enabled = true;
		}
		/// <summary>
		/// keyData must equal Keys.C exactly, so C with Shift or Ctrl does not trigger. The key is
		/// still passed to the base method afterwards rather than being marked handled here.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData.Equals(Keys.C))
			{
				if (graphBuilder != null)
				{
					int i = 1;
					string namestring = "IOC";
					string exten = ".JPG";
					string combined = namestring;
					// Name search: combined starts as "IOC" even when the prefix switches to
					// "IOC_". With an empty folder the name is IOC.JPG. If IOC.JPG exists, IOC1,
					// IOC2 and so on are tried. Once IOC9.JPG exists, the tries become IOC_1,
					// IOC_2 and so on, still starting from IOC.JPG.
					if (File.Exists(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", "IOC9.JPG")))
					{
						namestring = "IOC_";
					}
					while (File.Exists(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", combined + exten)))
					{
						combined = namestring + i;
						i++;
					}
					Cursor.Current = Cursors.WaitCursor;
					snapImage();
					// AddFile receives the name chosen before snapImage ran.
					m_Controller.AddFile(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", combined + exten));
					Cursor.Current = Cursors.Default;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		/// <summary>
		/// Builds an empty filter graph, attaches a capture graph builder to it, and creates both
		/// picture events unsignalled. Any failure disposes the form and rethrows.
		/// </summary>
		private void PreCapture()
		{
			// Get the collection of video devices
			DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			try
			{
				graphBuilder = new FilterGraph() as IGraphBuilder;
				ICaptureGraphBuilder2 capGraph = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
				capGraph.SetFiltergraph(graphBuilder);

				m_PictureReady = new ManualResetEvent(false);
				m_PictureReady2 = new ManualResetEvent(false);
			}
			catch
			{
				Dispose();
				throw;
			}
			return;
		}
		/// <summary>
		/// An index past the end of the device list shows a message and ends the process with exit
		/// code 0. For example, index 0 with no devices gives 1 &gt; 0. Otherwise, entries in
		/// CameraResolutionList have the form "name,width,height". Every entry for the selected
		/// device overrides the size and VIDEOWIDTHCAPTURE/VIDEOHEIGHTCAPTURE, so the last match
		/// wins: "Cam,1280,720" gives 1280x720. A bad number makes int.Parse throw, which the catch
		/// turns into Dispose and rethrow.
		/// </summary>
		private void Capture(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl)
		{
			// Get the collection of video devices
			DsDevice[] videoDevices;
			videoDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			// If the given index is too large, return a failure.
			if (iDeviceNum + 1 > videoDevices.Length)
			{
				MessageBox.Show("No video capture devices found!");
				Environment.Exit(0);
			}

			try
			{
				foreach (string line in Twain.DS.Screen.Forms.Properties.Settings.Default.CameraResolutionList)
				{
					string[] parsedTextCamera = line.Split(',');
					string devicename = parsedTextCamera.First();
					if (devicename == comboBox1.SelectedItem.ToString())
					{
						int parsedCameraWidth = int.Parse(parsedTextCamera[1]);
						iWidth = parsedCameraWidth;
						VIDEOWIDTHCAPTURE = parsedCameraWidth;
						int parsedCameraHeight = int.Parse(parsedTextCamera[2]);
						iHeight = parsedCameraHeight;
						VIDEOHEIGHTCAPTURE = parsedCameraHeight;
					}
				}
				SetupGraph(iWidth, iHeight, iBPP, hControl);

				m_PictureReady = new ManualResetEvent(false);
				m_PictureReady2 = new ManualResetEvent(false);
			}
			catch
			{
				Dispose();
				throw;
			}

			return;
		}
		/// <summary>
		/// Scans every capability of the pin and returns the width and height of the widest format.
		/// A later format of equal width does not replace the first. With no capabilities the
		/// result is (0,0). One capSize buffer is reused for every GetStreamCaps call and freed
		/// after the loop, while each media type is freed inside it.
		/// </summary>
		private Point GetMaxFrameSize(IPin m_pinCapture)
		{
			IAMStreamConfig videoStreamConfig = m_pinCapture as IAMStreamConfig;
			int capCount, capSize;
			videoStreamConfig.GetNumberOfCapabilities(out capCount, out capSize);
			IntPtr TaskMemPointer = Marshal.AllocCoTaskMem(capSize);
			int maxWidth = 0;
			int maxHeight = 0;
			for (int i = 0; i < capCount; i++)
			{
				AMMediaType scc_mediaType = null;
				videoStreamConfig.GetStreamCaps(i, out scc_mediaType, TaskMemPointer);
				VideoInfoHeader v = (VideoInfoHeader)Marshal.PtrToStructure(scc_mediaType.formatPtr, typeof(VideoInfoHeader));
				if (v.BmiHeader.Width > maxWidth)
				{
					maxWidth = v.BmiHeader.Width;
					maxHeight = v.BmiHeader.Height;
				}
				DsUtils.FreeAMMediaType(scc_mediaType);
			}
			Marshal.FreeCoTaskMem(TaskMemPointer);
			return new Point(maxWidth, maxHeight);
		}
		/// <summary>
		/// Frees the format block only when formatSize is nonzero, and releases unkPtr when set.
		/// Each field is zeroed after freeing, so a second call does nothing; null is ignored.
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
		/// <summary>
		/// Saves the still-pin flag and current window size to user settings, and writes Enabled or
		/// Disabled to the StillPin key of the TWAIN section in Settings.ini. It then rebuilds the
		/// graph with ChangeGraph.
		/// </summary>
		private void checkBox1_Click(object sender, EventArgs e)
		{
			if (checkBox1.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.EnableStillPin = true;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Size = this.Size;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				WritePrivateProfileString("TWAIN", "StillPin", "Enabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
				this.ChangeGraph();
			}
			if (!checkBox1.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.EnableStillPin = false;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Size = this.Size;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				WritePrivateProfileString("TWAIN", "StillPin", "Disabled", ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
				this.ChangeGraph();
			}
		}
		/// <summary>
		/// checkBox2 and checkBox3 exclude each other. Clicking one while the other is checked
		/// unchecks it again and saves nothing.
		/// </summary>
		private void checkBox2_Click(object sender, EventArgs e)
		{
			if (!checkBox3.Checked)
			{
				if (checkBox2.Checked)
				{
					Twain.DS.Screen.Forms.Properties.Settings.Default.EnableStillPinTrigger = true;
					Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				}
				if (!checkBox2.Checked)
				{
					Twain.DS.Screen.Forms.Properties.Settings.Default.EnableStillPinTrigger = false;
					Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				}
			}
			else
			{
				checkBox2.Checked = false;
			}
		}
		private void checkBox3_Click(object sender, EventArgs e)
		{
			if (!checkBox2.Checked)
			{
				if (checkBox3.Checked)
				{
					Twain.DS.Screen.Forms.Properties.Settings.Default.EnableStillPinExternalTrigger = true;
					Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				}
				if (!checkBox3.Checked)
				{
					Twain.DS.Screen.Forms.Properties.Settings.Default.EnableStillPinExternalTrigger = false;
					Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				}
			}
			else
			{
				checkBox3.Checked = false;
			}
		}
		/// <summary>
		/// Only saves the setting, with no graph rebuild.
		/// </summary>
		private void checkBox4_Click(object sender, EventArgs e)
		{
			if (checkBox4.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.EnableOneClickCapture = true;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
			}
			if (!checkBox4.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.EnableOneClickCapture = false;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
			}
		}
		/// <summary>
		/// Saves the setting and then calls ChangeGraph, as checkBox1_Click does.
		/// </summary>
		private void checkBox5_Click(object sender, EventArgs e)
		{
			if (checkBox5.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.EnableVMR9 = true;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				this.ChangeGraph();
			}
			if (!checkBox5.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.EnableVMR9 = false;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
				this.ChangeGraph();
			}
		}
		private void checkBox6_Click(object sender, EventArgs e)
		{
			if (checkBox6.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.SingleImageTransfer = true;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
			}
			if (!checkBox6.Checked)
			{
				Twain.DS.Screen.Forms.Properties.Settings.Default.SingleImageTransfer = false;
				Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
			}
		}
		/// <summary>
		/// Does nothing until a capture width is known (VIDEOWIDTHCAPTURE is 0). Otherwise it shows
		/// the filter pages and drops the m_rot registration. If the graph is running or paused, it
		/// stops it, disconnects all pins and shows the capture pin's format page. The graph is
		/// then rebuilt at 24 bits per pixel, using the new size if the page was accepted and the
		/// old size if not.
		/// </summary>
		private void panel1_Click(object sender, EventArgs e)
		{
			string name = comboBox1.GetItemText(comboBox1.SelectedItem);
			if (VIDEOWIDTHCAPTURE==0)
			{
				return;	
			}
			DisplayFilterPropertyPage(capFilter);
			if (m_rot != null)
			{
				m_rot.Dispose();
				m_rot = null;
			}
			IMediaControl control = graphBuilder as IMediaControl;
			FilterState pfs;
			control.GetState(0, out pfs);
			if (pfs == FilterState.Running || pfs == FilterState.Paused)
			{
				control.Pause();
				control.Stop();
				pCaptureOut = DsFindPin.ByCategory(capFilter, DirectShowLib.PinCategory.Capture, 0);
				DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
				if (DisplayPinPropertyPage(this, pCaptureOut))//If the user makes a change in the restart CloseInterfaces,setupgraph
				{
					int cwidth = 0;
					int cheight = 0;
					DirectShowLib.AMMediaType mediaType = new DirectShowLib.AMMediaType();
					(pCaptureOut as IAMStreamConfig).GetFormat(out mediaType);
					DirectShowLib.VideoInfoHeader vidInfo = new DirectShowLib.VideoInfoHeader();
					Marshal.PtrToStructure(mediaType.formatPtr, vidInfo);
					// The accepted size is read from the pin's current format before
					// CloseInterfaces tears the graph down.
					cwidth = vidInfo.BmiHeader.Width;
					cheight = vidInfo.BmiHeader.Height;
					
					CloseInterfaces();
					
					// Example: a stored size of 1280x720 changed to 640x480 replaces the device's
					// entry with "name,640,480", appended at the end of the list.
					if ((cwidth != VIDEOWIDTHCAPTURE) || (cheight != VIDEOHEIGHTCAPTURE))
					{
						int recordcount = 0;
						int recordsearch = 0;
						foreach (string line in Twain.DS.Screen.Forms.Properties.Settings.Default.CameraResolutionList)
						{
							recordcount++;
							string[] parsedTextCamera = line.Split(',');
							string devicename = parsedTextCamera.First();
							if (devicename == comboBox1.SelectedItem.ToString())
							{
								// recordsearch is the 1-based position of the last matching entry,
								// with 0 meaning none. A match on the third line gives
								// RemoveAt(2).
								recordsearch = recordcount;
							}
						}
						if (recordsearch == 0)
						{
							Twain.DS.Screen.Forms.Properties.Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem.ToString() + "," + cwidth.ToString() + "," + cheight.ToString());
							Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
						}
						else
						{
							Twain.DS.Screen.Forms.Properties.Settings.Default.CameraResolutionList.RemoveAt(recordsearch - 1);
							Twain.DS.Screen.Forms.Properties.Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem.ToString() + "," + cwidth.ToString() + "," + cheight.ToString());
							Twain.DS.Screen.Forms.Properties.Settings.Default.Save();
						}
					}

					VIDEOWIDTHCAPTURE = cwidth;
					VIDEOHEIGHTCAPTURE = cheight;

					SetupGraph(cwidth, cheight, 24, panel1);
				}
				else
				{
					SetupGraph(VIDEOWIDTHCAPTURE, VIDEOHEIGHTCAPTURE, 24, panel1);
				}
			}
		}
		/// <summary>
		/// A filter without ISpecifyPropertyPages falls back to its VfW config dialog, or to
		/// nothing. Otherwise the filter's name and page GUIDs open an OLE property frame owned by
		/// this form. Failing HRESULTs become exceptions through DsError. Afterwards the GUID array
		/// is freed and the graph reference from QueryFilterInfo is released.
		/// </summary>
		private void DisplayFilterPropertyPage(IBaseFilter dev)
		{
			// Get the ISpecifyPropertyPages for the filter
			ISpecifyPropertyPages pProp = dev as ISpecifyPropertyPages;
			if (pProp == null)
			{
				// If the filter doesn't implement ISpecifyPropertyPages, try displaying IAMVfwCompressDialogs instead!
				IAMVfwCompressDialogs compressDialog = dev as IAMVfwCompressDialogs;
				if (compressDialog != null)
				{
					compressDialog.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
				}
				return;
			}

			// Get the name of the filter from the FilterInfo struct
			FilterInfo FilterInfo;
			DsError.ThrowExceptionForHR(dev.QueryFilterInfo(out FilterInfo));

			// Get the propertypages from the property bag
			DsCAUUID caGUID;
			DsError.ThrowExceptionForHR(pProp.GetPages(out caGUID));

			SetForegroundWindow(GetDesktopWindow());

			// Create and display the OlePropertyFrame
			object filterObject = dev;
			DsError.ThrowExceptionForHR(OleCreatePropertyFrame(
				Handle,									// Owner window
				0, 0,									// Position
				FilterInfo.achName,						// Caption for the dialog box
				1,										// Number of filters 
				ref filterObject,						// The filter 
				caGUID.cElems,							// Number of propertypages
				caGUID.pElems,							// Array of propertypage GUIDS
				0,										// Locale identifier
				0,                                      // Reserved
				IntPtr.Zero								// Reserved
				));

			// Clean up
			Marshal.FreeCoTaskMem(caGUID.pElems);
			Marshal.ReleaseComObject(pProp);
			if (FilterInfo.pGraph != null)
			{
				Marshal.ReleaseComObject(FilterInfo.pGraph);
			}
		}
		/// <summary>
		/// Takes a snapshot with the same free-name search as the C key in ProcessCmdKey.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			int i = 1;
			string namestring = "IOC";
			string exten = ".JPG";
			string combined = namestring;
			if (File.Exists(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", "IOC9.JPG")))
			{
				namestring = "IOC_";
			}
			while (File.Exists(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", combined + exten)))
			{
				combined = namestring + i;
				i++;
			}
			Cursor.Current = Cursors.WaitCursor;
			snapImage();
			m_Controller.AddFile(Path.Combine(ProgramFilesx86DB() + "\\IOC Snapshot\\Files\\IOC Snapshot Twain\\TempImages", combined + exten));
			Cursor.Current = Cursors.Default;
		}
		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The not-found entry stops here so no graph is built for it. Any other selection
			// rebuilds through ChangeGraph.
			if (comboBox1.GetItemText(comboBox1.SelectedItem) == "Intraoral Camera not found!")
			{
				return;
			}
			ChangeGraph();
		}
	}
}
