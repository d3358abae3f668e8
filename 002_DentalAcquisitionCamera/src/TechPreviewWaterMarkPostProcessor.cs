/*
 * Post-processor that replaces each frame with a copy stamped with a centred yellow text banner
 * taken from resources. WaterMarkAnnotation draws the source frame into a DrawingVisual, places
 * the text 5 units below the top edge, and renders the result into a 96-dpi premultiplied BGRA
 * bitmap.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dental.Acquisition.Camera
{
    public class TechPreviewWaterMarkPostProcessor : IFramePostProcessor
    {
        public string Name => nameof(TechPreviewWaterMarkPostProcessor);

        public void Process(ref BitmapSource frame, AcquisitionContext context)
        {
            frame = new WaterMarkAnnotation(frame).DrawWaterMark();
        }
    }

    internal class WaterMarkAnnotation
    {
        private readonly BitmapSource _bitmap;
        /// <summary>
        /// Gap between the top of the frame and the text.
        /// </summary>
        private readonly double       _videoControlPaddingHeight = 5;
        private static readonly FontFamily DefaultFontFamily     = new FontFamily("Arial");

        public WaterMarkAnnotation(BitmapSource bitmap)
        {
            _bitmap = bitmap;
        }

        public BitmapSource DrawWaterMark()
        {
            const int dpi        = 96;

            DrawingVisual dv     = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawImage(_bitmap, new System.Windows.Rect(0, 0, _bitmap.Width, _bitmap.Height));
                FormattedText formText = new FormattedText(Properties.Resources.WaterMarkAnnotation_DrawWaterMark_Not_For_Clinical_Use, 
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(DefaultFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    28, 
                    Brushes.Yellow);
                // Width and Height are in device-independent units. For example, a 640-wide frame
                // and 200-wide text put the text's left edge at 220.
                System.Windows.Point drawingPoint    = new System.Windows.Point((_bitmap.Width/2) - (formText.Width/2), _videoControlPaddingHeight);
                dc.DrawText(formText, drawingPoint);
            }

            // The target is sized from the DIP width and height at 96 dpi, so its pixel size
            // equals the source's only when the source is also 96 dpi.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)_bitmap.Width, (int)_bitmap.Height, dpi, dpi, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(dv);
            return renderTargetBitmap;
        }
    }
}
