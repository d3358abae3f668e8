/*
 * Post-processor that mirrors the frame left to right when the acquisition context asks for a flip
 * on X, and otherwise leaves the frame as it is.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dental.Acquisition.Camera
{
    public class MirrorFrameProcessor : IFramePostProcessor
    {
        public string Name => nameof(MirrorFrameProcessor);

        public void Process(ref BitmapSource frame, AcquisitionContext context)
        {
            if (context.ApplyFlipX)
            {
                var endResult = new TransformedBitmap();
                endResult.BeginInit();
                endResult.Source = frame.Clone();
                // A scale of -1 on X about the origin mirrors horizontally and keeps Y unchanged.
                endResult.Transform = new ScaleTransform(-1, 1, 0, 0);
                endResult.EndInit();
                frame = endResult;
            }
        }
    }
}
