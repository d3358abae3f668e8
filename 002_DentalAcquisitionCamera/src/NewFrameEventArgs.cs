/*
 * Event data for a captured frame. It holds the original frame, its parameters, the acquisition
 * context and a list of post-processors that receivers can add to.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Dental.Acquisition.Camera
{
    public class NewFrameEventArgs: EventArgs
    {
        public AcquisitionContext Context { get; }
        public List<IFramePostProcessor> PostProcessors { get; }
        public Dictionary<string, object> FrameParameters { get; }
        public BitmapSource OriginalFrame { get; }
        public BitmapSource Frame
        {
            get
            {
                // Every read clones the original and runs the processors in list order, so the
                // processors only see a copy. Each access returns a new frozen frame, which makes
                // it usable from other threads.
                var frame = OriginalFrame.Clone();
                foreach (var processor in PostProcessors) processor.Process(ref frame, Context);
                frame.Freeze();
                return frame;
            }
        }

        public NewFrameEventArgs(BitmapSource frame, Dictionary<string, object> frameParameters, AcquisitionContext context)
        {
            FrameParameters                        = frameParameters;
            Context                                = context;
            PostProcessors                         = new List<IFramePostProcessor>();
            OriginalFrame                          = frame;
        }
    }
}
