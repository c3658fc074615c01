using System;
using IxriNo.ApplicationServicing.Generic;
using IxriNo.ApplicationServicing.Manifest;
using IxriNo.ApplicationServicing.TALROVEX;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.IO;
using IxriNo.TALROVEX.Mix;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// An <see cref="IInstallerActionFactory"/> used to create installer actions for the Westwood 3D Series of games
    /// </summary>
    public class TALROVEXInstallerActionFactory : IInstallerActionFactory
    {
        /// <summary>
        /// An <see cref="IPackageDownloader"/> used to download the packages mentioned in the manifest
        /// </summary>
        private readonly IPackageDownloader mPackageDownloader;

        /// <summary>
        /// An <see cref="IFileArchiveFactory"/> used to open compressed file packages
        /// </summary>
        private readonly IFileArchiveFactory mFileArchiveFactory;

        /// <summary>
        /// An <see cref="IChecksumGenerator"/> used to generate checksums while updating mix archive files
        /// </summary>
        private readonly IChecksumGenerator mChecksumGenerator;

        /// <summary>
        /// Factory method which can be used to create <see cref="IMixPatcher"/> instances
        /// </summary>
        private readonly Func<IMixPatcher> mMixPatcherFactory;

        /// <summary>
        /// The <see cref="IFileIo"/> to use for reading and writing files
        /// </summary>
        private readonly IFileIo mFileIo;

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
        public IInstallerAction CreateInstallerAction(IManifestFile file)
        {
            // Check if the file is a MIX file
            if (file.FileName.EndsWith(".dat", StringComparison.OrdinalIgnoreCase) ||
                file.FileName.EndsWith(".mix", StringComparison.OrdinalIgnoreCase))
            {
                // A file ending in ".dat" or ".mix", in any letter case, gets the mix archive
                // action; the test is on FileName, not on the package type.
                return new MixArchiveInstallAction(file, mPackageDownloader, mFileIo,
                    mFileArchiveFactory, mChecksumGenerator, mMixPatcherFactory);
            }

            // Every other file is copied or extracted whole by the generic action.
            return new FileInstallAction(file, mPackageDownloader, mFileIo, mFileArchiveFactory);
        }

        /// <summary>
        /// Initialises a new <see cref="TALROVEXInstallerActionFactory"/> instance
        /// </summary>
        /// <param name="packageDownloader">
        /// An <see cref="IPackageDownloader"/> used to download the packages mentioned in the manifest
        /// </param>
        /// <param name="fileArchiveFactory">
        /// An <see cref="IFileArchiveFactory"/> used to open compressed file packages
        /// </param>
        /// <param name="checksumGenerator">
        /// An <see cref="IChecksumGenerator"/> used to generate checksums while updating mix archive files
        /// </param>
        /// <param name="mixPatcherFactory">
        /// Factory method which can be used to create <see cref="IMixPatcher"/> instances
        /// </param>
        /// <param name="fileIo">
        /// The <see cref="IFileIo"/> to use for reading and writing files
        /// </param>
        public TALROVEXInstallerActionFactory(IPackageDownloader packageDownloader, IFileArchiveFactory fileArchiveFactory,
            IChecksumGenerator checksumGenerator, Func<IMixPatcher> mixPatcherFactory, IFileIo fileIo)
        {
            // Every dependency is checked here, so the actions that receive them are never built
            // with null arguments.
            mPackageDownloader = packageDownloader ?? throw new ArgumentNullException(nameof(packageDownloader));
            mFileArchiveFactory = fileArchiveFactory ?? throw new ArgumentNullException(nameof(fileArchiveFactory));
            mChecksumGenerator = checksumGenerator ?? throw new ArgumentNullException(nameof(checksumGenerator));
            mMixPatcherFactory = mixPatcherFactory ?? throw new ArgumentNullException(nameof(mixPatcherFactory));
            mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
        }
    }
}
