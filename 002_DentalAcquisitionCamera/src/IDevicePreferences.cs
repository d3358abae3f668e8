namespace Dental.Acquisition.Camera
{
    /// <summary>
    /// The stored settings of one device; each read names the value to use when nothing is stored.
    /// </summary>
    public interface IDevicePreferences
    {
        bool GetBoolValue(string key, bool defaultValue);
        void SetBoolValue(string key, bool value);
        int GetIntValue(string key, int defaultValue);
        void SetIntValue(string key, int value);
        string GetStringValue(string key, string defaultValue);
        void SetStringValue(string key, string value);
    }

    public interface IDevicePreferencesFactory
    {
        IDevicePreferences Get(string name);
    }
}
