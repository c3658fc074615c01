using System;
using IxriNo.Backend.Packages;

namespace IxriNo.Launcher.Servicing
{
    /// <summary>
    /// Describes the state of a SelfUpdater
    /// </summary>
    public enum SelfUpdaterState
    {
        // No active operation
        None,

        // In the midst of checking for a new version
        CheckingForUpdate,

        // No new version available
        NoUpdatesAvailable,

        // Downloading new version
        DownloadingUpdate,

        // Update failed for some reason
        UpdateFailed
    }

    /// <summary>
    /// Interface for performing Network-based self-Update
    /// </summary>
    internal interface ISelfUpdater
    {
        /// <summary>
        /// Raised when the self updater state has changed.
        /// </summary>
        event EventHandler<SelfUpdaterState> StateChanged;

        /// <summary>
        /// Raised while downloading a new version
        /// </summary>
        event EventHandler<PackageDownloadProgress> DownloadProgress;

        /// <summary>
        /// Gets the error message of the self updater
        /// </summary>
        string ErrorMessage { get; }
    }
}
