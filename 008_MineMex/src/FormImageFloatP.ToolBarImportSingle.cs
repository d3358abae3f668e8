/*
 * Opens the camera capture window for one patient and, after it closes, files JPEG pictures from
 * the application's per-user data folder into that patient's image records. All settings come from
 * one INI file read with GetPrivateProfileString: Mount picks the mode, MountName picks a mount
 * definition, Category names the image category and ImageDescription supplies per-photo text. Six
 * filename groups are processed in a fixed order: IOC_Image, ImportedImage, IMG_, iPhoneSnap,
 * Snowy, Airnef. For each file the category is found or created, the file is imported through
 * ImageStore, the returned Document is updated, and the file is deleted only if nothing threw.
 * With Mount set to Enabled each document is also attached to the next free item of a newly
 * created mount; with Disabled it is imported without a mount; any other value imports nothing.
 */
using DirectShowLib;
using OpenDental;
using OpenDentBusiness;
using MineMex.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Syncfusion.WinForms.Controls;

namespace MineMex
{
	public partial class FormImageFloatP : SfForm, ISampleGrabberCB, ISampleGrabber2CB
	{
		/// <summary>
		/// PatCur supplies the PatNum handed to the capture window and is the patient that every
		/// mount and every imported document is created for.
		/// </summary>
		public static void ToolBarImportSingle_Click_Start(FormImageFloat sender, Patient PatCur)
		{
			// The window is shown modally, so the folder scans below run only once it has closed
			// and see the folder as it stands at that moment.
			FormImageFloatP capture = new FormImageFloatP();
			capture.PatNum = PatCur.PatNum;
			capture.ShowDialog();
			// FormImageFloatP.Dispose() only closes the camera graph; the window is disposed as a form.
			((Form)capture).Dispose();

			StringBuilder returnstringMount = new StringBuilder(256);
			// The INI path is Settings.ini in the IOC Snapshot folder under the path returned by
			// ProgramFilesx86; every setting in this method is read from this same file, and each
			// value is limited to the 256-character buffer.
			GetPrivateProfileString("OPENDENTAL", "Mount", "Default", returnstringMount, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
			// The comparison is exact and case-sensitive. A missing Mount key yields the default
			// text Default, which matches neither Enabled nor Disabled, so in that case, or with a
			// value such as enabled, no file is imported at all.
			if (returnstringMount.ToString() == "Enabled")
			{
				// Category for the mount record itself: the last image category whose name is
				// photos in any letter case, because the loop has no break, or 0 when there is
				// none.
				long IntDefNum = 0L;
				List<Def> CategoryList = Defs.GetDefsForCategory(DefCat.ImageCats, false);
				for (int k = 0; k < CategoryList.Count; k++)
				{
					// ToLower makes the match ignore case, so Photos and PHOTOS both qualify.
					if (CategoryList[k].ItemName.ToLower() == "photos")
					{
						IntDefNum = CategoryList[k].DefNum;
					}
				}
				// Each mount definition whose description matches MountName gets its own new
				// mount. With two such definitions the first mount takes the photos, and the
				// second starts its position count at 0 again but finds only the files still on
				// disk.
				List<MountDef> MountDefs = OpenDentBusiness.MountDefs.GetDeepCopy(false);
				for (int i = 0; i < MountDefs.Count; i++)
				{
					StringBuilder returnstringMountName = new StringBuilder(256);
					// MountName is read again for every definition. A missing key gives Default,
					// which then matches only a definition described as default.
					GetPrivateProfileString("OPENDENTAL", "MountName", "Default", returnstringMountName, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
					// An empty MountName skips mount creation, so no photos are imported in
					// Enabled mode.
					if (returnstringMountName.ToString() != "")
					{
						if (MountDefs[i].Description.ToLower() == returnstringMountName.ToString().ToLower())
						{
							// The mount receives the photos category found above, which may be 0.
							// Its ListMountItems provides the positions that the photos are placed
							// into.
							Mount InsertMount = Mounts.CreateMountFromDef(MountDefs[i], PatCur.PatNum, IntDefNum);
							// This is the position of the next photo among the mount's items. It
							// is shared by all six groups, so positions continue from one group to
							// the next; photos beyond the last item are not filed and stay.
							long SequenceCount = 0L;
							// The item count of the new mount limits both the outer loop and every
							// group loop below.
							List<MountItem> ListMountItems = InsertMount.ListMountItems;
							// The six group scans run once for each mount item. Files imported in
							// one pass are deleted, so a later pass rescans and finds only the
							// files left behind, for example one that was in use. Once
							// SequenceCount reaches the item count, every group loop stops at its
							// first check.
							for (int j = 0; j < ListMountItems.Count; j++)
							{
								// Directory.GetFiles returns full paths. The counts are taken now,
								// so a file that appears later in this pass is picked up only by
								// the next scan.
								string[] IOC_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");
								int IOC_ImagesCount = IOC_Images.Length;
								string[] ImportedImages = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");
								int ImportedImagesCount = ImportedImages.Length;
								// Pattern matching on Windows ignores case, so IMG_*.JPG also
								// finds files ending in .jpg.
								string[] IMG_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");
								int IMG_ImagesCount = IMG_Images.Length;
								string[] IPHOTO_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
								int IPHOTO_ImagesCount = IPHOTO_Images.Length;
								string[] SNOWY_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");
								int SNOWY_ImagesCount = SNOWY_Images.Length;
								string[] AIRNEF_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");
								int AIRNEF_ImagesCount = AIRNEF_Images.Length;
								// One flag is shared by all six groups. Each file sets it back to
								// true before its import is tried.
								bool boolDelete = true;
								bool isCloudStorage = CloudStorage.IsCloudStorage;

								// Intraoral files come first. With 4 mount items and 6 IOC_Image
								// files, files 1 to 4 fill items 0 to 3, and files 5 and 6 stay in
								// the folder.
								for (int l = 0; l < IOC_ImagesCount && SequenceCount < ListMountItems.Count; l++)
								{
									long IntDefNum2 = 0L;
									// The category list is fetched again for each file, so a
									// category inserted for an earlier file can be found here.
									List<Def> CategoryList2 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
									for (int a = 0; a < CategoryList2.Count; a++)
									{
										StringBuilder returnstringCategory = new StringBuilder(256);
										// Category is read again for each category compared. A
										// non-empty value is matched by name ignoring case, and
										// the last match wins. An empty value falls back to a
										// category named photos. A missing key returns Default, so
										// the lookup then searches for a category named default.
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											if (CategoryList2[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
											{
												IntDefNum2 = CategoryList2[a].DefNum;
											}
										}
										else if (CategoryList2[a].ItemName.ToLower() == "photos")
										{
											IntDefNum2 = CategoryList2[a].DefNum;
										}
									}
									// Nothing matched, so a category is created and its new DefNum
									// is used for this file.
									if (IntDefNum2 == 0L)
									{
										Def def2 = new Def();
										StringBuilder returnstringCategory = new StringBuilder(256);
										// The name follows the same rule as the lookup: the INI
										// value if it is non-empty, otherwise Photos. With the key
										// missing, the new category is named Default.
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											def2.ItemName = returnstringCategory.ToString();
										}
										else
										{
											def2.ItemName = "Photos";
										}
										def2.Category = DefCat.ImageCats;
										def2.ItemValue = "XE";
										// The order is the number of categories listed, so with 5
										// image categories the new one gets ItemOrder 5.
										def2.ItemOrder = CategoryList2.Count;
										IntDefNum2 = Defs.Insert(def2);
										// Refreshing the Defs cache lets the next file's
										// GetDefsForCategory find this category instead of
										// inserting another one with the same name.
										Cache.Refresh(InvalidType.Defs);
									}
									boolDelete = true;
									try
									{
										// With CustomDescriptions on, a CustomDescription dialog
										// is shown for the file and the text is read back from the
										// INI afterwards. With it off, a fixed description naming
										// the source is used and ToothNumbers is not set.
										if (Settings.Default.CustomDescriptions)
										{
											// The dialog receives the file's full path.
											CustomDescription customDescription = new CustomDescription(IOC_Images[l]);
											customDescription.ShowDialog();
											StringBuilder returnstringDescription = new StringBuilder(256);
											// ImageDescription is read only after the modal dialog
											// returns, so it holds whatever the INI contains at
											// that moment. If the key is absent, the description
											// becomes Default.
											GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
											// Trim treats these as a set of single characters, not
											// as the prefix Tooth:, and removes any of them from
											// both ends. The repeated o adds nothing.
											char[] trimChars = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
											// Example: a description of Tooth: 14, 15 gives
											// ToothNumbers 14, 15, while Description below keeps
											// the full text.
											string Teeth = returnstringDescription.ToString().Trim(trimChars);
											// The import itself gets only the file, category and
											// patient. The mount item, description and tooth
											// numbers are set on the returned Document and saved
											// by Documents.Update.
											Document doc = ImageStore.Import(IOC_Images[l], IntDefNum2, PatCur);
											// The mount item is the one at the count of photos
											// already placed: the third photo goes to the third item.
											doc.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											doc.Description = returnstringDescription.ToString();
											doc.ToothNumbers = Teeth;
											Documents.Update(doc);
										}
										else
										{
											Document doc = ImageStore.Import(IOC_Images[l], IntDefNum2, PatCur);
											doc.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											// With descriptions off, this group is labelled
											// Intraoral Camera.
											doc.Description = "Intraoral Camera";
											Documents.Update(doc);
										}
									}
									catch (Exception arg)
									{
										// Any exception from the dialog, the import or the update
										// lands here. The message includes the exception text and
										// the full path, one box per failed file.
										MessageBox.Show("Unable to copy file, May be in use: " + arg.Message + ": " + IOC_Images[l]);
										boolDelete = false;
									}
									// The source file is deleted only after its document has been
									// imported and updated without an exception, so the file is
									// kept whenever filing may not have finished.
									if (boolDelete)
									{
										File.Delete(IOC_Images[l]);
										// The position advances only after a successful import and
										// delete. A failed file therefore takes no mount position,
										// and the next photo uses that slot.
										SequenceCount += 1L;
									}
								}
								isCloudStorage = CloudStorage.IsCloudStorage;
								// Imported photos continue from where the intraoral group stopped.
								// With 4 items, 3 intraoral files and 2 ImportedImage files, the
								// second imported file finds SequenceCount at 4 and is not filed.
								for (int m = 0; m < ImportedImagesCount && SequenceCount < ListMountItems.Count; m++)
								{
									long IntDefNum3 = 0L;
									// The per-file category lookup is the same as in the intraoral
									// group.
									List<Def> CategoryList3 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
									for (int b = 0; b < CategoryList3.Count; b++)
									{
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											if (CategoryList3[b].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
											{
												IntDefNum3 = CategoryList3[b].DefNum;
											}
										}
										else if (CategoryList3[b].ItemName.ToLower() == "photos")
										{
											IntDefNum3 = CategoryList3[b].DefNum;
										}
									}
									if (IntDefNum3 == 0L)
									{
										Def def3 = new Def();
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											def3.ItemName = returnstringCategory.ToString();
										}
										else
										{
											def3.ItemName = "Photos";
										}
										def3.Category = DefCat.ImageCats;
										def3.ItemValue = "XE";
										def3.ItemOrder = CategoryList3.Count;
										IntDefNum3 = Defs.Insert(def3);
										Cache.Refresh(InvalidType.Defs);
									}
									boolDelete = true;
									try
									{
										// The description choices match the intraoral group. The
										// fixed text for this group is Imported Photo.
										if (Settings.Default.CustomDescriptions)
										{
											CustomDescription customDescription2 = new CustomDescription(ImportedImages[m]);
											// This is a separate modal dialog for each imported
											// photo, so the user answers them one after another.
											customDescription2.ShowDialog();
											StringBuilder returnstringDescription2 = new StringBuilder(256);
											GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription2, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
											char[] trimChars2 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
											string Teeth2 = returnstringDescription2.ToString().Trim(trimChars2);
											Document doc2 = ImageStore.Import(ImportedImages[m], IntDefNum3, PatCur);
											// This uses the same shared position, so imported photos
											// follow on after the intraoral ones in the mount.
											doc2.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											doc2.Description = returnstringDescription2.ToString();
											doc2.ToothNumbers = Teeth2;
											Documents.Update(doc2);
										}
										else
										{
											Document doc2 = ImageStore.Import(ImportedImages[m], IntDefNum3, PatCur);
											doc2.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											// With descriptions off, this group is labelled
											// Imported Photo.
											doc2.Description = "Imported Photo";
											Documents.Update(doc2);
										}
									}
									catch (Exception arg2)
									{
										MessageBox.Show("Unable to copy file, May be in use: " + arg2.Message + ": " + ImportedImages[m]);
										boolDelete = false;
									}
									if (boolDelete)
									{
										// The file is deleted and the position advanced together,
										// so each filed document gets a distinct item and the next
										// file of any group takes the following one.
										File.Delete(ImportedImages[m]);
										SequenceCount += 1L;
									}
								}
								isCloudStorage = CloudStorage.IsCloudStorage;
								// Third group: IMG_ files, filed after the imported photos while
								// positions remain.
								for (int n = 0; n < IMG_ImagesCount && SequenceCount < ListMountItems.Count; n++)
								{
									long IntDefNum4 = 0L;
									List<Def> CategoryList4 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
									// The lookup is repeated for each file, so the Category value
									// in the INI is read fresh every time.
									for (int a = 0; a < CategoryList4.Count; a++)
									{
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											if (CategoryList4[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
											{
												IntDefNum4 = CategoryList4[a].DefNum;
											}
										}
										else if (CategoryList4[a].ItemName.ToLower() == "photos")
										{
											IntDefNum4 = CategoryList4[a].DefNum;
										}
									}
									if (IntDefNum4 == 0L)
									{
										Def def4 = new Def();
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											def4.ItemName = returnstringCategory.ToString();
										}
										else
										{
											def4.ItemName = "Photos";
										}
										def4.Category = DefCat.ImageCats;
										def4.ItemValue = "XE";
										def4.ItemOrder = CategoryList4.Count;
										IntDefNum4 = Defs.Insert(def4);
										Cache.Refresh(InvalidType.Defs);
									}
									boolDelete = true;
									try
									{
										// With descriptions off, this group is labelled Canon
										// Digital Camera.
										if (Settings.Default.CustomDescriptions)
										{
											CustomDescription customDescription3 = new CustomDescription(IMG_Images[n]);
											customDescription3.ShowDialog();
											StringBuilder returnstringDescription3 = new StringBuilder(256);
											GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription3, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
											char[] trimChars3 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
											string Teeth3 = returnstringDescription3.ToString().Trim(trimChars3);
											Document doc3 = ImageStore.Import(IMG_Images[n], IntDefNum4, PatCur);
											// SequenceCount is cast to int for the index. The loop
											// condition keeps it below ListMountItems.Count, and
											// it does not change before this use, so it always
											// names an existing item.
											doc3.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											doc3.Description = returnstringDescription3.ToString();
											doc3.ToothNumbers = Teeth3;
											Documents.Update(doc3);
										}
										else
										{
											Document doc3 = ImageStore.Import(IMG_Images[n], IntDefNum4, PatCur);
											doc3.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											doc3.Description = "Canon Digital Camera";
											Documents.Update(doc3);
										}
									}
									catch (Exception arg3)
									{
										MessageBox.Show("Unable to copy file, May be in use: " + arg3.Message + ": " + IMG_Images[n]);
										boolDelete = false;
									}
									if (boolDelete)
									{
										File.Delete(IMG_Images[n]);
										SequenceCount += 1L;
									}
								}
								isCloudStorage = CloudStorage.IsCloudStorage;
								// Fourth group: iPhoneSnap files, labelled iPhone Camera when
								// custom descriptions are off.
								for (int num = 0; num < IPHOTO_ImagesCount && SequenceCount < ListMountItems.Count; num++)
								{
									long IntDefNum5 = 0L;
									List<Def> CategoryList5 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
									for (int a = 0; a < CategoryList5.Count; a++)
									{
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											if (CategoryList5[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
											{
												IntDefNum5 = CategoryList5[a].DefNum;
											}
										}
										else if (CategoryList5[a].ItemName.ToLower() == "photos")
										{
											IntDefNum5 = CategoryList5[a].DefNum;
										}
									}
									if (IntDefNum5 == 0L)
									{
										Def def5 = new Def();
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											def5.ItemName = returnstringCategory.ToString();
										}
										else
										{
											def5.ItemName = "Photos";
										}
										def5.Category = DefCat.ImageCats;
										def5.ItemValue = "XE";
										def5.ItemOrder = CategoryList5.Count;
										IntDefNum5 = Defs.Insert(def5);
										Cache.Refresh(InvalidType.Defs);
									}
									boolDelete = true;
									try
									{
										if (Settings.Default.CustomDescriptions)
										{
											// The dialog is given the iPhoneSnap file's path, just
											// as in the other groups.
											CustomDescription customDescription4 = new CustomDescription(IPHOTO_Images[num]);
											customDescription4.ShowDialog();
											StringBuilder returnstringDescription4 = new StringBuilder(256);
											GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription4, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
											char[] trimChars4 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
											string Teeth4 = returnstringDescription4.ToString().Trim(trimChars4);
											Document doc4 = ImageStore.Import(IPHOTO_Images[num], IntDefNum5, PatCur);
											doc4.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											doc4.Description = returnstringDescription4.ToString();
											doc4.ToothNumbers = Teeth4;
											Documents.Update(doc4);
										}
										else
										{
											Document doc4 = ImageStore.Import(IPHOTO_Images[num], IntDefNum5, PatCur);
											doc4.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											// iPhone Camera marks documents from the iPhoneSnap
											// group.
											doc4.Description = "iPhone Camera";
											Documents.Update(doc4);
										}
									}
									catch (Exception arg4)
									{
										MessageBox.Show("Unable to copy file, May be in use: " + arg4.Message + ": " + IPHOTO_Images[num]);
										boolDelete = false;
									}
									if (boolDelete)
									{
										File.Delete(IPHOTO_Images[num]);
										SequenceCount += 1L;
									}
								}
								isCloudStorage = CloudStorage.IsCloudStorage;
								// Fifth group: Snowy files. When custom descriptions are off, they
								// get the same fixed text, Digital Camera, as the Airnef group, so
								// the two sources share one description.
								for (int num2 = 0; num2 < SNOWY_ImagesCount && SequenceCount < ListMountItems.Count; num2++)
								{
									long IntDefNum6 = 0L;
									List<Def> CategoryList6 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
									for (int a = 0; a < CategoryList6.Count; a++)
									{
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											if (CategoryList6[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
											{
												IntDefNum6 = CategoryList6[a].DefNum;
											}
										}
										else if (CategoryList6[a].ItemName.ToLower() == "photos")
										{
											IntDefNum6 = CategoryList6[a].DefNum;
										}
									}
									if (IntDefNum6 == 0L)
									{
										Def def6 = new Def();
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											def6.ItemName = returnstringCategory.ToString();
										}
										else
										{
											def6.ItemName = "Photos";
										}
										def6.Category = DefCat.ImageCats;
										def6.ItemValue = "XE";
										def6.ItemOrder = CategoryList6.Count;
										IntDefNum6 = Defs.Insert(def6);
										Cache.Refresh(InvalidType.Defs);
									}
									boolDelete = true;
									try
									{
										if (Settings.Default.CustomDescriptions)
										{
											CustomDescription customDescription5 = new CustomDescription(SNOWY_Images[num2]);
											customDescription5.ShowDialog();
											StringBuilder returnstringDescription5 = new StringBuilder(256);
											GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription5, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
											char[] trimChars5 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
											string Teeth5 = returnstringDescription5.ToString().Trim(trimChars5);
											Document doc5 = ImageStore.Import(SNOWY_Images[num2], IntDefNum6, PatCur);
											doc5.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											doc5.Description = returnstringDescription5.ToString();
											doc5.ToothNumbers = Teeth5;
											Documents.Update(doc5);
										}
										else
										{
											Document doc5 = ImageStore.Import(SNOWY_Images[num2], IntDefNum6, PatCur);
											doc5.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											// With descriptions off, this is the shared Digital
											// Camera label.
											doc5.Description = "Digital Camera";
											Documents.Update(doc5);
										}
									}
									catch (Exception arg5)
									{
										MessageBox.Show("Unable to copy file, May be in use: " + arg5.Message + ": " + SNOWY_Images[num2]);
										boolDelete = false;
									}
									if (boolDelete)
									{
										File.Delete(SNOWY_Images[num2]);
										SequenceCount += 1L;
									}
								}
								isCloudStorage = CloudStorage.IsCloudStorage;
								// Last group: Airnef files take whatever positions remain. When
								// this loop ends, the outer loop moves to the next mount item and
								// rescans all six patterns.
								for (int num3 = 0; num3 < AIRNEF_ImagesCount && SequenceCount < ListMountItems.Count; num3++)
								{
									long IntDefNum7 = 0L;
									List<Def> CategoryList7 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
									for (int a = 0; a < CategoryList7.Count; a++)
									{
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											if (CategoryList7[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
											{
												IntDefNum7 = CategoryList7[a].DefNum;
											}
										}
										else if (CategoryList7[a].ItemName.ToLower() == "photos")
										{
											IntDefNum7 = CategoryList7[a].DefNum;
										}
									}
									if (IntDefNum7 == 0L)
									{
										Def def7 = new Def();
										StringBuilder returnstringCategory = new StringBuilder(256);
										GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
										if (returnstringCategory.ToString() != "")
										{
											def7.ItemName = returnstringCategory.ToString();
										}
										else
										{
											def7.ItemName = "Photos";
										}
										def7.Category = DefCat.ImageCats;
										def7.ItemValue = "XE";
										def7.ItemOrder = CategoryList7.Count;
										IntDefNum7 = Defs.Insert(def7);
										Cache.Refresh(InvalidType.Defs);
									}
									boolDelete = true;
									try
									{
										if (Settings.Default.CustomDescriptions)
										{
											CustomDescription customDescription6 = new CustomDescription(AIRNEF_Images[num3]);
											customDescription6.ShowDialog();
											StringBuilder returnstringDescription6 = new StringBuilder(256);
											GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription6, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
											char[] trimChars6 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
											string Teeth6 = returnstringDescription6.ToString().Trim(trimChars6);
											Document doc6 = ImageStore.Import(AIRNEF_Images[num3], IntDefNum7, PatCur);
											doc6.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											doc6.Description = returnstringDescription6.ToString();
											doc6.ToothNumbers = Teeth6;
											Documents.Update(doc6);
										}
										else
										{
											Document doc6 = ImageStore.Import(AIRNEF_Images[num3], IntDefNum7, PatCur);
											doc6.MountItemNum = ListMountItems[(int)SequenceCount].MountItemNum;
											// With descriptions off, this group gets the same
											// Digital Camera label as the Snowy group.
											doc6.Description = "Digital Camera";
											Documents.Update(doc6);
										}
									}
									catch (Exception arg6)
									{
										MessageBox.Show("Unable to copy file, May be in use: " + arg6.Message + ": " + AIRNEF_Images[num3]);
										boolDelete = false;
									}
									if (boolDelete)
									{
										File.Delete(AIRNEF_Images[num3]);
										// This is the last place SequenceCount grows. If it now
										// equals the item count, the later outer passes only
										// rescan the folder and file nothing.
										SequenceCount += 1L;
									}
								}
							}
						}
					}
				}
			}
			// Disabled mode runs the same six groups in the same order. Nothing is attached to a
			// mount and there is no position limit, so every matching file is imported unless it
			// throws.
			if (returnstringMount.ToString() == "Disabled")
			{
				// The folder is scanned only once here. Files that fail stay in the folder and are
				// retried only by a later call.
				string[] IOC_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");
				int IOC_ImagesCount = IOC_Images.Length;
				string[] ImportedImages = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");
				int ImportedImagesCount = ImportedImages.Length;
				string[] IMG_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");
				int IMG_ImagesCount = IMG_Images.Length;
				string[] IPHOTO_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
				int IPHOTO_ImagesCount = IPHOTO_Images.Length;
				string[] SNOWY_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");
				int SNOWY_ImagesCount = SNOWY_Images.Length;
				string[] AIRNEF_Images = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");
				int AIRNEF_ImagesCount = AIRNEF_Images.Length;
				// This is the same shared flag as in mount mode, reset for each file.
				bool boolDelete = true;
				bool isCloudStorage = CloudStorage.IsCloudStorage;

				// Each intraoral file gets its own category lookup, import, update and delete, as
				// in mount mode but without setting MountItemNum.
				for (int l = 0; l < IOC_ImagesCount; l++)
				{
					long IntDefNum2 = 0L;
					List<Def> CategoryList2 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
					for (int a = 0; a < CategoryList2.Count; a++)
					{
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							if (CategoryList2[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
							{
								IntDefNum2 = CategoryList2[a].DefNum;
							}
						}
						else if (CategoryList2[a].ItemName.ToLower() == "photos")
						{
							IntDefNum2 = CategoryList2[a].DefNum;
						}
					}
					// When no category matched, this creates one named from the INI, or Photos,
					// and refreshes the cache so later files in this mode can reuse it.
					if (IntDefNum2 == 0L)
					{
						Def def2 = new Def();
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							def2.ItemName = returnstringCategory.ToString();
						}
						else
						{
							def2.ItemName = "Photos";
						}
						def2.Category = DefCat.ImageCats;
						def2.ItemValue = "XE";
						def2.ItemOrder = CategoryList2.Count;
						IntDefNum2 = Defs.Insert(def2);
						Cache.Refresh(InvalidType.Defs);
					}
					boolDelete = true;
					try
					{
						if (Settings.Default.CustomDescriptions)
						{
							// The dialog opens once per file, so with custom descriptions on and
							// 10 files in the folder the user sees 10 dialogs in a row.
							CustomDescription customDescription = new CustomDescription(IOC_Images[l]);
							customDescription.ShowDialog();
							StringBuilder returnstringDescription = new StringBuilder(256);
							GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
							char[] trimChars = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
							string Teeth = returnstringDescription.ToString().Trim(trimChars);
							Document doc = ImageStore.Import(IOC_Images[l], IntDefNum2, PatCur);
							// Description keeps the full text, prefix included. Only ToothNumbers
							// gets the trimmed form.
							doc.Description = returnstringDescription.ToString();
							doc.ToothNumbers = Teeth;
							Documents.Update(doc);
						}
						else
						{
							Document doc = ImageStore.Import(IOC_Images[l], IntDefNum2, PatCur);
							doc.Description = "Intraoral Camera";
							Documents.Update(doc);
						}
					}
					catch (Exception arg)
					{
						// A failed file stays in the folder. Because this mode scans only once,
						// the file is tried again only by the next call.
						MessageBox.Show("Unable to copy file, May be in use: " + arg.Message + ": " + IOC_Images[l]);
						boolDelete = false;
					}
					if (boolDelete)
					{
						File.Delete(IOC_Images[l]);
					}
				}
				isCloudStorage = CloudStorage.IsCloudStorage;
				// Imported photos come next. With no positions involved, the group order only
				// decides when each dialog or error box appears.
				for (int m = 0; m < ImportedImagesCount; m++)
				{
					long IntDefNum3 = 0L;
					List<Def> CategoryList3 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
					for (int b = 0; b < CategoryList3.Count; b++)
					{
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							if (CategoryList3[b].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
							{
								IntDefNum3 = CategoryList3[b].DefNum;
							}
						}
						else if (CategoryList3[b].ItemName.ToLower() == "photos")
						{
							IntDefNum3 = CategoryList3[b].DefNum;
						}
					}
					if (IntDefNum3 == 0L)
					{
						Def def3 = new Def();
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							def3.ItemName = returnstringCategory.ToString();
						}
						else
						{
							def3.ItemName = "Photos";
						}
						def3.Category = DefCat.ImageCats;
						def3.ItemValue = "XE";
						def3.ItemOrder = CategoryList3.Count;
						IntDefNum3 = Defs.Insert(def3);
						Cache.Refresh(InvalidType.Defs);
					}
					boolDelete = true;
					try
					{
						if (Settings.Default.CustomDescriptions)
						{
							CustomDescription customDescription2 = new CustomDescription(ImportedImages[m]);
							customDescription2.ShowDialog();
							StringBuilder returnstringDescription2 = new StringBuilder(256);
							GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription2, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
							char[] trimChars2 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
							string Teeth2 = returnstringDescription2.ToString().Trim(trimChars2);
							Document doc2 = ImageStore.Import(ImportedImages[m], IntDefNum3, PatCur);
							doc2.Description = returnstringDescription2.ToString();
							doc2.ToothNumbers = Teeth2;
							Documents.Update(doc2);
						}
						else
						{
							// With descriptions off, this group is labelled Imported Photo, as in
							// mount mode.
							Document doc2 = ImageStore.Import(ImportedImages[m], IntDefNum3, PatCur);
							doc2.Description = "Imported Photo";
							Documents.Update(doc2);
						}
					}
					catch (Exception arg2)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + arg2.Message + ": " + ImportedImages[m]);
						boolDelete = false;
					}
					if (boolDelete)
					{
						// Removing the file after a good import keeps the next call from importing
						// it a second time.
						File.Delete(ImportedImages[m]);
					}
				}
				isCloudStorage = CloudStorage.IsCloudStorage;
				// IMG_ files come third, labelled Canon Digital Camera when custom descriptions
				// are off.
				for (int n = 0; n < IMG_ImagesCount; n++)
				{
					long IntDefNum4 = 0L;
					List<Def> CategoryList4 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
					for (int a = 0; a < CategoryList4.Count; a++)
					{
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							if (CategoryList4[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
							{
								IntDefNum4 = CategoryList4[a].DefNum;
							}
						}
						else if (CategoryList4[a].ItemName.ToLower() == "photos")
						{
							IntDefNum4 = CategoryList4[a].DefNum;
						}
					}
					if (IntDefNum4 == 0L)
					{
						Def def4 = new Def();
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							def4.ItemName = returnstringCategory.ToString();
						}
						else
						{
							def4.ItemName = "Photos";
						}
						def4.Category = DefCat.ImageCats;
						def4.ItemValue = "XE";
						def4.ItemOrder = CategoryList4.Count;
						// Defs.Insert returns the new DefNum, which is used for this file directly
						// without a second lookup.
						IntDefNum4 = Defs.Insert(def4);
						Cache.Refresh(InvalidType.Defs);
					}
					boolDelete = true;
					try
					{
						if (Settings.Default.CustomDescriptions)
						{
							CustomDescription customDescription3 = new CustomDescription(IMG_Images[n]);
							customDescription3.ShowDialog();
							StringBuilder returnstringDescription3 = new StringBuilder(256);
							GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription3, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
							char[] trimChars3 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
							string Teeth3 = returnstringDescription3.ToString().Trim(trimChars3);
							Document doc3 = ImageStore.Import(IMG_Images[n], IntDefNum4, PatCur);
							doc3.Description = returnstringDescription3.ToString();
							doc3.ToothNumbers = Teeth3;
							Documents.Update(doc3);
						}
						else
						{
							Document doc3 = ImageStore.Import(IMG_Images[n], IntDefNum4, PatCur);
							doc3.Description = "Canon Digital Camera";
							Documents.Update(doc3);
						}
					}
					catch (Exception arg3)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + arg3.Message + ": " + IMG_Images[n]);
						boolDelete = false;
					}
					if (boolDelete)
					{
						File.Delete(IMG_Images[n]);
					}
				}
				isCloudStorage = CloudStorage.IsCloudStorage;
				// iPhoneSnap files come fourth.
				for (int num = 0; num < IPHOTO_ImagesCount; num++)
				{
					long IntDefNum5 = 0L;
					List<Def> CategoryList5 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
					for (int a = 0; a < CategoryList5.Count; a++)
					{
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							if (CategoryList5[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
							{
								IntDefNum5 = CategoryList5[a].DefNum;
							}
						}
						else if (CategoryList5[a].ItemName.ToLower() == "photos")
						{
							IntDefNum5 = CategoryList5[a].DefNum;
						}
					}
					if (IntDefNum5 == 0L)
					{
						Def def5 = new Def();
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							def5.ItemName = returnstringCategory.ToString();
						}
						else
						{
							def5.ItemName = "Photos";
						}
						def5.Category = DefCat.ImageCats;
						def5.ItemValue = "XE";
						def5.ItemOrder = CategoryList5.Count;
						IntDefNum5 = Defs.Insert(def5);
						Cache.Refresh(InvalidType.Defs);
					}
					boolDelete = true;
					try
					{
						if (Settings.Default.CustomDescriptions)
						{
							CustomDescription customDescription4 = new CustomDescription(IPHOTO_Images[num]);
							customDescription4.ShowDialog();
							StringBuilder returnstringDescription4 = new StringBuilder(256);
							GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription4, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
							char[] trimChars4 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
							string Teeth4 = returnstringDescription4.ToString().Trim(trimChars4);
							Document doc4 = ImageStore.Import(IPHOTO_Images[num], IntDefNum5, PatCur);
							doc4.Description = returnstringDescription4.ToString();
							doc4.ToothNumbers = Teeth4;
							Documents.Update(doc4);
						}
						else
						{
							Document doc4 = ImageStore.Import(IPHOTO_Images[num], IntDefNum5, PatCur);
							// With descriptions off, this group is labelled iPhone Camera.
							doc4.Description = "iPhone Camera";
							Documents.Update(doc4);
						}
					}
					catch (Exception arg4)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + arg4.Message + ": " + IPHOTO_Images[num]);
						boolDelete = false;
					}
					if (boolDelete)
					{
						File.Delete(IPHOTO_Images[num]);
					}
				}
				isCloudStorage = CloudStorage.IsCloudStorage;
				// Snowy files come fifth and share the Digital Camera label with the Airnef group.
				for (int num2 = 0; num2 < SNOWY_ImagesCount; num2++)
				{
					long IntDefNum6 = 0L;
					List<Def> CategoryList6 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
					for (int a = 0; a < CategoryList6.Count; a++)
					{
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							if (CategoryList6[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
							{
								IntDefNum6 = CategoryList6[a].DefNum;
							}
						}
						else if (CategoryList6[a].ItemName.ToLower() == "photos")
						{
							IntDefNum6 = CategoryList6[a].DefNum;
						}
					}
					if (IntDefNum6 == 0L)
					{
						Def def6 = new Def();
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							def6.ItemName = returnstringCategory.ToString();
						}
						else
						{
							def6.ItemName = "Photos";
						}
						def6.Category = DefCat.ImageCats;
						def6.ItemValue = "XE";
						def6.ItemOrder = CategoryList6.Count;
						IntDefNum6 = Defs.Insert(def6);
						Cache.Refresh(InvalidType.Defs);
					}
					boolDelete = true;
					try
					{
						if (Settings.Default.CustomDescriptions)
						{
							CustomDescription customDescription5 = new CustomDescription(SNOWY_Images[num2]);
							customDescription5.ShowDialog();
							StringBuilder returnstringDescription5 = new StringBuilder(256);
							GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription5, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
							char[] trimChars5 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
							string Teeth5 = returnstringDescription5.ToString().Trim(trimChars5);
							Document doc5 = ImageStore.Import(SNOWY_Images[num2], IntDefNum6, PatCur);
							doc5.Description = returnstringDescription5.ToString();
							doc5.ToothNumbers = Teeth5;
							Documents.Update(doc5);
						}
						else
						{
							Document doc5 = ImageStore.Import(SNOWY_Images[num2], IntDefNum6, PatCur);
							doc5.Description = "Digital Camera";
							Documents.Update(doc5);
						}
					}
					catch (Exception arg5)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + arg5.Message + ": " + SNOWY_Images[num2]);
						boolDelete = false;
					}
					if (boolDelete)
					{
						File.Delete(SNOWY_Images[num2]);
					}
				}
				isCloudStorage = CloudStorage.IsCloudStorage;
				// Airnef files come last. After this loop the method returns, and any files that
				// failed are still in the folder.
				for (int num3 = 0; num3 < AIRNEF_ImagesCount; num3++)
				{
					long IntDefNum7 = 0L;
					List<Def> CategoryList7 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
					for (int a = 0; a < CategoryList7.Count; a++)
					{
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							if (CategoryList7[a].ItemName.ToLower() == returnstringCategory.ToString().ToLower())
							{
								IntDefNum7 = CategoryList7[a].DefNum;
							}
						}
						else if (CategoryList7[a].ItemName.ToLower() == "photos")
						{
							IntDefNum7 = CategoryList7[a].DefNum;
						}
					}
					if (IntDefNum7 == 0L)
					{
						Def def7 = new Def();
						StringBuilder returnstringCategory = new StringBuilder(256);
						GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnstringCategory, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
						if (returnstringCategory.ToString() != "")
						{
							def7.ItemName = returnstringCategory.ToString();
						}
						else
						{
							def7.ItemName = "Photos";
						}
						def7.Category = DefCat.ImageCats;
						def7.ItemValue = "XE";
						def7.ItemOrder = CategoryList7.Count;
						IntDefNum7 = Defs.Insert(def7);
						Cache.Refresh(InvalidType.Defs);
					}
					boolDelete = true;
					try
					{
						if (Settings.Default.CustomDescriptions)
						{
							CustomDescription customDescription6 = new CustomDescription(AIRNEF_Images[num3]);
							customDescription6.ShowDialog();
							StringBuilder returnstringDescription6 = new StringBuilder(256);
							GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnstringDescription6, 256, FormImageFloatP.ProgramFilesx86() + @"\IOC Snapshot\Settings.ini");
							char[] trimChars6 = new char[]{'T', 'o', 'o', 't', 'h', ':', ' '};
							string Teeth6 = returnstringDescription6.ToString().Trim(trimChars6);
							Document doc6 = ImageStore.Import(AIRNEF_Images[num3], IntDefNum7, PatCur);
							doc6.Description = returnstringDescription6.ToString();
							doc6.ToothNumbers = Teeth6;
							Documents.Update(doc6);
						}
						else
						{
							Document doc6 = ImageStore.Import(AIRNEF_Images[num3], IntDefNum7, PatCur);
							doc6.Description = "Digital Camera";
							Documents.Update(doc6);
						}
					}
					catch (Exception arg6)
					{
						MessageBox.Show("Unable to copy file, May be in use: " + arg6.Message + ": " + AIRNEF_Images[num3]);
						boolDelete = false;
					}
					if (boolDelete)
					{
						// As in every group, the file is deleted only after its document was
						// imported and updated.
						File.Delete(AIRNEF_Images[num3]);
					}
				}
			}
		}

	}
}
