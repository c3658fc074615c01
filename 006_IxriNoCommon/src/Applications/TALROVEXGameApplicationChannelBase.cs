/*
 * Shared base for game channels. It reads two flags from extended data once, at construction, and
 * uses them to choose the user data folder. It launches the game from the install directory with
 * the "-launcher" argument. GetGameExecutableFileName lets a subclass launch a different file from
 * the ExeFilename that install detection checks.
 */
using System.Diagnostics;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;
using IRegistry = IxriNo.Utilities.Registry.IRegistry;

namespace IxriNo.Common.Applications
{
    public abstract class TALROVEXGameApplicationChannelBase : ApplicationChannelBase
    {
        internal TALROVEXGameApplicationChannelBase(Application application, string id, string name, IFileIo fileIo, IRegistry registry, IApplicationPaths applicationPaths)
             : base(application, id, name, fileIo, registry, applicationPaths)
        {
            // At this point the channel's own extended data is still empty, so only the
            // application's values or the defaults take effect. Later changes to extended data are
            // not re-read.
            ReadSettingsFromExtendedData();
        }

        private void ReadSettingsFromExtendedData()
        {
            UsesEngineCfg = GetExtendedDataValue(cUsesEngineCfgKey, UsesEngineCfg);
            // A true "usesRenFolder" keeps user data in the install folder instead of documents.
            IsUserDataInDocumentsFolder = !GetExtendedDataValue(cUsesRenFolderKey, false);
        }

        #region Extended Data keys

        private const string cUsesEngineCfgKey = "usesEngineCfg";
        private const string cUsesRenFolderKey = "usesRenFolder";

        #endregion

        public bool UsesEngineCfg { get; private set; }

        /// <summary>
        /// Before installation InstallDirectory is null, so this falls back to the relative
        /// DefaultInstallDirectory.
        /// </summary>
        public override string UserDataFolder => IsUserDataInDocumentsFolder ? base.UserDataFolder : (InstallDirectory ?? DefaultInstallDirectory);

        protected bool IsUserDataInDocumentsFolder { get; private set; } = true;
        public override string ExeFilename => "game.exe";

        public override ProcessStartInfo CreateProcessStartInfo()
        {
            // InstallDirectory must already be set; Path.Combine rejects null.
            return new ProcessStartInfo
            {
                FileName = System.IO.Path.Combine(InstallDirectory, GetGameExecutableFileName()),
                WorkingDirectory = InstallDirectory,
                Arguments = "-launcher",
            };
        }

        protected virtual string GetGameExecutableFileName()
        {
            return ExeFilename;
        }
    }
}
