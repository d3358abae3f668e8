// Stand-in for the dental host program's business layer (namespace OpenDentBusiness) and its
// CodeBase helpers, not rebuilt here: the members that the plug-ins 008 and 010 call, old and new
// host versions side by side (DefC.Long and Defs.GetDefsForCategory, Mounts.Insert and
// Mounts.CreateMountFromDef). Its tables are kept in one Store that the host's start reads from
// and writes to OpenDentalStore.xml in the images folder; imported files are copied into the
// patient's folder there. Rows are handed out and kept as copies, as a database would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using CodeBase;

namespace OpenDentBusiness
{
    /// <summary>Base class of a plug-in: the host sets Host, calls LaunchToolbarButton for the
    /// plug-in's toolbar button and the hook methods at its hook points.</summary>
    public abstract class PluginBase
    {
        public abstract Form Host { get; set; }

        public virtual bool HookMethod(object sender, string hookName, params object[] parameters)
        {
            return false;
        }

        public virtual bool HookAddCode(object sender, string hookName, params object[] parameters)
        {
            return false;
        }

        public virtual void LaunchToolbarButton(long patNum)
        {
        }

        public virtual void HookException(Exception e)
        {
        }
    }

    public enum DefCat { ImageCats }

    public enum InvalidType { Defs }

    public enum ImageType { Document, Photo }

    /// <summary>A row of a table: its primary key, and a copy of it.</summary>
    public abstract class TableBase
    {
        internal abstract long Key { get; set; }

        internal T Copy<T>() where T : TableBase
        {
            return (T)MemberwiseClone();
        }
    }

    public class Patient : TableBase
    {
        [XmlAttribute] public long PatNum;
        [XmlAttribute] public string LName;
        [XmlAttribute] public string FName;
        [XmlAttribute] public string ImageFolder;
        internal override long Key { get { return PatNum; } set { PatNum = value; } }
    }

    /// <summary>A definition; those of category ImageCats are the image categories.</summary>
    public class Def : TableBase
    {
        [XmlAttribute] public long DefNum;
        [XmlAttribute] public DefCat Category;
        [XmlAttribute] public string ItemName;
        [XmlAttribute] public string ItemValue;
        [XmlAttribute] public int ItemOrder;
        internal override long Key { get { return DefNum; } set { DefNum = value; } }
    }

    public class MountDef : TableBase
    {
        [XmlAttribute] public long MountDefNum;
        [XmlAttribute] public string Description;
        internal override long Key { get { return MountDefNum; } set { MountDefNum = value; } }
    }

    /// <summary>One slot of a mount definition; a mount made from the definition gets one item per slot.</summary>
    public class MountItemDef
    {
        [XmlAttribute] public long MountDefNum;
        [XmlAttribute] public int ItemOrder;
    }

    public class Mount : TableBase
    {
        [XmlAttribute] public long MountNum;
        [XmlAttribute] public long PatNum;
        [XmlAttribute] public long DocCategory;
        /// <summary>Filled by Mounts.CreateMountFromDef; not stored.</summary>
        [XmlIgnore] public List<MountItem> ListMountItems;
        internal override long Key { get { return MountNum; } set { MountNum = value; } }
    }

    public class MountItem : TableBase
    {
        [XmlAttribute] public long MountItemNum;
        [XmlAttribute] public long MountNum;
        [XmlAttribute] public int ItemOrder;
        internal override long Key { get { return MountItemNum; } set { MountItemNum = value; } }
    }

    /// <summary>An image or file of a patient, FileName in the patient's folder.</summary>
    public class Document : TableBase
    {
        [XmlAttribute] public long DocNum;
        [XmlAttribute] public long PatNum;
        [XmlAttribute] public string FileName;
        [XmlAttribute] public long DocCategory;
        [XmlAttribute] public ImageType ImgType;
        [XmlAttribute] public DateTime DateCreated;
        [XmlAttribute] public string Description;
        [XmlAttribute] public string ToothNumbers;
        [XmlAttribute] public long MountItemNum;
        internal override long Key { get { return DocNum; } set { DocNum = value; } }
    }

