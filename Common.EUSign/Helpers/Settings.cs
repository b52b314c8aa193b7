using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Common.EUSign.Helpers
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
	public static class Settings
	{
		#region AnotherSettingsService

		/// <summary>
		/// Renaming this key orphans any value already saved under the old one.
		/// </summary>
		const string SettingsKey = "settings_key";
		static readonly string SettingsDefault = string.Empty;

		#endregion

		static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		public static string GeneralSettings
		{
			get
			{
				// Returns an empty string until a value has been saved.
				return AppSettings.GetValueOrDefault (SettingsKey, SettingsDefault, null);
			}
			set
			{
				AppSettings.AddOrUpdateValue (SettingsKey, value, null);
			}
		}
	}
}
