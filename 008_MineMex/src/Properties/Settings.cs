/*
 * Holds the capture window's per-user options as typed properties over the string-keyed store of
 * ApplicationSettingsBase. Each getter casts the stored object and each setter writes it back, so
 * every key string must match its property name exactly. Changes stay in memory until Save is
 * called, which the capture form does after each change. Defaults come from the attributes: every
 * flag is off except EnableVMR9, the camera selection and resolution list start empty, and the
 * window size is 813 by 646.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;

namespace MineMex.Properties
{
    /// <summary>The capture window's user settings (kept per user by the settings provider).</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so reads and writes from several threads are
        /// serialized, and every caller reaches the settings through Default.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CustomDescriptions
        {
            get { return (bool)this["CustomDescriptions"]; }
            set { this["CustomDescriptions"] = value; }
        }

        /// <summary>Entries "camera name,width,height" chosen on the capture pin's property page.</summary>
        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection CameraResolutionList
        {
            // The default XML is a serialized empty string array, so a fresh profile yields an
            // empty collection rather than null, and callers can enumerate and add to it at once.
            get { return (StringCollection)this["CameraResolutionList"]; }
            set { this["CameraResolutionList"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CameraSelection
        {
            get { return (string)this["CameraSelection"]; }
            set { this["CameraSelection"] = value; }
        }

        /// <summary>
        /// Size's type converter parses this default as width then height.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("813, 646")]
        public Size Size
        {
            get { return (Size)this["Size"]; }
            set { this["Size"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableStillPin
        {
            get { return (bool)this["EnableStillPin"]; }
            set { this["EnableStillPin"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableStillPinTrigger
        {
            get { return (bool)this["EnableStillPinTrigger"]; }
            set { this["EnableStillPinTrigger"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableStillPinExternalTrigger
        {
            get { return (bool)this["EnableStillPinExternalTrigger"]; }
            set { this["EnableStillPinExternalTrigger"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableOneClickCapture
        {
            get { return (bool)this["EnableOneClickCapture"]; }
            set { this["EnableOneClickCapture"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableVMR9
        {
            get { return (bool)this["EnableVMR9"]; }
            set { this["EnableVMR9"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DidCrash
        {
            get { return (bool)this["DidCrash"]; }
            set { this["DidCrash"] = value; }
        }
    }
}