    /// <summary>The host's database: every table, read from and written to one XML file.</summary>
    public class Store
    {
        public List<Patient> ListPatients = new List<Patient>();
        public List<Def> ListDefs = new List<Def>();
        public List<MountDef> ListMountDefs = new List<MountDef>();
        public List<MountItemDef> ListMountItemDefs = new List<MountItemDef>();
        public List<Mount> ListMounts = new List<Mount>();
        public List<MountItem> ListMountItems = new List<MountItem>();
        public List<Document> ListDocuments = new List<Document>();

        internal static Store Current = new Store();

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(Store));

        static string FilePath => ODFileUtils.CombinePaths(ImageStore.GetPreferredAtoZpath(), "OpenDentalStore.xml");

        internal static void Load()
        {
            if (File.Exists(FilePath))
            {
                using (Stream stream = File.OpenRead(FilePath))
                {
                    Current = (Store)serializer.Deserialize(stream);
                }
            }
        }

        internal static void Save()
        {
            Directory.CreateDirectory(ImageStore.GetPreferredAtoZpath());
            using (Stream stream = File.Create(FilePath))
            {
                serializer.Serialize(stream, Current);
            }
        }

        /// <summary>Keeps a copy of the row under the table's next key, which it also sets on the row and returns.</summary>
        internal static long Insert<T>(List<T> table, T row) where T : TableBase
        {
            row.Key = table.Count == 0 ? 1 : table.Max(r => r.Key) + 1;
            table.Add(row.Copy<T>());
            return row.Key;
        }

        internal static void Update<T>(List<T> table, T row) where T : TableBase
        {
            int index = table.FindIndex(r => r.Key == row.Key);
            if (index >= 0)
            {
                table[index] = row.Copy<T>();
            }
        }

