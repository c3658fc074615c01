using System;


namespace IxriNo.Utilities.Configuration
{
	/// <summary>
	/// Custom <see cref="EventArgs"/> that can be used to signal settings change events.
	/// </summary>
	public sealed class SettingEventArgs : EventArgs
	{
		/// <summary>
		/// Initialises an instance of the <see cref="SettingEventArgs"/> class.
		/// </summary>
		/// <param name="settingPath">
		/// Path or name of the setting that changed.
		/// </param>
		public SettingEventArgs(string settingPath)
		{
			// The path is stored as the caller gave it, not as the normalised dictionary key.
			SettingPath = settingPath;
		}


		/// <summary>
		/// Gets the path or name of the setting that changed.
		/// </summary>
		public string SettingPath { get; }
	}
}
