/*
 * Converts images between System.Drawing bitmaps and WPF BitmapSource objects in both directions.
 * There are three routes to BitmapSource: a GDI handle, a raw pixel copy, and an
 * encode-then-decode through a memory stream. There are two routes back: BMP encoding and a raw
 * pixel copy. The pixel-copy routes map only a few 24- and 32-bit formats between the two
 * libraries. The GDI-handle and pixel-copy routes to BitmapSource share a static counter that
 * forces a generation-0 garbage collection once every 256 calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dental.Acquisition.Camera
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Countdown shared by both Collect callers; it cycles 255, 254, ... 0, so from its start
        /// value of 0 the first collection runs on the 256th call.
        /// </summary>
        private static uint _collect = 0;

        /// <summary>
        /// Frees a GDI object handle; each handle that GetHbitmap returns has to be released this
        /// way.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);


        /// <summary>
        /// Creates a GDI HBITMAP from the bitmap and wraps it in a BitmapSource; the finally block
        /// deletes the handle whether or not the creation succeeds.
        /// </summary>
        public static BitmapSource ToBitmapSourceUsingGdiInterop(this Bitmap bitmap)
        {
            BitmapExtensions.Collect();
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }        
        }

        private static void Collect()
        {
            // In uint arithmetic 0 - 1 wraps to the maximum value, and masking with 0xFF turns
            // that into 255, so the counter decrements modulo 256.
            _collect = (_collect - 1) & 0xFF;
            if (_collect == 0) GC.Collect(0);
        }
        /// <summary>
        /// Builds the BitmapSource straight from the locked pixel buffer. It returns null for a
        /// null bitmap, or when LockBits or BitmapSource.Create throws.
        /// </summary>
        public static BitmapSource ToBitmapSourceUsingPixelCopy(this Bitmap bitmap)
        {
            BitmapExtensions.Collect();

            if (bitmap == null) return null;

            BitmapSource image = null;
            BitmapData bitmapData = null;

            try
            {
                // The lock keeps the source format, so the bytes match the format reported to WPF.
                // The buffer size is stride times height: a 640x480 24bpp image with stride 1920
                // gives 921600 bytes.
                bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
                image = BitmapSource.Create(bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, ConvertPixelFormat(bitmap.PixelFormat), GetBitmapPalette(bitmap), bitmapData.Scan0, bitmapData.Stride * bitmap.Height, bitmapData.Stride);
            }
            catch
            {
                image = null;
            }
            finally
            {
                // bitmapData stays null if LockBits threw, and then there is nothing to unlock.
                if (bitmapData != null) bitmap.UnlockBits(bitmapData);
            }

            return image;
        }

        /// <summary>
        /// Encodes the bitmap in the given format and decodes it with WPF, so a lossy format
        /// changes the pixels.
        /// </summary>
        public static BitmapSource ToBitmapSourceUsingBitmapSave(this Bitmap bitmap, ImageFormat format)
        {
            using (var memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, format);
                memoryStream.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad reads the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        private static BitmapPalette GetBitmapPalette(Image image)
        {
            // Returns null when there are no palette entries; otherwise it copies each entry's A,
            // R, G and B into a WPF palette in the same order.
            return image.Palette.Entries.Length == 0 ? null : new BitmapPalette(image.Palette.Entries.Select(entry => System.Windows.Media.Color.FromArgb(entry.A, entry.R, entry.G, entry.B)).ToList());
        }

        /// <summary>
        /// GDI+ 24bpp and 32bpp formats store bytes as blue, green, red (and alpha), which matches
        /// the Bgr and Bgra WPF formats. Any other format yields a default WPF PixelFormat.
        /// </summary>
        private static System.Windows.Media.PixelFormat ConvertPixelFormat(System.Drawing.Imaging.PixelFormat sourceFormat)
        {
            switch (sourceFormat)
            {
            case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                return PixelFormats.Bgr24;

            case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                return PixelFormats.Bgra32;

            case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                return PixelFormats.Bgr32;

            default:
                return new System.Windows.Media.PixelFormat();
            }
        }

        /// <summary>
        /// The reverse mapping covers four WPF formats, including premultiplied Pbgra32, which is
        /// the format the watermark post-processor renders to; anything else gives Undefined.
        /// </summary>
        private static System.Drawing.Imaging.PixelFormat ConvertPixelFormat(System.Windows.Media.PixelFormat sourceFormat)
        {
            if (sourceFormat == PixelFormats.Bgr24) return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            if (sourceFormat == PixelFormats.Bgra32) return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            if (sourceFormat == PixelFormats.Bgr32) return System.Drawing.Imaging.PixelFormat.Format32bppRgb;
            if (sourceFormat == PixelFormats.Pbgra32) return System.Drawing.Imaging.PixelFormat.Format32bppPArgb;

            return System.Drawing.Imaging.PixelFormat.Undefined;
        }

        public static Bitmap ToBitmapUsingBmpBitmapEncoder(this BitmapSource image)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                // A single frame is encoded, wrapping the whole source image.
                enc.Frames.Add(BitmapFrame.Create(image));
                enc.Save(outStream);
                // A Bitmap read from a stream needs it for its lifetime, so a copy is returned while
                // the stream is still open.
                using (var bitmap = new System.Drawing.Bitmap(outStream)) return new System.Drawing.Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Allocates a bitmap in the matching GDI+ format and copies the WPF pixels directly into
        /// its buffer, so the source's byte layout has to match that format.
        /// </summary>
        public static Bitmap ToBitmapUsingPixelCopy(this BitmapSource image)
        {
            var format     = ConvertPixelFormat(image.Format);
            var bitmap     = new Bitmap(image.PixelWidth, image.PixelHeight, format);
            var bitmapData = bitmap.LockBits(new Rectangle(System.Drawing.Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, format);

            // Int32Rect.Empty copies the whole image into a buffer sized as stride times height,
            // the same sizing used in the opposite direction.
            image.CopyPixels(Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);

            return bitmap;
        }
    }
}
