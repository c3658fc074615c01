namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Defines the different states that an individual installer action can be in during the lifetime of the action
    /// </summary>
    public enum InstallerActionState
    {
        /// <summary>
        /// No installer action state has been determined for this installer action
        /// </summary>
        None,

        /// <summary>
        /// The action is pending execution
        /// </summary>
        Pending,

        /// <summary>
        /// The action is preparing to execute, this might include checking if there is space to
        /// download the content or if there is enough space to move files around
        /// </summary>
        Initialising,

        /// <summary>
        /// The action is downloading any content it requires
        /// </summary>
        Downloading,

        /// <summary>
        /// An external tool or method is being used to make changes to software on disk
        /// </summary>
        Executing,

        /// <summary>
        /// The action is validating the changes it has made, this might involve a checksum of a file or
        /// checking a patched file is valid using some other means
        /// </summary>
        Validating,

        /// <summary>
        /// The action has completed execution successfully
        /// </summary>
        Completed,

        /// <summary>
        /// Something went wrong whilst trying to execute the action
        /// </summary>
        Failed
    }
}
