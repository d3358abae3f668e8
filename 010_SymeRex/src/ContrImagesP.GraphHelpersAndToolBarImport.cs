/*
 * Sets up a DirectShow capture pin's video format and property pages, releases the capture graph,
 * receives sample-grabber frames, and imports image files from the user's local application data
 * folder into a patient's records. SetConfigParms rewrites the pin's current format header and
 * then calls SetAndGetAllAvailableResolution. That call sets the shared MJPEG field, which
 * SetConfigParms checks to decide whether to switch the subtype. BufferCB copies one frame into
 * m_ipBuffer only when m_WantOne is set, then signals m_PictureReady. ToolBarImport_Click_Start
 * shows a ContrImagesP dialog and, after it closes, reads an ini setting that chooses between
 * filling a new mount item by item and importing each file as its own document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DirectShowLib;
using OpenDentBusiness;
using OpenDental;
using System.Drawing.Imaging;

namespace SymeRex
{
	public partial class ContrImagesP : Form, ISampleGrabberCB
	{
		// Set the video size and format
		private void SetConfigParms(IPin pin, int iWidth, int iHeight, short iBPP)
		{
			// Pins that don't expose IAMStreamConfig are left untouched, with no error raised.
			IAMStreamConfig config = pin as IAMStreamConfig;
			if (config == null)
				return;
			AMMediaType media;
			// Read current settings			
			DsError.ThrowExceptionForHR(config.GetFormat(out media));
			try
			{

				VideoInfoHeader h = new VideoInfoHeader();
				Marshal.PtrToStructure(media.formatPtr, h);
				// A width, height or bit count of zero or less keeps the value the pin already
				// reported, so a call with (640, 0, 0) changes only the width.
				if (iWidth > 0)
					h.BmiHeader.Width = iWidth;
				if (iHeight > 0)
					h.BmiHeader.Height = iHeight;
				if (iBPP > 0)
					h.BmiHeader.BitCount = iBPP;
				// The edited header is written back into the same format block, so SetFormat below
				// receives the new size.
				Marshal.StructureToPtr(h, media.formatPtr, false);
				// This must run before the MJPEG check, because it is the call that sets that
				// field for this pin.
				SetAndGetAllAvailableResolution(pin);
				if (MJPEG == "YES")
				{
					media.majorType = MediaType.Video;
					media.subType = MediaSubType.MJPG;
					media.formatType = FormatType.VideoInfo;

				}
				// The header goes in together with any type fields changed above; when MJPEG isn't
				// "YES", the pin's own subtype is kept.
				config.SetFormat(media);
			}
			finally
			{
				DsUtils.FreeAMMediaType(media);
				media = null;
			}
		}
		
		public void SetAndGetAllAvailableResolution(IPin VideoOutPin)
		{
			// Unlike SetConfigParms, this is a direct cast, so a pin without IAMStreamConfig
			// throws InvalidCastException here.
			IAMStreamConfig StreamConf = (IAMStreamConfig)VideoOutPin;
			AMMediaType media = new AMMediaType();

			int iC = 0, iCSize = 0;
			// iC is the number of capabilities and iCSize is the size of one capability structure,
			// which sizes the buffer GetStreamCaps fills on each pass.
			StreamConf.GetNumberOfCapabilities(out iC, out iCSize);
			IntPtr TaskMemPointer = Marshal.AllocCoTaskMem(iCSize);
			for (int iFormat = 0; iFormat < iC; iFormat++)
			{
				StreamConf.GetStreamCaps(iFormat, out media, TaskMemPointer);
				VideoInfoHeader V1 = new VideoInfoHeader();
				Marshal.PtrToStructure(media.formatPtr, V1);
				// MJPEG is cleared on every pass, so after the loop it is "YES" only if the last
				// capability listed has the MJPG subtype; for example, capabilities [MJPG, YUY2]
				// leave it "".
				MJPEG = "";
				if (media.subType == MediaSubType.MJPG)
				{
					MJPEG = "YES";
				}
			}
		}
		
		// Show the Property pages
		public bool DisplayPinPropertyPage(Form form, IPin pin)
		{
			// Returns false without showing anything when the pin offers no property pages.
			ISpecifyPropertyPages specify = pin as ISpecifyPropertyPages;
			if (specify == null)
				return false;

			DsCAUUID caGUID;
			PinInfo pInfo;
			DsError.ThrowExceptionForHR(pin.QueryPinInfo(out pInfo));
			DsError.ThrowExceptionForHR(specify.GetPages(out caGUID));
			object objRef = pin;
			// Opens a modal property frame owned by the form and titled with the pin's name, for
			// exactly one object (the pin) and the page GUIDs it reported.
			int hr = OleCreatePropertyFrame(
				form.Handle, 0, 0, pInfo.name, 1, ref objRef, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero
			);

			// The GUID array is freed before the HRESULT is checked, so it is released even when
			// the frame failed to open.
			Marshal.FreeCoTaskMem(caGUID.pElems);
			DsError.ThrowExceptionForHR(hr);
			return true;
		}

		// Release everything.
		private void CloseInterfaces()
        {
            // Release DirectShow interfaces
            try
            {
                // Stop is attempted first and any exception from it is swallowed, so a failed stop
                // still lets the releases below run.
                if (this.graphBuilder != null)
                    (this.graphBuilder as IMediaControl).Stop();
            }
            catch (Exception ) { }

            if (this.graphBuilder != null)
            {
                // Each reference is released once and its field is set to null, so a second call
                // to CloseInterfaces skips anything already released.
                Marshal.ReleaseComObject(this.graphBuilder);
                this.graphBuilder = null;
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
		/// The sample is released and nothing else happens here; frame data is taken in BufferCB
		/// instead.
		/// </summary>
		int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
		{
			Marshal.ReleaseComObject(pSample);
			return 0;
		}

		int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
		{
			// m_WantOne works as a one-shot request: it is cleared before the copy, so later
			// frames are ignored until it is set again.
			if (m_WantOne)
			{
				m_WantOne = false;
				// Copies BufferLen bytes, so m_ipBuffer must already be at least that large.
				CopyMemory(m_ipBuffer, pBuffer, BufferLen);
				// Tells whichever thread waits on m_PictureReady that m_ipBuffer now holds the
				// frame.
				m_PictureReady.Set();
			}

			return 0;
		}

		public static void ToolBarImport_Click_Start(ContrImages sender, Patient PatCur)
		{
			var form = new ContrImagesP();

			form.PatNum = PatCur.PatNum;

			// The dialog is modal, so the ini is read and files are imported only after it closes.
			form.ShowDialog();
			StringBuilder strb = new StringBuilder(256);
			// If the key is missing, the value is "Default", which is not "Enabled", so the
			// per-file import branch below runs.
			GetPrivateProfileString("PRIRINIX", "Mount", "Default", strb, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
			if (strb.ToString() == "Enabled")
			{

				// count is the number of .jpg files present at this moment, and it is passed both
				// when building the mount and when getting its items.
				int count = Directory.GetFiles(Application.LocalUserAppDataPath, "*.jpg").Count();
				Mount M = UDImages.GetByNum(PatCur.PatNum, count);
				// The new key replaces M.MountNum before any item refers to it.
				M.MountNum = Mounts.Insert(M);

				// J is never changed, so every item is linked to the mount that was just inserted.
				long J = 0;
				List<MountItem> LMI = UDImages.GetItemsForMount(count);
				foreach (MountItem mi in LMI)
				{
					mi.MountNum = M.MountNum + J;
					// Each item is inserted before any image is looked for, so an item with no
					// file left under any pattern still exists, just without an image.
					mi.MountItemNum = MountItems.Insert(mi);

					// Each mount item takes the first file of the first pattern that has one, then
					// deletes it, so the next item picks up the next file. One item receives one
					// image.
					string[] IOC_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");
					// Patterns are tried in a fixed order, so every file matching an earlier
					// pattern is used before any file of a later one.
					if (IOC_Image.Length >= 1)
					{
						Bitmap b;
						// Copying into b and disposing the bitmap loaded from the file releases
						// the lock on that file, which File.Delete below needs.
						using (var bitmapTempb = new Bitmap(IOC_Image.First()))
						{
							b = new Bitmap(bitmapTempb);
						}
						UDImages.SaveImage(PatCur.PatNum, b, true, ImageType.Photo, mi.MountItemNum);
						File.Delete(IOC_Image.First());
						continue;
					}

					string[] Imported_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");
					if (Imported_Image.Length >= 1)
					{
						Bitmap b;
						using (var bitmapTempb = new Bitmap(Imported_Image.First()))
						{
							b = new Bitmap(bitmapTempb);
						}
						UDImages.SaveImage(PatCur.PatNum, b, true, ImageType.Photo, mi.MountItemNum);
						File.Delete(Imported_Image.First());
						continue;
					}

					string[] Canon_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");
					if (Canon_Image.Length >= 1)
					{
						Bitmap b;
						using (var bitmapTempb = new Bitmap(Canon_Image.First()))
						{
							b = new Bitmap(bitmapTempb);
						}
						UDImages.SaveImage(PatCur.PatNum, b, true, ImageType.Photo, mi.MountItemNum);
						File.Delete(Canon_Image.First());
						continue;
					}

					string[] iPhone_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
					if (iPhone_Image.Length >= 1)
					{
						Bitmap b;
						using (var bitmapTempb = new Bitmap(iPhone_Image.First()))
						{
							b = new Bitmap(bitmapTempb);
						}
						UDImages.SaveImage(PatCur.PatNum, b, true, ImageType.Photo, mi.MountItemNum);
						File.Delete(iPhone_Image.First());
						continue;
					}

					string[] Snowy_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");
					if (Snowy_Image.Length >= 1)
					{
						Bitmap b;
						using (var bitmapTempb = new Bitmap(Snowy_Image.First()))
						{
							b = new Bitmap(bitmapTempb);
						}
						UDImages.SaveImage(PatCur.PatNum, b, true, ImageType.Photo, mi.MountItemNum);
						File.Delete(Snowy_Image.First());
						continue;
					}

					// As the last pattern, this one needs no continue, because the loop body ends
					// right after it.
					string[] Airnef_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");
					if (Airnef_Image.Length >= 1)
					{
						Bitmap b;
						using (var bitmapTempb = new Bitmap(Airnef_Image.First()))
						{
							b = new Bitmap(bitmapTempb);
						}
						UDImages.SaveImage(PatCur.PatNum, b, true, ImageType.Photo, mi.MountItemNum);
						File.Delete(Airnef_Image.First());
					}
				}
				// Returning here skips the per-file import whenever the mount branch ran.
				return;
			}
			else
			{
				//Other images
				// Each file list is captured once, before any dialog is shown. Files that arrive
				// later are left for the next run.
				string[] IOC_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");
				int iIOC_Image = IOC_Image.Length;

				string[] Imported_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");
				int iImported_Image = Imported_Image.Length;

				string[] Canon_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");
				int iCanon_Image = Canon_Image.Length;

				string[] iPhone_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
				int iiPhone_Image = iPhone_Image.Length;

				string[] Snowy_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");
				int iSnowy_Image = Snowy_Image.Length;

				string[] Airnef_Image = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");
				int iAirnef_Image = Airnef_Image.Length;

				bool success = true;
				// The loops run in this order, one per pattern, and each one repeats the same
				// steps with its own fixed description.
				for (int i = 0; i < iIOC_Image; i++)
				{
					// Set again for every file, so that one failed file does not keep the files after it.
					success = true;
					long docCategory = 0;
					// Scans every image category and keeps the last one whose name matches the ini
					// Category value case-insensitively, or matches "photos" when that value is
					// empty.
					for (int k = 0; k < DefC.Long[(int)(DefCat.ImageCats)].Length; k++)
					{
						StringBuilder strb2 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb2, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						// A key that is present but empty gives "", so "photos" is searched for; a
						// missing key gives "Default", so a category named Default is searched for
						// and, if absent, created.
						if (strb2.ToString() != "")
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == strb2.ToString().ToLower())
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
						else
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == "photos")
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
					}
					// Zero means no category matched, so a new one is made using the same name
					// rule as the lookup.
					if (docCategory == 0)
					{
						Def d2 = new Def();
						StringBuilder strb22 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb22, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb22.ToString() != "")
						{
							d2.ItemName = strb22.ToString();
						}
						else
						{
							d2.ItemName = "Photos";
						}
						d2.Category = DefCat.ImageCats;
						d2.ItemValue = "XE";
						// ItemOrder equals the current count, which places the new category after
						// the existing ones; with 5 categories it gets order 5.
						d2.ItemOrder = DefC.Long[(int)DefCat.ImageCats].Length;
						// The key returned by the insert becomes the category this file is filed
						// under.
						docCategory = Defs.Insert(d2);
						// Refreshing the cache lets the next file's lookup find the new category
						// instead of inserting it again.
						Cache.Refresh(InvalidType.Defs);
					}
					try
					{
						// When the setting is on, a CustomDescription dialog is shown for each
						// file, and the description is then read back from the ini once the dialog
						// closes.
						if (Properties.Settings.Default.CustomDescriptions)
						{
							var form2 = new CustomDescription(IOC_Image[i]);
							form2.ShowDialog();
							StringBuilder strb23 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", strb23, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							// Trim removes any of the characters T, o, t, h, colon and space from
							// both ends, so "Tooth: 14" gives "14" and "Tooth: 14 upper" gives "14
							// upper".
							var ToothNumber = strb23.ToString().Trim(new Char[] { 'T', 'o', 'o', 't', 'h', ':', ' ' });
							// The document keeps the full ini text as its description, while only
							// the trimmed text goes into ToothNumbers.
							var doc = ImageStore.Import(IOC_Image[i], docCategory, PatCur);
							doc.Description = strb23.ToString();
							doc.ToothNumbers = ToothNumber;
							Documents.Update(doc);

						}
						else
						{
							var doc = ImageStore.Import(IOC_Image[i], docCategory, PatCur);
							doc.Description = "Intraoral Camera";
							Documents.Update(doc);
						}
					}
					catch (Exception ek)
					{
						// Any exception from the dialog, the import or the update shows this
						// message and leaves the file in place, so it is found again on the next
						// run.
						MessageBox.Show("Unable to copy file, May be in use: " + ek.Message + ": " + IOC_Image[i]);
						success = false;
					}
					if (success)
					{
						// The file is removed only after both the import and the update succeeded.
						File.Delete(IOC_Image[i]);
					}
				}

				//Imported_Image
				for (int i = 0; i < iImported_Image; i++)
				{
					success = true;
					long docCategory = 0;
					for (int k = 0; k < DefC.Long[(int)(DefCat.ImageCats)].Length; k++)
					{
						StringBuilder strb2 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb2, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb2.ToString() != "")
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == strb2.ToString().ToLower())
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
						else
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == "photos")
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
					}
					if (docCategory == 0)
					{
						Def d2 = new Def();
						StringBuilder strb22 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb22, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb22.ToString() != "")
						{
							d2.ItemName = strb22.ToString();
						}
						else
						{
							d2.ItemName = "Photos";
						}
						d2.Category = DefCat.ImageCats;
						d2.ItemValue = "XE";
						d2.ItemOrder = DefC.Long[(int)DefCat.ImageCats].Length;
						docCategory = Defs.Insert(d2);
						Cache.Refresh(InvalidType.Defs);
					}
					try
					{
						if (Properties.Settings.Default.CustomDescriptions)
						{
							var form3 = new CustomDescription(Imported_Image[i]);
							form3.ShowDialog();
							StringBuilder strb23 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", strb23, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							var ToothNumber = strb23.ToString().Trim(new Char[] { 'T', 'o', 'o', 't', 'h', ':', ' ' });
							var doc2 = ImageStore.Import(Imported_Image[i], docCategory, PatCur);
							doc2.Description = strb23.ToString();
							doc2.ToothNumbers = ToothNumber;
							Documents.Update(doc2);

						}
						else
						{
							var doc2 = ImageStore.Import(Imported_Image[i], docCategory, PatCur);
							doc2.Description = "Imported Photo";
							Documents.Update(doc2);
						}
					}
					catch (Exception ek)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + ek.Message + ": " + Imported_Image[i]);
						success = false;
					}
					if (success)
					{
						File.Delete(Imported_Image[i]);
					}
				}


				//Canon_Image
				for (int i = 0; i < iCanon_Image; i++)
				{
					success = true;
					long docCategory = 0;
					for (int k = 0; k < DefC.Long[(int)(DefCat.ImageCats)].Length; k++)
					{
						StringBuilder strb2 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb2, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb2.ToString() != "")
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == strb2.ToString().ToLower())
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
						else
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == "photos")
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
					}
					if (docCategory == 0)
					{
						Def d2 = new Def();
						StringBuilder strb22 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb22, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb22.ToString() != "")
						{
							d2.ItemName = strb22.ToString();
						}
						else
						{
							d2.ItemName = "Photos";
						}
						d2.Category = DefCat.ImageCats;
						d2.ItemValue = "XE";
						d2.ItemOrder = DefC.Long[(int)DefCat.ImageCats].Length;
						docCategory = Defs.Insert(d2);
						Cache.Refresh(InvalidType.Defs);
					}
					try
					{
						if (Properties.Settings.Default.CustomDescriptions)
						{
							var form4 = new CustomDescription(Canon_Image[i]);
							form4.ShowDialog();
							StringBuilder strb23 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", strb23, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							var ToothNumber = strb23.ToString().Trim(new Char[] { 'T', 'o', 'o', 't', 'h', ':', ' ' });
							var doc3 = ImageStore.Import(Canon_Image[i], docCategory, PatCur);
							doc3.Description = strb23.ToString();
							doc3.ToothNumbers = ToothNumber;
							Documents.Update(doc3);
						}
						else
						{
							var doc3 = ImageStore.Import(Canon_Image[i], docCategory, PatCur);
							doc3.Description = "Canon Digital Camera";
							Documents.Update(doc3);
						}
					}
					catch (Exception ek)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + ek.Message + ": " + Canon_Image[i]);
						success = false;
					}
					if (success)
					{
						File.Delete(Canon_Image[i]);
					}
				}

				//iPhone_Image
				for (int i = 0; i < iiPhone_Image; i++)
				{
					success = true;
					long docCategory = 0;
					for (int k = 0; k < DefC.Long[(int)(DefCat.ImageCats)].Length; k++)
					{
						StringBuilder strb2 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb2, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb2.ToString() != "")
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == strb2.ToString().ToLower())
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
						else
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == "photos")
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
					}
					if (docCategory == 0)
					{
						Def d2 = new Def();
						StringBuilder strb22 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb22, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb22.ToString() != "")
						{
							d2.ItemName = strb22.ToString();
						}
						else
						{
							d2.ItemName = "Photos";
						}
						d2.Category = DefCat.ImageCats;
						d2.ItemValue = "XE";
						d2.ItemOrder = DefC.Long[(int)DefCat.ImageCats].Length;
						docCategory = Defs.Insert(d2);
						Cache.Refresh(InvalidType.Defs);
					}
					try
					{
						if (Properties.Settings.Default.CustomDescriptions)
						{
							var form5 = new CustomDescription(iPhone_Image[i]);
							form5.ShowDialog();
							StringBuilder strb23 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", strb23, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							var ToothNumber = strb23.ToString().Trim(new Char[] { 'T', 'o', 'o', 't', 'h', ':', ' ' });
							var doc4 = ImageStore.Import(iPhone_Image[i], docCategory, PatCur);
							doc4.Description = strb23.ToString();
							doc4.ToothNumbers = ToothNumber;
							Documents.Update(doc4);
						}
						else
						{
							var doc4 = ImageStore.Import(iPhone_Image[i], docCategory, PatCur);
							doc4.Description = "iPhone Camera";
							Documents.Update(doc4);
						}
					}
					catch (Exception ek)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + ek.Message + ": " + iPhone_Image[i]);
						success = false;
					}
					if (success)
					{
						File.Delete(iPhone_Image[i]);
					}
				}

				//Snowy_Image
				for (int i = 0; i < iSnowy_Image; i++)
				{
					success = true;
					long docCategory = 0;
					for (int k = 0; k < DefC.Long[(int)(DefCat.ImageCats)].Length; k++)
					{
						StringBuilder strb2 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb2, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb2.ToString() != "")
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == strb2.ToString().ToLower())
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
						else
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == "photos")
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
					}
					if (docCategory == 0)
					{
						Def d2 = new Def();
						StringBuilder strb22 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb22, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb22.ToString() != "")
						{
							d2.ItemName = strb22.ToString();
						}
						else
						{
							d2.ItemName = "Photos";
						}
						d2.Category = DefCat.ImageCats;
						d2.ItemValue = "XE";
						d2.ItemOrder = DefC.Long[(int)DefCat.ImageCats].Length;
						docCategory = Defs.Insert(d2);
						Cache.Refresh(InvalidType.Defs);
					}
					try
					{
						if (Properties.Settings.Default.CustomDescriptions)
						{
							var form6 = new CustomDescription(Snowy_Image[i]);
							form6.ShowDialog();
							StringBuilder strb23 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", strb23, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							var ToothNumber = strb23.ToString().Trim(new Char[] { 'T', 'o', 'o', 't', 'h', ':', ' ' });
							var doc6 = ImageStore.Import(Snowy_Image[i], docCategory, PatCur);
							doc6.Description = strb23.ToString();
							doc6.ToothNumbers = ToothNumber;
							Documents.Update(doc6);
						}
						else
						{
							var doc6 = ImageStore.Import(Snowy_Image[i], docCategory, PatCur);
							doc6.Description = "Digital Camera";
							Documents.Update(doc6);
						}
					}
					catch (Exception ek)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + ek.Message + ": " + Snowy_Image[i]);
						success = false;
					}
					if (success)
					{
						File.Delete(Snowy_Image[i]);
					}
				}

				//Airnef_Image
				for (int i = 0; i < iAirnef_Image; i++)
				{
					success = true;
					long docCategory = 0;
					for (int k = 0; k < DefC.Long[(int)(DefCat.ImageCats)].Length; k++)
					{
						StringBuilder strb2 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb2, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb2.ToString() != "")
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == strb2.ToString().ToLower())
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
						else
						{
							if (DefC.Long[(int)(DefCat.ImageCats)][k].ItemName.ToLower() == "photos")
							{
								docCategory = DefC.Long[(int)(DefCat.ImageCats)][k].DefNum;
							}
						}
					}
					if (docCategory == 0)
					{
						Def d2 = new Def();
						StringBuilder strb22 = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", strb22, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (strb22.ToString() != "")
						{
							d2.ItemName = strb22.ToString();
						}
						else
						{
							d2.ItemName = "Photos";
						}
						d2.Category = DefCat.ImageCats;
						d2.ItemValue = "XE";
						d2.ItemOrder = DefC.Long[(int)DefCat.ImageCats].Length;
						docCategory = Defs.Insert(d2);
						Cache.Refresh(InvalidType.Defs);
					}
					try
					{
						if (Properties.Settings.Default.CustomDescriptions)
						{
							var form7 = new CustomDescription(Airnef_Image[i]);
							form7.ShowDialog();
							StringBuilder strb23 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", strb23, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							var ToothNumber = strb23.ToString().Trim(new Char[] { 'T', 'o', 'o', 't', 'h', ':', ' ' });
							var doc7 = ImageStore.Import(Airnef_Image[i], docCategory, PatCur);
							doc7.Description = strb23.ToString();
							doc7.ToothNumbers = ToothNumber;
							Documents.Update(doc7);
						}
						else
						{
							var doc7 = ImageStore.Import(Airnef_Image[i], docCategory, PatCur);
							doc7.Description = "Digital Camera";
							Documents.Update(doc7);
						}
					}
					catch (Exception ek)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + ek.Message + ": " + Airnef_Image[i]);
						success = false;
					}
					if (success)
					{
						File.Delete(Airnef_Image[i]);
					}
				}
			}
		}

		/// <summary>
		/// This handler has no body, so loading the form runs no code here.
		/// </summary>
		private void ContrImagesP_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// This handler also has no body and does nothing when called.
		/// </summary>
		private void ContrImagesP_Load_1(object sender, EventArgs e)
		{
		}
	}
}
