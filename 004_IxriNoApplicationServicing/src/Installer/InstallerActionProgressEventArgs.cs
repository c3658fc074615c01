using System;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Provides event data for an install action's <see cref="IInstallerAction.PercentComplete"/> property value changed
    /// event
    /// </summary>
    public class InstallerActionProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The <see cref="IInstallerAction"/> whose progress changed
        /// </summary>
        public IInstallerAction Action { get; }

        /// <summary>
        /// Initialises a new <see cref="InstallerActionProgressEventArgs"/> instance
        /// </summary>
        /// <param name="action">
        /// The <see cref="IInstallerAction"/> whose progress changed
        /// </param>
        public InstallerActionProgressEventArgs(IInstallerAction action)
        {
            // The action is not null-checked, unlike in the state-change args.
            Action = action;
        }
    }
}
