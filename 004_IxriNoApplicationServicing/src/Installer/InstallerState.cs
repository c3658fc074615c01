using IxriNo.Backend.Abstractions;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Defines the different states that an <see cref="IApplicationChannel"/> installer can be in during the lifetime
    /// of the installation
    /// </summary>
    public enum InstallerState
    {
        /// <summary>
        /// No installer state has been determined for this installer
        /// </summary>
        None,

        /// <summary>
        /// The installer is currently querying current state to construct an installation plan
        /// </summary>
        Planning,

        /// <summary>
        /// The installer is ready to perform the installation
        /// </summary>
        Ready,

        /// <summary>
        /// The installer has started installation, files are copied into place and a final validation pass
        /// is carried out to ensure no errors have arisen
        /// </summary>
        Installing,

        /// <summary>
        /// The installation has successfully completed
        /// </summary>
        Completed,

        /// <summary>
        /// For some reason the installer couldn't complete the installation
        /// </summary>
        Failed
    }
}
