// Stand-in for SharpDX.DirectInput (not served) and for a joystick or foot pedal on USB. The
// device is a file named by the environment variable STANDIN_JOYSTICK: while that file exists
// the joystick is attached, under the file's name, and the numbers written in it (separated by
// spaces, commas or lines) are the buttons held down. With the variable unset there is none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Joystick,
        Gamepad,
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices,
        AttachedOnly,
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
        public string InstanceName { get; internal set; }
    }

    public class DirectInput : IDisposable
    {
        internal static readonly string DeviceFile = Environment.GetEnvironmentVariable("STANDIN_JOYSTICK");

        /// <summary>The stand-in joystick, while its file exists.</summary>
        internal static DeviceInstance Attached()
        {
            if (string.IsNullOrEmpty(DeviceFile) || !File.Exists(DeviceFile))
            {
                return null;
            }
            string name = Path.GetFileNameWithoutExtension(DeviceFile);
            using (var md5 = MD5.Create())
            {
                return new DeviceInstance { InstanceName = name, InstanceGuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name))) };
            }
        }

        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags enumerationFlags)
        {
            DeviceInstance device = Attached();
            return device != null && deviceType == DeviceType.Joystick ? new List<DeviceInstance> { device } : new List<DeviceInstance>();
        }

        public void Dispose()
        {
        }
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }
    }

    public class JoystickState
    {
        public bool[] Buttons { get; } = new bool[128];
    }

    public class Joystick : IDisposable
    {
        private readonly Guid instanceGuid;
        private bool acquired;

        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
            if (DirectInput.Attached()?.InstanceGuid != deviceGuid)
            {
                throw new SharpDXException("No such device attached.");
            }
            instanceGuid = deviceGuid;
        }

        public DeviceProperties Properties { get; } = new DeviceProperties();

        public void Acquire()
        {
            acquired = true;
        }

        public void Unacquire()
        {
            acquired = false;
        }

        public void Poll()
        {
            GetCurrentState();
        }

        public JoystickState GetCurrentState()
        {
            if (!acquired || DirectInput.Attached()?.InstanceGuid != instanceGuid)
            {
                throw new SharpDXException(acquired ? "The device is no longer attached." : "The device is not acquired.");
            }
            var state = new JoystickState();
            string text = File.ReadAllText(DirectInput.DeviceFile);
            foreach (string number in text.Split(new[] { ' ', ',', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                state.Buttons[int.Parse(number)] = true;
            }
            return state;
        }

        public void Dispose()
        {
            acquired = false;
        }
    }
}
