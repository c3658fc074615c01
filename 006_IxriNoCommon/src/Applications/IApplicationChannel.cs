using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxriNo.Common.Applications
{
    public interface IApplicationChannel
    {
        event EventHandler StateChanged;

        /// <summary>
        ///     Get the parent application.
        /// </summary>
        IApplication Application { get; }

        /// <summary>
        ///     Get a unique identifier denoting the channel.
        /// </summary>
        string Id { get; }

        /// <summary>
        ///     Get the human readable name of the channel.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Get the unique remote server channel name.
        /// </summary>
        string ServerChannelId { get; }

        /// <summary>
        /// Parsed from the backend's user-level string on every refresh.
        /// </summary>
        int UserLevel { get; set; }

        ApplicationChannelState CurrentState { get; set; }

        /// <summary>
        ///     Get the most up to date version available as reported from the backend services.
        /// </summary>
        Version CurrentVersion { get; set; }

        /// <summary>
        ///     Get the installed version (if any).
        /// </summary>
        Version InstalledVersion { get; }

        /// <summary>
        /// These flags are derived from CurrentState and the installed and current versions.
        /// </summary>
        bool IsUpToDate { get; }

        bool IsInstalled { get; }

        bool IsServicable { get; }

        bool IsInstalling { get; }

        /// <summary>
        ///     Get the directory where this channel was installed, or null if not installed.
        /// </summary>
        string InstallDirectory { get; }

        /// <summary>
        ///     Get the default installation directory.
        /// </summary>
        string DefaultInstallDirectory { get; }

        /// <summary>
        ///     Get the user registry key path, if supported on the platform.
        /// </summary>
        string UserRegistryKey { get; }

        /// <summary>
        ///     Get the machine-wide registry key path, if supported on the platform.
        /// </summary>
        string MachineRegistryKey { get; }

        /// <summary>
        ///     Get the user data folder (or null if not supported/available/defined)
        /// </summary>
        string UserDataFolder { get; }

        /// <summary>
        ///     Get a dictionary of all extended data.
        /// </summary>
        IReadOnlyDictionary<string, string> ExtendedData { get; }

        /// <summary>
        ///     Get the executable filename, or empty/null if invalid or not defined.
        /// </summary>
        string ExeFilename { get; }

        /// <summary>
        ///     Evaluate the local installation state of the channel and update the current state accordingly.
        /// </summary>
        void EvaluateInstallationState();

        /// <summary>
        ///     Attempt to set the install path from a given location.
        /// </summary>
        /// <param name="installPath">
        ///     A proposed path which should be validated and, if valid, accepted as the location for the
        ///     game.
        /// </param>
        bool TryImportInstallation(string installPath);

        /// <summary>
        ///     Build a pre-filled <see cref="ProcessStartInfo" /> which can be used to start the channel executable.
        /// </summary>
        ProcessStartInfo CreateProcessStartInfo();

        /// <summary>
        ///     Called before the package manifest is used to determine files to download.
        /// </summary>
        /// <param name="installDirectory">The installation directory.</param>
        /// <returns>
        ///     True if no error occurred, and filesystem changes had been made.
        /// </returns>
        bool PreInstallEvent(string installDirectory);

        /// <summary>
        ///     Called after the package manifest download has completed.
        /// </summary>
        /// <param name="installDirectory">The installation directory.</param>
        /// <returns>
        ///     True if no error occurred, and filesystem changes had been made.
        /// </returns>
        bool PostInstallEvent(string installDirectory);

        string GetExtendedDataValue(string name,
                                    string defaultValue = null);

        /// <summary>
        /// Converts the stored string to T and returns defaultValue when the name is absent.
        /// </summary>
        T GetExtendedDataValue<T>(string name,
                                  T defaultValue = default(T));
    }
}
