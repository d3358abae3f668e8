/*
 * Holds typed per-user settings on top of ApplicationSettingsBase, which keys each value by its
 * property name and converts the default strings in the attributes into the property's type on
 * first read. Every property goes through the base indexer: reading casts the stored object back,
 * and writing replaces it in memory. All callers share the one synchronized instance in Default,
 * so reads and writes from any thread go to the same store.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace FastSnapshot.Properties
{
    /// <summary>
    /// The program's user settings: the chosen camera, the resolution chosen for each camera
    /// ("name,width,height"), the window size and place, the snapshot folder and the capture options.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance in a thread-safe wrapper, and the static initializer
        /// creates it only once.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default is the XML form of an empty string array, so a first read gives an empty
        /// collection rather than null.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection CameraResolutionList
        {
            // The indexer key must match the property name exactly, or the base class throws
            // because it finds no such setting.
            get { return (StringCollection)this["CameraResolutionList"]; }
            // A change lives only in memory until the settings are saved.
            set { this["CameraResolutionList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CameraSelection
        {
            get { return (string)this["CameraSelection"]; }
            set { this["CameraSelection"] = value; }
        }


        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableOneClickCapture
        {
            get { return (bool)this["EnableOneClickCapture"]; }
            set { this["EnableOneClickCapture"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableStillPin
        {
            get { return (bool)this["EnableStillPin"]; }
            set { this["EnableStillPin"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableStillPinTrigger
        {
            get { return (bool)this["EnableStillPinTrigger"]; }
            set { this["EnableStillPinTrigger"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableStillPinExternalTrigger
        {
            get { return (bool)this["EnableStillPinExternalTrigger"]; }
            set { this["EnableStillPinExternalTrigger"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableVMR9
        {
            get { return (bool)this["EnableVMR9"]; }
            set { this["EnableVMR9"] = value; }
        }

        /// <summary>
        /// The Size type converter parses this string as width 813 and height 650.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("813, 650")]
        public System.Drawing.Size Size
        {
            get { return (System.Drawing.Size)this["Size"]; }
            set { this["Size"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DeleteImagesAtStartup
        {
            get { return (bool)this["DeleteImagesAtStartup"]; }
            set { this["DeleteImagesAtStartup"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FolderPath
        {
            get { return (string)this["FolderPath"]; }
            set { this["FolderPath"] = value; }
        }

        /// <summary>
        /// This parses to a rectangle at 0,0 with zero width and height.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0, 0, 0, 0")]
        public System.Drawing.Rectangle WindowPosition
        {
            get { return (System.Drawing.Rectangle)this["WindowPosition"]; }
            set { this["WindowPosition"] = value; }
        }
    }
}
