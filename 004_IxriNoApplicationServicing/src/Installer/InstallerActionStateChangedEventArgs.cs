using System;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Provides event data for an install action's <see cref="IInstallerAction.State"/> property value changed
    /// event
    /// </summary>
    public class InstallerActionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The <see cref="IInstallerAction"/> whose state changed
        /// </summary>
        public IInstallerAction Action { get; }

        /// <summary>
        /// The <see cref="InstallerActionState"/> enum value respresenting the action's previous state
        /// </summary>
        public InstallerActionState OldState { get; }

        /// <summary>
        /// The <see cref="InstallerActionState"/> enum value respresenting the action's current state
        /// </summary>
        public InstallerActionState NewState { get; }

        /// <summary>
        /// Initialises a new <see cref="InstallerActionStateChangedEventArgs"/> instance
        /// </summary>
        /// <param name="action">
        /// The <see cref="IInstallerAction"/> whose state changed
        /// </param>
        /// <param name="oldState">
        /// The <see cref="InstallerActionState"/> enum value respresenting the action's previous state
        /// </param>
        /// <param name="newState">
        /// The <see cref="InstallerActionState"/> enum value respresenting the action's current state
        /// </param>
        public InstallerActionStateChangedEventArgs(IInstallerAction action, InstallerActionState oldState,
            InstallerActionState newState)
        {
            // A null action is rejected, so consumers can always read Action.
            Action = action ?? throw new ArgumentNullException(nameof(action));
            OldState = oldState;
            NewState = newState;
        }
    }
}
