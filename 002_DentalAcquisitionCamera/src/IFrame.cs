using System.Drawing;
using System.Windows.Media.Imaging;

namespace Dental.Acquisition.Camera
{
    public interface IFrame
    {
    }

    /// <summary>
    /// A step run on a still before it is converted; its Result is stored in the frame parameters
    /// under its Name.
    /// </summary>
    public interface IFramePreProcessor
    {
        string Name { get; }
        object Result { get; }

        void Process(ref Bitmap frame, AcquisitionContext context);
    }

    /// <summary>
    /// A step run on the converted still each time NewFrameEventArgs.Frame is read.
    /// </summary>
    public interface IFramePostProcessor
    {
        string Name { get; }

        void Process(ref BitmapSource frame, AcquisitionContext context);
    }
}
