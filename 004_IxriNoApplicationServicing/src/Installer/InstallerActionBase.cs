using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// A base class for <see cref="IInstallerAction"/> implementations providing basic implementations of common
    /// behaviours
    /// </summary>
    public abstract class InstallerActionBase : IInstallerAction
    {
        /// <summary>
        /// The GUID uniquely identifying the action
        /// </summary>
        public Guid ActionId { get; } = Guid.NewGuid();

        /// <summary>
        /// The name of this installer action
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The <see cref="InstallerActionState"/> enum value representing the current state of the installer action
        /// </summary>
        public InstallerActionState State { get; private set; }

        /// <summary>
        /// A message describing the current state of the installer action, mainly for consumption by people
        /// </summary>
        public string? StateMessage { get; private set; }

        /// <summary>
        /// The total number of bytes that must be downloaded for this installer action
        /// </summary>
        public long DownloadSize { get; private set; }

        /// <summary>
        /// The total number of bytes that have been downloaded for this installer action
        /// </summary>
        public long DownloadedSize { get; private set; }

        /// <summary>
        /// The percentage of the installer action that is complete
        /// </summary>
        public double PercentComplete { get; private set; }

        /// <summary>
        /// Occurs when the <see cref="State"/> property value changes
        /// </summary>
        public event EventHandler<InstallerActionStateChangedEventArgs>? StateChanged;

        /// <summary>
        /// Occurs when the <see cref="PercentComplete"/> property value changes
        /// </summary>
        public event EventHandler<InstallerActionProgressEventArgs>? ProgressUpdated;

        /// <summary>
        /// Initialises a new <see cref="InstallerActionBase"/> instance
        /// </summary>
        protected InstallerActionBase()
        {
            // Every action starts in Pending, which is the only state from which FileInstallAction
            // will run.
            State = InstallerActionState.Pending;
        }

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
        public abstract Task ExecuteAsync(string installDirectory, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the state of the installer, descendant classes must use this method to set the state property
        /// </summary>
        /// <param name="state">
        /// The new state for the installer action
        /// </param>
        /// <param name="message">
        /// An optional message to explain the state to by represented to users
        /// </param>
        protected void UpdateState(InstallerActionState state, string? message = null)
        {
            // Ensure something has changed
            if (state != State || !string.Equals(message, StateMessage, StringComparison.Ordinal))
            {
                var oldState = State;
                State = state;
                StateMessage = message;

                NotifyStateChanged(oldState);
            }
        }

        /// <summary>
        /// Updates the progress of an installer action's download
        /// </summary>
        /// <param name="bytesDownloaded">
        /// The total number of bytes downloaded for this installer action
        /// </param>
        /// <param name="bytesTotal">
        /// The total number of bytes to be download for this installer action
        /// </param>
        protected void UpdateDownloadProgress(int bytesDownloaded, int bytesTotal)
        {
            // Byte counts arrive as int and are widened to long, so a single action can report at
            // most 2,147,483,647 bytes.
            DownloadSize = bytesTotal;
            DownloadedSize = bytesDownloaded;

            // Download progress goes out through the same ProgressUpdated event as percentage
            // changes, and PercentComplete is not recalculated from the byte counts.
            NotifyProgressUpdated();
        }

        /// <summary>
        /// Updates the percentage complete of the installation, descendant
        /// classes must use this method to set the percentage property
        /// </summary>
        /// <param name="percentComplete">
        /// The percentage of the installer action that is complete
        /// </param>
        protected void UpdatePercentComplete(double percentComplete)
        {
            PercentComplete = percentComplete;
            NotifyProgressUpdated();
        }

        /// <summary>
        /// Invokes the <see cref="StateChanged"/> event to notify consumers that the action's <see cref="State"/>
        /// property value has changed
        /// </summary>
        /// <param name="oldState">
        /// The <see cref="InstallerActionState"/> enum value representing the previous state of the installer action
        /// </param>
        private void NotifyStateChanged(InstallerActionState oldState)
        {
            // The args carry State after the write, so NewState is always the value just set.
            StateChanged?.Invoke(this, new InstallerActionStateChangedEventArgs(this, oldState, State));
        }

        /// <summary>
        /// Invokes the <see cref="ProgressUpdated"/> event to notify consumers that the action's
        /// <see cref="PercentComplete"/> property value has been updated
        /// </summary>
        private void NotifyProgressUpdated()
        {
            // The args hold only the action, so listeners read its current values, which may
            // already have moved on by the time they look.
            ProgressUpdated?.Invoke(this, new InstallerActionProgressEventArgs(this));
        }
    }
}
