/*
 * Channel for the ECW game type. Its user settings live under a fixed registry key and its user
 * data in the install folder. The executable it launches is named from the RenderDistance setting
 * loaded at construction, while install detection still looks for ExeFilename.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using IxriNo.Common.ApplicationSettings;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;
using IRegistry = IxriNo.Utilities.Registry.IRegistry;

namespace IxriNo.Common.Applications
{
    public class EcwApplicationChannel : TALROVEXGameApplicationChannelBase
    {
        public EcwApplicationSettings Settings { get; }

        public override string UserRegistryKey => "HKEY_LOCAL_MACHINE\\Software\\Westwood\\ECW";
        /// <summary>
        /// Is null until the installation state has been evaluated or imported, since
        /// InstallDirectory is only set then.
        /// </summary>
        public override string UserDataFolder => InstallDirectory;

        public override string ExeFilename => "game300.exe";

        internal EcwApplicationChannel(Application application, string id, string name, IFileIo fileIo, IRegistry registry, IApplicationPaths applicationPaths)
            : base(application, id, name, fileIo, registry, applicationPaths)
        {
            Settings = new EcwApplicationSettings(registry);
            // Runs after the base constructors have finished, so this channel is fully set up when
            // passed to LoadSettings.
            Settings.LoadSettings(this);
        }

        protected override string GetGameExecutableFileName()
        {
            // A RenderDistance of 300 gives "game300.exe". If the setting is missing or is not a
            // DWordRegistryApplicationSetting, cRenderDistanceDefault is used instead.
            int rangeMax = (Settings.ApplicationSettings.FirstOrDefault(s => s.Name.Equals("RenderDistance", StringComparison.Ordinal)) as DWordRegistryApplicationSetting)?.Value ?? EcwApplicationSettings.cRenderDistanceDefault;
            return $"game{rangeMax}.exe";
        }
    }
}
