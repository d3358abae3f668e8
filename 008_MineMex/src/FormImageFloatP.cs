/*
 * Runs a DirectShow camera preview form that builds the capture graph, lets the user change device
 * and pin settings through property pages, and hands captured images to m_Controller as files. A
 * second image feed starts an external command-line downloader that writes into a folder. A timer
 * polls that folder, rotates each new JPEG by its orientation tag, saves it again under the local
 * app data path and passes that copy to m_Controller. Check boxes store options in
 * Settings.Default, and two of them rebuild the graph through ChangeGraph. Timer switches are sent
 * to the UI thread with BeginInvoke when called from another thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using DirectShowLib;
using Syncfusion.WinForms.Controls;
using System.Diagnostics;
using MineMex.Properties;
using Point = System.Drawing.Point;
using System.IO;
using Image = System.Drawing.Image;

namespace MineMex
{
	public partial class FormImageFloatP : SfForm, ISampleGrabberCB, ISampleGrabber2CB, IDisposable
	{
		//BEGIN for AIRNEF
		private void enableAirnef()
		{
			// Files left in the download folder are deleted first, but any file that another
			// process still holds open is kept.
			string[] leftoverFiles = Directory.GetFiles(ProgramFilesx86()+@"\LANRAREL Snapshot\Files\airnef\Images", "*.*", SearchOption.TopDirectoryOnly);
			foreach (string filepath in leftoverFiles)
			{
				if (IsFileLocked(new FileInfo(filepath)) == false)
				{
					File.Delete(filepath);
				}
			}
			var builder = new System.Text.StringBuilder(256);
			// GetPrivateProfileString writes "Default" into the 256-character builder when the key
			// or file is missing.
			GetPrivateProfileString("AIRNEF", "IpAddress", "Default", builder, 256, ProgramFilesx86()+ "\\LANRAREL Snapshot\\Settings.ini");
			// Quotes and backslashes are stripped so the value can sit inside the quoted
			// --ipaddress argument below.
			string ipaddress = builder.ToString().Replace("\"", string.Empty).Replace("\\", string.Empty);
			string progDir = ProgramFilesx86();
			var procStInfo = new ProcessStartInfo();
			procStInfo.FileName = ProgramFilesx86() + @"\LANRAREL Snapshot\Files\airnef\airnefcmd.exe";
			// The output folder given here is the same folder that airneffolderTimer_Tick_1 scans.
			procStInfo.Arguments = @"--outputdir """+ progDir + @"\LANRAREL Snapshot\Files\airnef\Images"" --ifexists uniquename --ipaddress """+ipaddress+ @""" --realtimedownload only --logginglevel normal --cameratransferlist exitifnotavail";
			procStInfo.RedirectStandardOutput = true;
			procStInfo.RedirectStandardError = true;
			procStInfo.UseShellExecute = false;
			procStInfo.CreateNoWindow = true;

			var proc = new Process { StartInfo = procStInfo, EnableRaisingEvents = true };
			proc.Start();
			// The redirected output is read (and dropped), so a full pipe never stops the downloader.
			proc.BeginOutputReadLine();
			proc.BeginErrorReadLine();
			// The timer is a form component, so it is switched on the UI thread; BeginInvoke
			// queues the change without waiting when the caller is on another thread.
			if (InvokeRequired)
			{
				BeginInvoke(new System.Threading.ThreadStart(() => {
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
			// Every running process with this image name is killed and awaited, not only the one
			// started by enableAirnef.
			Process[] airnefProcesses = System.Diagnostics.Process.GetProcessesByName("airnefcmd");
			foreach (Process process in airnefProcesses)
			{
				process.Kill();
				process.WaitForExit();
				process.Dispose();
			}
			if (InvokeRequired)
			{
				BeginInvoke(new System.Threading.ThreadStart(() => {
					airneffolderTimer.Enabled = false;
				}));
			}
			else
			{
				airneffolderTimer.Enabled = false;
			}
		}
		private void airneffolderTimer_Tick_1(object sender, EventArgs e)
		{
			// The timer is stopped during the pass and restarted at its end, so the next interval
			// is counted only after this pass finishes.
			airneffolderTimer.Enabled = false;
			String pre = "Airnef";
			String ext = ".jpg";
			String filename = pre+FileCopyNumber.ToString();
			string[] picturepaths = Directory.GetFiles(ProgramFilesx86()+@"\LANRAREL Snapshot\Files\airnef\Images", "*.jpg", SearchOption.TopDirectoryOnly);
			foreach (string picture in picturepaths)
			{
				FileInfo pic = new FileInfo(picture);
				// A file is taken only when no process holds it and its name is not yet in
				// filenameArray, so a name already imported is skipped on later ticks.
				if (IsFileLocked(pic) == false && filenameArray.Contains(pic.Name) == false)
				{
					// FileCopyNumber makes each saved copy's name distinct; with FileCopyNumber 3
					// the copy is Airnef3.jpg.
					filename = pre+FileCopyNumber.ToString();
					// The bytes are read into memory first, so the image does not keep the
					// downloaded file open.
					MemoryStream memstream = new MemoryStream(File.ReadAllBytes(pic.FullName));
					Image canvas = null;
					using (canvas = Image.FromStream(memstream))
					{
						if (canvas.RawFormat.Equals(ImageFormat.Jpeg))
						{   //set orientation only if jpg
							foreach (PropertyItem itm in canvas.PropertyItems)
							{
								// The orientation tag is checked. Values 6, 8 and 3 rotate the
								// pixels by 90, 270 and 180 degrees. The tag is removed in every
								// case so viewers do not rotate it again.
								if (itm.Id == 0x112)
								{
									// Only the first byte of the tag value is read as the
									// orientation code.
									int orientation = itm.Value[0];
									canvas.RemovePropertyItem(0x112);

									if (orientation == 6)
									{
										canvas.RotateFlip(RotateFlipType.Rotate90FlipNone);
										break; // rotate
									}
									else if (orientation == 8)
									{
										canvas.RotateFlip(RotateFlipType.Rotate270FlipNone);
										break; // rotate
									}
									else if (orientation == 3)
									{
										canvas.RotateFlip(RotateFlipType.Rotate180FlipNone);
										break; // rotate
									}
								}
							}
						}
						// The source name is recorded before the copy is written.
						filenameArray.Add(pic.Name);
						EncoderParameters encoderparams = new EncoderParameters(1);
						// Quality 100 is passed to the JPEG encoder, and the copy is always
						// written as JPEG whatever the source format was.
						encoderparams.Param[0] = new EncoderParameter(Encoder.Quality, 100L);

						canvas.Save(Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, filename + ext), GetEncoder(ImageFormat.Jpeg), encoderparams);
					}
					Cursor.Current = Cursors.WaitCursor;
					// Path.GetFileName leaves filename+ext unchanged, so this is the same path the
					// copy was just saved to.
					m_Controller.AddFile(Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, Path.GetFileName(filename+ext)));
					Cursor.Current = Cursors.Default;
					// The counter advances only after a file has been imported, so copy numbers
					// stay consecutive.
					FileCopyNumber++;// used for numbering
				}
			}
			airneffolderTimer.Enabled = true;
		}
		//END

		private void enableMD1070Timer()
		{
			// The interval is set to one second together with enabling, so each tick of
			// MD1070Timer_Tick_1 comes once a second.
			if (InvokeRequired)
			{
				BeginInvoke(new System.Threading.ThreadStart(() => {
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
				BeginInvoke(new System.Threading.ThreadStart(() => {
					MD1070Timer.Enabled = false;
				}));
			}
			else
			{
				MD1070Timer.Enabled = false;
			}
		}

		private void MD1070Timer_Tick_1(object sender, EventArgs e)
		{
			//Retrieve the IMediaControl interface from the Filter Graph Manager.
			if (graphBuilder != null)
			{
				FilterState pfs;
				((IMediaControl)graphBuilder).GetState(0, out pfs);
				if (pfs == FilterState.Running)
				{
					// Each tick, while the graph runs and the selected device has one of the two
					// listed names, the white balance mode is flipped between Auto and Manual
					// while its value stays at 25.
					string camname = comboBox1.SelectedItem.ToString();
					if (camname == "USB 28xxx Device" || camname == "UVC Video Device")
					{       //supported camera is connected
						VideoProcAmpFlags curFlag;
						IAMVideoProcAmp pInfo = (IAMVideoProcAmp)capFilter;
						if (pInfo != null)
						{   //set lamp off if lamp is on, and set lamp on if lamp is off
							// GetRange's outputs are thrown away; curFlag is read again by Get on
							// the next line.
							pInfo.GetRange(VideoProcAmpProperty.WhiteBalance, out _, out _, out _, out _, out curFlag);
							pInfo.Get(VideoProcAmpProperty.WhiteBalance, out int cur, out curFlag);
							// Both checks test the flag read before any Set, so at most one Set
							// runs per tick; a value other than 25 leaves the device unchanged.
							if (cur == 25 && curFlag == VideoProcAmpFlags.Auto)
							{
								pInfo.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Manual);
							}
							if (cur == 25 && curFlag == VideoProcAmpFlags.Manual)
							{
								pInfo.Set(VideoProcAmpProperty.WhiteBalance, 25, VideoProcAmpFlags.Auto);
							}
						}
					}
				}
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Keys.C matches only the plain C key with no modifier, and only while a graph exists.
			if (keyData.Equals(Keys.C) && graphBuilder != null)
			{
				int number = 1;
				String pre = "IOC_Image";
				String ext = ".jpg";
				String filename = pre;
				// This finds the first unused name: IOC_Image.jpg, then IOC_Image1.jpg,
				// IOC_Image2.jpg and so on.
				while (File.Exists(Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, filename + ext)))
				{
					filename = pre+number.ToString();
					number++;
				}
				Cursor.Current = Cursors.WaitCursor;
				snapImage();
				m_Controller.AddFile(Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, filename + ext));
				Cursor.Current = Cursors.Default;
			}
			// The key is still passed to the base handler, so this does not consume it.
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#region PreviewHelpers
		private void PreCapture()
		{
			DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			try
			{
				// Builds an empty filter graph and binds a capture graph builder to it, without
				// adding any device filter.
				graphBuilder = (IGraphBuilder) new FilterGraph();
				ICaptureGraphBuilder2 capGraph = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
				capGraph.SetFiltergraph(graphBuilder);

				m_PictureReady = new ManualResetEvent(false);
				m_PictureReady2 = new ManualResetEvent(false);
			}
			catch
			{
				// On failure the partly built state is released through Dispose before the
				// exception is rethrown to the caller.
				Dispose();
				throw;
			}
		}

        private void Capture(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl)
		{
			// Get the collection of video devices
			DsDevice[] capDevices;
			capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			// iDeviceNum is zero-based, so device 0 needs at least one entry; with too few devices
			// the process ends after the message.
			if (iDeviceNum + 1 > capDevices.Length)
			{
				MessageBox.Show("No video capture devices found!");
				Environment.Exit(0);
			}
			try
			{
				// A saved entry "name,width,height" whose name equals the selected device
				// overrides iWidth and iHeight, so "Cam,1280,720" gives 1280 by 720. With several
				// matches the last one wins.
				foreach (string cameraResolution in Settings.Default.CameraResolutionList)
				{
					string[] thiscameraResolution = cameraResolution.ToString().Split(',');
					if (thiscameraResolution.First() == comboBox1.SelectedItem.ToString())
					{
						// int.Parse throws on a malformed entry, which reaches the catch block
						// below.
						int thisvideowidthcapture = int.Parse(thiscameraResolution[1]);
						iWidth = thisvideowidthcapture;
						VIDEOWIDTHCAPTURE = thisvideowidthcapture;
						int thisvideoheightcapture = int.Parse(thiscameraResolution[2]);
						iHeight = thisvideoheightcapture;
						VIDEOHEIGHTCAPTURE = thisvideoheightcapture;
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
		}
		#endregion

		/// <summary> Release everything. </summary>
		public void Dispose()
		{
			CloseInterfaces();

			// Each event is null-checked because Dispose can run from the catch blocks before the
			// events exist.
			if (m_PictureReady != null)
			{
				m_PictureReady.Close();
			}
			if (m_PictureReady2 != null)
			{
				m_PictureReady2.Close();
			}
		}

		~FormImageFloatP()
		{
			// The finalizer calls the parameterless Dispose, so the graph interfaces and events
			// are also released at collection.
			Dispose();
		}

		private Point GetMaxFrameSize(IPin m_pinCapture)
		{
			// Returns the width and height (X, Y) of the capability with the largest width. Ties
			// keep the first, and no capabilities gives (0, 0).
			IAMStreamConfig videoStreamConfig = m_pinCapture as IAMStreamConfig;
			videoStreamConfig.GetNumberOfCapabilities(out int iCount, out int iSize);
			// One buffer of the reported size is reused for every GetStreamCaps call and freed
			// after the loop.
			IntPtr TaskMemPointer = Marshal.AllocCoTaskMem(iSize);
			//  stream of capabilities 
			int piHeight = 0;
			int iCapabilityWidthMax = 0;
			for (int iFormat = 0; iFormat < iCount; iFormat++)
			{
				AMMediaType media = null;
				videoStreamConfig.GetStreamCaps(iFormat, out media, TaskMemPointer);

				VideoInfoHeader v = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
				if (v.BmiHeader.Width > iCapabilityWidthMax)
				{
					iCapabilityWidthMax = v.BmiHeader.Width;
					piHeight = v.BmiHeader.Height;
				}
				DsUtils.FreeAMMediaType(media);
			}
			Marshal.FreeCoTaskMem(TaskMemPointer);
			return new Point(iCapabilityWidthMax, piHeight);
		}

		public static void FreeAMMediaType(AMMediaType mediaType)
		{
			if (mediaType != null)
			{
				// Each field is zeroed after it is freed, so calling this twice on the same object
				// does nothing more.
				if (mediaType.formatSize != 0)
				{
					// Free the format block.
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

		private void checkBox1_Click(object sender, EventArgs e)
		{
			// Both branches save the still-pin flag and the window size, write the same state to
			// the INI file, then call ChangeGraph.
			if (checkBox1.Checked == true)
			{
				Settings.Default.EnableStillPin = true;
				Settings.Default.Size = this.Size;
				Settings.Default.Save();
				WritePrivateProfileString("OPENDENTAL", "StillPin", "Enabled", ProgramFilesx86()+ "\\LANRAREL Snapshot\\Settings.ini");
				ChangeGraph();
			}
			if (checkBox1.Checked == false)
			{
				Settings.Default.EnableStillPin = false;
				Settings.Default.Size = this.Size;
				Settings.Default.Save();
				WritePrivateProfileString("OPENDENTAL", "StillPin", "Disabled", ProgramFilesx86()+ "\\LANRAREL Snapshot\\Settings.ini");
				ChangeGraph();
			}
		}

		private void checkBox2_Click(object sender, EventArgs e)
		{
			// checkBox2 and checkBox3 exclude each other: if the other box is checked, this click
			// is undone and no setting is saved.
			if (checkBox3.Checked == false)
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
            {
				checkBox2.Checked = false;
			}
		}
		private void checkBox3_Click(object sender, EventArgs e)
		{
			// Mirror of checkBox2_Click, with the roles of the two boxes swapped.
			if (checkBox2.Checked == false)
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
			{
				checkBox3.Checked = false;
			}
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
				Settings.Default.EnableVMR9 = true;
				Settings.Default.Save();
				// The setting is saved before ChangeGraph runs.
				ChangeGraph();
			}
			if (checkBox5.Checked == false)
			{
				Settings.Default.EnableVMR9 = false;
				Settings.Default.Save();
				ChangeGraph();
			}
		}

		private void panel1_Click(object sender, EventArgs e)
		{
			string camname = comboBox1.GetItemText(comboBox1.SelectedItem);
			// A zero capture width means no graph has been set up yet, so the click is ignored.
			if (VIDEOWIDTHCAPTURE == 0)
			{
				return;
			}
			DisplayFilterPropertyPage(capFilter);

			if (m_rot != null)
			{
				m_rot.Dispose();
				m_rot = null;
			}

			IMediaControl mediaCtrl = graphBuilder as IMediaControl;
			FilterState fs;
			mediaCtrl.GetState(0, out fs);

			// The pin format page is offered only while the graph is running or paused. The graph
			// is stopped and its pins are disconnected first. It is then rebuilt, at the new size
			// if the page was accepted and at the old size if not.
			if (fs == FilterState.Running || fs == FilterState.Paused)
			{
				mediaCtrl.Pause();
				mediaCtrl.Stop();

				pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
				DirectShowLib.Utils.FilterGraphTools.DisconnectAllPins(graphBuilder);
				if (DisplayPinPropertyPage(this, pCaptureOut) == true)
				{
					int newvideowidthcapture = 0;
					int newvideoheightcapture = 0;
					AMMediaType media;
					IAMStreamConfig videoStreamConfig = (IAMStreamConfig)pCaptureOut;
					// The size is read from the pin's current format after the page closes.
					videoStreamConfig.GetFormat(out media);
					VideoInfoHeader v = new VideoInfoHeader();
					Marshal.PtrToStructure(media.formatPtr, v);
					newvideowidthcapture = v.BmiHeader.Width;
					newvideoheightcapture = v.BmiHeader.Height;
					CloseInterfaces();
					if (newvideowidthcapture != VIDEOWIDTHCAPTURE || newvideoheightcapture != VIDEOHEIGHTCAPTURE)
					{
						// count is one-based, and cameranamecounter keeps the position of the last
						// match. A match at the second entry gives 2, so RemoveAt removes index 1
						// before the new entry is appended.
						int count = 0;
						int cameranamecounter = 0;
						foreach (string cameraResolution in Settings.Default.CameraResolutionList)
						{
							count++;
							string[] thiscameraResolution = cameraResolution.ToString().Split(',');
							if (thiscameraResolution.First() == comboBox1.SelectedItem.ToString())
							{
								cameranamecounter = count;
							}
						}
						// Zero means the device has no saved entry yet, so one is added.
						if (cameranamecounter == 0)
						{
							Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem.ToString()+","+ newvideowidthcapture.ToString()+ "," +newvideoheightcapture.ToString());
							Settings.Default.Save();
						}
						else
						{
							Settings.Default.CameraResolutionList.RemoveAt(cameranamecounter-1);
							Settings.Default.CameraResolutionList.Add(comboBox1.SelectedItem.ToString() + "," + newvideowidthcapture.ToString() + "," + newvideoheightcapture.ToString());
							Settings.Default.Save();
						}
					}
					VIDEOWIDTHCAPTURE = newvideowidthcapture;
					VIDEOHEIGHTCAPTURE = newvideoheightcapture;
					// The stored size is updated before SetupGraph, so a later Capture or click
					// uses it.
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
			// Get the ISpecifyPropertyPages for the filter
			ISpecifyPropertyPages pProp = dev as ISpecifyPropertyPages;
			// Without property pages, the compression config dialog is shown if offered; if
			// neither exists, nothing happens.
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
				// Get the name of the filter from the FilterInfo struct
				FilterInfo filterInfo;
				DsError.ThrowExceptionForHR(dev.QueryFilterInfo(out filterInfo));

				// Get the propertypages from the property bag
				DsError.ThrowExceptionForHR(pProp.GetPages(out DsCAUUID caGUID));

				// Show the page 
				SetForegroundWindow(GetDesktopWindow());
				object comObj = dev;
				// OleCreatePropertyFrame shows a modal frame owned by this form; the cleanup below
				// runs after it closes.
				DsError.ThrowExceptionForHR(OleCreatePropertyFrame(this.Handle, 0, 0, filterInfo.achName, 1, ref comObj, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero));

				// Clean up
				Marshal.FreeCoTaskMem(caGUID.pElems);
				Marshal.ReleaseComObject(pProp);
				// QueryFilterInfo returns a graph reference that must be released along with the
				// page array.
				if (filterInfo.pGraph != null)
				{
					Marshal.ReleaseComObject(filterInfo.pGraph);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);

			// Besides the designer components, the two unmanaged buffers m_ip and m_ip2 are freed
			// and zeroed, so a repeated call skips them.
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
