/*
 * Holds the launcher's editable game options and moves them between memory, a channel's per-user
 * registry key, and an engine.cfg file for channels that use one. The constructor creates the
 * Audio and Video groups that all the loading code writes into. LoadSettings either applies
 * built-in defaults or reads the registry and then lets engine.cfg override resolution, vsync and
 * window mode. SaveSettings writes the same values back to both stores, and engine.cfg failures
 * are logged rather than thrown.
 */
using System;
using IxriNo.Common.Applications;
using IxriNo.Common.EngineCfg;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Registry;

namespace IxriNo.Launcher
{
	public class GameSettings
	{
		/// <summary>
		/// Render options. Resolution keeps width in Item1 and height in Item2, which is the order
		/// the registry and engine.cfg code read and write.
		/// </summary>
		public class VideoSettings
		{
			public Tuple<int, int> Resolution { get; set; }


			public WindowMode WindowMode { get; set; }


			public bool VSyncEnabled { get; set; }


			public const int cDefaultMsaaMode = 2;


			/// <summary>
			/// A new list is built on each read, so callers cannot change the offered modes through
			/// it; the default of 2 is one of its entries.
			/// </summary>
			public System.Collections.Generic.IReadOnlyList<int> AvailableMsaaModes => new System.Collections.Generic.List<int> { 0, 2, 4, 8, 16 };


			/// <summary>
			/// Starts at 2 on construction. LoadDefaultSettings does not touch it, so a load
			/// without a channel keeps whatever value it already has.
			/// </summary>
			public int MsaaMode { get; set; } = cDefaultMsaaMode;
		}


		/// <summary>
		/// Each of the four sound groups pairs an on/off flag with a volume; the defaults use 75
		/// for every volume, and values are stored as given.
		/// </summary>
		public class AudioSettings
		{
			public bool CinematicEnabled { get; set; }


			public int CinematicVolume { get; set; }


			public bool DialogueEnabled { get; set; }


			public int DialogueVolume { get; set; }


			public bool MusicEnabled { get; set; }


			public int MusicVolume { get; set; }


			public bool Enabled { get; set; }


			public int Volume { get; set; }
		}


		public bool BackgroundDownloadingEnabled { get; set; }


		public bool EnableChatLog { get; set; }


		public bool HighQualityShadows { get; set; }


		public bool HintsEnabled { get; set; }


		public int SceneShaderDetail { get; set; }


		public int ShaderDetail { get; set; }


		public bool ShowFps { get; set; }


		public bool CameraLockedToTurret { get; set; }


		public bool DefaultToFirstPerson { get; set; }


		public int ShadowDetail { get; set; }


		/// <summary>
		/// Shared by LoadDefaultSettings and the registry fallback for Shadow_Mode, so both paths
		/// give the same shadow default.
		/// </summary>
		private const int cDefaultShadowDetail = 3;


		public int TextureDetailReduction { get; set; }


		private const int cDefaultTextureDetailReduction = 0;


		/// <summary>
		/// The setters are private: the constructor creates Audio and Video once and later loads
		/// only change their members, so references held by callers stay current.
		/// </summary>
		public AudioSettings Audio { get; private set; }


		public VideoSettings Video { get; private set; }


		/// <summary>
		/// Each dependency is checked for null here, so the load and save methods can use them
		/// without further checks.
		/// </summary>
		public GameSettings(IRegistry registry, IFileIo fileIo, IDiagnostics diagnostics)
		{
			mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
			mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

			Audio = new AudioSettings();
			Video = new VideoSettings();
		}


		/// <summary>
		/// Without a channel, only the built-in defaults are applied and no store is read. With
		/// one, the registry is read first and engine.cfg second, so for an engine.cfg channel the
		/// file's width, height, vsync and fullscreen mode override the registry values.
		/// </summary>
		public void LoadSettings(IApplicationChannel channel = null)
		{
			if (channel == null)
			{
				LoadDefaultSettings();
			}
			else
			{
				LoadSettings(channel.UserRegistryKey);

				// Also load from engine.cfg if supported
				if (DoesApplicationUseEngineCfg(channel))
				{
					LoadFromEngineCfg(channel);
				}
			}
		}


		/// <summary>
		/// Unlike LoadSettings, a channel is required. The registry is written first; engine.cfg is
		/// written afterwards only for qualifying channels, and a failure there is logged without
		/// undoing the registry writes.
		/// </summary>
		public void SaveSettings(IApplicationChannel channel)
		{
			if (channel == null)
			{
				throw new ArgumentNullException(nameof(channel));
			}

			SaveSettings(channel.UserRegistryKey);
			
			// Also save to engine.cfg if supported
			if (DoesApplicationUseEngineCfg(channel))
			{
				SaveToEngineCfg(channel);
			}
		}


