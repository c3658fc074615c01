using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Describes a single installation or upgrade operation as part of a larger installation workflow
    /// </summary>
    public interface IInstallerAction
    {
        /// <summary>
        /// The GUID uniquely identifying the installer action
        /// </summary>
        Guid ActionId { get; }

        /// <summary>
        /// The name of this installer action
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The <see cref="InstallerActionState"/> enum value representing the current state of the installer action
        /// </summary>
        InstallerActionState State { get; }

        /// <summary>
        /// A message describing the current state of the installer action, mainly for consumption by people
        /// </summary>
        string? StateMessage { get; }

        /// <summary>
        /// The total number of bytes that must be downloaded for this installer action
        /// </summary>
        long DownloadSize { get; }

        /// <summary>
        /// The total number of bytes that have been downloaded for this installer action
        /// </summary>
        long DownloadedSize { get; }

        /// <summary>
        /// The percentage of the installer action that is complete
        /// </summary>
        double PercentComplete { get; }

        /// <summary>
        /// Occurs when the <see cref="State"/> property value changes
        /// </summary>
        event EventHandler<InstallerActionStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Occurs when the <see cref="PercentComplete"/> property value changes
        /// </summary>
        event EventHandler<InstallerActionProgressEventArgs> ProgressUpdated;

        /// <summary>
        /// Executes the <see cref="IInstallerAction"/>
        /// </summary>
        /// <param name="installDirectory">
        /// The application installation directory to execute the installer action within
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that propagates notification that this operation should be canceled
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> to await asynchronous completion of the method
        /// </returns>
        Task ExecuteAsync(string installDirectory, CancellationToken cancellationToken);
    }
}
