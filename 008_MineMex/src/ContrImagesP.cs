using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using DirectShowLib.Utils;
using OpenDentBusiness;
using CodeBase;
using OpenDental;
using OpenDental.Cameras;

namespace MineMex {//Namespace must be MineMex or OpenDentalFingerPrint, all other things are fine
	///<summary>This form is not set up as a UserControl.  It only approximates that.  It does set up the ContrImages and loads it. (3/2015)
	///The form itself has very little functionality.  The majority of functionality is in the ContrImages as of BUILD 14172.</summary>
	public partial class ContrImagesP : System.Windows.Forms.Form, ISampleGrabberCB, ISampleGrabber2CB {
		#region Show Video Section
		private void ConfigVideoWindow(Control hControl) {
			DsError.ThrowExceptionForHR(videoWindow.put_Owner(hControl.Handle));
			videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
			DsError.ThrowExceptionForHR(videoWindow.put_Visible(OABool.True));
			DsError.ThrowExceptionForHR(videoWindow.put_MessageDrain(hControl.Handle));
			AddHandlers();
			// Sizes the video to the owner's client area straight away, without waiting for a
			// resize or move event.
			Form1_ResizeMove(null, null);
		}
		private void HideVideoWindow(Control hControl) {
			IVideoWindow video = graphBuilder as IVideoWindow;
			// The window is kept attached to the owner and sized to fill its client area while
			// hidden, so it can be shown again without setting it up a second time.
			DsError.ThrowExceptionForHR(video.put_Owner(hControl.Handle));
			DsError.ThrowExceptionForHR(video.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren));
			DsError.ThrowExceptionForHR(video.put_Visible(OABool.False));
			Rectangle rc = hControl.ClientRectangle;
			DsError.ThrowExceptionForHR(video.SetWindowPosition(0, 0, rc.Right, rc.Bottom));
		}
		private void ConfigureSampleGrabber(ISampleGrabber sampGrabber) {
			AMMediaType media;
			media = new AMMediaType();
			media.majorType = DirectShowLib.MediaType.Video;
			media.subType = MediaSubType.RGB24;
			media.formatType = FormatType.VideoInfo;
			DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media));
			// The grabber keeps its own copy of the media type, so this one can be freed straight
			// away.
			DsUtils.FreeAMMediaType(media);
			media = null;
			// The 1 selects BufferCB, so frames arrive as copied buffers rather than IMediaSample
			// objects.
			DsError.ThrowExceptionForHR(sampGrabber.SetCallback(this, 1));
		}
		private void ConfigureSampleGrabber2(ISampleGrabber2 sampGrabber2) {
			AMMediaType media;
			media = new AMMediaType();
			media.majorType = DirectShowLib.MediaType.Video;
			media.subType = MediaSubType.RGB24;
			media.formatType = FormatType.VideoInfo;
			DsError.ThrowExceptionForHR(sampGrabber2.SetMediaType(media));
			DsUtils.FreeAMMediaType(media);
			media = null;
			DsError.ThrowExceptionForHR(sampGrabber2.SetCallback(this, 1));
		}

		/// <summary>
		/// Set video capture resolution
		/// </summary>
		/// <param name="pin"></param>
		/// <param name="iWidth"></param>
		/// <param name="iHeight"></param>
		/// <param name="iBPP"></param>
		private void SetConfigParms(IPin pin, int iWidth, int iHeight, short iBPP) {
			IAMStreamConfig videoStreamConfig = pin as IAMStreamConfig;
			if (videoStreamConfig == null) {
				return;
			}
			AMMediaType media;
			int hr;
			hr = videoStreamConfig.GetFormat(out media);
			DsError.ThrowExceptionForHR(hr);
			try {
				VideoInfoHeader v = new VideoInfoHeader();
				Marshal.PtrToStructure(media.formatPtr, v);
				// A value of zero or less leaves the camera's current setting in place.
				if (iWidth > 0) {
					v.BmiHeader.Width = iWidth;
				}

				if (iHeight > 0) {
					v.BmiHeader.Height = iHeight;
				}

				if (iBPP > 0) {
					v.BmiHeader.BitCount = iBPP;
				}

				Marshal.StructureToPtr(v, media.formatPtr, false);
				SetAndGetAllAvailableResolution(pin);
				// MJPEG holds the result of SetAndGetAllAvailableResolution, so that call must run
				// first. The type is switched to motion JPEG only after the size fields were
				// written into formatPtr, so the chosen width and height are kept.
				if (MJPEG == "YES") {
					media.majorType = DirectShowLib.MediaType.Video;
					media.subType = MediaSubType.MJPG;
					media.formatType = FormatType.VideoInfo;
				}
				videoStreamConfig.SetFormat(media);
			}
			finally {
				DsUtils.FreeAMMediaType(media);
				media = null;
			}
		}

		public void SetAndGetAllAvailableResolution(IPin VideoOutPin) {
			AMMediaType media;
			int hr, iCount, iSize;
			media = new AMMediaType();
			IAMStreamConfig videoConfig = (IAMStreamConfig)VideoOutPin;
			hr = videoConfig.GetNumberOfCapabilities(out iCount, out iSize);
			IntPtr TaskMemPointer = Marshal.AllocCoTaskMem(iSize);
			// MJPEG is reset once, so after the loop it tells whether any capability offered
			// motion JPEG.
			MJPEG = "";
			for (int iTypeIndex = 0; iTypeIndex < iCount; iTypeIndex++) {
				videoConfig.GetStreamCaps(iTypeIndex, out media, TaskMemPointer);
				VideoInfoHeader v = new VideoInfoHeader();
				Marshal.PtrToStructure(media.formatPtr, v);
				if (media.subType == MediaSubType.MJPG) {
					MJPEG = "YES";
				}
				DsUtils.FreeAMMediaType(media);
			}
			Marshal.FreeCoTaskMem(TaskMemPointer);
		}
		#endregion
		#region old stuff
		/// <summary>Displays the property page for a filter or a pin.</summary>
		/// <param name="form">Form on which to display the dialog</param>
		/// <param name="pin">Capture pin</param>
		/// <returns>false if the now failed, true if it succeeds</returns>
		public bool DisplayPinPropertyPage(Form form, IPin pin) {
			ISpecifyPropertyPages pSpec;

			// Get the ISpecifyPropertyPages for the filter
			pSpec = pin as ISpecifyPropertyPages;

			if (pSpec == null) {
				return false;
			}

			DsCAUUID caGUID;
			PinInfo infoDevice;
			int hr = DsError.S_OK;

			DsError.ThrowExceptionForHR(pin.QueryPinInfo(out infoDevice));

			// Get the propertypages from the property bag
			DsError.ThrowExceptionForHR(pSpec.GetPages(out caGUID));

			// Create and display the OlePropertyFrame
			Object oDevice = pin;
			hr = OleCreatePropertyFrame(form.Handle, 0, 0, infoDevice.name, 1, ref oDevice, caGUID.cElems, caGUID.pElems, 0, 0, System.IntPtr.Zero);
			// The page list is freed before the HRESULT is checked, so it is not leaked when the
			// frame fails.
			Marshal.FreeCoTaskMem(caGUID.pElems);
			Marshal.ReleaseComObject(infoDevice.filter);
			DsError.ThrowExceptionForHR(hr);

			return true;
		}
		#endregion


		#region Misc
		/// <summary> Shut down everything </summary>
		private void CloseInterfaces() {
			try {
				if (graphBuilder != null) {
					if (m_rot != null) {
						m_rot.Dispose();
						m_rot = null;          // Free anything we created
					}
					IMediaControl mediaCtrl = graphBuilder as IMediaControl;
					// Pausing before stopping lets the filters leave the running state in order
					// before the pins are disconnected.
					mediaCtrl.Pause();
					mediaCtrl.Stop();
					FilterGraphTools.DisconnectAllPins(graphBuilder);
					FilterGraphTools.RemoveAllFilters(graphBuilder);
					// Disconnecting and removing a second time catches anything still connected
					// after the first pass.
					FilterGraphTools.DisconnectAllPins(graphBuilder);
					FilterGraphTools.RemoveAllFilters(graphBuilder);
					RemoveHandlers();
				}
			}
			catch (Exception) {
				// ignored
			}
			// The COM objects are released even if the teardown above threw, because the catch
			// swallows every exception.
			if (pRenderer != null) {
				Marshal.ReleaseComObject(pRenderer);
				pRenderer = null;
				windowlessCtrlVmr9 = null;
				videoWindow = null;
			}
			if (graphBuilder != null) {
				Marshal.ReleaseComObject(graphBuilder);
				graphBuilder = null;
				mediaControl = null;
			}
			if (m_VidControl != null) {
				Marshal.ReleaseComObject(m_VidControl);
				m_VidControl = null;
			}
			if (m_pinStill != null) {
				Marshal.ReleaseComObject(m_pinStill);
				m_pinStill = null;
			}
		}

		int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample) {
			// The sample is released at once because only BufferCB does any work here.
			Marshal.ReleaseComObject(pSample);
			return 0;
		}
		/// <summary> buffer callback, COULD BE FROM FOREIGN THREAD. </summary>
		int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen) {
			// The flag is cleared before copying so that only one frame is taken per request. The
			// copy assumes m_ipBuffer holds at least BufferLen bytes.
			if (m_WantOne) {
				m_WantOne = false;

				// Copy the image
				CopyMemory(m_ipBuffer, pBuffer, BufferLen);
				// Signals the waiting thread that m_ipBuffer now holds a complete frame.
				m_PictureReady.Set();
			}
			return 0;
		}
		int ISampleGrabber2CB.SampleCB(double SampleTime, IMediaSample pSample) {
			Marshal.ReleaseComObject(pSample);
			return 0;
		}
		/// <summary> buffer callback, COULD BE FROM FOREIGN THREAD. </summary>
		int ISampleGrabber2CB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen) {
			if (m_WantOne2) {
				m_WantOne2 = false;
				// Copy the picture
				CopyMemory(m_ipBuffer2, pBuffer, BufferLen);
				m_PictureReady2.Set();
			}
			return 0;
		}

		#region Image Loading for OpenDental
		///<summary>Port of ContrImages.ToolBarImport_Click() for the purpose of using a modal form to load images into OD.
		///This function is meant to be used to mimc the functionality above and move the patient images to the server folder.</summary>
		///<param name="sender">The ContrImages that's sending us the photo and patient.</param>
		///<param name="PatCur">The patient that is associated with the image(s)</param>
		///<remarks>log functionality doesnt exist anymore.</remarks>
		public static void ToolBarImport_Click_StartOld(OpenDental.ContrImages sender, OpenDentBusiness.Patient PatCur) {
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Multiselect = true;
			if (dlg.ShowDialog() != DialogResult.OK) {
				return;
			}
			string[] fileNameSource = dlg.FileNames;
			if (fileNameSource.Length < 1) { //if no files selected, we're done here.
				return;
			}
			for (int i = 0; i < fileNameSource.Length; i++) {
				try {
					long docCategoryNum = 0;
					// If no category is named "patient pictures" (case-insensitive), the document
					// goes in category 0. If several match, the last one wins.
					for (int j = 0; j < DefC.Long[((int)DefCat.ImageCats)].Length; j++) {
						if (DefC.Long[((int)DefCat.ImageCats)][j].ItemName.ToLower() == "patient pictures") {
							docCategoryNum = DefC.Long[((int)DefCat.ImageCats)][j].DefNum;
						}
					}
					string sourceName = Path.GetFileName(fileNameSource[i]);
					// Everything after the first dot is dropped, so "a.b.png" becomes "a". A name
					// with no dot makes IndexOf return -1 and Substring throw, which the catch
					// reports.
					string FileName = sourceName.Substring(0, sourceName.IndexOf('.'));
					// Three random characters reduce name clashes, since File.Copy does not
					// overwrite. The extension is always .jpg, whatever the source format.
					FileName = FileName + MiscUtils.CreateRandomAlphaNumericString(3) + ".jpg";
					string pathName = ODFileUtils.CombinePaths(ImageStore.GetPatientFolder(PatCur, ImageStore.GetPreferredAtoZpath()), FileName);
					string Description = "Digital Camera";
					Document DocumentCur = new Document();
					DocumentCur.DocCategory = docCategoryNum;
					DocumentCur.FileName = FileName;
					DocumentCur.PatNum = PatCur.PatNum;
					DocumentCur.ImgType = ImageType.Photo;
					DocumentCur.DateCreated = DateTime.Now;
					DocumentCur.Description = Description;
					// The file is copied before the database row is inserted, so a failed copy
					// leaves no orphan row.
					File.Copy(fileNameSource[i], pathName); //copy file to folder without preparing to show the user
					Documents.Insert(DocumentCur, PatCur); //insert doc into DB.
				}
				catch (Exception e) {
					MessageBox.Show(e.Message??"");
				}
			}
		}
		#endregion
		#endregion
	}
}
