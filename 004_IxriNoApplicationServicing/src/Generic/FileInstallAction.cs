using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.ApplicationServicing.Installer;
using IxriNo.ApplicationServicing.Manifest;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.IO;
using Package = IxriNo.Backend.Packages.Package;

namespace IxriNo.ApplicationServicing.Generic
{
    /// <summary>
    /// A <see cref="IInstallerAction"/> to install a single file as part of an application
    /// </summary>
    public class FileInstallAction : InstallerActionBase
    {
        /// <summary>
        /// The <see cref="IManifestFile"/> that defines the installer action
        /// </summary>
        private readonly IManifestFile mManifestFile;

        /// <summary>
        /// The <see cref="IPackageDownloader"/> to download the package for this installer action
        /// </summary>
        private readonly IPackageDownloader mPackageDownloader;

        /// <summary>
        /// The <see cref="IFileIo"/> to use for reading and writing files
        /// </summary>
        private readonly IFileIo mFileIo;

        /// <summary>
        /// The <see cref="IFileArchiveFactory"/> used to extract the file from a compressed file package
        /// </summary>
        private readonly IFileArchiveFactory mFileArchiveFactory;

        /// <summary>
        /// The path to where the file this action installs will be written to
        /// </summary>
        private string? mDestinationFilePath;

        /// <summary>
        /// The name of this installer action
        /// </summary>
        public override string Name => mManifestFile.FileName;

