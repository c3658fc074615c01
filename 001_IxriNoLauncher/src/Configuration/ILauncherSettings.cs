/*
 * Adds a self-update flag and an app install root path to the general settings and package cache
 * contracts.
 */
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Configuration;

namespace IxriNo.Launcher.Configuration
{
    public interface ILauncherSettings : ISettingsApi, IPackageCacheSettings
    {
        bool AlwaysUpdateLauncher { get; set; }
        string AppInstallRootDirectoryPath { get; set; }
    }
}
