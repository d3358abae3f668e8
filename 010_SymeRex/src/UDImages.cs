using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using CodeBase;
using OpenDentBusiness;

namespace SymeRex
{
    /// <summary>
    /// Files captured pictures as a mount of the patient: a mount, its items, and one image
    /// document for each item. Mounts and their documents go in the first image category.
    /// </summary>
    public static class UDImages
    {
        /// <summary>A new mount of the patient for count pictures; the caller inserts it.</summary>
        public static Mount GetByNum(long patNum, int count)
        {
            return new Mount { PatNum = patNum, DocCategory = FirstImageCategory() };
        }

        /// <summary>The count items of a new mount, in order; the caller sets their mount and inserts them.</summary>
        public static List<MountItem> GetItemsForMount(int count)
        {
            return Enumerable.Range(1, count).Select(itemOrder => new MountItem { ItemOrder = itemOrder }).ToList();
        }

        /// <summary>
        /// Saves the picture as a JPEG document of the patient (named by the patient and the
        /// document's number, as the host names its files) shown in the mount item.
        /// </summary>
        public static void SaveImage(long patNum, Bitmap image, bool disposeImage, ImageType imgType, long mountItemNum)
        {
            Patient pat = Patients.GetPat(patNum);
            Document doc = new Document
            {
                PatNum = patNum,
                DocCategory = FirstImageCategory(),
                ImgType = imgType,
                DateCreated = DateTime.Now,
                MountItemNum = mountItemNum,
            };
            Documents.Insert(doc, pat);
            doc.FileName = pat.LName + pat.FName + doc.DocNum + ".jpg";
            image.Save(ODFileUtils.CombinePaths(ImageStore.GetPatientFolder(pat, ImageStore.GetPreferredAtoZpath()), doc.FileName), ImageFormat.Jpeg);
            Documents.Update(doc);
            if (disposeImage)
            {
                image.Dispose();
            }
        }

        static long FirstImageCategory()
        {
            return DefC.Long[(int)DefCat.ImageCats].Select(def => def.DefNum).FirstOrDefault();
        }
    }
}
