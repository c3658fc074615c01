using System;
using System.IO;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Configuration;
using IxriNo.Utilities.Environment;

namespace IxriNo.Launcher.Configuration
{
    /// <summary>
    /// Launcher configuration. Reads and persists local configuration settings
    /// (normally stored in %APPDATA%, under Launcher/settings.json).
    /// </summary>
    class LauncherSettings : JsonSettingsFile, ILauncherSettings
    {
        /// <summary>
        /// These are the keys inside settings.json. Renaming one orphans any value users have
        /// already saved under the old key.
        /// </summary>
        private const string cAlwaysUpdateLauncherSettingPath = "alwaysUpdateLauncher";
        private const string cAppInstallRootDirectoryPathSettingPath = "appInstallPath";
        private const string cPackageCacheDirectoryPathSettingPath = "packageCachePath";

        private readonly IApplicationPaths mPaths;

        /// <summary>
        /// Gets/sets a value indicating whether the updater should be run on startup.
        /// </summary>
        public bool AlwaysUpdateLauncher
        {
            get { return GetSetting(cAlwaysUpdateLauncherSettingPath, false); }
            // Setting the value back to false removes the entry, so the file keeps only values
            // that differ from the default.
            set { SetSettingOrDeleteIfDefault(cAlwaysUpdateLauncherSettingPath, value, false); }
        }

        /// <summary>
        /// Gets/sets the application install path. Returns the default if no value is set.
        /// </summary>
        public string AppInstallRootDirectoryPath
        {
            get
            {
                // When the setting is absent, the path falls back to Program Files (x86)\IxriNo.
                // The lambda means the default is computed only when it is needed.
                return GetSetting(cAppInstallRootDirectoryPathSettingPath, () =>
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                        "IxriNo"), true);
            }
            set { SetSetting(cAppInstallRootDirectoryPathSettingPath, value); }
        }

        /// <summary>
        /// Gets/sets the packages cache directory. Returns the default if no value is set.
        /// </summary>
        public string PackageCacheDirectoryPath
        {
            get { return GetSetting(cPackageCacheDirectoryPathSettingPath, () => Path.Combine(mPaths.AppDataDirectory, "package-cache"), true); }
            set { SetSetting(cPackageCacheDirectoryPathSettingPath, value); }
        }

        /// <summary>
        /// Settings are loaded eagerly, so a missing or unreadable file leaves defaults in place
        /// rather than failing construction.
        /// </summary>
        public LauncherSettings(IApplicationPaths paths, IFileIo fileIo)
            : base(fileIo)
        {
            mPaths = paths ?? throw new ArgumentNullException("paths");

            LoadSettings();
        }
         
        private string GetConfigFilePath()
        {
            // Store launcher settings in the local data directory (Roaming profile). This is user-specific settings, but
            // settings that should be consistent across computers for a user's convenience. 
            return Path.Combine(mPaths.CompanyAppDataDirectory, "Launcher", "settings.json");
        }

        private void LoadSettings()
        {
            string path = GetConfigFilePath();
            TryLoadFromFile(path, false);
        }

        /// <inheritdoc />
        public override void Save()
        {
            // Saving uses the same path as loading, so the two always refer to the same file.
            string path = GetConfigFilePath();
            TrySaveToFile(path);
        }
    }
}