		/// <summary>
		/// Uses the same values that the registry reads are given as fallbacks, e.g. 1024x768
		/// fullscreen with vsync on and 75 for every volume.
		/// </summary>
		private void LoadDefaultSettings()
		{
			BackgroundDownloadingEnabled = true;
			EnableChatLog = true;
			HighQualityShadows = true;
			HintsEnabled = true;
			SceneShaderDetail = 1;
			ShaderDetail = 1;
			ShowFps = true;
			CameraLockedToTurret = true;
			DefaultToFirstPerson = false;
			ShadowDetail = cDefaultShadowDetail;
			TextureDetailReduction = cDefaultTextureDetailReduction;

			Audio.CinematicEnabled = true;
			Audio.CinematicVolume = 75;
			Audio.DialogueEnabled = true;
			Audio.DialogueVolume = 75;
			Audio.MusicEnabled = true;
			Audio.MusicVolume = 75;
			Audio.Enabled = true;
			Audio.Volume = 75;

			Video.Resolution = new Tuple<int, int>(1024, 768);
			Video.WindowMode = WindowMode.Fullscreen;
			Video.VSyncEnabled = true;
		}
		/// <summary>
		/// Each value name must match the one in SaveSettings(string). Several differ from the
		/// property names: EnableChatLog is stored as ClientChatLog, ShadowDetail as Shadow_Mode,
		/// TextureDetailReduction as Texture_Resolution, and Audio.Enabled as "sound enabled".
		/// Every read uses the 32-bit registry view.
		/// </summary>
		private void LoadSettings(string basePath)
		{
			BackgroundDownloadingEnabled = mRegistry.ReadDWordAsBool(basePath, "BackgroundDownloadingEnabled", true, RegistryView.Registry32).Value;
			EnableChatLog = mRegistry.ReadDWordAsBool(basePath, "ClientChatLog", true, RegistryView.Registry32).Value;
			HighQualityShadows = mRegistry.ReadDWordAsBool(basePath, "HighQualityShadows", true, RegistryView.Registry32).Value;
			HintsEnabled = mRegistry.ReadDWordAsBool(basePath, "HintsEnabled", true, RegistryView.Registry32).Value;
			SceneShaderDetail = mRegistry.ReadDWord(basePath, "SceneShaderDetail", 1, RegistryView.Registry32).Value;
			ShaderDetail = mRegistry.ReadDWord(basePath, "ShaderDetail", 1, RegistryView.Registry32).Value;
			// ShowFps and the Options, System Settings, Sound and Render values live in subkeys
			// under basePath, not in basePath itself.
			ShowFps = mRegistry.ReadDWordAsBool(basePath + "\\Networking\\Debug", "ShowFps", true, RegistryView.Registry32).Value;
			CameraLockedToTurret = mRegistry.ReadDWordAsBool(basePath + "\\Options", "CameraLockedToTurret", true, RegistryView.Registry32).Value;
			DefaultToFirstPerson = mRegistry.ReadDWordAsBool(basePath + "\\Options", "DefaultToFirstPerson", false, RegistryView.Registry32).Value;
			ShadowDetail = mRegistry.ReadDWord(basePath + "\\System Settings", "Shadow_Mode", cDefaultShadowDetail, RegistryView.Registry32).Value;
			TextureDetailReduction = mRegistry.ReadDWord(basePath + "\\System Settings", "Texture_Resolution", cDefaultTextureDetailReduction, RegistryView.Registry32).Value;

			Audio.CinematicEnabled = mRegistry.ReadDWordAsBool(basePath + "\\Sound", "cinematic enabled", true, RegistryView.Registry32).Value;
			Audio.CinematicVolume = mRegistry.ReadDWord(basePath + "\\Sound", "cinematic volume", 75, RegistryView.Registry32).Value;
			Audio.DialogueEnabled = mRegistry.ReadDWordAsBool(basePath + "\\Sound", "dialog enabled", true, RegistryView.Registry32).Value;
			Audio.DialogueVolume = mRegistry.ReadDWord(basePath + "\\Sound", "dialog volume", 75, RegistryView.Registry32).Value;
			Audio.MusicEnabled = mRegistry.ReadDWordAsBool(basePath + "\\Sound", "music enabled", true, RegistryView.Registry32).Value;
			Audio.MusicVolume = mRegistry.ReadDWord(basePath + "\\Sound", "music volume", 75, RegistryView.Registry32).Value;
			Audio.Enabled = mRegistry.ReadDWordAsBool(basePath + "\\Sound", "sound enabled", true, RegistryView.Registry32).Value;
			Audio.Volume = mRegistry.ReadDWord(basePath + "\\Sound", "sound volume", 75, RegistryView.Registry32).Value;

			Video.Resolution = new Tuple<int, int>(
				mRegistry.ReadDWord(basePath + "\\Render", "RenderDeviceWidth", 1024, RegistryView.Registry32).Value,
				mRegistry.ReadDWord(basePath + "\\Render", "RenderDeviceHeight", 768, RegistryView.Registry32).Value);
			// The window mode is stored only as a windowed flag: true gives Windowed, and false,
			// including the false fallback, gives Fullscreen.
			var windowed = mRegistry.ReadDWordAsBool(basePath + "\\Render", "RenderDeviceWindowed", false, RegistryView.Registry32).Value;
			Video.WindowMode = windowed ? WindowMode.Windowed : WindowMode.Fullscreen;
			
			Video.VSyncEnabled = mRegistry.ReadDWordAsBool(basePath + "\\Render", "RenderDeviceForceVSync", true, RegistryView.Registry32).Value;
			Video.MsaaMode = mRegistry.ReadDWord(basePath + "\\Render", "RenderDeviceMSAAMode", VideoSettings.cDefaultMsaaMode, RegistryView.Registry32).Value;
		}


