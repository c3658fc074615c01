/*
 * Defines an application channel whose settings come from the registry and whose game executable
 * name is built from one of those settings. The constructor creates and loads the settings right
 * after the base constructor runs, so GetGameExecutableFileName can read them. User data lives in
 * the install directory.
 */
using System.Linq;
using IxriNo.Common.ApplicationSettings;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Extensions;
using IxriNo.Utilities.Registry;

namespace IxriNo.Common.Applications
{
    public class ECWApplicationChannel 
        : TALROVEXGameApplicationChannelBase
    {
        public ECWApplicationSettings Settings
        {
            get;
        }

        public override string UserRegistryKey => @"HKEY_LOCAL_MACHINE\Software\Westwood\ECW";
        public override string UserDataFolder => InstallDirectory;
        
        internal ECWApplicationChannel(Application application, string id, string name, IFileIo fileIo, IRegistry registry, IApplicationPaths applicationPaths)
            : base(application, id, name, fileIo, registry, applicationPaths)
        {
            Settings = new ECWApplicationSettings(registry);
            Settings.LoadSettings(this);
        }

        /// <summary>
        /// Looks up the setting named exactly "RenderDistance" (ordinal, case-sensitive) and uses
        /// its DWORD value. A missing setting, or one of another type, falls back to 750, which
        /// gives "game750.exe".
        /// </summary>
        protected override string GetGameExecutableFileName()
        {
            int antialiasingSample = (Settings.ApplicationSettings.FirstOrDefault(
                                        s => s.Name.Equals(
                                            "RenderDistance",
                                            System.StringComparison.Ordinal)) as DWordRegistryApplicationSetting)?.IntValue ?? 750;
            return string.Format("game{0}.exe", antialiasingSample);
        }
    }
}
