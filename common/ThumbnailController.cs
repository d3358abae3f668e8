using System;
using System.IO;
using System.Linq;
using System.Threading;
using Files.Helpers;

namespace CaptureCommon
{
    public delegate void ThumbnailControllerEventHandler(object sender, ThumbnailControllerEventArgs e);

    /// <summary>
    /// Hands image files to the thumbnail strip. AddFile announces one new file (OnAddScrollToBottom);
    /// AddFolder scans a folder's image files on a background thread in natural order of their
    /// names, raising OnStart, OnAdd for each file until CancelScanning is set, and OnEnd.
    /// </summary>
    public class ThumbnailController
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        public event ThumbnailControllerEventHandler OnStart;
        public event ThumbnailControllerEventHandler OnAdd;
        public event ThumbnailControllerEventHandler OnAddScrollToBottom;
        public event ThumbnailControllerEventHandler OnEnd;

        public volatile bool CancelScanning;

        public void AddFile(string imageFilename)
        {
            OnAddScrollToBottom?.Invoke(this, new ThumbnailControllerEventArgs(imageFilename));
        }

        public void AddFolder(string folderPath)
        {
            CancelScanning = false;
            new Thread(new ParameterizedThreadStart(AddFolderIntern))
            {
                IsBackground = true
            }.Start(folderPath);
        }

        private void AddFolderIntern(object folderPath)
        {
            OnStart?.Invoke(this, new ThumbnailControllerEventArgs(null));
            var files = Directory.GetFiles(folderPath.ToString())
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => Path.GetFileName(f), new NaturalStringComparer());
            foreach (string file in files)
            {
                if (CancelScanning)
                    break;
                OnAdd?.Invoke(this, new ThumbnailControllerEventArgs(file));
            }
            OnEnd?.Invoke(this, new ThumbnailControllerEventArgs(null));
        }
    }
}
