/*
 * Brings one manifest file, handled as a Mix archive, to the checksum the manifest expects.
 * ExecuteAsync takes an MD5 of any existing file. If it matches, nothing more is done; otherwise a
 * package sequence is chosen: the shortest patch chain starting from the current checksum, or else
 * a clean install followed by patches. Every package in the sequence is downloaded before the file
 * is touched. A leading full package is extracted over the destination, and the remaining patch
 * packages are opened, applied through one IMixPatcher and committed once. mDestinationFilePath is
 * set at the start of ExecuteAsync and read by the later steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.ApplicationServicing.Generic;
using IxriNo.ApplicationServicing.Installer;
using IxriNo.ApplicationServicing.Manifest;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.IO;
using IxriNo.TALROVEX.Mix;

namespace IxriNo.ApplicationServicing.TALROVEX
{
    public static class TALROVEXPackageTypes
    {
        public static string MixArchivePatch { get; } = "MixPatch";

        /// <summary>
        /// The compressed patch type name is the generic compressed-file type and "MixPatch" joined
        /// by a dot.
        /// </summary>
        public static string CompressedMixArchivePatch { get; } = GenericPackageTypes.CompressedFile + "." + MixArchivePatch;
    }

    public class MixArchiveInstallAction : InstallerActionBase
    {
        public MixArchiveInstallAction(IManifestFile manifestFile, IPackageDownloader packageDownloader, IFileIo fileIo,
            IFileArchiveFactory fileArchiveFactory, IChecksumGenerator checksumGenerator, Func<IMixPatcher> mixPatcherFactory)
        {
            mManifestFile = manifestFile ?? throw new ArgumentNullException(nameof(manifestFile));
            mPackageDownloader = packageDownloader ?? throw new ArgumentNullException(nameof(packageDownloader));
            mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
            mFileArchiveFactory = fileArchiveFactory ?? throw new ArgumentNullException(nameof(fileArchiveFactory));
            mChecksumGenerator = checksumGenerator ?? throw new ArgumentNullException(nameof(checksumGenerator));
            mMixPatcherFactory = mixPatcherFactory ?? throw new ArgumentNullException(nameof(mixPatcherFactory));
        }

        public override string Name => mManifestFile.FileName;

        public override async Task ExecuteAsync(string installDirectory, CancellationToken cancellationToken)
        {
            // The state leaves Pending on the first run and never returns to it, so each instance
            // can execute only once.
            if (State != InstallerActionState.Pending)
            {
                throw new InvalidOperationException($"This installer action has already been executed (State = '{State}')");
            }

            // The manifest path is resolved under installDirectory; Path.Combine returns FilePath
            // unchanged if it is rooted.
            mDestinationFilePath = Path.Combine(installDirectory, mManifestFile.FilePath);

            UpdateState(InstallerActionState.Initialising);

            try
            {
                var packageSequence = await PreparePackageSequenceAsync(cancellationToken).ConfigureAwait(false);
                // An empty sequence means the file already matches, so the state goes straight
                // from Initialising to Completed.
                if (packageSequence.Count > 0)
                {
                    // If we have something to do then do it
                    await ExecutePackageSequence(packageSequence, cancellationToken).ConfigureAwait(false);
                }

                UpdateState(InstallerActionState.Completed);
            }
            catch (Exception e)
            {
                // Records the failure message on the action, then rethrows the same exception so
                // callers still see it.
                UpdateState(InstallerActionState.Failed, e.Message);
                throw;
            }
        }

        private async Task<IReadOnlyList<IManifestPackage>> PreparePackageSequenceAsync(CancellationToken cancellationToken)
        {
            // An empty string stands for a missing file, matching the clean-install convention in
            // ManifestPackage.
            var initialChecksum = string.Empty;
            if (mDestinationFilePath != null && mFileIo.Exists(mDestinationFilePath))
            {
                // Determine if we need to patch the file or if it's a clean install
                initialChecksum = await GenerateChecksumAsync(mDestinationFilePath, cancellationToken).ConfigureAwait(false);
            }

            // The comparison ignores case, so checksums that differ only in letter case still
            // count as synced.
            if (string.Equals(initialChecksum, mManifestFile.Checksum, StringComparison.OrdinalIgnoreCase))
            {
                // Already synced
                return Array.Empty<IManifestPackage>();
            }

            // Null means no route from the current state to the target could be built from the
            // manifest's packages.
            var packageSequence = FindPackageSequence(initialChecksum, mManifestFile.Checksum, mManifestFile.Packages);
            if (packageSequence == null)
            {
                throw new InvalidOperationException("Failed to generate package sequence for MIX archive file")
                {
                    Data = {
                        {"filePath", mManifestFile.FilePath },
                        {"initialState", initialChecksum },
                    }
                };
            }

            return packageSequence;
        }

        private async Task ExecutePackageSequence(IReadOnlyList<IManifestPackage> packageSequence, CancellationToken cancellationToken)
        {
            // Start downloading all packages
            UpdateState(InstallerActionState.Downloading);
            // Keyed by package instance; a sequence never repeats an instance because the search
            // removes each used package.
            var downloadedPackagePaths = new Dictionary<IManifestPackage, string>();
            foreach (var package in packageSequence)
            {
                // All downloads finish before the destination changes, so a failed download leaves
                // the existing file as it was.
                var downloadedPackagePath = await mPackageDownloader.DownloadPackageAsync(CreateBackendPackage(package), null, cancellationToken).ConfigureAwait(false);
                downloadedPackagePaths.Add(package, downloadedPackagePath);
            }

            UpdateState(InstallerActionState.Executing);

            using (var packageSequenceIter = packageSequence.GetEnumerator())
            {
                if (!packageSequenceIter.MoveNext())
                {
                    throw new InvalidOperationException("No packages to install?!");
                }

                var firstPackage = packageSequenceIter.Current;
                var firstPackagePath = downloadedPackagePaths[firstPackage];
                // A non-patch first package is a full install. It is extracted first, and any
                // remaining packages are patches applied on top of the fresh file.
                if (!IsMixPatchPackage(firstPackage))
                {
                    await InstallFullPackageAsync(firstPackage, firstPackagePath, cancellationToken).ConfigureAwait(false);

                    if (!packageSequenceIter.MoveNext())
                    {
                        return;
                    }
                }

                // A new patcher is made for each run and bound to the destination path before any
                // patch is applied.
                var mixPatcher = mMixPatcherFactory();
                mixPatcher.Initialise(mDestinationFilePath);

                // Every opened patch archive is kept here until after Commit and disposed in the
                // finally block, whether patching succeeds or throws.
                var patchArchives = new List<IFileArchive>();

                try
                {
                    do
                    {
                        var patchPackage = packageSequenceIter.Current;
                        var packagePath = downloadedPackagePaths[patchPackage];

                        // Only the first package may be a full install; any non-patch package
                        // later in the sequence aborts before Commit.
                        if (!IsMixPatchPackage(patchPackage))
                        {
                            throw new InvalidOperationException("Expected a TALROVEX Mix archive patch package type")
                            {
                                Data = {
                                    {"packageName", patchPackage.PackageName },
                                    {"packageType", patchPackage.PackageType },
                                }
                            };
                        }

                        // Open up the archive that is contained inside the package
                        var patchArchive = await ReadPatchPackageAsync(patchPackage, packagePath, cancellationToken).ConfigureAwait(false);
                        patchArchives.Add(patchArchive);

                        mixPatcher.ApplyPatch(patchArchive);

                    } while (packageSequenceIter.MoveNext());

                    // Called once after all patches have been applied; if any step throws, Commit
                    // is never reached.
                    mixPatcher.Commit();
                }
                finally
                {
                    foreach (var patchArchive in patchArchives)
                    {
                        patchArchive.Dispose();
                    }
                }
            }
        }

        private async Task InstallFullPackageAsync(IManifestPackage package, string packagePath, CancellationToken cancellationToken)
        {
            try
            {
                // The archive format is chosen from the package name's extension, for example
                // "pkg.zip" gives ".zip".
                using (var fileArchive = await mFileArchiveFactory.OpenArchiveAsync(packagePath, Path.GetExtension(package.PackageName)).ConfigureAwait(false))
                {
                    // The entry with the manifest's relative path is extracted straight to the
                    // destination file.
                    await fileArchive.ExtractFileAsync(mManifestFile.FilePath, mDestinationFilePath, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Wraps any failure, adding the file and package paths to Data for diagnosis.
                throw new Exception("Failed to extract file from package", e)
                {
                    Data = {
                        { "filePath", mManifestFile.FilePath },
                        { "packagePath", packagePath },
                    }
                };
            }
        }

        private async Task<IFileArchive> ReadPatchPackageAsync(IManifestPackage package, string packagePath, CancellationToken cancellationToken)
        {
            // A plain "MixPatch" package passes IsMixPatchPackage but is rejected here; only the
            // compressed form can be read.
            if (!StringComparer.OrdinalIgnoreCase.Equals(package.PackageType, TALROVEXPackageTypes.CompressedMixArchivePatch))
            {
                throw new NotSupportedException("Unsupported package type for patch package")
                {
                    Data = {
                        { "packageName", package.PackageName },
                        { "packageType", package.PackageType },
                    }
                };
            }

            // The patch entry is named after the target file, for example "data/a.mix" gives
            // "data/a.mix.patch".
            var patchFileName = mManifestFile.FilePath + ".patch";

            try
            {
                using (var fileArchive = await mFileArchiveFactory.OpenArchiveAsync(packagePath, Path.GetExtension(package.PackageName)).ConfigureAwait(false))
                {
                    // The returned nested archive belongs to the caller, which disposes it after
                    // Commit.
                    return await mFileArchiveFactory.OpenNestedArchiveAsync(fileArchive, patchFileName, "mix", cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to extract patch file from package", e)
                {
                    Data = {
                        { "patchFilename", patchFileName },
                        { "packagePath", packagePath },
                    }
                };
            }
        }

        private static Backend.Packages.Package CreateBackendPackage(IManifestPackage package)
        {
            return new Backend.Packages.Package(package.PackageName, package.Category, package.SubCategory, package.Version);
        }

        private static IReadOnlyList<IManifestPackage> FindPackageSequence(string initialChecksum, string targetChecksum, IReadOnlyList<IManifestPackage> packages)
        {
            // A patch route is searched only when a file exists; otherwise the search goes
            // straight to the clean-install path.
            if (!string.IsNullOrEmpty(initialChecksum))
            {
                // Look for the shortest patch sequence starting from the current state
                IReadOnlyList<IManifestPackage> bestSequence = null;
                // Each package that accepts the current checksum is tried as a start. The shortest
                // complete chain wins, and on a tie the earlier start is kept because the
                // comparison is strict.
                foreach (var initialPackage in packages.Where(p => p.FromChecksums.Contains(initialChecksum)))
                {
                    var sequence = FindPatchSequence(initialPackage, targetChecksum, packages.Where(x => x != initialPackage).ToList(), 0).ToList();
                    // A null element marks a chain that ended without reaching the target.
                    if (!sequence.Any(s => s == null))
                    {
                        if (bestSequence == null || sequence.Count < bestSequence.Count)
                        {
                            bestSequence = sequence.OfType<IManifestPackage>().ToList();
                        }
                    }
                }

                if (bestSequence != null)
                {
                    return bestSequence;
                }
            }

            // Fall back to a clean install followed by any required patches
            var cleanInstallPackage = packages.FirstOrDefault(p => p.FromChecksums.Count == 0);
            if (cleanInstallPackage != null)
            {
                var sequence = FindPatchSequence(cleanInstallPackage, targetChecksum, packages.Where(x => x != cleanInstallPackage).ToList(), 0).ToList();
                if (!sequence.Any(s => s == null))
                {
                    return sequence.OfType<IManifestPackage>().ToList();
                }
            }

            return null;
        }

        /// <summary>
        /// Lazily yields currentPackage and then follows the first package whose FromChecksums
        /// contains the current ToChecksum. It never backtracks to other candidates. A chain that
        /// stops short of the target ends with a null. Example: P1 (a→b), P2 (b→c), target c yields
        /// [P1, P2]; without P2 it yields [P1, null].
        /// </summary>
        internal static IEnumerable<IManifestPackage?> FindPatchSequence(IManifestPackage currentPackage, string stepTargetChecksum, IReadOnlyList<IManifestPackage> stepPackages, int depth)
        {
            // Used packages are removed at each step, so the chain also ends when candidates run
            // out. This limit throws once a chain would pass 129 packages, and it only fires while
            // the caller enumerates, which ToList forces.
            if (depth > 128)
            {
                throw new InvalidOperationException("Package depth of 128 - likely infinite loop? Check package definitions");
            }

            yield return currentPackage;

            if (currentPackage.ToChecksum.Equals(stepTargetChecksum, StringComparison.OrdinalIgnoreCase))
            {
                // Target reached, end of patch sequence
                yield break;
            }

            var nextPackage = stepPackages.FirstOrDefault(p => p.FromChecksums.Contains(currentPackage.ToChecksum));
            if (nextPackage == null)
            {
                // No more patches available, the last package was just the last in the sequence - dead end of search
                yield return null;
                yield break;
            }

            // Recursion passes a list without nextPackage, so the same package cannot appear twice
            // in one chain.
            foreach (var p in FindPatchSequence(nextPackage, stepTargetChecksum, stepPackages.Where(x => x != nextPackage).ToList(), depth + 1))
            {
                yield return p;
            }
        }

        private Task<string> GenerateChecksumAsync(string filePath, CancellationToken cancellationToken)
        {
            // The manifest checksum and the from checksums are compared against this MD5 result as
            // text, ignoring case.
            return mChecksumGenerator.ChecksumFileAsync(ChecksumAlgorithm.Md5, filePath, cancellationToken: cancellationToken);
        }

        private static bool IsMixPatchPackage(IManifestPackage package)
        {
            // Both the plain and the compressed patch type count, compared without regard to case.
            return package.PackageType.Equals(TALROVEXPackageTypes.CompressedMixArchivePatch, StringComparison.InvariantCultureIgnoreCase)
                   || package.PackageType.Equals(TALROVEXPackageTypes.MixArchivePatch, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool IsFullPackageAvailable => mManifestFile.Packages.Any(p => p.FromChecksums.Count == 0);

        private bool ArePatchesAvailable => mManifestFile.Packages.Any(p => p.FromChecksums.Count > 0);

        private readonly IManifestFile mManifestFile;
        private readonly IPackageDownloader mPackageDownloader;
        private readonly IFileIo mFileIo;
        private readonly IFileArchiveFactory mFileArchiveFactory;
        private readonly IChecksumGenerator mChecksumGenerator;
        private readonly Func<IMixPatcher> mMixPatcherFactory;
        /// <summary>
        /// Set at the start of each ExecuteAsync and used by the extraction, patcher and checksum
        /// steps.
        /// </summary>
        private string mDestinationFilePath;
    }
}
