/*
 * Files photos found as JPEG files in the user's local application data folder into the current
 * patient's image records. This runs when the toolbar button is clicked, after a floating image
 * dialog closes. Settings read from an INI file through the Win32 profile API choose the image
 * category, creating one if none matches, and pick one of two modes. With mounting on, it builds a
 * mount from a named mount definition and gives each mount slot at most one photo. With mounting
 * off, it imports every matching photo as a loose document. Each imported file is deleted, and a
 * file that fails is reported and left on disk. When the method runs to its end, the current
 * module is refreshed.
 */
using OpenDental;
using OpenDentBusiness;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

namespace MineMex
{

    /// <summary>
    /// Plugin entry point. The host calls the hooks and the toolbar launcher on this class, and the
    /// launcher does all of the importing. The other members only pass values through or return
    /// defaults.
    /// </summary>
    public class Plugin : PluginBase
    {
        /// <summary>
        /// The host form is stored in a private field and returned unchanged; no other code in this
        /// class reads it.
        /// </summary>
        public override Form Host { 
            get {
                    return host;
                }
            set {
                host = value;
            }
        }

        private Form host;
        private List<MountItem> _listMountItems;
        private Bitmap[] _arrayBitmapsShowing;
        private Document[] _arrayDocumentsShowing;

        /// <summary>
        /// Win32 INI reader. It copies the value of Key under Section into RetVal, at most Size
        /// minus one characters. When the key is absent it copies Default instead. It returns the
        /// number of characters copied.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        public override bool HookMethod(object sender,string hookName,params object[ ] parameters) {
            // Returning false for every hook name tells the host that the plugin replaces none of
            // its core behaviour.
            return false;
        }

        ///<summary>This hook is how plugins can add code that runs on behalf of the calling object at specified locations rather than the beginning.</summary>
        ///<param name="sender">The object that is calling the hook.</param>
        ///<param name="hookName">The hook being called for.</param>
        ///<param name="parameters">The parameters that would be available at the code location in the core code that match the hookName.</param>
        ///<returns>Return true if the plugin replaces core functionality altogether by implementing this. Return false otherwise.</returns>
        public override bool HookAddCode(object sender, string hookName, params object[] parameters)
        {
            // False for every hook name, so core code at each hook location runs as if no plugin
            // were loaded.
            return false;
        }