		/// <summary>
		/// Mirrors LoadSettings(string) value for value, with the same subkeys and the 32-bit view;
		/// flags and integers both go through WriteDWord.
		/// </summary>
		private void SaveSettings(string basePath)
		{
			mRegistry.WriteDWord(basePath, "BackgroundDownloadingEnabled", BackgroundDownloadingEnabled, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath, "ClientChatLog", EnableChatLog, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath, "HighQualityShadows", HighQualityShadows, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath, "HintsEnabled", HintsEnabled, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath, "SceneShaderDetail", SceneShaderDetail, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath, "ShaderDetail", ShaderDetail, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Networking\\Debug", "ShowFps", ShowFps, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Options", "CameraLockedToTurret", CameraLockedToTurret, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Options", "DefaultToFirstPerson", DefaultToFirstPerson, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\System Settings", "Shadow_Mode", ShadowDetail, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\System Settings", "Texture_Resolution", TextureDetailReduction, RegistryView.Registry32);

			mRegistry.WriteDWord(basePath + "\\Sound", "cinematic enabled", Audio.CinematicEnabled, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Sound", "cinematic volume", Audio.CinematicVolume, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Sound", "dialog enabled", Audio.DialogueEnabled, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Sound", "dialog volume", Audio.DialogueVolume, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Sound", "music enabled", Audio.MusicEnabled, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Sound", "music volume", Audio.MusicVolume, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Sound", "sound enabled", Audio.Enabled, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Sound", "sound volume", Audio.Volume, RegistryView.Registry32);

			mRegistry.WriteDWord(basePath + "\\Render", "RenderDeviceWidth", Video.Resolution.Item1, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Render", "RenderDeviceHeight", Video.Resolution.Item2, RegistryView.Registry32);
			// Any window mode other than Windowed is written as false, so after a registry round
			// trip it reads back as Fullscreen.
			mRegistry.WriteDWord(basePath + "\\Render", "RenderDeviceWindowed", Video.WindowMode == WindowMode.Windowed, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Render", "RenderDeviceForceVSync", Video.VSyncEnabled, RegistryView.Registry32);
			mRegistry.WriteDWord(basePath + "\\Render", "RenderDeviceMSAAMode", Video.MsaaMode, RegistryView.Registry32);
		}


		/// <summary>
		/// Only channels of the TALROVEX game type that report using the engine file qualify. Any other
		/// channel type returns false.
		/// </summary>
		private static bool DoesApplicationUseEngineCfg(IApplicationChannel channel)
		{
			return channel is TALROVEXGameApplicationChannelBase talroVexGameApplicationChannelBase && talroVexGameApplicationChannelBase.UsesEngineCfg;
		}


		/// <summary>
		/// A missing file leaves every value unchanged. The whole body is inside a try block, so a
		/// parse or I/O exception is logged, and values applied before the failure stay applied,
		/// e.g. a resolution set just before a later error.
		/// </summary>
		private void LoadFromEngineCfg(IApplicationChannel channel)
		{
			try
			{
				EngineCfgParser parser = new EngineCfgParser(mFileIo);
				string engineCfgPath = System.IO.Path.Combine(channel.UserDataFolder, cEngineCfgFileName);

				if (!System.IO.File.Exists(engineCfgPath))
				{
					return;
				}

				EngineCfgData cfgData = parser.ParseFile(engineCfgPath);
				EngineCfgSection renderSection = cfgData.GetSection(cEngineCfgRenderSectionName);

				if (renderSection != null)
				{
					// The resolution changes only when both Width and Height parse as integers;
					// e.g. Width=1920 with a non-numeric Height keeps the registry resolution.
					if (int.TryParse(renderSection.GetSetting(cEngineCfgWidthSettingName, null), out int width) &&
						int.TryParse(renderSection.GetSetting(cEngineCfgHeightSettingName, null), out int height))
					{
						Video.Resolution = new Tuple<int, int>(width, height);
					}

					// The file stores the inverse flag: DisableVSync=true turns VSyncEnabled off.
					if (bool.TryParse(renderSection.GetSetting(cEngineCfgDisableVSyncSettingName, null), out bool disableVSync))
					{
						Video.VSyncEnabled = !disableVSync;
					}

					if (int.TryParse(renderSection.GetSetting(cEngineCfgFullscreenModeSettingName, null), out int fullscreenMode))
					{
						// The integer is cast straight to WindowMode, matching the (int) cast used
						// when saving.
						Video.WindowMode = (WindowMode)fullscreenMode;
					}
				}
			}
			catch (Exception ex)
			{
				mDiagnostics.LogError("Failed to load settings from engine.cfg", ex);
			}
		}


		/// <summary>
		/// An existing file is parsed first, so its other sections and settings are written back
		/// along with the four updated render values; otherwise a fresh EngineCfgData is started.
		/// </summary>
		private void SaveToEngineCfg(IApplicationChannel channel)
		{
			try
			{
				EngineCfgParser parser = new EngineCfgParser(mFileIo);
				string engineCfgPath = System.IO.Path.Combine(channel.UserDataFolder, cEngineCfgFileName);

				EngineCfgData cfgData = System.IO.File.Exists(engineCfgPath)
					? parser.ParseFile(engineCfgPath)
					: new EngineCfgData();

				// With no render section yet (no engine.cfg), the section is made.
				EngineCfgSection renderSection = cfgData.GetSection(cEngineCfgRenderSectionName)
					?? cfgData.CreateSection(cEngineCfgRenderSectionName);

				// Invariant culture fixes the digit format regardless of the user's culture.
				renderSection.SetSetting(cEngineCfgWidthSettingName, Video.Resolution.Item1.ToString(System.Globalization.CultureInfo.InvariantCulture));
				renderSection.SetSetting(cEngineCfgHeightSettingName, Video.Resolution.Item2.ToString(System.Globalization.CultureInfo.InvariantCulture));
				// Inverted on the way out: vsync on is written as DisableVSync=false.
				renderSection.SetSetting(cEngineCfgDisableVSyncSettingName, Video.VSyncEnabled ? "false" : "true");
				renderSection.SetSetting(cEngineCfgFullscreenModeSettingName, string.Format($"{(int)Video.WindowMode}"));

				// When there was no file, the folder may not exist yet, so it is created before
				// SaveToFile writes into it.
				if (!System.IO.Directory.Exists(channel.UserDataFolder))
					System.IO.Directory.CreateDirectory(channel.UserDataFolder);

				parser.SaveToFile(engineCfgPath, cfgData);
			}
			catch (Exception ex)
			{
				mDiagnostics.LogError("Failed to save settings to engine.cfg", ex);
			}
		}


		/// <summary>
		/// Names used inside engine.cfg; load and save share them so the file round-trips.
		/// </summary>
		private const string cEngineCfgFileName = "engine.cfg";
		private const string cEngineCfgRenderSectionName = "Render";
		private const string cEngineCfgWidthSettingName = "Width";
		private const string cEngineCfgHeightSettingName = "Height";
		private const string cEngineCfgDisableVSyncSettingName = "DisableVSync";
		private const string cEngineCfgFullscreenModeSettingName = "FullscreenMode";

		private readonly IRegistry mRegistry;
		private readonly IFileIo mFileIo;
		private readonly IDiagnostics mDiagnostics;
	}
}