        /// <summary>
        /// Initialises a new <see cref="FileInstallAction"/> instance
        /// </summary>
        /// <param name="manifestFile">
        /// The <see cref="IManifestFile"/> that defines the installer action
        /// </param>
        /// <param name="packageDownloader">
        /// The <see cref="IPackageDownloader"/> to download the package for this installer action
        /// </param>
        /// <param name="fileIo">
        /// The <see cref="IFileIo"/> to use for reading and writing files
        /// </param>
        /// <param name="fileArchiveFactory">
        /// The <see cref="IFileArchiveFactory"/> used to extract the file from a compressed file package
        /// </param>
        public FileInstallAction(IManifestFile manifestFile, IPackageDownloader packageDownloader, IFileIo fileIo, IFileArchiveFactory fileArchiveFactory)
        {
            mManifestFile = manifestFile ?? throw new ArgumentNullException(nameof(manifestFile));
            mPackageDownloader = packageDownloader ?? throw new ArgumentNullException(nameof(packageDownloader));
            mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
            mFileArchiveFactory = fileArchiveFactory ?? throw new ArgumentNullException(nameof(fileArchiveFactory));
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
        public override async Task ExecuteAsync(string installDirectory, CancellationToken cancellationToken)
        {
            // An action runs at most once; any state other than Pending, including Failed, means
            // it has already started, so a failed action has to be recreated to retry.
            if (State != InstallerActionState.Pending)
            {
                throw new InvalidOperationException($"This installer action has already been executed (State = '{State}')");
            }

            UpdateState(InstallerActionState.Initialising);

            // Path.Combine returns FilePath unchanged when it is rooted, so a rooted manifest path
            // ignores the install directory entirely; the containment check below is what rejects
            // that case.
            mDestinationFilePath = Path.Combine(installDirectory, mManifestFile.FilePath);

            try
            {
                // The check is made before anything is downloaded, so a manifest entry that climbs
                // out with ".." or is rooted elsewhere fails without touching the disk or the
                // network.
                if (!IsWithinDirectory(installDirectory, mDestinationFilePath))
                {
                    throw new InvalidOperationException("Manifest file path resolves outside of the install directory")
                    {
                        Data =
                        {
                            { "filePath", mManifestFile.FilePath }
                        }
                    };
                }

                // Identify the package to install the file from
                var filePackage = mManifestFile.Packages
                    .FirstOrDefault(p => p.FromChecksums.Count == 0);

                // Only a package with no FromChecksums installs from scratch; patch packages that
                // need an existing file state are never picked here, so a file offered only as
                // patches fails the action.
                if (filePackage == null)
                {
                    throw new InvalidOperationException("No clean install package is available for manifest file")
                    {
                        Data =
                        {
                            { "filePath", mManifestFile.FilePath }
                        }
                    };
                }

                UpdateState(InstallerActionState.Downloading);
                // The downloader decides where the package lands; the returned path is only read
                // from afterwards, by the copy or the extraction.
                var packagePath = await DownloadPackageAsync(filePackage, cancellationToken).ConfigureAwait(false);

                UpdateState(InstallerActionState.Executing);
                await InstallPackageAsync(filePackage, packagePath, cancellationToken).ConfigureAwait(false);

                UpdateState(InstallerActionState.Completed);
            }
            catch (Exception ex)
            {
                // The state message carries the exception text to listeners before the exception
                // is rethrown unchanged to the installer.
                UpdateState(InstallerActionState.Failed, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Downloads the package for the executing installer action
        /// </summary>
        /// <param name="filePackage">
        /// The <see cref="IManifestPackage"/> that defines the file package to download
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that propagates notification that this operation should be canceled
        /// </param>
        /// <returns>
        /// A <see cref="Task{T}"/> to await asynchronous completion of the method with a <see cref="string"/> value
        /// representing the path to the downloaded package file
        /// </returns>
        private Task<string> DownloadPackageAsync(IManifestPackage filePackage, CancellationToken cancellationToken)
        {
            var package = CreateBackendPackage(filePackage);
            
            return mPackageDownloader.DownloadPackageAsync(package, null, cancellationToken);
        }

        /// <summary>
        /// Installs the specified package within the executing installer action
        /// </summary>
        /// <param name="package">
        /// The <see cref="IManifestPackage"/> that defines the file package to download
        /// </param>
        /// <param name="packagePath">
        /// The path to the downloaded package file
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that propagates notification that this operation should be canceled
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> to await asynchronous completion of the method
        /// </returns>
        private async Task InstallPackageAsync(IManifestPackage package, string packagePath, CancellationToken cancellationToken)
        {
            // Package types compare case-insensitively, so "loosefile" and "LooseFile" both take
            // the copy path.
            if (package.PackageType.Equals(GenericPackageTypes.LooseFile, StringComparison.InvariantCultureIgnoreCase))
            {
                // The true argument overwrites an existing file at the destination, which is what
                // lets an update replace a file that is already installed. A fresh install folder
                // lacks the file's folders, which extraction creates itself.
                Directory.CreateDirectory(Path.GetDirectoryName(mDestinationFilePath!)!);
                await mFileIo.CopyFileAsync(packagePath, mDestinationFilePath!, true, null, cancellationToken)
                    .ConfigureAwait(false);
            }
            else if (package.PackageType.Equals(GenericPackageTypes.CompressedFile, StringComparison.InvariantCultureIgnoreCase))
            {
                IFileArchive? fileArchive = null;

                try
                {
                    // The archive format is chosen from the package name's extension, not from the
                    // downloaded file's path, so a package name without an extension gives the
                    // factory an empty extension.
                    fileArchive = await mFileArchiveFactory.OpenArchiveAsync(packagePath,
                            Path.GetExtension(package.PackageName))
                        .ConfigureAwait(false);

                    // The entry is looked up inside the archive by the manifest's relative file
                    // path, so the archive has to store it under that same path.
                    await fileArchive.ExtractFileAsync(mManifestFile.FilePath, mDestinationFilePath!, null, cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Every extraction failure, including a cancellation, is wrapped, so callers
                    // see a plain Exception here rather than OperationCanceledException.
                    throw new Exception("Failed to extract file from package", ex)
                    {
                        Data =
                        {
                            { "filePath", mManifestFile.FilePath },
                            { "packagePath", packagePath }
                        }
                    };
                }
                finally
                {
                    // Disposal runs after both success and failure; the null check covers
                    // OpenArchiveAsync throwing before any archive exists.
                    fileArchive?.Dispose();
                }
            }
            else
            {
                throw new NotSupportedException($"Unsupported package type '{package.PackageType}'");
            }
        }

        /// <summary>
        /// Creates a new <see cref="Package"/> using information derived from the specified <see cref="IManifestPackage"/>
        /// </summary>
        /// <param name="package">
        /// The <see cref="IManifestPackage"/> that defines the backend package to create
        /// </param>
        /// <returns>
        /// A <see cref="Package"/> instance
        /// </returns>
        private static Package CreateBackendPackage(IManifestPackage package)
        {
            return new Package(package.PackageName, package.Category, package.SubCategory, package.Version);
        }

        /// <summary>
        /// Determines whether the specified path resolves to a location beneath the specified base directory
        /// </summary>
        /// <param name="baseDirectory">
        /// The base directory that the path must stay within
        /// </param>
        /// <param name="path">
        /// The path to check
        /// </param>
        /// <returns>
        /// True if the path is located beneath the base directory, otherwise false
        /// </returns>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            // An empty base directory stands for the current working directory, so relative
            // install folders are resolved the same way the destination path is.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // A trailing separator is forced so that a sibling folder sharing the prefix does not
            // pass; for example "C:\Game2\a.dll" starts with "C:\Game" but not with "C:\Game\".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) &&
                !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(path);
            // The strict length test rejects a path equal to the base folder itself, so an entry
            // has to name something beneath it. The comparison is ordinal, so paths that differ
            // only in letter case are rejected.
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
    }
}