        /// <summary>
        /// Called on click of toolbar button.
        /// </summary>
        /// <param name="patNum"></param>
        public override void LaunchToolbarButton(long patNum){
            // The component library's license is registered on every click, before the dialog and
            // any of its controls are created.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            FormImageFloatP FormImg = new FormImageFloatP();
            // The patient number is assigned before the dialog is shown, so the dialog has it from
            // the start.
            FormImg.PatNum = patNum;
            // ShowDialog blocks until the dialog closes, so the folder scans below only see files
            // that exist after it is gone.
            FormImg.ShowDialog();
            // FormImageFloatP.Dispose() only closes the camera graph; the window is disposed as a form.
            ((Form)FormImg).Dispose();

            // The patient record is fetched once and then shared by mount creation and every
            // import in both modes.
            Patient pat = Patients.GetPat(patNum);

            // LocalUserAppDataPath is a per-user folder that the framework creates if it is
            // missing. This broad scan is only a quick emptiness test; the import loops rescan
            // with narrower patterns.
            string[] files = Directory.GetFiles(Application.LocalUserAppDataPath, "*.jpg");

            // Returning here also skips the module refresh at the end, since there is nothing to
            // show.
            if (files.Length == 0)
            {
                return;
            }

            // A 256-character buffer holds at most 255 characters of the value; longer INI values
            // are cut off.
            StringBuilder returnString1 = new StringBuilder(256);

            // The settings path is built from the Program Files folder that ProgramFilesx86 picks.
            // A missing Mount key yields "Default". The comparisons below are exact and
            // case-sensitive, so only "Enabled" or "Disabled" start any import. Any other value
            // falls through to the refresh alone.
            GetPrivateProfileString("OPENDENTAL", "Mount", "Default", returnString1, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

            if (returnString1.ToString() == "Enabled")
            {
                // Zero means no category matched yet; it triggers creation of a new category
                // below.
                long defNum = 0;

                // Only image category definitions are searched, so the chosen defNum is always an
                // image category.
                List<Def> defList = Defs.GetDefsForCategory(DefCat.ImageCats, false);

                // The INI value is re-read on every pass, and a later match overwrites an earlier
                // one. If two categories share a name, the last in list order wins.
                for (int i = 0; i < defList.Count; i++)
                {
                    StringBuilder returnString2 = new StringBuilder(256);

                    GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnString2, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                    // The value is empty only when the key exists with a blank value. A missing
                    // key gives "Default", which is then matched against a category named
                    // "default". A blank value falls back to matching "photos", ignoring case.
                    if (returnString2.ToString() != "")
                    {
                        if (defList[i].ItemName.ToLower() == returnString2.ToString().ToLower())
                        {
                            defNum = defList[i].DefNum;
                        }
                    }

                    else if (defList[i].ItemName.ToLower() == "photos")
                    {
                        defNum = defList[i].DefNum;

                    }
                }

                // No category matched, so one is created with the configured name, or with
                // "Photos" when the value is blank.
                if (defNum == 0)
                {
                    //First Time Creating Imaeg/Photo Category
                    Def def = new Def();

                    StringBuilder returnString3 = new StringBuilder(256);

                    // The same key is read again, so the new name is the same text the matching
                    // loop compared against.
                    GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnString3, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                    if (returnString3.ToString() != "")
                    {
                        def.ItemName = returnString3.ToString();
                    }

                    else
                    {
                        def.ItemName = "Photos";
                    }


                    // The category enum value ties the new definition to the image categories
                    // searched above.
                    def.Category = DefCat.ImageCats;
                    def.ItemValue = "XE";//Should set to XE to bypass AtoZ Check
                    // Using the count as the order places the new category after the listed ones.
                    // For example, with five image categories it gets order 5.
                    def.ItemOrder = defList.Count;

                    // Insert returns the new definition's key, which files every photo imported in
                    // this run.
                    defNum = Defs.Insert(def);

                    // The definition cache is refreshed so that later lookups in this session see
                    // the newly inserted category.
                    Cache.Refresh(InvalidType.Defs);

                }

                // This placeholder is replaced only when a mount definition matches the configured
                // name; mountFound records whether that happened.
                Mount mount = new Mount();

                bool mountFound = false;

                // Every mount definition is scanned by description against the MountName setting,
                // ignoring case.
                List<MountDef> mountDefList = MountDefs.GetDeepCopy(false);

                // Each matching definition creates a mount for the patient. If several
                // descriptions match, several mounts are created, and only the last one is filled
                // below.
                for (int i = 0; i < mountDefList.Count; i++)
                {
                    StringBuilder returnString6 = new StringBuilder(256);

                    GetPrivateProfileString("OPENDENTAL", "MountName", "Default", returnString6, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                    // A blank MountName returns at the first definition, before any import and
                    // without the final refresh. A missing key gives "Default", which must then
                    // match a definition described as "default".
                    if (returnString6.ToString() != "")
                    {
                        if (mountDefList[i].Description.ToLower() == returnString6.ToString().ToLower())
                        {
                            mountFound = true;

                            // The mount is created for this patient and filed under the chosen
                            // image category. Its MountNum is the key used to fetch the slots
                            // below.
                            mount = Mounts.CreateMountFromDef(mountDefList[i], pat.PatNum, defNum);
                        }
                    }

                    else
                    {
                        return;
                    }
                }

                // With no matching definition nothing is imported, the photos stay on disk, and
                // the refresh is skipped.
                if (mountFound == false)
                {
                    return;
                }



                // Slots are filled in the order this list returns them.
                List<MountItem> mountItemList = MountItems.GetItemsForMount(mount.MountNum);

                // Each mount slot receives at most one photo. The source groups below are tried in
                // turn, each in the order Directory.GetFiles returns its files, and the first
                // success ends the slot's pass. Files left over when the slots run out are not
                // filed and stay on disk.
                for (int i = 0; i < mountItemList.Count; i++)
                {
                    // The slot key is kept as a string and converted back with Convert.ToInt64 at
                    // each import, so the stored value is unchanged.
                    string mountItemNum = mountItemList[i].MountItemNum.ToString();

                    // The folder is rescanned for every slot, so a file deleted for an earlier
                    // slot is never seen again. For example, with three slots, two IOC_Image files
                    // and one ImportedImage file, slots one and two get the two IOC_Image files
                    // and slot three gets the ImportedImage file.
                    files = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");

                    for (int f = 0; f < files.Length; f++)
                    {
                        // The flag starts true and is cleared only by the catch, so a file is
                        // deleted only after its import and update both succeeded.
                        bool deleteFile = true;

                        try
                        {
                            // A user setting decides whether each photo gets its own description
                            // dialog or a fixed description for this file group.
                            if (MineMex.Properties.Settings.Default.CustomDescriptions)
                            {
                                CustomDescription customDescription = new CustomDescription(files[f]);

                                // The dialog blocks, and the ImageDescription INI value is read
                                // only after it closes, so whatever value the INI holds at that
                                // moment becomes the description.
                                customDescription.ShowDialog();

                                StringBuilder returnString4 = new StringBuilder(256);

                                GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                                // Trim removes any of these characters from both ends as a set,
                                // not as a prefix. For example, "Tooth: 14" becomes "14", and
                                // "Tooth" alone becomes empty.
                                char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                                string toothString = returnString4.ToString().Trim(trimChar);

                                // The import returns a document record for the patient under the
                                // chosen category. The slot, description and teeth are then set on
                                // that record and saved with Documents.Update.
                                Document document4 = ImageStore.Import(files[f], defNum, pat);

                                document4.MountItemNum = Convert.ToInt64(mountItemNum);
                                document4.Description = returnString4.ToString();
                                document4.ToothNumbers = toothString;

                                Documents.Update(document4);
                            }
                            else
                            {

                                // Without custom descriptions, the slot and a fixed description
                                // for this file group are set and saved; tooth numbers are left as
                                // the import returned them.
                                Document document2 = ImageStore.Import(files[f], defNum, pat);
                                document2.MountItemNum = Convert.ToInt64(mountItemNum);
                                document2.Description = "Intraoral Camera";
                                Documents.Update(document2);
                            }

                        }
                        catch (Exception ex)
                        {
                            // The failed file stays on disk and the loop goes on with the next
                            // file of the same group, so the slot can still be filled by another
                            // file.
                            MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[f]);

                            deleteFile = false;
                        }

                        if (deleteFile == true)
                        {
                            File.Delete(files[f]);
                            // Only a successful import ends the slot's pass, so the slot is never
                            // given a second file.
                            goto nextItem;
                        }
                    }

                    // This group is reached only when no IOC_Image file was imported for this
                    // slot.
                    files = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");

                    for (int f = 0; f < files.Length; f++)
                    {
                        bool deleteFile = true;

                        try
                        {
                            // Same per-photo description path as the first group, for files
                            // matching ImportedImage*.jpg.
                            if (MineMex.Properties.Settings.Default.CustomDescriptions)
                            {
                                CustomDescription customDescription = new CustomDescription(files[f]);

                                customDescription.ShowDialog();

                                StringBuilder returnString2 = new StringBuilder(256);

                                GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString2, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                                char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                                string toothString = returnString2.ToString().Trim(trimChar);

                                Document document2 = ImageStore.Import(files[f], defNum, pat);

                                document2.MountItemNum = Convert.ToInt64(mountItemNum);
                                document2.Description = returnString2.ToString();
                                document2.ToothNumbers = toothString;

                                Documents.Update(document2);
                            }
                            else
                            {
                                // Fixed-description path for this group.
                                Document document2 = ImageStore.Import(files[f], defNum, pat);
                                document2.Description = "Imported Photo";
                                document2.MountItemNum = Convert.ToInt64(mountItemNum);
                                Documents.Update(document2);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reported and kept on disk; the next file of this group is tried for
                            // the same slot.
                            MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[f]);

                            deleteFile = false;
                        }

                        if (deleteFile == true)
                        {
                            File.Delete(files[f]);
                            // The slot is filled, so the remaining groups are skipped and the next
                            // slot starts.
                            goto nextItem;
                        }
                    }

                    // Windows file-name matching ignores case, so this upper-case pattern also
                    // matches lower-case names.
                    files = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");

                    for (int f = 0; f < files.Length; f++)
                    {
                        bool deleteFile = true;

                        try
                        {
                            if (MineMex.Properties.Settings.Default.CustomDescriptions)
                            {
                                CustomDescription customDescription = new CustomDescription(files[f]);

                                customDescription.ShowDialog();

                                StringBuilder returnString4 = new StringBuilder(256);

                                GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                                char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                                string toothString = returnString4.ToString().Trim(trimChar);

                                Document document4 = ImageStore.Import(files[f], defNum, pat);

                                document4.MountItemNum = Convert.ToInt64(mountItemNum);
                                document4.Description = returnString4.ToString();
                                document4.ToothNumbers = toothString;

                                Documents.Update(document4);
                            }
                            else
                            {

                                // Fixed-description path for files matching IMG_*.JPG.
                                Document document3 = ImageStore.Import(files[f], defNum, pat);
                                document3.MountItemNum = Convert.ToInt64(mountItemNum);
                                document3.Description = "Canon Digital Camera";
                                Documents.Update(document3);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[f]);

                            deleteFile = false;
                        }

                        if (deleteFile == true)
                        {
                            File.Delete(files[f]);

                            goto nextItem;
                        }
                    }

                    // Fourth group, tried only when the three groups before it gave this slot
                    // nothing.
                    files = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");

                    for (int f = 0; f < files.Length; f++)
                    {
                        bool deleteFile = true;

                        try
                        {
                            if (MineMex.Properties.Settings.Default.CustomDescriptions)
                            {
                                CustomDescription customDescription = new CustomDescription(files[f]);

                                customDescription.ShowDialog();

                                StringBuilder returnString4 = new StringBuilder(256);

                                GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                                char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                                string toothString = returnString4.ToString().Trim(trimChar);

                                Document document4 = ImageStore.Import(files[f], defNum, pat);

                                document4.MountItemNum = Convert.ToInt64(mountItemNum);
                                document4.Description = returnString4.ToString();
                                document4.ToothNumbers = toothString;

                                Documents.Update(document4);
                            }
                            else
                            {

                                // Fixed-description path for files matching iPhoneSnap*.jpg.
                                Document document2 = ImageStore.Import(files[f], defNum, pat);
                                document2.MountItemNum = Convert.ToInt64(mountItemNum);
                                document2.Description = "iPhone Camera";
                                Documents.Update(document2);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[f]);

                            deleteFile = false;
                        }

                        if (deleteFile == true)
                        {
                            File.Delete(files[f]);

                            goto nextItem;
                        }
                    }

                    // Fifth group, under the same one-file-per-slot rule.
                    files = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");

                    for (int f = 0; f < files.Length; f++)
                    {
                        bool deleteFile = true;

                        try
                        {

                            if (MineMex.Properties.Settings.Default.CustomDescriptions)
                            {
                                CustomDescription customDescription = new CustomDescription(files[f]);

                                customDescription.ShowDialog();

                                StringBuilder returnString4 = new StringBuilder(256);

                                GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                                char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                                string toothString = returnString4.ToString().Trim(trimChar);

                                Document document4 = ImageStore.Import(files[f], defNum, pat);

                                document4.MountItemNum = Convert.ToInt64(mountItemNum);
                                document4.Description = returnString4.ToString();
                                document4.ToothNumbers = toothString;

                                Documents.Update(document4);
                            }
                            else
                            {

                                // The Snowy and Airnef groups share the same fixed description.
                                Document document2 = ImageStore.Import(files[f], defNum, pat);
                                document2.MountItemNum = Convert.ToInt64(mountItemNum);
                                document2.Description = "Digital Camera";
                                Documents.Update(document2);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[f]);

                            deleteFile = false;
                        }

                        if (deleteFile == true)
                        {
                            File.Delete(files[f]);

                            goto nextItem;
                        }
                    }

                    // Last group; if nothing here imports either, the slot stays empty and the
                    // next slot starts.
                    files = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");

                    for (int f = 0; f < files.Length; f++)
                    {
                        bool deleteFile = true;

                        try
                        {

                            if (MineMex.Properties.Settings.Default.CustomDescriptions)
                            {
                                CustomDescription customDescription = new CustomDescription(files[f]);

                                customDescription.ShowDialog();

                                StringBuilder returnString4 = new StringBuilder(256);

                                GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                                char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                                string toothString = returnString4.ToString().Trim(trimChar);

                                Document document4 = ImageStore.Import(files[f], defNum, pat);

                                document4.MountItemNum = Convert.ToInt64(mountItemNum);
                                document4.Description = returnString4.ToString();
                                document4.ToothNumbers = toothString;

                                Documents.Update(document4);
                            }
                            else
                            {

                                Document document2 = ImageStore.Import(files[f], defNum, pat);
                                document2.MountItemNum = Convert.ToInt64(mountItemNum);
                                document2.Description = "Digital Camera";
                                Documents.Update(document2);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[f]);

                            deleteFile = false;
                        }

                        if (deleteFile == true)
                        {
                            File.Delete(files[f]);

                            // Break has the same effect as the goto in the groups above, because
                            // the label comes directly after this loop.
                            break;
                        }
                    }
                // An empty statement gives the label a place to sit at the end of the slot loop
                // body.
                nextItem: ;
                }

            }

            //Disabled
            if (returnString1.ToString() == "Disabled")
            {
                // Same category lookup and creation as the mount branch; only the import step
                // differs.
                long defNum = 0;

                // Image categories are searched again by the configured name, or by "photos" when
                // that name is blank.
                List<Def> defList = Defs.GetDefsForCategory(DefCat.ImageCats, false);

                for (int i = 0; i < defList.Count; i++)
                {
                    StringBuilder returnString2 = new StringBuilder(256);

                    GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnString2, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                    if (returnString2.ToString() != "")
                    {
                        if (defList[i].ItemName.ToLower() == returnString2.ToString().ToLower())
                        {
                            defNum = defList[i].DefNum;
                        }
                    }

                    else if (defList[i].ItemName.ToLower() == "photos")
                    {
                        defNum = defList[i].DefNum;
                    }

                }

                // No category matched, so one is created with the same name, order and item value
                // rules as in the mount branch.
                if (defNum == 0)
                {
                    //First Time Creating Imaeg/Photo Category
                    Def def = new Def();

                    StringBuilder returnString3 = new StringBuilder(256);

                    GetPrivateProfileString("OPENDENTAL", "Category", "Default", returnString3, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                    if (returnString3.ToString() != "")
                    {
                        def.ItemName = returnString3.ToString();
                    }

                    else
                    {
                        def.ItemName = "Photos";
                    }


                    def.Category = DefCat.ImageCats;
                    def.ItemValue = "XE";//Should set to XE to bypass AtoZ Check
                    def.ItemOrder = defList.Count;

                    // The returned key becomes the category for every loose import below.
                    defNum = Defs.Insert(def);

                    Cache.Refresh(InvalidType.Defs);

                }

                // One flag serves all six loops and is reset at the start of each file, so a
                // failure on one file does not stop later files from being deleted.
                bool deleteFile = true;

                bool cloudStorage = CloudStorage.IsCloudStorage;

                // Every file in each group is imported; without mount slots there is no limit on
                // the count.
                files = Directory.GetFiles(Application.LocalUserAppDataPath, "IOC_Image*.jpg");

                for (int i = 0; i < files.Length; i++)
                {
                    deleteFile = true;

                    try
                    {
                        if (MineMex.Properties.Settings.Default.CustomDescriptions)
                        {
                            // Each photo gets its own blocking description dialog when the setting
                            // is on.
                            CustomDescription customDescription = new CustomDescription(files[i]);

                            customDescription.ShowDialog();

                            StringBuilder returnString4 = new StringBuilder(256);

                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                            char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                            // The same character-set trim as in the mount branch turns "Tooth: 3"
                            // into "3".
                            string toothString = returnString4.ToString().Trim(trimChar);

                            // No MountItemNum is set in this branch, so the documents are filed
                            // loosely under the category rather than in a mount.
                            Document document4 = ImageStore.Import(files[i], defNum, pat);

                            document4.Description = returnString4.ToString();
                            document4.ToothNumbers = toothString;

                            Documents.Update(document4);
                        }
                        else
                        {
                            Document document2 = ImageStore.Import(files[i], defNum, pat);
                            document2.Description = "Intraoral Camera";
                            Documents.Update(document2);
                        }

                    }
                    catch (Exception ex)
                    {
                        // The file is kept on disk and the loop moves on to the next file, so one
                        // failure does not end the group.
                        MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[i]);

                        deleteFile = false;
                    }

                    // Deletion happens only after a successful import and update, so a kept file
                    // will be found again on the next click.
                    if (deleteFile == true)
                    {
                        File.Delete(files[i]);
                    }
                }

                cloudStorage = CloudStorage.IsCloudStorage;

                // The second group runs after the first group has finished, and its files are
                // imported in the order Directory.GetFiles returns them.
                files = Directory.GetFiles(Application.LocalUserAppDataPath, "ImportedImage*.jpg");

                for (int i = 0; i < files.Length; i++)
                {
                    deleteFile = true;

                    try
                    {
                        if (MineMex.Properties.Settings.Default.CustomDescriptions)
                        {
                            CustomDescription customDescription = new CustomDescription(files[i]);

                            customDescription.ShowDialog();

                            StringBuilder returnString2 = new StringBuilder(256);

                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString2, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                            char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                            string toothString = returnString2.ToString().Trim(trimChar);

                            Document document4 = ImageStore.Import(files[i], defNum, pat);

                            document4.Description = returnString2.ToString();
                            document4.ToothNumbers = toothString;

                            Documents.Update(document4);
                        }
                        else
                        {
                            // Fixed-description import for this group; tooth numbers are left as
                            // the import set them.
                            Document document2 = ImageStore.Import(files[i], defNum, pat);
                            document2.Description = "Imported Photo";
                            Documents.Update(document2);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[i]);

                        deleteFile = false;
                    }

                    if (deleteFile == true)
                    {
                        File.Delete(files[i]);
                    }
                }

                cloudStorage = CloudStorage.IsCloudStorage;

                // Upper-case pattern; matching is case-insensitive on Windows.
                files = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");

                for (int i = 0; i < files.Length; i++)
                {
                    deleteFile = true;

                    try
                    {
                        if (MineMex.Properties.Settings.Default.CustomDescriptions)
                        {
                            CustomDescription customDescription = new CustomDescription(files[i]);

                            customDescription.ShowDialog();

                            StringBuilder returnString4 = new StringBuilder(256);

                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                            char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                            string toothString = returnString4.ToString().Trim(trimChar);

                            Document document4 = ImageStore.Import(files[i], defNum, pat);

                            document4.Description = returnString4.ToString();
                            document4.ToothNumbers = toothString;

                            Documents.Update(document4);
                        }
                        else
                        {
                            Document document3 = ImageStore.Import(files[i], defNum, pat);
                            document3.Description = "Canon Digital Camera";
                            Documents.Update(document3);
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[i]);

                        deleteFile = false;
                    }

                    if (deleteFile == true)
                    {
                        File.Delete(files[i]);
                    }
                }

                cloudStorage = CloudStorage.IsCloudStorage;

                // Fourth group; like the others, it imports every match.
                files = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");

                for (int i = 0; i < files.Length; i++)
                {
                    deleteFile = true;

                    try
                    {

                        if (MineMex.Properties.Settings.Default.CustomDescriptions)
                        {
                            CustomDescription customDescription = new CustomDescription(files[i]);

                            customDescription.ShowDialog();

                            StringBuilder returnString4 = new StringBuilder(256);

                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                            char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                            string toothString = returnString4.ToString().Trim(trimChar);

                            Document document4 = ImageStore.Import(files[i], defNum, pat);

                            document4.Description = returnString4.ToString();
                            document4.ToothNumbers = toothString;

                            Documents.Update(document4);
                        }
                        else
                        {
                            Document document2 = ImageStore.Import(files[i], defNum, pat);
                            document2.Description = "iPhone Camera";
                            Documents.Update(document2);
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[i]);

                        deleteFile = false;
                    }

                    if (deleteFile == true)
                    {
                        File.Delete(files[i]);
                    }
                }

                cloudStorage = CloudStorage.IsCloudStorage;

                // Fifth group, with the same handling for failures and deletion.
                files = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");

                for (int i = 0; i < files.Length; i++)
                {
                    deleteFile = true;

                    try
                    {
                        if (MineMex.Properties.Settings.Default.CustomDescriptions)
                        {
                            CustomDescription customDescription = new CustomDescription(files[i]);

                            customDescription.ShowDialog();

                            StringBuilder returnString4 = new StringBuilder(256);

                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                            char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                            string toothString = returnString4.ToString().Trim(trimChar);

                            Document document4 = ImageStore.Import(files[i], defNum, pat);

                            document4.Description = returnString4.ToString();
                            document4.ToothNumbers = toothString;

                            Documents.Update(document4);
                        }
                        else
                        {
                            Document document2 = ImageStore.Import(files[i], defNum, pat);
                            document2.Description = "Digital Camera";
                            Documents.Update(document2);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[i]);

                        deleteFile = false;
                    }

                    if (deleteFile == true)
                    {
                        File.Delete(files[i]);
                    }
                }

                cloudStorage = CloudStorage.IsCloudStorage;

                // Last group of the loose import.
                files = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");

                for (int i = 0; i < files.Length; i++)
                {
                    deleteFile = true;

                    try
                    {
                        if (MineMex.Properties.Settings.Default.CustomDescriptions)
                        {
                            CustomDescription customDescription = new CustomDescription(files[i]);

                            customDescription.ShowDialog();

                            StringBuilder returnString4 = new StringBuilder(256);

                            GetPrivateProfileString("OPENDENTAL", "ImageDescription", "Default", returnString4, 256, ProgramFilesx86() + "\\LANRAREL Snapshot\\Settings.ini");

                            char[] trimChar = { 'T', 'o', 'o', 't', 'h', ':', ' ' };

                            string toothString = returnString4.ToString().Trim(trimChar);

                            Document document4 = ImageStore.Import(files[i], defNum, pat);

                            document4.Description = returnString4.ToString();
                            document4.ToothNumbers = toothString;

                            Documents.Update(document4);
                        }
                        else
                        {
                            // Same fixed description as the Snowy group.
                            Document document2 = ImageStore.Import(files[i], defNum, pat);
                            document2.Description = "Digital Camera";
                            Documents.Update(document2);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unable to copy file, May be in use: " + ex.Message + ": " + files[i]);

                        deleteFile = false;
                    }

                    if (deleteFile == true)
                    {
                        File.Delete(files[i]);
                    }
                }
            }

            // The refresh lets the current module show the newly filed images. The early returns
            // above never reach it.
            FormOpenDental.S_RefreshCurrentModule(true, false, false);
        }

        /// <summary>
        /// Chooses the 32-bit Program Files folder whenever the OS is 64-bit, whatever the bitness
        /// of the process, so the settings path is the same either way.
        /// </summary>
        internal static string ProgramFilesx86()
        {
            // A pointer size of 8 means a 64-bit process. PROCESSOR_ARCHITEW6432 is set only for a
            // 32-bit process on 64-bit Windows. For example, a 32-bit process on 64-bit Windows
            // has a size of 4 but the variable set, so it takes the x86 folder.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            // Only a 32-bit process on 32-bit Windows gets here, and there the plain Program Files
            // folder is the only one.
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// This hook is called when an unhandled exception is thrown. Later in this call, a messagebox with this e.Message will be shown to the user.
        /// </summary>
        /// <param name="e"></param>
        public override void HookException(Exception e) {
            // Concatenating the exception uses its ToString, so the message includes the type,
            // message and stack trace, not just e.Message.
            MessageBox.Show("There was an error in PluginExample. Please update the plugin. "+e);
        }

    }



    /// <summary>
    /// Event data that carries one image file name for a thumbnail event.
    /// </summary>
    public class ThumbnailControllerEventArgs : EventArgs
    {
        // Summary:
        //     Constructor method for class.
        public ThumbnailControllerEventArgs(string imageFilename)
        {
            // The name is stored exactly as passed, in a public field that handlers can read or
            // overwrite.
            ImageFilename = imageFilename;
        }

        // Summary:
        //     Name of the image.
        public string ImageFilename;

    }
}
