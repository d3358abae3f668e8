/*
 * Shows the capture window for one patient, then files the JPEG photos it left in the per-user
 * app-data folder into that patient's image store. Each photo goes through the same steps: find or
 * create the image category named by the INI Category key, optionally ask for a description,
 * import it, write its fields with Documents.Update, then delete the local file. The INI Mount key
 * picks the path through the code. "Enabled" creates a mount from each mount definition whose
 * description matches MountName and assigns photos to its items in turn. "Disabled" imports every
 * photo with no mount. One running counter per mount, mountCount, is shared by all six file-group
 * loops, so slots fill in group order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OpenDentBusiness;
using System.IO;
using OpenDental;
using Syncfusion.WinForms.Controls;

namespace MineMex
{
    public partial class FormImageFloatP : Syncfusion.WinForms.Controls.SfForm , DirectShowLib.ISampleGrabberCB , DirectShowLib.ISampleGrabber2CB
    {
        /// <summary>
        /// Entry point for the import button. It opens the capture window for this patient, then
        /// files whatever photos that window left behind in the local user app-data folder.
        /// </summary>
        public static void ToolBarImport_Click(ControlImages sender,Patient PatCur)
        {
            // ShowDialog blocks, so the folder is scanned only after the capture window has closed
            // and written its files.
            FormImageFloatP capture = new FormImageFloatP() { PatNum = PatCur.PatNum };
            // PatNum is set on the form before the window opens, so the capture session already
            // has the patient. The dialog result is never checked, so the import below runs
            // however the window was closed.
            capture.ShowDialog();
            // FormImageFloatP.Dispose() only closes the camera graph; the window is disposed as a form.
            ((Form)capture).Dispose();

            // Each INI lookup below uses a 256-character buffer. A longer value comes back cut to
            // fit that buffer.
            System.Text.StringBuilder Mount = new System.Text.StringBuilder(256);
            // If the key is missing, the value reads as "Default". That matches neither "Enabled"
            // nor "Disabled", so nothing is imported at all.
            GetPrivateProfileString("OPENDENTAL", "Mount", "Default", Mount, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
            // Mount mode places every imported photo into a mount built from the mount definition
            // named in the INI file.
            if (Mount.ToString() == "Enabled")
            {
                // Stays 0 when no image category named "photos" exists. That 0 is then passed as
                // the category of the new mount.
                long selectedDef = 0;
                // Fetched once here, only to choose the category passed to the new mount. The
                // per-file lookups further down fetch the list again on their own.
                List<Def> listDefs = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                // No early exit, so the whole list is always walked even after a match.
                for (int i = 0; i < listDefs.Count; i++)
                {
                    // The comparison ignores case. If several categories match, the last one in
                    // the list wins.
                    if (listDefs[i].ItemName.ToLower() == "photos")
                    {
                        // Overwritten by each later match, so the final value comes from the last
                        // matching entry.
                        selectedDef = listDefs[i].DefNum;
                    }
                }

                // Each definition in this list is compared against the configured mount name.
                List<MountDef> listMountDef = MountDefs.GetDeepCopy(false);
                // There is no break after a match. Every definition whose description equals
                // MountName creates its own mount and draws photos from the same folder, so a
                // second match finds only the files the first one left.
                for (int i = 0; i < listMountDef.Count; i++)
                {

                    // The mount name is read again for every mount definition, so a change to the
                    // INI file while this loop runs is picked up by later iterations.
                    System.Text.StringBuilder MountDef = new System.Text.StringBuilder(256);
                    // MountName holds the description of the mount definition to use. When the key
                    // is absent the name reads as "Default", so a definition described that way
                    // would be chosen.
                    GetPrivateProfileString("OPENDENTAL", "MountName", "Default", MountDef, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                    // The "Default" fallback is not empty, so this check only skips when the key
                    // exists with an empty value.
                    if (MountDef.ToString() != "")
                    {
                        // The mount definition is matched by description, ignoring case. Each
                        // matching definition creates its own new mount for the patient.
                        if (listMountDef[i].Description.ToLower() == MountDef.ToString().ToLower())
                        {
                            // CreateMountFromDef gets the patient and the category picked above.
                            // Its mount items are the slots the photos are filed into, and
                            // mountCount, declared just below, starts at 0 for each new mount.
                            var mnt = Mounts.CreateMountFromDef(listMountDef[i], PatCur.PatNum, selectedDef);
                            // Counts the files imported and deleted so far: the next photo goes
                            // to the mount item at that position, and photos beyond the last item
                            // are not filed and stay.
                            long mountCount = 0;

                            // The item order here sets which photo lands in which slot. Because
                            // the outer j loop rescans the folder, a file that failed on an
                            // earlier pass is tried again on a later one while mountCount is still
                            // below the item count.
                            List<MountItem> listMountItems = mnt.ListMountItems;
                            // The folder is rescanned for every mount item. Files deleted during
                            // an earlier item's pass are no longer found, so later items usually
                            // see fewer files or none.
                            for (int j = 0; j < listMountItems.Count; j++)
                            {



                                // There are six file-name patterns, one per capture source. Each
                                // pattern has its own loop and its own default description below.
                                string[] fileNames = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");
                                // The second group. Its loop runs only after the whole first group
                                // has been handled, and it takes slots from wherever mountCount
                                // stopped.
                                string[] fileNames1 = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");
                                // This pattern is upper case. Windows file matching ignores case,
                                // so lower-case ".jpg" files also match.
                                string[] fileNames2 = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");
                                // The fourth group, scanned in the same pass as the others.
                                string[] fileNames3 = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
                                // The fifth group.
                                string[] fileNames4 = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");
                                // The last group. All six arrays are filled before any import
                                // starts, so a file written after this point waits for the next
                                // scan.
                                string[] fileNames5 = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");
                                // Set true before each file and false after a failed import, so
                                // only the file that failed stays undeleted.
                                bool saveNewFile = true;
                                // The value is read here and again before each loop, but nothing
                                // in this method uses it.
                                bool isCloud = CloudStorage.IsCloudStorage;
                                // Stops at the end of the group or when every slot is used.
                                // Example: 3 items, 2 files here and 2 in the next group. The two
                                // files here take items 0 and 1, and the first file of the next
                                // group takes item 2. The second file of the next group stays in
                                // the folder. Directory.GetFiles returns names in no guaranteed
                                // order, so the slot a given photo takes depends on the file
                                // system's listing.
                                for (int i1 = 0; i1 < fileNames.Length && mountCount < listMountItems.Count; i1++)
                                {
                                    // The image category is resolved again for every file, so a
                                    // category created for an earlier file is found by name for
                                    // the later ones.
                                    long defNum = 0;
                                    // Fetched inside the file loop so it includes a category
                                    // inserted while an earlier file was handled.
                                    List<Def> listDefs1 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                                    // The full list is scanned with no break. If several names
                                    // match, the last one wins.
                                    for (int d = 0; d < listDefs1.Count; d++)
                                    {

                                        // The INI file is read once per category entry. With ten
                                        // categories, one photo reads the same key ten times.
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        // Category names the target image category. When the key
                                        // is absent the value is "Default", and that name is
                                        // matched the same way as any other.
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        // An empty Category value means the category named
                                        // "photos" is used, in any letter case.
                                        if (Category.ToString() != "")
                                        {
                                            // Both sides are lowered before comparing, so "XRays",
                                            // "xrays" and "XRAYS" in the INI file all select the
                                            // same category.
                                            if (listDefs1[d].ItemName.ToLower() == Category.ToString().ToLower())
                                            {
                                                // Replaced by any later match in the list.
                                                defNum = listDefs1[d].DefNum;
                                            }

                                        }
                                        else
                                        {
                                            // Reached only when the Category key exists but is
                                            // empty. The absent-key case yields "Default" and goes
                                            // through the branch above.
                                            if (listDefs1[d].ItemName.ToLower() == "photos")
                                            {
                                                // Same last-match rule as the configured-name
                                                // branch.
                                                defNum = listDefs1[d].DefNum;
                                            }
                                        }
                                    }
                                    // A 0 here means no category matched, so one is created rather
                                    // than importing the photo with no category.
                                    if (defNum == 0)
                                    {
                                        // Built only when no existing category matched. Its fields
                                        // are filled in below before the insert.
                                        Def defPhoto = new Def();
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        // The key is read again so the new category is named
                                        // exactly as the lookup searched for it.
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        // Empty means the fallback name. A missing key has already
                                        // become "Default" and is used as the name.
                                        if (Category.ToString() != "")
                                        {
                                            // The new category keeps the letter case written in
                                            // the INI file, so the next lookup finds it through
                                            // the case-insensitive match.
                                            defPhoto.ItemName = Category.ToString();
                                        }
                                        else
                                        {
                                            // Capitalized here while the lookup compares in lower
                                            // case. The case-insensitive match still finds this
                                            // category for the next file.
                                            defPhoto.ItemName = "Photos";
                                        }
                                        // Marks the new entry as an image category, so the next
                                        // GetDefsForCategory(DefCat.ImageCats, false) call returns
                                        // it.
                                        defPhoto.Category = DefCat.ImageCats;
                                        // ItemValue is a fixed string stored on the new category.
                                        // Its letters are not interpreted anywhere in this method.
                                        defPhoto.ItemValue = "XE";
                                        // Places the new category after the existing ones. For
                                        // example, with 5 existing categories the new one gets
                                        // order 5.
                                        defPhoto.ItemOrder = listDefs1.Count;
                                        // Insert returns the new key, and this photo is filed
                                        // under it directly.
                                        defNum = Defs.Insert(defPhoto);
                                        // Refreshes the cached definitions so that the lookup for
                                        // the next file sees the new category and does not create
                                        // another one.
                                        Cache.Refresh(InvalidType.Defs);
                                    }
                                    // Reset for every file, so a failure on an earlier file does
                                    // not stop this one from being deleted.
                                    saveNewFile = true;
                                    // The try covers the dialog, the import and the update, so an
                                    // exception from any of them is reported and the file is kept.
                                    try
                                    {


                                        // With CustomDescriptions on, a dialog asks about each
                                        // photo before it is imported. That dialog is expected to
                                        // write its answer to the INI ImageDescription key.
                                        if (Properties.Settings.Default.CustomDescriptions)
                                        {
                                            // The dialog gets the full path of the photo being
                                            // filed.
                                            CustomDescription Descript = new CustomDescription(fileNames[i1]);
                                            // The INI file is read only after the dialog has
                                            // closed, so the value reflects what was just entered.
                                            Descript.ShowDialog();

                                            // Read fresh for each photo. The dialog result is not
                                            // checked, so if the dialog writes nothing, the key
                                            // keeps whatever it held before, possibly the previous
                                            // photo's answer.
                                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                                            // If the dialog did not write the key, the description
                                            // becomes the literal "Default".
                                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                                            // Trim removes any run of these characters from both
                                            // ends, not the exact prefix. For example, "Tooth: 14"
                                            // becomes "14".
                                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                                            // Only trailing characters from the same set are also
                                            // removed. For example, "Tooth: 3 " becomes "3", while
                                            // "Tooth: 3o" becomes "3".
                                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                                            // Import copies the file into the patient's image
                                            // store under the chosen category. If it throws, the
                                            // catch below keeps the local file.
                                            Document doc = ImageStore.Import(fileNames[i1], defNum, PatCur);
                                            // The photo's slot is the mount item at the number
                                            // already placed: with two photos done, the third
                                            // photo goes to the third item.
                                            doc.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            // The full text including the "Tooth:" label is kept
                                            // as the description. Only the tooth numbers field
                                            // gets the trimmed text.
                                            doc.Description = ImageDescription.ToString();
                                            // The trimmed text goes to ToothNumbers. For example,
                                            // "Tooth: 3, 14" becomes "3, 14", because the comma
                                            // and digits are not in the trim set.
                                            doc.ToothNumbers = ToothDesc;

                                            // Import has already saved the document. This second
                                            // write stores the slot, description and tooth
                                            // numbers.
                                            Documents.Update(doc);
                                        }
                                        else
                                        {

                                            // Without custom descriptions, each file pattern gets
                                            // its own fixed description and no tooth numbers.
                                            Document doc = ImageStore.Import(fileNames[i1], defNum, PatCur);
                                            // Same slot rule as the description branch: the mount
                                            // item at position mountCount.
                                            doc.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            // A fixed description for this group. ToothNumbers is
                                            // left as Import set it.
                                            doc.Description = "Intraoral Camera";

                                            // Writes the slot and description onto the document
                                            // that Import already created.
                                            Documents.Update(doc);
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        // Any failure in the import or the update lands here,
                                        // after a message naming the file. If Import succeeded
                                        // before the failure, the document may already exist.
                                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames[i1]);
                                        // Keeps the file. mountCount does not advance, so the next
                                        // file tries the same slot.
                                        saveNewFile = false;
                                    }
                                    // The local file is deleted only after a successful import, so
                                    // a failed file stays for a later attempt.
                                    if (saveNewFile)
                                    {
                                        // Deleting the file keeps it from being imported again on
                                        // the next run, or by the next mount item's pass.
                                        File.Delete(fileNames[i1]);
                                        // The slot offset moves forward only for photos that were
                                        // actually filed.
                                        mountCount++;
                                    }
                                }
                                isCloud = CloudStorage.IsCloudStorage;
                                // Same steps as the IOC_Image loop, for ImportedImage files. The
                                // slot offset continues from where that loop ended.
                                for (int i1 = 0; i1 < fileNames1.Length && mountCount < listMountItems.Count; i1++)
                                {
                                    // Same category lookup as the first group. 0 means nothing has
                                    // matched yet.
                                    long defNum = 0;
                                    // Fetched again for each file, so a category created for an
                                    // earlier file is found.
                                    List<Def> listDefs1 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                                    // Full scan with no break. The last matching name decides
                                    // defNum.
                                    for (int d = 0; d < listDefs1.Count; d++)
                                    {
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        // One INI read per category entry, as in the first group.
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == Category.ToString().ToLower())
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }
                                        }
                                        else
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == "photos")
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }
                                        }
                                    }
                                    // Creates the category only when none matched, named from the
                                    // Category value or "Photos" when that value is empty.
                                    if (defNum == 0)
                                    {
                                        Def defPhoto = new Def();
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            defPhoto.ItemName = Category.ToString();
                                        }
                                        else
                                        {
                                            defPhoto.ItemName = "Photos";
                                        }
                                        defPhoto.Category = DefCat.ImageCats;
                                        defPhoto.ItemValue = "XE";
                                        // The new entry goes after the existing ones. With no
                                        // categories at all it gets order 0.
                                        defPhoto.ItemOrder = listDefs1.Count;
                                        // The returned key files this photo immediately.
                                        defNum = Defs.Insert(defPhoto);
                                        // Refreshes the cache so the next file's lookup finds this
                                        // category and does not insert another.
                                        Cache.Refresh(InvalidType.Defs);
                                    }
                                    // Reset per file, as in the first group.
                                    saveNewFile = true;
                                    try
                                    {
                                        // Same description dialog and INI read as the first loop.
                                        if (Properties.Settings.Default.CustomDescriptions)
                                        {
                                            // The dialog gets this file's path.
                                            CustomDescription Descript = new CustomDescription(fileNames1[i1]);
                                            Descript.ShowDialog();

                                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                                            // Same trim set as the first group: only leading and
                                            // trailing characters from the set are removed.
                                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                                            // If Import throws, neither the update nor the delete
                                            // below runs for this file.
                                            Document doc1 = ImageStore.Import(fileNames1[i1], defNum, PatCur);
                                            // mountCount already includes the photos filed by the
                                            // first group. For example, after two photos there,
                                            // the first photo here goes to the third item.
                                            doc1.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            doc1.Description = ImageDescription.ToString();
                                            // The tooth numbers come from the trimmed text, while
                                            // the description keeps the full INI value.
                                            doc1.ToothNumbers = ToothDesc;

                                            Documents.Update(doc1);
                                        }
                                        else
                                        {

                                            // Files matched by this pattern default to the
                                            // "Imported Photo" description.
                                            Document doc1 = ImageStore.Import(fileNames1[i1], defNum, PatCur);
                                            // Same slot rule as the description branch.
                                            doc1.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            // The fixed description for this group.
                                            doc1.Description = "Imported Photo";

                                            Documents.Update(doc1);
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        // The message shows the path, so the user can see which
                                        // photo stayed in the folder.
                                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames1[i1]);
                                        saveNewFile = false;
                                    }
                                    if (saveNewFile)
                                    {
                                        // Deleted only after the import and update both succeeded.
                                        File.Delete(fileNames1[i1]);
                                        // Advances the slot so the next file of any later group
                                        // takes the following item.
                                        mountCount++;
                                    }
                                }
                                isCloud = CloudStorage.IsCloudStorage;
                                // Same steps again, for IMG_ files. The slot offset keeps counting
                                // across patterns within one mount item.
                                for (int i1 = 0; i1 < fileNames2.Length && mountCount < listMountItems.Count; i1++)
                                {

                                    // Same lookup again. Starting at 0 lets the block below know
                                    // that nothing matched.
                                    long defNum = 0;
                                    // Fetched per file so categories inserted earlier in this run
                                    // are included.
                                    List<Def> listDefs1 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                                    for (int d = 0; d < listDefs1.Count; d++)
                                    {
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        // The configured name is read once per category entry.
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == Category.ToString().ToLower())
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }

                                        }
                                        else
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == "photos")
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }
                                        }
                                    }

                                    // Creates the missing category, as in the earlier groups.
                                    if (defNum == 0)
                                    {
                                        Def defPhoto = new Def();
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            defPhoto.ItemName = Category.ToString();
                                        }
                                        else
                                        {
                                            defPhoto.ItemName = "Photos";
                                        }
                                        defPhoto.Category = DefCat.ImageCats;
                                        defPhoto.ItemValue = "XE";
                                        // Placed after the current list. For example, with 3
                                        // categories it gets order 3.
                                        defPhoto.ItemOrder = listDefs1.Count;
                                        // This file uses the new key right away.
                                        defNum = Defs.Insert(defPhoto);
                                        // Without this refresh, the next file's lookup could miss
                                        // the new entry and insert a second one.
                                        Cache.Refresh(InvalidType.Defs);
                                    }

                                    // Reset per file.
                                    saveNewFile = true;
                                    try
                                    {
                                        if (Properties.Settings.Default.CustomDescriptions)
                                        {
                                            // The dialog gets this file's path, and its answer is
                                            // read from the INI file after it closes.
                                            CustomDescription Descript = new CustomDescription(fileNames2[i1]);
                                            Descript.ShowDialog();

                                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                                            // For example, "Tooth: 8" becomes "8".
                                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                                            // If this throws, the file stays and mountCount does
                                            // not move.
                                            Document doc2 = ImageStore.Import(fileNames2[i1], defNum, PatCur);
                                            // The slot index continues from the first two groups.
                                            doc2.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            doc2.Description = ImageDescription.ToString();
                                            doc2.ToothNumbers = ToothDesc;
                                            // Saves the slot, description and tooth numbers in one
                                            // write.
                                            Documents.Update(doc2);
                                        }
                                        else
                                        {

                                            // Files matched by this pattern default to the "Canon
                                            // Digital Camera" description.
                                            Document doc2 = ImageStore.Import(fileNames2[i1], defNum, PatCur);
                                            // Same slot rule with no description dialog.
                                            doc2.MountItemNum = listMountItems[(int)mountCount].MountItemNum;
                                            // The fixed description used for this group.
                                            doc2.Description = "Canon Digital Camera";
                                            // Writes the slot and fixed description.
                                            Documents.Update(doc2);
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        // Reports the failing file and its exception message, then
                                        // the loop moves on.
                                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames2[i1]);
                                        saveNewFile = false;
                                    }
                                    if (saveNewFile)
                                    {

                                        // Removed only after a successful import, so it cannot be
                                        // filed twice.
                                        File.Delete(fileNames2[i1]);
                                        // The next file takes the following item, or the loop
                                        // stops when the items run out.
                                        mountCount++;
                                    }
                                }
                                isCloud = CloudStorage.IsCloudStorage;
                                // Same steps again, for iPhoneSnap files.
                                for (int i1 = 0; i1 < fileNames3.Length && mountCount < listMountItems.Count; i1++)
                                {
                                    // Category lookup, as in the earlier groups.
                                    long defNum = 0;
                                    // Refetched per file.
                                    List<Def> listDefs1 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                                    for (int d = 0; d < listDefs1.Count; d++)
                                    {

                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        // The INI Category key is read for each list entry.
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == Category.ToString().ToLower())
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }

                                        }
                                        else
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == "photos")
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }
                                        }
                                    }

                                    // Creates the category when the lookup found nothing.
                                    if (defNum == 0)
                                    {
                                        Def defPhoto = new Def();
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            defPhoto.ItemName = Category.ToString();
                                        }
                                        else
                                        {
                                            defPhoto.ItemName = "Photos";
                                        }
                                        defPhoto.Category = DefCat.ImageCats;
                                        defPhoto.ItemValue = "XE";
                                        // Appended after the existing categories.
                                        defPhoto.ItemOrder = listDefs1.Count;
                                        // The new key is used for this photo.
                                        defNum = Defs.Insert(defPhoto);
                                        // Keeps the next file from creating a duplicate category.
                                        Cache.Refresh(InvalidType.Defs);
                                    }
                                    // Reset per file.
                                    saveNewFile = true;
                                    try
                                    {
                                        if (Properties.Settings.Default.CustomDescriptions)
                                        {
                                            // The dialog gets this file's path.
                                            CustomDescription Descript = new CustomDescription(fileNames3[i1]);
                                            Descript.ShowDialog();

                                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                                            // Trimmed for the tooth numbers field only.
                                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                                            // A failure here sends control to the catch and keeps
                                            // the file.
                                            Document doc3 = ImageStore.Import(fileNames3[i1], defNum, PatCur);
                                            // The slot index continues across groups.
                                            doc3.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            doc3.Description = ImageDescription.ToString();
                                            doc3.ToothNumbers = ToothDesc;
                                            // Stores the slot and the dialog's text.
                                            Documents.Update(doc3);
                                        }
                                        else
                                        {

                                            // Files matched by this pattern default to the "iPhone
                                            // Camera" description.
                                            Document doc3 = ImageStore.Import(fileNames3[i1], defNum, PatCur);
                                            // Same slot rule without the dialog.
                                            doc3.MountItemNum = listMountItems[(int)mountCount].MountItemNum;
                                            // The fixed description for this group.
                                            doc3.Description = "iPhone Camera";
                                            Documents.Update(doc3);
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        // Reports the failure and keeps the file.
                                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames3[i1]);
                                        saveNewFile = false;
                                    }
                                    if (saveNewFile)
                                    {

                                        // Deleted after a successful import only.
                                        File.Delete(fileNames3[i1]);
                                        // Moves on to the next mount item.
                                        mountCount++;
                                    }
                                }
                                isCloud = CloudStorage.IsCloudStorage;
                                // Same steps again, for Snowy files.
                                for (int i1 = 0; i1 < fileNames4.Length && mountCount < listMountItems.Count; i1++)
                                {

                                    // Same lookup for the fifth group.
                                    long defNum = 0;
                                    // Refetched so earlier inserts are visible.
                                    List<Def> listDefs1 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                                    for (int d = 0; d < listDefs1.Count; d++)
                                    {
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        // Read once per category entry.
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == Category.ToString().ToLower())
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }

                                        }
                                        else
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == "photos")
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }
                                        }
                                    }

                                    // Creates the category when none matched.
                                    if (defNum == 0)
                                    {
                                        Def defPhoto = new Def();
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            defPhoto.ItemName = Category.ToString();
                                        }
                                        else
                                        {
                                            defPhoto.ItemName = "Photos";
                                        }
                                        defPhoto.Category = DefCat.ImageCats;
                                        defPhoto.ItemValue = "XE";
                                        // Ordered after the existing entries.
                                        defPhoto.ItemOrder = listDefs1.Count;
                                        // The new key files this photo.
                                        defNum = Defs.Insert(defPhoto);
                                        // Lets the following file find the new category.
                                        Cache.Refresh(InvalidType.Defs);
                                    }
                                    // Reset per file.
                                    saveNewFile = true;
                                    try
                                    {
                                        if (Properties.Settings.Default.CustomDescriptions)
                                        {
                                            // The dialog gets this file's path.
                                            CustomDescription Descript = new CustomDescription(fileNames4[i1]);
                                            Descript.ShowDialog();

                                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                                            // Same trim rule as the other groups.
                                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                                            // On failure the catch keeps the file and the slot.
                                            Document doc4 = ImageStore.Import(fileNames4[i1], defNum, PatCur);
                                            // Slot taken from the shared running count.
                                            doc4.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            doc4.Description = ImageDescription.ToString();
                                            doc4.ToothNumbers = ToothDesc;
                                            // Writes the slot, description and tooth numbers.
                                            Documents.Update(doc4);
                                        }
                                        else
                                        {

                                            // Files matched by this pattern default to the
                                            // "Digital Camera" description.
                                            Document doc4 = ImageStore.Import(fileNames4[i1], defNum, PatCur);
                                            // Same slot rule without the dialog.
                                            doc4.MountItemNum = listMountItems[(int)mountCount].MountItemNum;
                                            // A fixed description, shared with the last group.
                                            doc4.Description = "Digital Camera";
                                            Documents.Update(doc4);
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        // Reports and keeps the failing file.
                                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames4[i1]);
                                        saveNewFile = false;
                                    }
                                    if (saveNewFile)
                                    {

                                        // Removed only after success.
                                        File.Delete(fileNames4[i1]);
                                        // Advances to the next mount item.
                                        mountCount++;
                                    }
                                }
                                isCloud = CloudStorage.IsCloudStorage;
                                // Same steps again, for Airnef files. These also default to
                                // "Digital Camera".
                                for (int i1 = 0; i1 < fileNames5.Length && mountCount < listMountItems.Count; i1++)
                                {

                                    // Same lookup for the last group.
                                    long defNum = 0;
                                    // Refetched per file.
                                    List<Def> listDefs1 = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                                    for (int d = 0; d < listDefs1.Count; d++)
                                    {
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        // Read once per list entry.
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == Category.ToString().ToLower())
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }

                                        }
                                        else
                                        {
                                            if (listDefs1[d].ItemName.ToLower() == "photos")
                                            {
                                                defNum = listDefs1[d].DefNum;
                                            }
                                        }
                                    }

                                    // Creates the category if the lookup found nothing.
                                    if (defNum == 0)
                                    {
                                        Def defPhoto = new Def();
                                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                                        if (Category.ToString() != "")
                                        {
                                            defPhoto.ItemName = Category.ToString();
                                        }
                                        else
                                        {
                                            defPhoto.ItemName = "Photos";
                                        }
                                        defPhoto.Category = DefCat.ImageCats;
                                        defPhoto.ItemValue = "XE";
                                        // Appended after the existing categories.
                                        defPhoto.ItemOrder = listDefs1.Count;
                                        // This photo uses the new key.
                                        defNum = Defs.Insert(defPhoto);
                                        // Stops later files from inserting the same category
                                        // again.
                                        Cache.Refresh(InvalidType.Defs);
                                    }
                                    // Reset per file.
                                    saveNewFile = true;
                                    try
                                    {
                                        if (Properties.Settings.Default.CustomDescriptions)
                                        {
                                            // The dialog gets this file's path.
                                            CustomDescription Descript = new CustomDescription(fileNames5[i1]);
                                            Descript.ShowDialog();

                                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                                            // Same trim rule as the other groups.
                                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                                            // A failure here keeps the file and leaves mountCount
                                            // unchanged.
                                            Document doc5 = ImageStore.Import(fileNames5[i1], defNum, PatCur);
                                            // Slot from the shared running count, which has
                                            // already passed through the other five groups.
                                            doc5.MountItemNum = listMountItems[(int)mountCount].MountItemNum;

                                            doc5.Description = ImageDescription.ToString();
                                            doc5.ToothNumbers = ToothDesc;
                                            // Stores the slot and the dialog's text.
                                            Documents.Update(doc5);
                                        }
                                        else
                                        {

                                            // Same import and slot rule as the other groups, with
                                            // the description shared with the fifth group.
                                            Document doc5 = ImageStore.Import(fileNames5[i1], defNum, PatCur);
                                            doc5.MountItemNum = listMountItems[(int)mountCount].MountItemNum;
                                            doc5.Description = "Digital Camera";
                                            Documents.Update(doc5);
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        // Reports the failure and keeps the file.
                                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames5[i1]);
                                        saveNewFile = false;
                                    }
                                    if (saveNewFile)
                                    {

                                        // Deleted only after success.
                                        File.Delete(fileNames5[i1]);
                                        // Advances the slot. Once it equals the item count, every
                                        // later loop and later j pass imports nothing for this
                                        // mount.
                                        mountCount++;
                                    }
                                }
                            }
                        }


                    }
                }
            }

            // Disabled mode runs the same six imports with no mount, so MountItemNum is left as
            // Import set it. Any other value imports nothing.
            if (Mount.ToString() == "Disabled")
            {
                // Each folder is scanned once here, unlike mount mode, where the scan runs once
                // per mount item.
                string[] fileNames = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");
                // All six groups are listed before any import, so files that arrive while the
                // imports run wait for a later click.
                string[] fileNames1 = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");
                string[] fileNames2 = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");
                string[] fileNames3 = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");
                string[] fileNames4 = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");
                // The last group's list. From here on each file is imported in full with no slot
                // limit.
                string[] fileNames5 = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");



                // Shared by all six loops, set true before each file: a failure keeps only that
                // file.
                bool saveNewFile = true;
                bool isCloud = CloudStorage.IsCloudStorage;
                // Every file in the group is handled. Unlike mount mode, there is no item count to
                // stop early.
                for (int i = 0; i < fileNames.Length; i++)
                {
                    // 0 means no category matched yet, which triggers the creation block below.
                    long defNum = 0;
                    // Re-read per file so a category inserted for an earlier file is found instead
                    // of being created again.
                    List<Def> listDefs = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                    // Full scan with no break. The last matching name wins.
                    for (int i1 = 0; i1 < listDefs.Count; i1++)
                    {

                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        // The configured name is read once per list entry.
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            if (listDefs[i1].ItemName.ToLower() == Category.ToString().ToLower())
                            {
                                defNum = listDefs[i1].DefNum;
                            }

                        }
                        else
                        {
                            if (listDefs[i1].ItemName.ToLower() == "photos")
                            {
                                defNum = listDefs[i1].DefNum;
                            }
                        }
                    }
                    // Creates the configured category, or "Photos" if the INI value is empty, when
                    // no existing one matches by name.
                    if (defNum == 0)
                    {
                        // Built only when the lookup found no match.
                        Def defPhoto = new Def();

                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        // Read again so the new name matches what the lookup searched for.
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            defPhoto.ItemName = Category.ToString();
                        }
                        else
                        {
                            defPhoto.ItemName = "Photos";
                        }

                        // Marks the new entry as an image category so later lookups include it.
                        defPhoto.Category = DefCat.ImageCats;
                        // Stored on the new category, as in mount mode.
                        defPhoto.ItemValue = "XE";
                        // The new category goes last, at an order equal to the current count.
                        defPhoto.ItemOrder = listDefs.Count;
                        // The returned key files this photo directly.
                        defNum = Defs.Insert(defPhoto);
                        // Without this refresh, the next file's lookup could miss the new category
                        // and insert a duplicate.
                        Cache.Refresh(InvalidType.Defs);
                    }
                    // Reset for each file.
                    saveNewFile = true;
                    try
                    {
                        // The dialog writes the description to the INI file. The text is read
                        // after the dialog closes.
                        if (Properties.Settings.Default.CustomDescriptions)
                        {
                            // The dialog gets this file's path.
                            CustomDescription Descript = new CustomDescription(fileNames[i]);
                            Descript.ShowDialog();

                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                            // Strips any of these characters from both ends. For example, "Tooth:
                            // 19" becomes "19".
                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                            // Only the tooth numbers field gets the trimmed text.
                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                            // No MountItemNum is assigned after this in this mode, so the document
                            // keeps whatever Import set.
                            Document doc = ImageStore.Import(fileNames[i], defNum, PatCur);
                            
                            // The full INI text is stored as the description.
                            doc.Description = ImageDescription.ToString();
                            doc.ToothNumbers = ToothDesc;
                            // Saves the description and tooth numbers onto the document that
                            // Import created.
                            Documents.Update(doc);
                        }
                        else
                        {

                            // Import without a dialog. A failure goes to the catch.
                            Document doc = ImageStore.Import(fileNames[i], defNum, PatCur);
                            
                            // The fixed description for the first group.
                            doc.Description = "Intraoral Camera";

                            // Writes the fixed description onto the new document.
                            Documents.Update(doc);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // The file is left in place when its import fails.
                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames[i]);
                        // The file stays in the folder for the next click.
                        saveNewFile = false;
                    }
                    if (saveNewFile)
                    {
                        // Removed only after a successful import, so it is not filed twice.
                        File.Delete(fileNames[i]);
                    }
                }
                isCloud = CloudStorage.IsCloudStorage;
                // Same steps for ImportedImage files, which default to "Imported Photo".
                for (int i = 0; i < fileNames1.Length; i++)
                {
                    // Same lookup for the second group.
                    long defNum = 0;
                    // Refetched per file so earlier inserts are visible.
                    List<Def> listDefs = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                    for (int i1 = 0; i1 < listDefs.Count; i1++)
                    {
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        // One INI read per category entry.
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            if (listDefs[i1].ItemName.ToLower() == Category.ToString().ToLower())
                            {
                                defNum = listDefs[i1].DefNum;
                            }
                        }
                        else
                        {
                            if (listDefs[i1].ItemName.ToLower() == "photos")
                            {
                                defNum = listDefs[i1].DefNum;
                            }
                        }
                    }
                    // Creates the category when none matched.
                    if (defNum == 0)
                    {
                        Def defPhoto = new Def();
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            defPhoto.ItemName = Category.ToString();
                        }
                        else
                        {
                            defPhoto.ItemName = "Photos";
                        }
                        defPhoto.Category = DefCat.ImageCats;
                        defPhoto.ItemValue = "XE";
                        // Placed after the existing entries. With 2 categories it gets order 2.
                        defPhoto.ItemOrder = listDefs.Count;
                        // The new key is used for this photo.
                        defNum = Defs.Insert(defPhoto);
                        // Refreshes so the next file does not insert a duplicate.
                        Cache.Refresh(InvalidType.Defs);
                    }
                    // Reset per file.
                    saveNewFile = true;
                    try
                    {
                        if (Properties.Settings.Default.CustomDescriptions)
                        {
                            // The dialog gets this file's path.
                            CustomDescription Descript = new CustomDescription(fileNames1[i]);
                            Descript.ShowDialog();

                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                            // Same trim rule as the first group.
                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                            // A failure here skips the update and the delete.
                            Document doc1 = ImageStore.Import(fileNames1[i], defNum, PatCur);
                           
                            doc1.Description = ImageDescription.ToString();
                            doc1.ToothNumbers = ToothDesc;

                            // Stores the description and tooth numbers.
                            Documents.Update(doc1);
                        }
                        else
                        {

                            // Import without the dialog.
                            Document doc1 = ImageStore.Import(fileNames1[i], defNum, PatCur);
                            
                            // The fixed description for this group.
                            doc1.Description = "Imported Photo";

                            Documents.Update(doc1);

                        }
                    }
                    catch (Exception Ex)
                    {
                        // Reports the failing file and keeps it.
                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames1[i]);
                        saveNewFile = false;
                    }
                    if (saveNewFile)
                    {
                        // Deleted only after success.
                        File.Delete(fileNames1[i]);
                    }
                }
                isCloud = CloudStorage.IsCloudStorage;
                // Same steps for IMG_ files, which default to "Canon Digital Camera".
                for (int i = 0; i < fileNames2.Length; i++)
                {

                    // Lookup for the third group.
                    long defNum = 0;
                    // Refetched per file.
                    List<Def> listDefs = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                    for (int i1 = 0; i1 < listDefs.Count; i1++)
                    {
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        // Read once per list entry.
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            if (listDefs[i1].ItemName.ToLower() == Category.ToString().ToLower())
                            {
                                defNum = listDefs[i1].DefNum;
                            }

                        }
                        else
                        {
                            if (listDefs[i1].ItemName.ToLower() == "photos")
                            {
                                defNum = listDefs[i1].DefNum;
                            }
                        }
                    }
                    // Creates the category if missing.
                    if (defNum == 0)
                    {
                        Def defPhoto = new Def();
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            defPhoto.ItemName = Category.ToString();
                        }
                        else
                        {
                            defPhoto.ItemName = "Photos";
                        }
                        defPhoto.Category = DefCat.ImageCats;
                        defPhoto.ItemValue = "XE";
                        // Appended after the existing entries.
                        defPhoto.ItemOrder = listDefs.Count;
                        // The new key is used immediately.
                        defNum = Defs.Insert(defPhoto);
                        // Keeps the next file from creating another category.
                        Cache.Refresh(InvalidType.Defs);
                    }
                    // Reset per file.
                    saveNewFile = true;
                    try
                    {
                        if (Properties.Settings.Default.CustomDescriptions)
                        {
                            // The dialog gets this file's path.
                            CustomDescription Descript = new CustomDescription(fileNames2[i]);
                            Descript.ShowDialog();

                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                            // Trimmed for tooth numbers only.
                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                            // On failure the catch keeps the file.
                            Document doc2 = ImageStore.Import(fileNames2[i], defNum, PatCur);
                            
                            doc2.Description = ImageDescription.ToString();
                            doc2.ToothNumbers = ToothDesc;
                            // Stores the dialog's text and tooth numbers.
                            Documents.Update(doc2);
                        }
                        else
                        {

                            // Import without the dialog.
                            Document doc2 = ImageStore.Import(fileNames2[i], defNum, PatCur);
                            
                            // The fixed description for this group.
                            doc2.Description = "Canon Digital Camera";
                            Documents.Update(doc2);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Reports and keeps the failing file.
                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames2[i]);
                        saveNewFile = false;
                    }
                    if (saveNewFile)
                    {
                        // Removed after a successful import.
                        File.Delete(fileNames2[i]);
                    }
                }
                isCloud = CloudStorage.IsCloudStorage;
                // Same steps for iPhoneSnap files, which default to "iPhone Camera".
                for (int i = 0; i < fileNames3.Length; i++)
                {
                    // Lookup for the fourth group.
                    long defNum = 0;
                    // Refetched per file.
                    List<Def> listDefs = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                    for (int i1 = 0; i1 < listDefs.Count; i1++)
                    {
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        // One INI read per entry.
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            if (listDefs[i1].ItemName.ToLower() == Category.ToString().ToLower())
                            {
                                defNum = listDefs[i1].DefNum;
                            }

                        }
                        else
                        {
                            if (listDefs[i1].ItemName.ToLower() == "photos")
                            {
                                defNum = listDefs[i1].DefNum;
                            }
                        }
                    }
                    // Creates the category if none matched.
                    if (defNum == 0)
                    {
                        Def defPhoto = new Def();
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            defPhoto.ItemName = Category.ToString();
                        }
                        else
                        {
                            defPhoto.ItemName = "Photos";
                        }
                        defPhoto.Category = DefCat.ImageCats;
                        defPhoto.ItemValue = "XE";
                        // Ordered after the existing entries.
                        defPhoto.ItemOrder = listDefs.Count;
                        // This photo uses the new key.
                        defNum = Defs.Insert(defPhoto);
                        // Makes the new category visible to the next lookup.
                        Cache.Refresh(InvalidType.Defs);
                    }
                    // Reset per file.
                    saveNewFile = true;
                    try
                    {
                        if (Properties.Settings.Default.CustomDescriptions)
                        {
                            // The dialog gets this file's path.
                            CustomDescription Descript = new CustomDescription(fileNames3[i]);
                            Descript.ShowDialog();

                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                            // Same trim rule as the other groups.
                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                            // A failure here leaves the file in place.
                            Document doc3 = ImageStore.Import(fileNames3[i], defNum, PatCur);
                            
                            doc3.Description = ImageDescription.ToString();
                            doc3.ToothNumbers = ToothDesc;
                            // Stores the description and tooth numbers.
                            Documents.Update(doc3);
                        }
                        else
                        {

                            // Import without the dialog.
                            Document doc3 = ImageStore.Import(fileNames3[i], defNum, PatCur);
                            
                            // The fixed description for this group.
                            doc3.Description = "iPhone Camera";
                            Documents.Update(doc3);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Reports and keeps the failing file.
                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames3[i]);
                        saveNewFile = false;
                    }
                    if (saveNewFile)
                    {
                        // Deleted only after success.
                        File.Delete(fileNames3[i]);
                    }
                }
                isCloud = CloudStorage.IsCloudStorage;
                // Same steps for Snowy files, which default to "Digital Camera".
                for (int i = 0; i < fileNames4.Length; i++)
                {

                    // Lookup for the fifth group.
                    long defNum = 0;
                    // Refetched per file.
                    List<Def> listDefs = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                    for (int i1 = 0; i1 < listDefs.Count; i1++)
                    {
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        // Read once per list entry.
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            if (listDefs[i1].ItemName.ToLower() == Category.ToString().ToLower())
                            {
                                defNum = listDefs[i1].DefNum;
                            }

                        }
                        else
                        {
                            if (listDefs[i1].ItemName.ToLower() == "photos")
                            {
                                defNum = listDefs[i1].DefNum;
                            }
                        }
                    }
                    // Creates the category when none matched.
                    if (defNum == 0)
                    {
                        Def defPhoto = new Def();
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            defPhoto.ItemName = Category.ToString();
                        }
                        else
                        {
                            defPhoto.ItemName = "Photos";
                        }
                        defPhoto.Category = DefCat.ImageCats;
                        defPhoto.ItemValue = "XE";
                        // Appended after the existing entries.
                        defPhoto.ItemOrder = listDefs.Count;
                        // The new key files this photo.
                        defNum = Defs.Insert(defPhoto);
                        // Stops the next file from inserting the same category.
                        Cache.Refresh(InvalidType.Defs);
                    }
                    // Reset per file.
                    saveNewFile = true;
                    try
                    {
                        if (Properties.Settings.Default.CustomDescriptions)
                        {
                            // The dialog gets this file's path.
                            CustomDescription Descript = new CustomDescription(fileNames4[i]);
                            Descript.ShowDialog();

                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                            // Tooth numbers come from the trimmed text.
                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                            // On failure the file stays.
                            Document doc4 = ImageStore.Import(fileNames4[i], defNum, PatCur);
                            
                            doc4.Description = ImageDescription.ToString();
                            doc4.ToothNumbers = ToothDesc;
                            // Stores the description and tooth numbers.
                            Documents.Update(doc4);
                        }
                        else
                        {

                            // Import without the dialog.
                            Document doc4 = ImageStore.Import(fileNames4[i], defNum, PatCur);
                            
                            // A fixed description shared with the last group.
                            doc4.Description = "Digital Camera";
                            Documents.Update(doc4);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Reports and keeps the failing file.
                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames4[i]);
                        saveNewFile = false;
                    }
                    if (saveNewFile)
                    {
                        // Removed after success.
                        File.Delete(fileNames4[i]);
                    }
                }
                isCloud = CloudStorage.IsCloudStorage;
                // Same steps for Airnef files, which also default to "Digital Camera".
                for (int i = 0; i < fileNames5.Length; i++)
                {

                    // Lookup for the last group.
                    long defNum = 0;
                    // Refetched per file.
                    List<Def> listDefs = Defs.GetDefsForCategory(DefCat.ImageCats, false);
                    for (int i1 = 0; i1 < listDefs.Count; i1++)
                    {
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        // One INI read per entry.
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            if (listDefs[i1].ItemName.ToLower() == Category.ToString().ToLower())
                            {
                                defNum = listDefs[i1].DefNum;
                            }

                        }
                        else
                        {
                            if (listDefs[i1].ItemName.ToLower() == "photos")
                            {
                                defNum = listDefs[i1].DefNum;
                            }
                        }
                    }
                    // Creates the category when none matched.
                    if (defNum == 0)
                    {
                        Def defPhoto = new Def();
                        System.Text.StringBuilder Category = new System.Text.StringBuilder(256);
                        GetPrivateProfileString("OPENDENTAL", "Category", "Default", Category, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");
                        if (Category.ToString() != "")
                        {
                            defPhoto.ItemName = Category.ToString();
                        }
                        else
                        {
                            defPhoto.ItemName = "Photos";
                        }
                        defPhoto.Category = DefCat.ImageCats;
                        defPhoto.ItemValue = "XE";
                        // Ordered after the existing entries.
                        defPhoto.ItemOrder = listDefs.Count;
                        // This photo uses the new key.
                        defNum = Defs.Insert(defPhoto);
                        // Refreshes the cache for any later import.
                        Cache.Refresh(InvalidType.Defs);
                    }
                    // Reset per file.
                    saveNewFile = true;
                    try
                    {
                        if (Properties.Settings.Default.CustomDescriptions)
                        {
                            // The dialog gets this file's path.
                            CustomDescription Descript = new CustomDescription(fileNames5[i]);
                            Descript.ShowDialog();

                            System.Text.StringBuilder ImageDescription = new System.Text.StringBuilder(256);
                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", ImageDescription, 256, ProgramFilesx86() + "\\IOC Snapshot\\Settings.ini");

                            char[] charsToTrim = { 'T', 'o', 'o', 't', 'h', ':', ' ' };
                            // Same trim rule as the other groups.
                            string ToothDesc = ImageDescription.ToString().Trim(charsToTrim);


                            // A failure here keeps the file.
                            Document doc5 = ImageStore.Import(fileNames5[i], defNum, PatCur);
                            
                            doc5.Description = ImageDescription.ToString();
                            doc5.ToothNumbers = ToothDesc;
                            // Stores the description and tooth numbers.
                            Documents.Update(doc5);
                        }
                        else
                        {

                            // Import without the dialog.
                            Document doc5 = ImageStore.Import(fileNames5[i], defNum, PatCur);
                            
                            // The same fixed description as the fifth group.
                            doc5.Description = "Digital Camera";

                            // Writes the description onto the new document.
                            Documents.Update(doc5);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Reports and keeps the failing file.
                        MessageBox.Show("Unable to copy file, May be in use: " + Ex.Message + ": " + fileNames5[i]);
                        saveNewFile = false;
                    }
                    if (saveNewFile)
                    {
                        // The last delete. When this loop ends, only files whose import failed
                        // remain from the six groups.
                        File.Delete(fileNames5[i]);
                    }
                }

            }
        }
    }
}
