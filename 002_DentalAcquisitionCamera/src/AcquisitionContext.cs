/*
 * Holds the acquisition settings for one capture, such as orientation, flips, FDI tooth number,
 * guidance and device name, and can copy itself.
 */
using System;

namespace Dental.Acquisition.Camera
{
    public class AcquisitionContext : ICloneable
    {
        public OrientationMode OrientationModeMode { get; set; }
        public bool FlippedView { get; set; }
        public bool ApplyFlipX { get; set; }
        public bool ApplyFlipY { get; set; }
        public int CurrentFdiToothNo { get; set; }
        public int GuidanceSensitivity { get; set; }
        public bool GuidanceEnabled { get; set; }
        public bool FastAcquire { get; set; }
        public string DeviceName { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: every property value is copied, and
        /// reference-typed values are shared with the original.
        /// </summary>
        public object Clone() { return MemberwiseClone(); }
    }
}
