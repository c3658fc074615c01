using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.ApplicationServicing.Manifest;
using IxriNo.Backend.Abstractions;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Interface representing an object that can orchestrate an installation of an application
    /// </summary>
    public interface IInstaller
    {
        /// <summary>
        /// The <see cref="IApplicationChannel"/> that defines the application to install
        /// </summary>
        IApplicationChannel ApplicationChannel { get; }

        /// <summary>
        /// The version of the application to be installed
        /// </summary>
        Version ApplicationVersion { get; }

        /// <summary>
        /// The <see cref="IInstallerAction"/>s that define what actions will be performed to install the application
        /// </summary>
        /// <remarks>
        /// This collection is created once the <see cref="CreatePlanAsync"/> method has been called
        /// </remarks>
        IReadOnlyList<IInstallerAction> Actions { get; }

        /// <summary>
        /// The <see cref="InstallerState"/> enum value representing the current state of the installer
        /// </summary>
        InstallerState State { get; }

        /// <summary>
        /// A message describing the current state of the installer, mainly for consumption by people
        /// </summary>
        string? StateMessage { get; }

        /// <summary>
        /// The time that the installer started execution
        /// </summary>
        DateTimeOffset? StartTime { get; }

        /// <summary>
        /// The percentage of the installation that is complete
        /// </summary>
        double PercentComplete { get; }

        /// <summary>
        /// Occurs when the <see cref="State"/> property value changes
        /// </summary>
        event EventHandler<InstallerStateChangedEventArgs>? StateChanged;

        /// <summary>
        /// Occurs when the <see cref="PercentComplete"/> property value changes
        /// </summary>
        event EventHandler<InstallerProgressEventArgs>? ProgressUpdated;

        /// <summary>
        /// Builds the action list from the manifest; allowed only while State is None, and leaves
        /// State at Ready on success.
        /// </summary>
        Task CreatePlanAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Runs every action in order; from None it plans first, from Ready it uses the existing
        /// plan, and any other state throws.
        /// </summary>
        Task ExecuteAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Relays each action's StateChanged event, with the installer as the sender.
        /// </summary>
        event EventHandler<InstallerActionStateChangedEventArgs>? ActionStateChanged;

        /// <summary>
        /// Relays each action's ProgressUpdated event, with the installer as the sender.
        /// </summary>
        event EventHandler<InstallerActionProgressEventArgs>? ActionProgressUpdated;
    }
}
