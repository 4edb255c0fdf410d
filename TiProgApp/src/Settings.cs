namespace TiProgApp.Properties
{
	/// <summary>
	/// Application settings; their defaults are in App.config.
	/// </summary>
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// Path of the trace log file; empty turns the log off.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("TiProgApp.log")]
		public string LogFile
		{
			get { return (string)this["LogFile"]; }
		}
	}
}
