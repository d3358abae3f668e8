/*
 * Imports image files left in the current user's local application data folder into the open
 * patient's record, after a dialog for that patient closes. The host calls LaunchToolbarButton
 * with the patient number. That method shows the dialog, then reads a Mount flag from a
 * Settings.ini file under the 32-bit program files folder, which ProgramFilesx86 locates. When the
 * flag reads "Enabled", each file is saved as a photo into one item of a new mount; otherwise each
 * file is imported as a document in an image category named in the same INI file, and that
 * category is created if it is missing. Files are matched by six name patterns in a fixed order
 * and are deleted after they are saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using OpenDentBusiness;
using System.Linq;
using System.Drawing;

namespace SymeRex {
	/// <summary>
	/// Plugin entry point derived from PluginBase; the host assigns Host and calls the overridden
	/// hook and toolbar methods.
	/// </summary>
	public class Plugin : PluginBase {
		/// <summary>
		/// Backing field for Host; only the property reads or writes it.
		/// </summary>
		private Form host;
		public override Form Host {
			get { return host; }
			set { host = value; }
		}

		/// <summary>
		/// Win32 INI reader: it copies the value of Key in Section into RetVal, writing at most
		/// Size characters including the terminator, and returns the Default text when the key or
		/// file is missing. Every call here passes 256, so values longer than 255 characters come
		/// back cut short.
		/// </summary>
		[DllImport("kernel32", CharSet = CharSet.Unicode)]
		internal static extern int GetPrivateProfileString(string Section, string Key, string Default,
												   StringBuilder RetVal, int Size, string FilePath);

		//No labor here.  A host object will be provided by OD when appropriate.  You will override it using the code shown above.


		public override bool HookMethod(object sender, string hookName, params object[] parameters) {
			//For managing control or click events, use util/HookTester, which will identify senders and the specific events they have.
			//sender and e will be correct for just this one event.
			//You could test sender.GetType().ToString() instead of hookName, but most plugins will call only one HookMethod.
			if (hookName == "ContrImages.ToolBarImport_Click_Start") {
				// Only this hook name is handled. The sender is cast to the images module and the
				// first parameter to a patient, so an argument of another type throws an
				// InvalidCastException here.
				ContrImagesP.ToolBarImport_Click_Start((OpenDental.ContrImages)sender, (Patient)parameters[0]);
				// Returning true tells the host that the plugin handled this hook.
				return true;
			}
			return false; //Will only get to this line if the conditions above were not met.
		}

		public override bool HookAddCode(object sender, string hookName, params object[] parameters)
		{
			//No custom HookAddCode code needed.  Plugin doesn't add hook code using "Plugins.HookAddCode();"
			return false;
		}
		/// <summary>
		/// Here we create our larger form and call show dialog, Weldevio Will return and swich control back to open dental
		/// when started by our specified parameters. 
		/// </summary>
		/// <param name="patNum">patnum, Opens dental supplies the current open patient number for the toolbar</param>
		public override void LaunchToolbarButton(long patNum) {
			// ShowDialog blocks until the form closes, so the folder is scanned only after the
			// user is done with it.
			ContrImagesP ui = new ContrImagesP();
			ui.PatNum = patNum;
			ui.ShowDialog();
			// Loaded once and passed to every ImageStore.Import call in the category branch below.
			Patient pat = Patients.GetPat(patNum);
			
			// This section is for IOC Source Snapshot.
			StringBuilder buf = new StringBuilder(256);
			// A missing key or file leaves "Default" in buf, which is not "Enabled", so the
			// category branch is taken.
			GetPrivateProfileString("PRIRINIX", "Mount", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
			if (buf.ToString() == "Enabled") {
				// Counts every .jpg in the folder across all six patterns; Windows name matching
				// ignores case, so IMG_*.JPG files are counted too. The same count is passed to
				// UDImages.GetByNum and to GetItemsForMount.
				int count = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "*.jpg").Count();
				Mount mount = UDImages.GetByNum(patNum, count);
				// The new mount's key is stored on the object so that every mount item below can
				// point at it.
				mount.MountNum = Mounts.Insert(mount);
				long docCategory = 0;
				// Items are filled in the order this list returns them.
				List<MountItem> mountItems = UDImages.GetItemsForMount(count);
				// Each mount item takes one file, the first found in the fixed order of the name
				// patterns IOC, Imported, IMG, iPhone, Snowy, Airnef. The folder is listed again on
				// every pass because the file used on the previous pass has already been deleted.
				// For example, with two IOC files and one Imported file, items 1 and 2 each get an
				// IOC image and item 3 the Imported one.
				foreach (MountItem mountItem in mountItems) {
					// docCategory stays 0 in this branch, so each item takes the key of the mount
					// inserted above. The item is inserted before its image is saved because
					// SaveImage needs its new MountItemNum.
					mountItem.MountNum = mount.MountNum + docCategory;
					mountItem.MountItemNum = MountItems.Insert(mountItem);
					// If no file matches any pattern, the item stays inserted with no image and
					// the loop moves on.
					string[] sourceFilesIOC = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "IOC_Image*.jpg");
					if (sourceFilesIOC.Length >= 1) {
						//Copy the bitmap to get around file locking
						Bitmap image;
						// A Bitmap opened from a file keeps that file locked until it is disposed.
						// Copying it and disposing the source frees the file, so File.Delete below
						// can succeed.
						using (Bitmap sourceBitmap = new Bitmap(sourceFilesIOC[0])) {
							image = new Bitmap(sourceBitmap);
						}
						UDImages.SaveImage(patNum, image, true, ImageType.Photo,mountItem.MountItemNum);
						// Removing the file lets the next item, which lists the folder again,
						// reach the next image; continue skips the lower-priority patterns.
						File.Delete(sourceFilesIOC.FirstOrDefault());
						continue;
					}
					// Reached only when no file matching the first pattern is left. The same copy,
					// save and delete steps repeat for each pattern in turn.
					string[] sourceFilesImported = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "ImportedImage*.jpg");
					if (sourceFilesImported.Length >= 1) {
						//Copy the bitmap to get around file locking
						Bitmap image;
						using (Bitmap sourceBitmap = new Bitmap(sourceFilesImported[0])) {
							image = new Bitmap(sourceBitmap);
						}
						UDImages.SaveImage(patNum, image, true, ImageType.Photo, mountItem.MountItemNum);
						File.Delete(sourceFilesImported[0]);
						continue;
					}
					string[] sourceFilesIMG = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "IMG_*.JPG");
					if (sourceFilesIMG.Length >= 1) {
						//Copy the bitmap to get around file locking
						Bitmap image;
						using (Bitmap sourceBitmap = new Bitmap(sourceFilesIMG[0])) {
							image = new Bitmap(sourceBitmap);
						}
						UDImages.SaveImage(patNum, image, true, ImageType.Photo, mountItem.MountItemNum);
						File.Delete(sourceFilesIMG[0]);
						continue;
					}
					string[] sourceFilesIPHONE = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
					if (sourceFilesIPHONE.Length >= 1) {
						//Copy the bitmap to get around file locking
						Bitmap image;
						using (Bitmap sourceBitmap = new Bitmap(sourceFilesIPHONE[0])) {
							image = new Bitmap(sourceBitmap);
						}
						UDImages.SaveImage(patNum, image, true, ImageType.Photo, mountItem.MountItemNum);
						File.Delete(sourceFilesIPHONE[0]);
						continue;
					}
					string[] sourceFilesSNOWY = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "Snowy*.jpg");
					if (sourceFilesSNOWY.Length >= 1) {
						//Copy the bitmap to get around file locking
						Bitmap image;
						using (Bitmap sourceBitmap = new Bitmap(sourceFilesSNOWY[0])) {
							image = new Bitmap(sourceBitmap);
						}
						UDImages.SaveImage(patNum, image, true, ImageType.Photo, mountItem.MountItemNum);
						File.Delete(sourceFilesSNOWY[0]);
						continue;
					}
					// Last pattern: no continue is needed because the loop body ends here.
					string[] sourceFilesAIRNEF = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "Airnef*.jpg");
					if (sourceFilesAIRNEF.Length >= 1) {
						//Copy the bitmap to get around file locking
						Bitmap image;
						using (Bitmap sourceBitmap = new Bitmap(sourceFilesAIRNEF[0])) {
							image = new Bitmap(sourceBitmap);
						}
						UDImages.SaveImage(patNum, image, true, ImageType.Photo, mountItem.MountItemNum);
						File.Delete(sourceFilesAIRNEF[0]);
					}
				}
			}
			else {
				// Each pattern's file list is taken once, before any import. Files added to the
				// folder during the loops below are not picked up, and the lists are processed one
				// pattern after another in this order.
				string[] sourceFilesIOC = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "IOC_Image*.jpg");
				string[] sourceFilesImported = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "ImportedImage*.jpg");
				string[] sourceFilesIMG = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "IMG_*.JPG");
				string[] sourceFilesIPHONE = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
				string[] sourceFilesSNOWY = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "Snowy*.jpg");
				string[] sourceFilesAIRNEF = Directory.GetFiles(System.Windows.Forms.Application.LocalUserAppDataPath, "Airnef*.jpg");
				// Shared by every loop below and reset to true before each file, so a failure only
				// keeps that one file from being deleted.
				bool success = true;
				// For each file: resolve the image category, import the file, then delete the
				// source if the import succeeded.
				for (int i = 0; i < sourceFilesIOC.Length; i++) {
					long docCategory = 0;
					// Scans every image category and keeps the DefNum of the last one whose name
					// matches, ignoring case; with two categories both named "Photos", the later
					// one wins. The INI file is read again on each pass.
					for (int x = 0; x < DefC.Long[((int)DefCat.ImageCats)].Length; x++) {
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						// A missing key leaves "Default" in buf, so a category named Default would
						// then be matched. The "Photos" fallback is used only when the key exists
						// with an empty value.
						if (buf.ToString() != "") {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == buf.ToString().ToLower()) {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						} else {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == "photos") {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						}
					}
					// No category matched, so one is added instead of failing the import.
					if (docCategory == 0) {
						Def def = new Def();
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							// The new category takes the configured name, or "Photos" when the key
							// holds an empty value.
							def.ItemName = buf.ToString();
						} else {
							def.ItemName = "Photos";
						}
						def.Category = DefCat.ImageCats;
						def.ItemValue = "XE";
						// Places the new category after the existing ones; with five image
						// categories it gets order 5.
						def.ItemOrder = DefC.Long[((int)DefCat.ImageCats)].Length;
						docCategory = Defs.Insert(def);
						// Refreshes the cached definitions so the next file's scan of DefC.Long
						// finds the new category instead of inserting it again.
						Cache.Refresh(InvalidType.Defs);
					}
					success = true;
					try {
						// With custom descriptions on, a dialog is shown for each file before it
						// is imported. The description is then read back from the ImageDescription
						// key of the same INI file after the dialog closes.
						if (Properties.Settings.Default.CustomDescriptions) {
							CustomDescription custDesc = new CustomDescription(sourceFilesIOC[i]);
							custDesc.ShowDialog();
							StringBuilder buf3 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", buf3, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
							// Trim removes any of the listed characters from both ends, so "Tooth:
							// 14" becomes "14". The full string still becomes the description.
							string teeth = buf3.ToString().Trim(charsToTrim);
							// The import comes first because Description and ToothNumbers are set
							// on the returned document and then written back by Documents.Update.
							Document Doc = ImageStore.Import(sourceFilesIOC[i], docCategory, pat);
							Doc.Description = buf3.ToString();
							//tooth number added.
							Doc.ToothNumbers = teeth;
							Documents.Update(Doc);
						} else {
							// Without custom descriptions, each pattern uses its own fixed
							// description text.
							Document Doc = ImageStore.Import(sourceFilesIOC[i], docCategory, pat);
							Doc.Description = "Intraoral Camera";
							Documents.Update(Doc);
						}
					} catch (System.Exception ex) {
						// Any exception from the dialog, the import or the update lands here. The
						// file stays in the folder and the loop continues with the next one.
						MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + sourceFilesIOC[i]);
						success = false;
					}
					if (success) {
						// Deleted only after a successful import, so a file that failed is still
						// in the folder on the next launch.
						File.Delete(sourceFilesIOC[i]);
					}
				}

				// Same steps as the loop above for the second pattern; only the fixed description
				// differs.
				for (int i = 0; i < sourceFilesImported.Length; i++) {
					long docCategory = 0;
					for (int x = 0; x < DefC.Long[((int)DefCat.ImageCats)].Length; x++) {
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == buf.ToString().ToLower()) {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						} else {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == "photos") {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						}
					}
					if (docCategory == 0) {
						Def def = new Def();
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							def.ItemName = buf.ToString();
						} else {
							def.ItemName = "Photos";
						}
						def.Category = DefCat.ImageCats;
						def.ItemValue = "XE";
						def.ItemOrder = DefC.Long[((int)DefCat.ImageCats)].Length;
						docCategory = Defs.Insert(def);
						Cache.Refresh(InvalidType.Defs);
					}
					// Reset for this file so that a failure on an earlier file does not carry
					// over.
					success = true;
					try {
						if (Properties.Settings.Default.CustomDescriptions) {
							CustomDescription custDesc = new CustomDescription(sourceFilesImported[i]);
							custDesc.ShowDialog();
							StringBuilder buf3 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", buf3, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
							string teeth = buf3.ToString().Trim(charsToTrim);
							Document Doc = ImageStore.Import(sourceFilesImported[i], docCategory, pat);
							Doc.Description = buf3.ToString();
							//tooth number added.
							Doc.ToothNumbers = teeth;
							Documents.Update(Doc);
						} else {
							Document Doc = ImageStore.Import(sourceFilesImported[i], docCategory, pat);
							Doc.Description = "Imported Photo";
							Documents.Update(Doc);
						}
					} catch (System.Exception ex) {
						MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + sourceFilesImported[i]);
						success = false;
					}
					if (success) {
						File.Delete(sourceFilesImported[i]);
					}
				}

				// Third pattern. On Windows the upper-case .JPG in the pattern also matches
				// lower-case names.
				for (int i = 0; i < sourceFilesIMG.Length; i++) {
					long docCategory = 0;
					for (int x = 0; x < DefC.Long[((int)DefCat.ImageCats)].Length; x++) {
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == buf.ToString().ToLower()) {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						} else {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == "photos") {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						}
					}
					if (docCategory == 0) {
						Def def = new Def();
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							def.ItemName = buf.ToString();
						} else {
							def.ItemName = "Photos";
						}
						def.Category = DefCat.ImageCats;
						def.ItemValue = "XE";
						def.ItemOrder = DefC.Long[((int)DefCat.ImageCats)].Length;
						docCategory = Defs.Insert(def);
						Cache.Refresh(InvalidType.Defs);
					}
					success = true;
					try {
						if (Properties.Settings.Default.CustomDescriptions) {
							CustomDescription custDesc = new CustomDescription(sourceFilesIMG[i]);
							custDesc.ShowDialog();
							StringBuilder buf3 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", buf3, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
							string teeth = buf3.ToString().Trim(charsToTrim);
							Document Doc = ImageStore.Import(sourceFilesIMG[i], docCategory, pat);
							Doc.Description = buf3.ToString();
							//tooth number added.
							Doc.ToothNumbers = teeth;
							Documents.Update(Doc);
						} else {
							Document Doc = ImageStore.Import(sourceFilesIMG[i], docCategory, pat);
							Doc.Description = "Canon Digital Camera";
							Documents.Update(Doc);
						}
					} catch (System.Exception ex) {
						MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + sourceFilesIMG[i]);
						success = false;
					}
					if (success) {
						File.Delete(sourceFilesIMG[i]);
					}
				}

				// Fourth pattern, with the same category, import and delete steps.
				for (int i = 0; i < sourceFilesIPHONE.Length; i++) {
					long docCategory = 0;
					for (int x = 0; x < DefC.Long[((int)DefCat.ImageCats)].Length; x++) {
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == buf.ToString().ToLower()) {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						} else {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == "photos") {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						}
					}
					if (docCategory == 0) {
						Def def = new Def();
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							def.ItemName = buf.ToString();
						} else {
							def.ItemName = "Photos";
						}
						def.Category = DefCat.ImageCats;
						def.ItemValue = "XE";
						def.ItemOrder = DefC.Long[((int)DefCat.ImageCats)].Length;
						docCategory = Defs.Insert(def);
						Cache.Refresh(InvalidType.Defs);
					}
					success = true;
					try {
						if (Properties.Settings.Default.CustomDescriptions) {
							CustomDescription custDesc = new CustomDescription(sourceFilesIPHONE[i]);
							custDesc.ShowDialog();
							StringBuilder buf3 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", buf3, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
							string teeth = buf3.ToString().Trim(charsToTrim);
							Document Doc = ImageStore.Import(sourceFilesIPHONE[i], docCategory, pat);
							Doc.Description = buf3.ToString();
							//tooth number added.
							Doc.ToothNumbers = teeth;
							Documents.Update(Doc);
						} else {
							Document Doc = ImageStore.Import(sourceFilesIPHONE[i], docCategory, pat);
							Doc.Description = "iPhone Camera";
							Documents.Update(Doc);
						}
					} catch (System.Exception ex) {
						MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + sourceFilesIPHONE[i]);
						success = false;
					}
					if (success) {
						File.Delete(sourceFilesIPHONE[i]);
					}
				}

				// Fifth pattern, with the same steps.
				for (int i = 0; i < sourceFilesSNOWY.Length; i++) {
					long docCategory = 0;
					for (int x = 0; x < DefC.Long[((int)DefCat.ImageCats)].Length; x++) {
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == buf.ToString().ToLower()) {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						} else {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == "photos") {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						}
					}
					if (docCategory == 0) {
						Def def = new Def();
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							def.ItemName = buf.ToString();
						} else {
							def.ItemName = "Photos";
						}
						def.Category = DefCat.ImageCats;
						def.ItemValue = "XE";
						def.ItemOrder = DefC.Long[((int)DefCat.ImageCats)].Length;
						docCategory = Defs.Insert(def);
						Cache.Refresh(InvalidType.Defs);
					}
					success = true;
					try {
						if (Properties.Settings.Default.CustomDescriptions) {
							CustomDescription custDesc = new CustomDescription(sourceFilesSNOWY[i]);
							custDesc.ShowDialog();
							StringBuilder buf3 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", buf3, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
							string teeth = buf3.ToString().Trim(charsToTrim);
							Document Doc = ImageStore.Import(sourceFilesSNOWY[i], docCategory, pat);
							Doc.Description = buf3.ToString();
							//tooth number added.
							Doc.ToothNumbers = teeth;
							Documents.Update(Doc);
						} else {
							Document Doc = ImageStore.Import(sourceFilesSNOWY[i], docCategory, pat);
							Doc.Description = "Digital Camera";
							Documents.Update(Doc);
						}
					} catch (System.Exception ex) {
						MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + sourceFilesSNOWY[i]);
						success = false;
					}
					if (success) {
						File.Delete(sourceFilesSNOWY[i]);
					}
				}
				// Sixth and last pattern; it shares its fixed description with the fifth.
				for (int i = 0; i < sourceFilesAIRNEF.Length; i++) {
					long docCategory = 0;
					for (int x = 0; x < DefC.Long[((int)DefCat.ImageCats)].Length; x++) {
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == buf.ToString().ToLower()) {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						} else {
							if (DefC.Long[((int)DefCat.ImageCats)][x].ItemName.ToLower() == "photos") {
								docCategory = DefC.Long[((int)DefCat.ImageCats)][x].DefNum;
							}
						}
					}
					if (docCategory == 0) {
						Def def = new Def();
						buf = new StringBuilder(256);
						GetPrivateProfileString("PRIRINIX", "Category", "Default", buf, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
						if (buf.ToString() != "") {
							def.ItemName = buf.ToString();
						} else {
							def.ItemName = "Photos";
						}
						def.Category = DefCat.ImageCats;
						def.ItemValue = "XE";
						def.ItemOrder = DefC.Long[((int)DefCat.ImageCats)].Length;
						docCategory = Defs.Insert(def);
						Cache.Refresh(InvalidType.Defs);
					}
					success = true;
					try {
						if (Properties.Settings.Default.CustomDescriptions) {
							CustomDescription custDesc = new CustomDescription(sourceFilesAIRNEF[i]);
							custDesc.ShowDialog();
							StringBuilder buf3 = new StringBuilder(256);
							GetPrivateProfileString("PRIRINIX", "ImageDescription", "Default", buf3, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
							char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
							string teeth = buf3.ToString().Trim(charsToTrim);
							Document Doc = ImageStore.Import(sourceFilesAIRNEF[i], docCategory, pat);
							Doc.Description = buf3.ToString();
							//tooth number added.
							Doc.ToothNumbers = teeth;
							Documents.Update(Doc);
						} else {
							Document Doc = ImageStore.Import(sourceFilesAIRNEF[i], docCategory, pat);
							Doc.Description = "Digital Camera";
							Documents.Update(Doc);
						}
					} catch (System.Exception ex) {
						MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + sourceFilesAIRNEF[i]);
						success = false;
					}
					if (success) {
						// When this loop ends, the method returns; any files whose import failed
						// are left behind.
						File.Delete(sourceFilesAIRNEF[i]);
					}
				}
			}
		}
		
		#region Program Files x86
		/// <summary>
		/// Method to get a full directory for specific dependent libraries
		/// </summary>
		internal static string ProgramFilesx86()
		{
			// A size of 8 means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set only for a
			// 32-bit process on 64-bit Windows. In either case the 32-bit program files folder is
			// the one named by ProgramFiles(x86).
			if (8 == IntPtr.Size
				|| (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
			{
				return System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			}

			// On 32-bit Windows there is a single program files folder.
			return System.Environment.GetEnvironmentVariable("ProgramFiles");
		}
		#endregion
	}// end Plugin
}// end Weldevio namespace using

namespace SymeRex{
	/// <summary>
	/// Event data carrying one document's file name for handlers of thumbnail events.
	/// </summary>
	public class ThumbnailControllerEventArgs:EventArgs {
		///<Summary>The file name of the document at the given thumbnail index.</Summary>
		public string ImageFilename;
		///<Summary>Constructor for the EventArgs subclass and sets the file name passed in.</Summary>

		public ThumbnailControllerEventArgs(string imageFilename){
			ImageFilename = imageFilename;
		}
	}
}
