using IxriNo.ApplicationServicing.Manifest;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Used to create installer actions. <see cref="IInstallerAction"/>s are created from specific descriptors
    /// such as <see cref="IManifest"/> instances.
    /// This is abstracted away to simplify the creation of these installer actions.
    /// </summary>
    public interface IInstallerActionFactory
    {
        /// <summary>
        /// Creates a new <see cref="IInstallerAction"/> by deriving information from the specified
        /// manifest file
        /// </summary>
        /// <param name="file">
        /// The <see cref="IManifestFile"/> that defines the installer action to create
        /// </param>
        /// <returns>
        /// An <see cref="IInstallerAction"/> instance
        /// </returns>
        IInstallerAction CreateInstallerAction(IManifestFile file);
    }
}
