/*
 * Holds one captured camera image and exposes it to WPF as a frozen BitmapSource. The constructor
 * copies the incoming GDI+ bitmap and also keeps a converted BitmapSource. Source prefers a
 * conversion of the processed image and otherwise falls back to that stored one, passing either
 * through the overridable PostProcess. CacheToDisk writes the current Source to a PNG temporary
 * file and drops the in-memory copies, after which the image is reloaded from that file when
 * needed. Dispose and the finalizer delete the temporary file.
 */
namespace Dental.Acquisition.Camera
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Media.Imaging;

    public abstract class Frame : IFrame, IDisposable
    {
        #region Private Fields

        private Image _originalBitmap;

        private string _originalBitmapPath;

        private Image _processedBitmap;

        private string _processedBitmapPath;

        private BitmapSource _source;

        #endregion Private Fields

        #region Public Properties

        public BitmapSource Source
        {
            // Before CacheToDisk, and while no processed image has been set, ProcessedBitmap is
            // null, ConvertFromBitmap returns null and the stored _source is used. A processed
            // image is re-encoded on every read, so each call returns a new object.
            get { return PostProcess(ConvertFromBitmap(ProcessedBitmap)) ?? PostProcess(_source); }
        }

        public Dictionary<string, object> Parameters { get; }

        public int FdiToothNumber { get; set; }

        public abstract void ApplyOrientation(int fdiToothNumber);

        #endregion Public Properties

        #region Protected Properties

        protected Image OriginalBitmap
        {
            get
            {
                // After CacheToDisk the field is null, so the first read loads the Image from the
                // temporary file and keeps it until Dispose.
                return _originalBitmap ?? (_originalBitmap = Image.FromFile(_originalBitmapPath));
            }
            set { _originalBitmap = value; }
        }

        protected Image ProcessedBitmap
        {
            get
            {
                // A processed image set by a subclass wins. Otherwise, once CacheToDisk has stored
                // a path, the image reloaded from the temporary file stands in; before caching the
                // result is null.
                return _processedBitmap ?? (!string.IsNullOrEmpty(_processedBitmapPath) ? OriginalBitmap : null);
            }
            set { _processedBitmap = value; }
        }

        #endregion Protected Properties

        #region Protected Constructors

        protected Frame(Bitmap bitmap, Dictionary<string, object> frameParams, int fdiToothNo)
        {
            // The frame takes ownership of the caller's bitmap: it keeps a copy and disposes the
            // argument, so the caller must not use it afterwards.
            OriginalBitmap = new Bitmap(bitmap);
            Parameters = frameParams;
            FdiToothNumber = fdiToothNo;
            _source = ConvertFromBitmap(bitmap);
            bitmap.Dispose();
        }

        #endregion Protected Constructors

        #region Public Methods

        public virtual void CacheToDisk()
        {
            _originalBitmapPath = Path.GetTempFileName();
            // Both paths name the same file, which holds whatever Source returned at this moment,
            // with PostProcess already applied.
            _processedBitmapPath = _originalBitmapPath;

            using (var fileStream = new FileStream(_originalBitmapPath, FileMode.Create))
            {
                var pngBitmapEncoder = new PngBitmapEncoder();

                pngBitmapEncoder.Frames.Add(BitmapFrame.Create(Source));
                pngBitmapEncoder.Save(fileStream);
            }

            OriginalBitmap.Dispose();
            OriginalBitmap = null;
            _source = null;
        }

        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Private Methods

        private BitmapSource ConvertFromBitmap(Image image)
        {
            if (image == null) return null;

            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var bitmapImage = new BitmapImage();

                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // OnLoad decodes the pixels during EndInit, so the MemoryStream can be disposed
                // when the using block ends; Freeze then makes the image usable from other
                // threads.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        protected virtual BitmapSource PostProcess(BitmapSource source)
        {
            return source;
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The images go first, since one loaded from the temporary file keeps it open.
                _originalBitmap?.Dispose();
                _processedBitmap?.Dispose();

                if (!string.IsNullOrEmpty(_originalBitmapPath))
                {
                    File.Delete(_originalBitmapPath);
                }

                // After CacheToDisk both paths are the same file; File.Delete does not throw for a
                // file that is already gone.
                if (!string.IsNullOrEmpty(_processedBitmapPath))
                {
                    File.Delete(_processedBitmapPath);
                }
            }
        }

        ~Frame()
        {
            if(!string.IsNullOrEmpty(_originalBitmapPath))
                File.Delete(_originalBitmapPath);
            if (!string.IsNullOrEmpty(_processedBitmapPath))
                File.Delete(_processedBitmapPath);
        }

        #endregion Private Methods
    }
}
