using System.Collections.Generic;

namespace Dental.Acquisition.Camera
{
    /// <summary>
    /// A device attached to this computer: its name and the address that opens it (for DirectShow
    /// the moniker string).
    /// </summary>
    public class AttachedDevice
    {
        public string Name { get; }
        public string DeviceAddress { get; }

        public AttachedDevice(string name, string deviceAddress)
        {
            Name = name;
            DeviceAddress = deviceAddress;
        }
    }

    public interface IDeviceProvider
    {
        IEnumerable<AttachedDevice> AllAttachedDevices();
    }
}
