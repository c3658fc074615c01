/*
 * Settings tab that binds to itself: its constructor loads the game settings, the display
 * resolutions and the launcher's app settings into its properties, and SaveSettings writes them
 * back. In the designer it stops after InitializeComponent. If loading throws, the error is logged
 * and the whole tab is disabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using IxriNo.Common.Applications;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Toolbox.News;


namespace IxriNo.Launcher
{
    public partial class TabSettings : UserControl
	{
		public GameSettings Settings { get; set; }

		public List<System.Tuple<int, int>> DisplayResolutions { get; private set; }

		public bool AlwaysUpdateLauncher { get; set; }

		public AppSettings.JoinVoiceServerChoiceValue JoinVoiceServersSetting { get; set; }
		public List<AppSettings.JoinVoiceServerChoiceValue> JoinVoiceServersOptions { get; private set; }

		public TabSettings()
		{
			InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
				return;
            }

			try
			{
				DisplayResolutions = IxriNo.Utilities.OS.EnumerateDisplayResolutions();

				Settings = new GameSettings();
				Settings.LoadSettings(null);

				AlwaysUpdateLauncher = AppSettings.Instance.AlwaysUpdateLauncher;
				JoinVoiceServersSetting = AppSettings.Instance.JoinVoiceServerChoice;
				// A fixed list of the three voice server choices offered for selection.
				JoinVoiceServersOptions = new List<AppSettings.JoinVoiceServerChoiceValue>()
				{
					AppSettings.JoinVoiceServerChoiceValue.ALWAYS_ASK,
					AppSettings.JoinVoiceServerChoiceValue.ALWAYS_JOIN,
					AppSettings.JoinVoiceServerChoiceValue.NEVER_JOIN,
                };

				// Associate
				DataContext = this;
			}
			catch (System.Exception e)
			{
				Utilities.Utilities.LogError(new System.Exception("Failed to initialise settings tab correctly", e));
				IsEnabled = false;
			}
		}

		/// <summary>
		/// Saves the game settings first, then copies the two launcher values back to
		/// AppSettings.Instance; edits in the tab reach AppSettings only when this handler runs.
		/// </summary>
		private void SaveSettings(object sender, RoutedEventArgs e)
        {
			Settings.SaveSettings(null);
			AppSettings.Instance.AlwaysUpdateLauncher = AlwaysUpdateLauncher;
			AppSettings.Instance.JoinVoiceServerChoice = JoinVoiceServersSetting;
        }
    }
}
