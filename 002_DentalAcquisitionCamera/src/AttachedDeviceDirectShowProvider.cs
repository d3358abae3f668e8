/*
 * Lists the video input devices that DirectShow reports, each as an AttachedDevice built from its
 * display name and moniker string.
 */
using System.Collections.Generic;
using System.Linq;
using Accord.Video.DirectShow;

namespace Dental.Acquisition.Camera
{
    public class AttachedDeviceDirectShowProvider : IDeviceProvider
    {
        public IEnumerable<AttachedDevice> AllAttachedDevices()
        {
            // ToArray takes the list once per call, so the result does not change if devices are
            // plugged in or removed later.
            return new FilterInfoCollection(FilterCategory.VideoInputDevice)
                .OfType<FilterInfo>()
                .Select(o => new AttachedDevice(o.Name, o.MonikerString))
                .ToArray();
        }
    }
}
