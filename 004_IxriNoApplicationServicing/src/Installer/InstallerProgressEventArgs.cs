using System;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Provides event data for an installers's <see cref="IInstaller.PercentComplete"/> property value changed
    /// event
    /// </summary>
    public class InstallerProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The total number of bytes that must be downloaded by the installer
        /// </summary>
        public long DownloadSize { get; }

        /// <summary>
        /// The total number of bytes that have already been downloaded by the installer
        /// </summary>
        public long DownloadedSize { get; }

        /// <summary>
        /// The percentage of the installation that is complete
        /// </summary>
        public double PercentComplete { get; }

        /// <summary>
        /// Initialises a new <see cref="InstallerProgressEventArgs"/> instance
        /// </summary>
        /// <param name="downloadSize">
        /// The total number of bytes that must be downloaded by the installer
        /// </param>
        /// <param name="downloadedSize">
        /// The total number of bytes that have already been downloaded by the installer
        /// </param>
        /// <param name="percentComplete">
        /// The percentage of the installation that is complete
        /// </param>
        public InstallerProgressEventArgs(long downloadSize, long downloadedSize, double percentComplete)
        {
            // These are sums over all actions; an action that never reports download progress adds
            // 0 to both totals.
            DownloadSize = downloadSize;
            DownloadedSize = downloadedSize;
            // Percent complete comes from the installer's own value, not from the byte counts.
            PercentComplete = percentComplete;
        }
    }
}