        internal static List<T> Select<T>(IEnumerable<T> rows) where T : TableBase
        {
            return rows.Select(r => r.Copy<T>()).ToList();
        }
    }

    public static class Patients
    {
        /// <summary>The patient of that number, made on first use with a name and an image
        /// folder ("Patient" and the number). There is no patient 0.</summary>
        public static Patient GetPat(long patNum)
        {
            if (patNum == 0)
            {
                return null;
            }
            Patient pat = Store.Current.ListPatients.Find(p => p.PatNum == patNum);
            if (pat == null)
            {
                pat = new Patient { PatNum = patNum, LName = "Patient", FName = patNum.ToString(), ImageFolder = "Patient" + patNum };
                Store.Current.ListPatients.Add(pat);
            }
            return pat.Copy<Patient>();
        }
    }

    /// <summary>The cache of definitions by category (older host versions), indexed by (int)DefCat.</summary>
    public static class DefC
    {
        public static Def[][] Long;
    }

    public static class Defs
    {
        public static long Insert(Def def)
        {
            return Store.Insert(Store.Current.ListDefs, def);
        }

        /// <summary>The cached definitions of the category, in their order.</summary>
        public static List<Def> GetDefsForCategory(DefCat defCat, bool isShort)
        {
            return Store.Select(DefC.Long[(int)defCat]);
        }
    }

    public static class Cache
    {
        /// <summary>Reloads the named caches from the store.</summary>
        public static void Refresh(params InvalidType[] arrayITypes)
        {
            if (arrayITypes.Contains(InvalidType.Defs))
            {
                DefC.Long = Enum.GetValues(typeof(DefCat)).Cast<DefCat>()
                    .Select(cat => Store.Select(Store.Current.ListDefs.Where(d => d.Category == cat).OrderBy(d => d.ItemOrder)).ToArray())
                    .ToArray();
            }
        }
    }

    public static class MountDefs
    {
        public static List<MountDef> GetDeepCopy(bool isShort)
        {
            return Store.Select(Store.Current.ListMountDefs);
        }
    }

    public static class Mounts
    {
        public static long Insert(Mount mount)
        {
            return Store.Insert(Store.Current.ListMounts, mount);
        }

        /// <summary>Inserts a mount of the patient in the category, with one item per slot of the definition.</summary>
        public static Mount CreateMountFromDef(MountDef mountDef, long patNum, long docCategory)
        {
            Mount mount = new Mount { PatNum = patNum, DocCategory = docCategory, ListMountItems = new List<MountItem>() };
            Insert(mount);
            foreach (MountItemDef itemDef in Store.Current.ListMountItemDefs.Where(d => d.MountDefNum == mountDef.MountDefNum).OrderBy(d => d.ItemOrder))
            {
                MountItem item = new MountItem { MountNum = mount.MountNum, ItemOrder = itemDef.ItemOrder };
                MountItems.Insert(item);
                mount.ListMountItems.Add(item);
            }
            return mount;
        }
    }

    public static class MountItems
    {
        public static long Insert(MountItem mountItem)
        {
            return Store.Insert(Store.Current.ListMountItems, mountItem);
        }

        public static List<MountItem> GetItemsForMount(long mountNum)
        {
            return Store.Select(Store.Current.ListMountItems.Where(i => i.MountNum == mountNum).OrderBy(i => i.ItemOrder));
        }
    }

    public static class Documents
    {
        public static long Insert(Document doc, Patient pat)
        {
            return Store.Insert(Store.Current.ListDocuments, doc);
        }

        public static void Update(Document doc)
        {
            Store.Update(Store.Current.ListDocuments, doc);
        }
    }

    /// <summary>Images are kept in local folders here, never in the cloud.</summary>
    public static class CloudStorage
    {
        public static bool IsCloudStorage => false;
    }

    public static class ImageStore
    {
        /// <summary>The images folder: environment OPENDENTAL_IMAGES, else OpenDentImages in the working folder.</summary>
        public static string GetPreferredAtoZpath()
        {
            return Environment.GetEnvironmentVariable("OPENDENTAL_IMAGES") ?? Path.Combine(Environment.CurrentDirectory, "OpenDentImages");
        }

        /// <summary>The patient's folder, made when missing: its ImageFolder under the folder of its first letter.</summary>
        public static string GetPatientFolder(Patient pat, string AtoZpath)
        {
            string folder = ODFileUtils.CombinePaths(ODFileUtils.CombinePaths(AtoZpath, pat.ImageFolder.Substring(0, 1).ToUpper()), pat.ImageFolder);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Copies the file into the patient's folder (a name already there gets _1, _2 …
        /// before its extension) and inserts its document in the category.</summary>
        public static Document Import(string pathImportFrom, long docCategory, Patient pat)
        {
            string folder = GetPatientFolder(pat, GetPreferredAtoZpath());
            string extension = Path.GetExtension(pathImportFrom);
            string fileName = Path.GetFileName(pathImportFrom);
            for (int n = 1; File.Exists(ODFileUtils.CombinePaths(folder, fileName)); n++)
            {
                fileName = Path.GetFileNameWithoutExtension(pathImportFrom) + "_" + n + extension;
            }
            File.Copy(pathImportFrom, ODFileUtils.CombinePaths(folder, fileName));
            Document doc = new Document
            {
                PatNum = pat.PatNum,
                FileName = fileName,
                DocCategory = docCategory,
                ImgType = new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" }.Contains(extension.ToLower()) ? ImageType.Photo : ImageType.Document,
                DateCreated = DateTime.Now,
            };
            Documents.Insert(doc, pat);
            return doc;
        }
    }
}

namespace CodeBase
{
    public static class ODFileUtils
    {
        public static string CombinePaths(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }
    }
}
