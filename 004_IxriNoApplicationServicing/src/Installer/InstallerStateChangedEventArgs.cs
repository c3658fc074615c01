using System;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Provides event data for an installer's <see cref="IInstaller.State"/> property value changed
    /// event
    /// </summary>
    public class InstallerStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The <see cref="InstallerState"/> enum value representing the previous installer state
        /// </summary>
        public InstallerState OldState { get; set; }

        /// <summary>
        /// The <see cref="InstallerState"/> enum value representing the new installer state
        /// </summary>
        public InstallerState NewState { get; set; }
    }
}
