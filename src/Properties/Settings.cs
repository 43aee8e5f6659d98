/*
 * Holds one synchronized settings object whose WCSetting value, the control's format settings, is
 * stored per user as XML through the configuration system.
 */
using System.Configuration;

namespace WC3d.Properties
{
	/// <summary>
	/// The control's user settings, saved between runs.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[SettingsSerializeAs(SettingsSerializeAs.Xml)]
		public WellConstructionControl.Settings WCSetting
		{
			get { return (WellConstructionControl.Settings)this["WCSetting"]; }
			set { this["WCSetting"] = value; }
		}
	}
}
