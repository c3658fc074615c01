/*
 * Backs the game settings dialog. On construction it loads the channel's settings into the
 * supplied GameSettings, lists the display resolutions and picks which window modes to offer. The
 * save command writes the settings back for the same channel and then asks the window to close
 * with a true result. Draw distance is exposed only when the channel is an Ecw channel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using IxriNo.Common.Applications;
using IxriNo.UIToolkit;
using IxriNo.Utilities;

namespace IxriNo.Launcher.Dialogs
{
	public class GameSettingsViewModel : WindowViewModelBase
	{
		readonly IApplicationChannel mApplicationChannel;

		//private engine or ecw settings
		public bool IsInEcwMode => mApplicationChannel is EcwApplicationChannel;

		public int EcwRenderDistance
		{
			// Reads 0 when the channel is not an Ecw channel, and writes to such a channel are
			// dropped.
			get => (mApplicationChannel as EcwApplicationChannel)?.Settings.DrawDistance ?? 0;
			set
			{
				if (mApplicationChannel is EcwApplicationChannel ecw)
				{
					ecw.Settings.DrawDistance = value;
				}
			}
		}

		public ICommand SaveSettingsCommand { get; }

		public GameSettings Settings { get; }

		public string ApplicationName => mApplicationChannel.Application.Name + " (" + mApplicationChannel.Name + ")";

		public List<Tuple<int, int>> DisplayResolutions { get; }
		public IReadOnlyList<WindowMode> AvailableWindowModes { get; }
		/// <summary>
		/// Choices offered for EcwRenderDistance, from 150 up to 4000.
		/// </summary>
		public IReadOnlyList<int> EcwRenderDistances { get; } = new List<int>() { 150, 200, 300, 400, 500, 750, 1000, 2000, 3000, 4000 };



		public GameSettingsViewModel(IApplicationChannel applicationChannel, GameSettings gameSettings)
		{
			mApplicationChannel = applicationChannel ?? throw new ArgumentNullException(nameof(applicationChannel));

			Settings = gameSettings;
			// Runs before any binding can read Settings, so the dialog opens showing the channel's
			// current values.
			Settings.LoadSettings(mApplicationChannel);

			SaveSettingsCommand = new DelegateCommand(ExecuteSaveSettings);

			DisplayResolutions = OperatingSystemApi.EnumerateDisplayResolutions();

			// Borderless is offered only for TALROVEX game channels that use an engine config file.
			if (applicationChannel is TALROVEXGameApplicationChannelBase w3dgame && w3dgame.UsesEngineCfg)
			{
				AvailableWindowModes = new WindowMode[] { WindowMode.Windowed, WindowMode.Borderless, WindowMode.Fullscreen };
			}
			else
			{
				AvailableWindowModes = new WindowMode[] { WindowMode.Windowed, WindowMode.Fullscreen };
			}
		}

		void ExecuteSaveSettings(object obj)
		{
			Settings.SaveSettings(mApplicationChannel);
			RequestCloseWindow(true);
		}

	}
}
