/*
 * Tracks one installable channel of an application: whether it is installed, where, and at which
 * version. It guards state transitions and answers layered extended-data lookups.
 * EvaluateInstallationState first trusts the version and directory recorded under
 * MachineRegistryKey, then tries auto-import from registry locations named in extended data, and
 * otherwise marks the channel not installed. A successful import writes the found version and
 * directory back to that key, so the next evaluation finds them directly. Subclasses supply the
 * executable name and launch info, and may override paths, import and install hooks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Extensions;
using IxriNo.Utilities.Registry;
using IRegistry = IxriNo.Utilities.Registry.IRegistry;

namespace IxriNo.Common.Applications
{
    public abstract class ApplicationChannelBase : IApplicationChannel
    {
        public event EventHandler StateChanged;

        private readonly IFileIo mFileIo;
        private readonly IRegistry mRegistry;
        private readonly Application mApplication;
        private readonly IApplicationPaths mApplicationPaths;
        /// <summary>
        /// Starts at NotInstalled so that the constructor's switch to None passes both guards in
        /// the CurrentState setter.
        /// </summary>
        private ApplicationChannelState mCurrentState = ApplicationChannelState.NotInstalled;

        internal ApplicationChannelBase(Application application, string id, string name, IFileIo fileIo, IRegistry registry, IApplicationPaths applicationPaths)
        {
            mApplication = application ?? throw new ArgumentNullException(nameof(application));
            Id = id;
            Name = name;
            mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
            mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
            mApplicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));

            CurrentState = ApplicationChannelState.None;
        }

        public IApplication Application => mApplication;
        public string Id { get; }
        public string Name { get; }
        /// <summary>
        /// Falls back to Id when neither the channel nor the application defines "serverchannel".
        /// </summary>
        public string ServerChannelId => GetExtendedDataValue("serverchannel", Id);
        public int UserLevel { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; private set; }
        public string InstallDirectory { get; private set; }
        /// <summary>
        /// No separator is inserted after the company key. With category "games", application id
        /// "abc" and channel id "beta", the result is that key followed by "games\abc-beta\",
        /// ending in a backslash.
        /// </summary>
        public virtual string MachineRegistryKey => $@"{mApplicationPaths.CompanyLocalMachineRegistryKey}{Application.Category}\{Application.Id}-{Id}\";
        public virtual string UserRegistryKey => $@"{mApplicationPaths.CompanyCurrentUserRegistryKey}{Application.Category}\{Application.Id}-{Id}\";
        public virtual string UserDataFolder => Path.Combine(mApplicationPaths.CompanyDocumentsDirectory, $@"{Application.Category}\{Application.Id}-{Id}");

        /// <summary>
        /// Is a relative path with no root, of the form Category\ApplicationId-ChannelId\.
        /// </summary>
        public virtual string DefaultInstallDirectory => $@"{Application.Category}\{Application.Id}-{Id}\";

        public ApplicationChannelState CurrentState
        {
            get => mCurrentState;
            set
            {
                // Repairing, Updating and Uninstalling are accepted only from Installed; for
                // example, NotInstalled to Updating throws. Installing is refused only from
                // Installed. Every other assignment, including setting the same state again, is
                // accepted and raises StateChanged.
                if (mCurrentState != ApplicationChannelState.Installed && value is ApplicationChannelState.Repairing or ApplicationChannelState.Updating or ApplicationChannelState.Uninstalling)
                {
                    throw new InvalidOperationException("Cannot repair, update or uninstall an application channel that is not in the 'installed' state");
                }
                if (mCurrentState == ApplicationChannelState.Installed && value == ApplicationChannelState.Installing)
                {
                    throw new InvalidOperationException("Cannot install an application channel that is in the 'installed' state");
                }

                mCurrentState = value;
                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Counts None and the maintenance states as installed, not only Installed.
        /// </summary>
        public bool IsInstalled => CurrentState != ApplicationChannelState.NotInstalled && CurrentState != ApplicationChannelState.Installing;

        public virtual bool IsServicable => GetExtendedDataValue("application.isservicable", true);

        /// <summary>
        /// Version.Equals compares every component. The result is false when either version is
        /// null.
        /// </summary>
        public bool IsUpToDate => InstalledVersion is not null && InstalledVersion.Equals(CurrentVersion);

        public bool IsInstalling => CurrentState == ApplicationChannelState.Installing
            || CurrentState == ApplicationChannelState.Updating
            || CurrentState == ApplicationChannelState.Uninstalling
            || CurrentState == ApplicationChannelState.Repairing;

        public abstract string ExeFilename { get; }

        public abstract ProcessStartInfo CreateProcessStartInfo();

        public void EvaluateInstallationState()
        {
            // The recorded registry entry takes priority. Auto-import is tried only when that
            // entry is missing or no longer points at an existing executable.
            if (TryGetInstalledVersion(out string installDirectory, out Version installedVersion))
            {
                InstalledVersion = installedVersion;
                InstallDirectory = installDirectory;
                CurrentState = ApplicationChannelState.Installed;
            }
            else if (TryAutoImport())
            {
                // TryImportInstallation has already set Installed, so this assignment raises
                // StateChanged a second time.
                CurrentState = ApplicationChannelState.Installed;
            }
            else
            {
                CurrentState = ApplicationChannelState.NotInstalled;
            }
        }

        private bool TryAutoImport()
        {
            // Both keys must be present. The path value may list several registry paths separated
            // by '¦', and they are tried in order until one imports.
            string regpaths = GetExtendedDataValue("channel.import.auto.regpath", null);
            string regkey = GetExtendedDataValue("channel.import.auto.regkey", null);
            if (regpaths is null || regkey is null) { return false; }

            string[] paths = regpaths.Split('¦');

            foreach (var regpath in paths)
            {
                if (TryImportFromRegistryPath(regpath, regkey))
                {
                    return true;
                }
            }

            return false;
        }

        private bool TryImportFromRegistryPath(string regpath, string regkey)
        {
            // Tries the 32-bit registry view first. If a value is found there but its import
            // fails, the 64-bit view is still tried.
            string autoImportPath = mRegistry.ReadString(regpath, regkey, null, RegistryView.Registry32);
            if (autoImportPath != null)
            {
                if (TryImportInstallation(autoImportPath)) { return true; }
            }

            autoImportPath = mRegistry.ReadString(regpath, regkey, null, RegistryView.Registry64);
            if (autoImportPath != null)
            {
                if (TryImportInstallation(autoImportPath)) { return true; }
            }

            return false;
        }

        public bool TryImportInstallation(string installPath)
        {
            if (DoTryImportInstallation(installPath))
            {
                // Persists the import to the machine key so that TryGetInstalledVersion succeeds
                // on later evaluations without importing again.
                mRegistry.WriteString(MachineRegistryKey, "InstalledVersion", InstalledVersion.ToString());
                mRegistry.WriteString(MachineRegistryKey, "InstallDir", InstallDirectory);

                CurrentState = ApplicationChannelState.Installed;
                return true;
            }
            return false;
        }

        protected virtual bool DoTryImportInstallation(string installPath)
        {
            // The "channel.import.exefilename" extended-data value can replace ExeFilename as the
            // file looked for inside a directory.
            string exeFilename = GetExtendedDataValue("channel.import.exefilename", ExeFilename);

            // First treats installPath as a path to an existing file. Only if that file does not
            // exist is the executable name appended, treating installPath as the folder.
            if (mFileIo.Exists(installPath))
            {
                InstallDirectory = Path.GetDirectoryName(Path.GetFullPath(installPath));
                // No version is read from the files, so the imported installation is assumed to be
                // at CurrentVersion.
                InstalledVersion = CurrentVersion;

                return true;
            }

            installPath = Path.Combine(installPath, exeFilename);

            if (mFileIo.Exists(installPath))
            {
                InstallDirectory = Path.GetDirectoryName(Path.GetFullPath(installPath));
                InstalledVersion = CurrentVersion;

                return true;
            }

            return false;
        }

        protected virtual bool TryGetInstalledVersion(out string installDirectory, out Version installedVersion)
        {
            // Requires three things: a recorded version, an InstallDir that exists on disk, and
            // the executable inside that directory. If any is missing, both outputs are cleared
            // and the method returns false.
            installedVersion = mRegistry.ReadVersionString(MachineRegistryKey, "InstalledVersion", null);
            if (installedVersion is not null)
            {
                installDirectory = mRegistry.ReadString(MachineRegistryKey, "InstallDir", null);
                if (installDirectory is not null && Directory.Exists(installDirectory))
                {
                    // Normalises the path and adds a trailing backslash, so InstallDirectory looks
                    // like "C:\Games\abc-beta\".
                    installDirectory = Path.GetFullPath(installDirectory) + @"\";

                    if (mFileIo.Exists(Path.Combine(installDirectory, ExeFilename)))
                    {
                        return true;
                    }
                }
            }
            installedVersion = null;
            installDirectory = null;
            return false;
        }
        private void NotifyStateChanged()
        {
            StateChanged?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Both install hooks return true by default, so subclasses override only the steps they
        /// need.
        /// </summary>
        public virtual bool PreInstallEvent(string installDirectory)
        {
            return true;
        }

        public virtual bool PostInstallEvent(string installDirectory)
        {
            return true;
        }

        public IReadOnlyDictionary<string, string> ExtendedData => mExtendedData;
        /// <summary>
        /// Uses a case-insensitive comparer, so channel keys match regardless of case.
        /// </summary>
        private readonly Dictionary<string, string> mExtendedData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void SetExtendedDataValue(string name, string value)
        {
            mExtendedData[name] = value;
        }

        public string GetExtendedDataValue(string name, string defaultValue = null)
        {
            // A key set on the channel hides the application's value for the same key. Only when
            // the channel lacks the key is the application, and then defaultValue, consulted.
            if (mExtendedData.TryGetValue(name, out string value)) { return value; }

            return Application.GetExtendedDataValue(name, defaultValue);
        }

        public T GetExtendedDataValue<T>(string key, T defaultValue = default)
        {
            string value = GetExtendedDataValue(key, null);

            if (value is not null)
            {
                try
                {
                    // Any conversion failure is swallowed and defaultValue returned instead. For
                    // example, "yes" requested as bool gives the default.
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch
                {

                }
            }

            return defaultValue;
        }

        public void ClearExtendedDataValues()
        {
            mExtendedData.Clear();
        }
    }
}
