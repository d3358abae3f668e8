/*
 * Holds the per-user settings of the capture screen, kept by ApplicationSettingsBase. Each
 * property reads and writes the base indexer under its own name and casts the stored object back
 * to its type. The DefaultSettingValue string supplies the value until a value has been saved.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;

namespace Saraff.Twain.DS.Screen.Forms.Properties {

	/// <summary>
	/// The screen's user settings (the host program's user.config, as the data source runs inside it).
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase {

		/// <summary>
		/// Synchronized wraps the instance so indexer access is locked across threads. Every caller
		/// shares this one object, so a Save from any place writes every value changed so far.
		/// </summary>
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		/// <summary>Capture sizes chosen on the format page, one "device,width,height" a camera.</summary>
		[UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
		public StringCollection CameraResolutionList {
			// The default is a serialized empty string array, so before anything is saved this
			// returns an empty collection, not null.
			get { return (StringCollection)this["CameraResolutionList"]; }
			set { this["CameraResolutionList"] = value; }
		}

		/// <summary>
		/// Defaults to an empty string, meaning no camera has been chosen yet.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("")]
		public string CameraSelection {
			get { return (string)this["CameraSelection"]; }
			set { this["CameraSelection"] = value; }
		}

		/// <summary>
		/// Size's type converter parses this string into a width of 813 and a height of 721.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("813, 721")]
		public Size Size {
			get { return (Size)this["Size"]; }
			set { this["Size"] = value; }
		}

		/// <summary>
		/// An all-empty rectangle is what the getter returns until a window position has been
		/// stored.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("0, 0, 0, 0")]
		public Rectangle WindowPosition {
			get { return (Rectangle)this["WindowPosition"]; }
			set { this["WindowPosition"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool EnableStillPin {
			get { return (bool)this["EnableStillPin"]; }
			set { this["EnableStillPin"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool EnableStillPinTrigger {
			get { return (bool)this["EnableStillPinTrigger"]; }
			set { this["EnableStillPinTrigger"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool EnableStillPinExternalTrigger {
			get { return (bool)this["EnableStillPinExternalTrigger"]; }
			set { this["EnableStillPinExternalTrigger"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool EnableOneClickCapture {
			get { return (bool)this["EnableOneClickCapture"]; }
			set { this["EnableOneClickCapture"] = value; }
		}

		/// <summary>
		/// This is the only flag here whose default is true.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("True")]
		public bool EnableVMR9 {
			get { return (bool)this["EnableVMR9"]; }
			set { this["EnableVMR9"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool SingleImageTransfer {
			get { return (bool)this["SingleImageTransfer"]; }
			set { this["SingleImageTransfer"] = value; }
		}

		/// <summary>Set while the screen is open; still set at the next start after a crash.</summary>
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool DidCrash {
			get { return (bool)this["DidCrash"]; }
			set { this["DidCrash"] = value; }
		}

		/// <summary>Shows the still-pin trigger options (checkBox2, checkBox3).</summary>
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool UnHide {
			get { return (bool)this["UnHide"]; }
			set { this["UnHide"] = value; }
		}
	}
}
