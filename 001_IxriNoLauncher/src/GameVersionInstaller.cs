/*
 * Runs one install, patch, repair or uninstall of an application channel as a chain of
 * asynchronous steps, each started from the callback or task continuation of the step before. A
 * static factory resolves the installer from the Unity container, picks the versions and
 * directory, and can start it at once; the constructor registers the installer and sets the
 * channel's state. Installation moves from INITIALISING through GET_MANIFESTS, PREVALIDATION
 * (patch and repair only), DOWNLOADING and INSTALLING to FINISHED or FAILED, and the main step
 * methods throw if entered from the wrong state. Between the manifest and download steps, the Add*
 * helpers fill RequiredPackages with base packages, pre-patches and post-patch chains for each
 * file; later steps share that list and address its entries by index. Uninstallation skips all of
 * this and goes straight from INITIALISING to FINISHED or FAILED.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using IxriNo.Backend.Packages;
using IxriNo.Common.Applications;
using IxriNo.Launcher.Configuration;
using IxriNo.Utilities;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.IO;
using IxriNo.Utilities.IO.Compression;
using IxriNo.Utilities.Registry;
using IxriNo.Utilities.Threading;
using IxriNo.TALROVEX.Mix;

namespace IxriNo.Launcher {
    public class GameVersionInstaller {
        public enum InstallType {
            INSTALL,
            PATCH,
            REPAIR,
            UNINSTALL,
        }

        public enum InstallState {
            INITIALISING,
            GET_MANIFESTS,
            PREVALIDATION,
            DOWNLOADING,
            INSTALLING,
            UNINSTALLING,
            FINISHED,
            FAILED
        }

        /// <summary>
        /// Pairs a package with the progress and state the installer tracks for it; the setters are
        /// internal, so callers outside the assembly can only read them.
        /// </summary>
        public class PackageWrapper {
            public enum PackageState {
                PACKAGE_PENDING,
                PACKAGE_DOWNLOADING,
                PACKAGE_DOWNLOADED,
                PACKAGE_INSTALLING,
                PACKAGE_VALIDATING,
                PACKAGE_INSTALLED,
                PACKAGE_ERROR,
            }

            public Package Package;

            public long DownloadProgressBytes { get; internal set; }
            public long DownloadTotalBytes { get; internal set; }
            /// <summary>
            /// A fraction from 0 to 1, not a percentage: ExtractPackageProgress stores bytes
            /// extracted over bytes to extract, and PackageInstalled sets 1f.
            /// </summary>
            public float InstallProgressPercent { get; internal set; }

            public PackageWrapper(Package package) {
                Package = package;
            }

            /// <summary>
            /// Starts at PACKAGE_PENDING, the enum's default; inside this class it changes only
            /// through SetPackageState, so every change raises PackageStateChangedEvent.
            /// </summary>
            public PackageState State { get; internal set; }
            public string ErrorMessage { get; internal set; }
        }

        public class StateChangedEventArgs : EventArgs {
            public InstallState OldState { get; internal set; }
            public InstallState NewState { get; internal set; }
        }

        public class ProgressEventArgs : EventArgs {
            public long DownloadBytesTotal { get; internal set; }
            public long DownloadBytesComplete { get; internal set; }
            /// <summary>
            /// The average over all required packages of their 0 to 1 extraction fraction.
            /// </summary>
            public float InstallProgressPercent { get; set; }
        }

        public class PackageStateChangedEventArgs : EventArgs {
            public PackageWrapper Package { get; internal set; }
            public PackageWrapper.PackageState OldState { get; internal set; }
            public PackageWrapper.PackageState NewState { get; internal set; }
        }

        public class PackageProgressEventArgs : EventArgs {
            public PackageWrapper Package { get; internal set; }
            public long DownloadBytesTotal { get; internal set; }
            public long DownloadBytesComplete { get; internal set; }
            public double InstallProgressPercent { get; internal set; }
        }

        private readonly IPackageDownloader mPackageDownloader;

        private readonly IRegistry mRegistry;
        private readonly IFileIo mFileIo;
        private readonly IDiagnostics mDiagnostics;
        private readonly IApplicationPaths mApplicationPaths;

        /// <summary>
        /// Defaults to INITIALISING, the first enum value, which is the state GetManifests requires
        /// on entry.
        /// </summary>
        private InstallState mInstallationState;


        /// <summary>
        /// Handlers run synchronously on the thread that made the change, which is often a
        /// thread-pool thread or a task continuation rather than the caller's thread.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChangedEvent;
        public event EventHandler<ProgressEventArgs> ProgressEvent;
        public event EventHandler<PackageStateChangedEventArgs> PackageStateChangedEvent;
        public event EventHandler<PackageProgressEventArgs> PackageProgressEvent;

        public InstallType InstallationType { get; private set; }
        /// <summary>
        /// Every assignment raises StateChangedEvent with the previous state, even when the value
        /// does not change.
        /// </summary>
        public InstallState InstallationState {
            get => mInstallationState;
            set {
                InstallState oldState = mInstallationState;
                mInstallationState = value;
                NotifyStateChanged(oldState);
            }
        }

        public IApplication Application => ApplicationChannel.Application;
        public IApplicationChannel ApplicationChannel { get; }

        public Version TargetGameVersion { get; private set; }
        protected GameManifest TargetManifest { get; set; }

        public Version SourceGameVersion { get; private set; }
        protected GameManifest SourceManifest { get; set; }

        /// <summary>
        /// Filled while the manifests are processed and then read by position. InstallPackage,
        /// ExtractPackageProgress, PackageExtracted, ValidatePackage and ValidatePackageComplete
        /// all use indexes into it, so its order must stay fixed once extraction starts.
        /// </summary>
        public List<PackageWrapper> RequiredPackages { get; }

        public string InstallDirectory { get; private set; }
        /// <summary>
        /// Set just before the FAILED state is raised, so StateChangedEvent handlers can already
        /// read the reason.
        /// </summary>
        public string InstallationError { get; private set; }

        /// <summary>
        /// Builds an installer for a fresh install or a patch, depending on whether the channel is
        /// already installed. If bStart is true it also queues the work. Any failure is logged and
        /// returned as null, so callers must check the result.
        /// </summary>
        public static GameVersionInstaller CreateInstaller(IApplicationChannel channel, bool bStart) {
            if (channel == null) {
                throw new ArgumentNullException(nameof(channel));
            }

            IDiagnostics diagnostics = App.RootContainer.Resolve<IDiagnostics>();

            try {
                // This is checked before the installer is resolved because the constructor itself
                // overwrites the channel's CurrentState.
                if (channel.IsInstalling) {
                    throw new InvalidOperationException(string.Format("Cannot install a channel which is currently installing (state: {0})", channel.CurrentState));
                }

                // An installed channel is patched from its installed version; any other channel
                // gets a full install.
                var type = channel.IsInstalled ? InstallType.PATCH : InstallType.INSTALL;

                // The overrides pass the channel and the install type to the constructor, and the
                // container supplies the other dependencies.
                var installer = App.RootContainer.Resolve<GameVersionInstaller>(
                    new Unity.Resolution.DependencyOverride<IApplicationChannel>(channel),
                    new Unity.Resolution.DependencyOverride<GameVersionInstaller.InstallType>(type));

                // CurrentVersion is the version to reach; for a patch, InstalledVersion below is
                // where it starts.
                installer.TargetGameVersion = channel.CurrentVersion;

                if (installer.InstallationType == GameVersionInstaller.InstallType.PATCH) {
                    // When patching we target the game channel's install directory
                    installer.SourceGameVersion = channel.InstalledVersion;
                    installer.InstallDirectory = channel.InstallDirectory;
                } else {
                    ILauncherSettings settings = App.RootContainer.Resolve<ILauncherSettings>();
                    // A full install goes to a directory derived from the launcher settings, not
                    // to any directory the channel already holds.
                    installer.InstallDirectory = GetDefaultInstallDirectory(channel, settings);
                }

                if (bStart) {
                    installer.StartInstallation();
                }

                return installer;
            } catch (Exception ex) {
                // A null channel throws instead of returning null, because that check sits outside
                // the try.
                diagnostics.LogError("Failed to create an installer for application " + channel.Application.Id + ", channel " + channel.Id, ex);
                return null;
            }
        }

        private static string GetDefaultInstallDirectory(IApplicationChannel appChannel, ILauncherSettings settings) {
            if (appChannel == null) {
                throw new ArgumentNullException(nameof(appChannel));
            }

            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }

            // Example: root "R", Category "Games", application Id "App" and channel Id "Live" give
            // "R\Games\App\Live"; the backslashes are written literally, not chosen by
            // Path.Combine.
            string installDirectory = Path.Combine(settings.AppInstallRootDirectoryPath, appChannel.Application.Category + "\\" + appChannel.Application.Id + "\\" + appChannel.Id);
            return installDirectory;
        }

        /// <summary>
        /// Builds an installer that checks and restores the currently installed version in place.
        /// </summary>
        public static GameVersionInstaller CreateRepairer(IApplicationChannel channel, bool bStart) {
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }

            IDiagnostics diagnostics = App.RootContainer.Resolve<IDiagnostics>();

            try {
                // A repair needs an existing installation to validate, so a channel that is not
                // installed or is busy is refused.
                if (!channel.IsInstalled || channel.IsInstalling) {
                    throw new InvalidOperationException(string.Format("Cannot repair a channel which is not installed or is currently installing (state: {0})", channel.CurrentState));
                }

                var repairer = App.RootContainer.Resolve<GameVersionInstaller>(
                    new Unity.Resolution.DependencyOverride<IApplicationChannel>(channel),
                    new Unity.Resolution.DependencyOverride<GameVersionInstaller.InstallType>(GameVersionInstaller.InstallType.REPAIR));

                // A repair rebuilds the version already installed, not the channel's current
                // version, and has no source version.
                repairer.TargetGameVersion = channel.InstalledVersion;
                repairer.InstallDirectory = channel.InstallDirectory;

                if (bStart) {
                    repairer.StartInstallation();
                }

                return repairer;
            } catch (Exception ex) {
                diagnostics.LogError("Failed to create a repair installer for application " + channel.Application.Id + ", channel " + channel.Id, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds an installer that removes the installed files and the channel's registry keys.
        /// </summary>
        public static GameVersionInstaller CreateUninstaller(IApplicationChannel channel, bool bStart) {
            if (channel == null) {
                throw new ArgumentNullException("channel");
            }

            IDiagnostics diagnostics = App.RootContainer.Resolve<IDiagnostics>();

            try {
                if (!channel.IsInstalled || channel.IsInstalling) {
                    throw new InvalidOperationException(string.Format("Cannot uninstall a channel which is not installed or is currently installing (state: {0})", channel.CurrentState));
                }

                var repairer = App.RootContainer.Resolve<GameVersionInstaller>(
                    new Unity.Resolution.DependencyOverride<IApplicationChannel>(channel),
                    new Unity.Resolution.DependencyOverride<GameVersionInstaller.InstallType>(GameVersionInstaller.InstallType.UNINSTALL));

                // The uninstaller uses the same version and directory fields as a repair, although
                // StartUninstallation reads the directory from the channel itself.
                repairer.TargetGameVersion = channel.InstalledVersion;
                repairer.InstallDirectory = channel.InstallDirectory;

                if (bStart) {
                    // Goes straight to StartUninstallation; StartInstallation would also route an
                    // UNINSTALL installer there.
                    repairer.StartUninstallation();
                }

                return repairer;
            } catch (Exception ex) {
                diagnostics.LogError("Failed to create an uninstaller for application " + channel.Application.Id + ", channel " + channel.Id, ex);
                return null;
            }
        }

        /// <summary>
        /// Each dependency is required. Constructing the installer has side effects on shared
        /// state: the installer is registered, and the channel's CurrentState is set to match the
        /// install type.
        /// </summary>
        public GameVersionInstaller(IApplicationChannel channel, InstallType type, IPackageDownloader packageDownloader, IRegistry registry, IFileIo fileIo, IDiagnostics diagnostics, IApplicationPaths applicationPaths) {
            this.ApplicationChannel = channel ?? throw new ArgumentNullException(nameof(channel));
            this.mPackageDownloader = packageDownloader ?? throw new ArgumentNullException(nameof(packageDownloader));
            this.mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
            this.mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
            this.mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
            this.mApplicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));

            InstallationType = type;
            RequiredPackages = new List<PackageWrapper>();

            // Every constructed installer is registered here, before the channel's state is
            // changed.
            GameVersionInstallers.RegisterGameVersionInstaller(this);

            // Set the state of the channel according to the install type
            switch (InstallationType) {
                case InstallType.REPAIR:
                    this.ApplicationChannel.CurrentState = ApplicationChannelState.REPAIRING;
                    break;
                case InstallType.INSTALL:
                    this.ApplicationChannel.CurrentState = ApplicationChannelState.INSTALLING;
                    break;
                case InstallType.PATCH:
                    this.ApplicationChannel.CurrentState = ApplicationChannelState.PATCHING;
                    break;
                case InstallType.UNINSTALL:
                    this.ApplicationChannel.CurrentState = ApplicationChannelState.UNINSTALLING;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unrecognised install type {0}", type));
            }
        }

        public void StartInstallation() {
            // All the work runs on a thread-pool thread, so this returns at once, and results
            // arrive only through the events and InstallationState.
            ThreadPool.QueueUserWorkItem(o => {
                // Uninstall?
                if (InstallType.UNINSTALL == InstallationType) {
                    StartUninstallation();
                    return;
                }

                // Full install? Ensure the target directory is empty
                if (Directory.Exists(InstallDirectory) && InstallationType == InstallType.INSTALL) {
                    try {
                        // A full install starts from an empty directory, while patch and repair
                        // keep the existing files because they validate and patch them.
                        Directory.Delete(InstallDirectory, true);
                    } catch (Exception ex) {
                        mDiagnostics.LogError("Unable to erase target directory for an installation", ex);
                        InstallationFailed("Failed to clean target directory", ex);
                        return;
                    }
                }

                // Starts the manifest and package chain; from here each step starts the next one
                // from its own callback.
                GetManifests();
            });
        }

        /// <summary>
        /// Runs on its own thread-pool work item, even when StartInstallation's worker calls it,
        /// and never enters the manifest states.
        /// </summary>
        private void StartUninstallation() {
            ThreadPool.QueueUserWorkItem(o => {
                try {
                    // Uses the channel's directory, which the uninstaller factory also copies into
                    // InstallDirectory.
                    if (Directory.Exists(this.ApplicationChannel.InstallDirectory)) {
                        Directory.Delete(this.ApplicationChannel.InstallDirectory, true);
                    }
                    mRegistry.DeleteKey(this.ApplicationChannel.MachineRegistryKey, RegistryView.Default);
                    mRegistry.DeleteKey(this.ApplicationChannel.UserRegistryKey, RegistryView.Default);
                    InstallationCompleted();
                } catch (Exception ex) {
                    // Any error ends the whole uninstall with the exception's message; steps after
                    // the failing one, such as the registry deletes, are not carried out.
                    InstallationFailed(ex.Message, ex);
                }
            });
        }

        #region Installation

        /// <summary>
        /// Fetches the target manifest, then branches on the install type inside the download
        /// callback. Each branch ends in DetermineRequiredPackages or PreValidateInstallation, and
        /// a failure ends the installation.
        /// </summary>
        private void GetManifests() {
            if (InstallationState != InstallState.INITIALISING) {
                throw new InvalidOperationException("Invalid state transition, can only enter GetManifests from InstallState.INITIALISING");
            }

            InstallationState = InstallState.GET_MANIFESTS;

            // The same downloader fetches the source manifest too when patching.
            var manifestDownloader = new GameManifestDownloader(mPackageDownloader, mDiagnostics);
            manifestDownloader.GetManifest(Application.Id, TargetGameVersion, (manifest, error, userState) => {
                // If this fails we cannot continue
                if (error != null) {
                    InstallationFailed(string.Format("Failed to download target game manifest ({0}: {1})", Application.Id, TargetGameVersion), error);
                    return;
                }

                // Store the target game manifest
                TargetManifest = manifest;

                // Full install? Then start determining the required packages
                if (InstallationType == InstallType.INSTALL) {
                    // The state stays at GET_MANIFESTS here; DownloadPackages accepts that state
                    // only for INSTALL.
                    DetermineRequiredPackages();
                } else if (InstallType.PATCH != InstallationType) {
                    // Repair? Validate the game files already in the target directory
                    PreValidateInstallation();
                } else {
                    // If this is a patch type we need to get the manifest for the source in addition to
                    // the target (which we have at this point)
                    manifestDownloader.GetManifest(Application.Id, SourceGameVersion, (sourceManifest, serror, suserState) => {
                        if (serror != null) {
                            // Source manifest unavailable, fall back to a full installation
                            mDiagnostics.LogError(new Exception(string.Format("Failed to download source game manifest ({0}: {1}), falling back to full installation", Application.Id, SourceGameVersion), serror));
                            // Switching the type changes the rest of the run:
                            // DetermineRequiredPackages lists every target file instead of a diff,
                            // DownloadPackages accepts GET_MANIFESTS, and FinaliseInstallation
                            // writes game settings.
                            InstallationType = InstallType.INSTALL;
                            DetermineRequiredPackages();
                            return;
                        }

                        SourceManifest = sourceManifest;

                        // With both manifests available, the files on disk are checked against the
                        // source version before the changes are planned.
                        PreValidateInstallation();
                    }, null);
                }
            }, null);
        }

        /// <summary>
        /// Checks the files already in InstallDirectory, queues packages to restore the invalid
        /// ones, then finalises, downloads or goes on to plan the patch.
        /// </summary>
        private void PreValidateInstallation() {
            if (InstallationState != InstallState.GET_MANIFESTS) {
                throw new InvalidOperationException("Invalid state transition, can only enter PreValidateInstallation from InstallState.GET_MANIFESTS");
            }

            InstallationState = InstallState.PREVALIDATION;

            // Patch validates against the source and repair validates against the target (current) version
            var manifest = InstallationType == InstallType.REPAIR ? TargetManifest : SourceManifest;
            // A patch validates against SourceManifest, which is why it must be loaded before this
            // step.
            manifest.ValidateAllFilesAsync(InstallDirectory, (invalidFiles, error, userState) => {
                if (error != null) {
                    InstallationFailed("Failed to validate the existing game files", error);
                    return;
                }

                // Add all invalid files to the list of required packages, unless the file has been removed since this version
                foreach (GameManifest.GameManifestFile file in invalidFiles) {
                    GameManifest.GameManifestFile targetManifestFile = TargetManifest.FindFile(file.Filename);
                    // Any non-null RemovedSince skips the file, whatever its version.
                    if (targetManifestFile == null || (targetManifestFile.RemovedSince) != null) {
                        continue;
                    }

                    // A null source version means the whole file comes from its base package plus
                    // any post-patches. A false result means InstallationFailed has already run,
                    // so the callback stops.
                    if (!AddFileToRequiredPackages(targetManifestFile, null)) {
                        return;
                    }
                }

                if (InstallationType == InstallType.REPAIR) {
                    if (invalidFiles.Count == 0) {
                        // A repair with nothing invalid needs no download and finishes directly
                        // from PREVALIDATION.
                        FinaliseInstallation();
                    } else {
                        DownloadPackages();
                    }
                } else {
                    // A patch goes on to DetermineRequiredPackages, which adds the changed files
                    // on top of the repairs found here.
                    DetermineRequiredPackages();
                }
            }, null);
        }

        /// <summary>
        /// Adds the packages needed to produce one file at the target version, and returns false
        /// only after InstallationFailed has reported the failure. With a source version it tries
        /// to patch the installed file; otherwise it uses the base package plus post-patches.
        /// Example: source 1.0, base 1.0, post-patch 1.0 to 1.1, target 1.1: the base is not newer
        /// than the source, a post-patch path is found, and only the patch package is added.
        /// </summary>
        private bool AddFileToRequiredPackages(GameManifest.GameManifestFile file, Version sourceVersion) {
            if (file == null) {
                throw new ArgumentNullException(nameof(file));
            }

            // Packages are shared between files: a base package is found by name and version, so a
            // second file from it is added to the same entry.
            PackageWrapper package = FindGamePackage(file.BasePackage, file.BasePackageVersion);
            GamePackage gamePackage = null;

            if (package != null) {
                gamePackage = package.Package as GamePackage;
                if (gamePackage != null && gamePackage.RequiredFiles.Contains(file.Filename)) {
                    // Package already contains this file, we're done
                    return true;
                }
            }

            // If the source version is older than the last base patch of the file we need to add compatible
            // pre-patches (if any) to acheieve this
            if (sourceVersion != null && file.BasePackageVersion > sourceVersion) {
                // If the retry below passes a null source version, it cannot come back here,
                // because this branch needs a source version.
                if (!AddPrePatchesForFile(file, sourceVersion)) {
                    // Failed to find a valid patch-path, fall back on file replacement
                    return AddFileToRequiredPackages(file, null);
                }
            }

            // Add any required post-patches to the source version to reach target version
            if (sourceVersion == null || !AddPostPatchesForFile(file, sourceVersion)) {
                // Add to the latest base patch if the diff patch search failed to find a valid path or we're doing a repair
                if (package == null || gamePackage == null) {
                    // A new base package starts with an empty file list; later files with the same
                    // base reuse it through FindGamePackage.
                    gamePackage = new GamePackage(file.BasePackage, Application, file.BasePackageVersion, new List<string>(), null);
                    package = new PackageWrapper(gamePackage);
                    RequiredPackages.Add(package);
                }
                // A file already listed in an existing base package returned earlier, so this does
                // not add it twice to a package that already held it.
                gamePackage.RequiredFiles.Add(file.Filename);

                // Add any post-patches to get to the target version
                if (!AddPostPatchesForFile(file, null)) {
                    // With no post-patch chain from the base version the file cannot reach the
                    // target, so the whole installation fails here.
                    InstallationFailed(string.Format("Unable to find a viable post patch installation path for {0}: {1}: {2}", Application.Id, TargetGameVersion, file.Filename), null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the pre-patch keyed by the installed version and stores it as the file name plus
        /// ".patch". Returns false when the file has no pre-patches, when there is no source
        /// version, or when no entry matches that version.
        /// </summary>
        private bool AddPrePatchesForFile(GameManifest.GameManifestFile file, Version sourceVersion) {
            if (file == null) {
                throw new ArgumentNullException(nameof(file));
            }

            if (file.PrePatches.Count == 0 || sourceVersion == null) {
                return false;
            }

            KeyValuePair<Version, string> patch = file.PrePatches.FirstOrDefault(pp => pp.Key == sourceVersion);
            // FirstOrDefault gives a default pair, with a null key and value, when nothing
            // matches, and this comparison detects that.
            if (!patch.Equals(default(KeyValuePair<Version, string>))) {
                PackageWrapper prepatchPackage = FindGamePackage(patch.Value, patch.Key);
                GamePackage prepatchGamePackage = prepatchPackage?.Package as GamePackage;
                if (prepatchGamePackage == null) {
                    // The new package takes the file's base version and gets the source version as
                    // its last argument.
                    prepatchGamePackage = new GamePackage(patch.Value, Application, file.BasePackageVersion, new List<string>(), patch.Key);
                    prepatchPackage = new PackageWrapper(prepatchGamePackage);
                    RequiredPackages.Add(prepatchPackage);
                }
                prepatchGamePackage.RequiredFiles.Add(file.Filename + ".patch");

                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Records the chain of post-patch packages from sourceVersion, or from the file's base
        /// version when that is null, to the version the file last changed in. Returns true when
        /// the file has no post-patches or when a chain is found, and false only when post-patches
        /// exist but none of them chain to the target.
        /// </summary>
        private bool AddPostPatchesForFile(GameManifest.GameManifestFile file, Version sourceVersion) {
            if (file == null) {
                throw new ArgumentNullException(nameof(file));
            }

            // No post-patches? nothing to do...
            if (file.PostPatches.Count == 0) {
                return true;
            }

            if (sourceVersion == null) {
                sourceVersion = file.BasePackageVersion;
            }

            // Example: a target manifest at 1.4 and a file with UnchangedSince 1.2 need a chain
            // that ends at 1.2.
            Version targetVersion = file.UnchangedSince ?? TargetManifest.GameVersion;

            List<KeyValuePair<Version, string>> postPatchPath = PostPatchPathSearch(file, sourceVersion, targetVersion);
            if (postPatchPath != null) {
                // prevVersion moves along the chain, so each patch package records the version it
                // applies on top of.
                Version prevVersion = sourceVersion;
                foreach (KeyValuePair<Version, string> node in postPatchPath) {
                    PackageWrapper requiredPatchPackage = FindGamePackage(node.Value, node.Key);
                    GamePackage requiredPatchGamePackage = requiredPatchPackage?.Package as GamePackage;
                    if (requiredPatchGamePackage == null) {
                        // Example: the chain [(1.1, a), (1.2, b)] from 1.0 creates a at 1.1 over
                        // 1.0 and b at 1.2 over 1.1.
                        requiredPatchGamePackage = new GamePackage(node.Value, Application, node.Key, new List<string>(), prevVersion);
                        requiredPatchPackage = new PackageWrapper(requiredPatchGamePackage);
                        RequiredPackages.Add(requiredPatchPackage);
                    }
                    // Each package in the chain gets the same entry name ending in ".patch", which
                    // PackageExtracted later recognises as a patch to run.
                    requiredPatchGamePackage.RequiredFiles.Add(file.Filename + ".patch");

                    prevVersion = node.Key;
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// A depth-first search over PostPatches, which are keyed by (from, to) version pairs. A
        /// direct patch wins; otherwise the first patch from the source whose remaining path
        /// reaches the target is used. The result lists (to-version, package) pairs in the order
        /// they apply. Example: with patches 1.0 to 1.1 and 1.1 to 1.2, going from 1.0 to 1.2:
        /// there is no direct patch, so 1.0 to 1.1 is tried, the recursion returns [(1.2, p2)], and
        /// (1.1, p1) is put in front.
        /// </summary>
        private List<KeyValuePair<Version, string>> PostPatchPathSearch(GameManifest.GameManifestFile file, Version sourceVersion, Version targetVersion) {
            // Determine a chain of patches to reach the target version from the source version using a
            // recursive search
            foreach (KeyValuePair<Tuple<Version, Version>, string> postPatch in file.PostPatches) {
                // Direct patch from source to target? Great!
                if (postPatch.Key.Item1 == sourceVersion && postPatch.Key.Item2 == targetVersion) {
                    return new List<KeyValuePair<Version, string>>() { new KeyValuePair<Version, string>(postPatch.Key.Item2, postPatch.Value) };
                }
            }

            foreach (KeyValuePair<Tuple<Version, Version>, string> postPatch in file.PostPatches) {
                // Try any patch that starts from the source version
                if (postPatch.Key.Item1 == sourceVersion) {
                    List<KeyValuePair<Version, string>> intermediatePatches = PostPatchPathSearch(file, postPatch.Key.Item2, targetVersion);
                    if (intermediatePatches != null) {
                        // Inserting at the front keeps the list ordered from the source version
                        // outwards.
                        intermediatePatches.Insert(0, new KeyValuePair<Version, string>(postPatch.Key.Item2, postPatch.Value));
                        return intermediatePatches;
                    }
                }
            }

            // No path from source to target
            return null;
        }

        /// <summary>
        /// When patching, gives the version of the file already on disk according to the source
        /// manifest: its UnchangedSince, or else the source game version. Returns null for other
        /// install types and for files the source lacks, which makes AddFileToRequiredPackages
        /// install the file from its base package.
        /// </summary>
        private Version DetermineInstalledFileVersion(string filename) {
            if (InstallationType != InstallType.PATCH) {
                return null;
            }

            GameManifest.GameManifestFile manifestFile = this.SourceManifest.FindFile(filename);
            if (manifestFile == null) {
                return null;
            }

            return manifestFile.UnchangedSince ?? SourceManifest.GameVersion;
        }

        private void DetermineRequiredPackages() {
            // Determine the files we need to download, any files we already have don't need to be
            // downloaded again, so we'll compare the source and target manifests, in the case of a
            // full install however we simply list the required files from the target manifest
            GameManifest sourceManifest = this.InstallationType == InstallType.PATCH ? GameManifest.DiffManifests(this.SourceManifest, this.TargetManifest) : this.TargetManifest;

            try {
                // Any dependencies (eg dx9) must come first, add them to the required packages list
                foreach (string dependency in sourceManifest.Dependencies) {
                    // Inserting each one at position 0 puts dependencies ahead of the game
                    // packages, but in reverse of their listed order: [A, B] ends up as [B, A,
                    // ...].
                    this.RequiredPackages.Insert(0, new PackageWrapper(new Package(dependency, "dependencies", null, null)));
                }

                // Add packages containing the required files to the list of packges to install
                foreach (GameManifest.GameManifestFile file in sourceManifest.Files) {
                    // Example: with target 1.4, a file with RemovedSince 1.3 is skipped, but one
                    // with RemovedSince 1.5 is still installed.
                    if (file.RemovedSince != null && file.RemovedSince <= TargetGameVersion) {
                        // This file has been removed since the target version
                        continue;
                    }

                    // False means the failure has already been reported, so the download is not
                    // started.
                    if (!AddFileToRequiredPackages(file, DetermineInstalledFileVersion(file.Filename))) {
                        return;
                    }
                }
            } catch (Exception exp) {
                mDiagnostics.LogError("An error occurred whilst determining the required game packages for " + this.TargetGameVersion + ". Install type: " + this.InstallationType + (this.InstallationType == InstallType.PATCH ? " from " + this.SourceGameVersion : ""), exp);
                // Unexpected exceptions end the installation with a generic reason, while the
                // details go to the log above.
                InstallationFailed("An unexpected error occurred", exp);
                return;
            }

            DownloadPackages();
        }

        private void DownloadPackages() {
            // REPAIR and PATCH arrive from PREVALIDATION; INSTALL, including a patch that fell
            // back, arrives straight from GET_MANIFESTS.
            if (InstallationState != InstallState.PREVALIDATION && !(InstallationState == InstallState.GET_MANIFESTS && InstallationType == InstallType.INSTALL)) {
                throw new InvalidOperationException("Invalid state transition, can only enter DownloadPackages from InstallState.GET_MANIFESTS or InstallState.PREVALIDATION");
            }

            InstallationState = InstallState.DOWNLOADING;

            // Download any required packages
            if (this.RequiredPackages.Count > 0) {
                var progressHandler = new Progress<PackageDownloadProgress>(NotifyPackageDownloadProgress);
                // All packages are downloaded as one batch. The continuation runs on the default
                // scheduler and either fails the installation or moves on to extraction.
                mPackageDownloader.DownloadPackagesAsync(this.RequiredPackages.Select(pw => pw.Package).ToList(), progressHandler).ContinueWith(t => {
                    if (t.IsFaulted || t.IsCanceled) {
                        // The inner exception is preferred because a faulted task's Exception is
                        // an AggregateException wrapper; a cancelled task has none.
                        InstallationFailed("One or more packages failed to download.", t.Exception?.InnerException ?? t.Exception);
                        return;
                    }

                    InstallPackages();
                }, CancellationToken.None, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Default);
            } else {
                // With nothing to fetch, for example a repair whose invalid files were all removed
                // in the target, extraction is skipped and the installation is finalised.
                FinaliseInstallation();
                return;
            }
        }

        private void NotifyPackageDownloadProgress(PackageDownloadProgress progress) {
            // The report is matched to a wrapper by its identity fields, not by reference; reports
            // for unknown packages are dropped.
            PackageWrapper package = FindPackageWrapper(progress.Package);
            if (package == null) {
                return;
            }

            // Example: reports of 0/500, 200/500 and 500/500 leave the package PENDING, then
            // DOWNLOADING, then DOWNLOADED, while a single 500/500 report makes both moves in one
            // call. Each report overwrites the stored byte counts.
            if (package.State == PackageWrapper.PackageState.PACKAGE_PENDING && progress.BytesDownloaded > 0) {
                SetPackageState(package, PackageWrapper.PackageState.PACKAGE_DOWNLOADING);
            }

            package.DownloadProgressBytes = (long)progress.BytesDownloaded;
            package.DownloadTotalBytes = (long)progress.BytesTotal;

            if (package.State == PackageWrapper.PackageState.PACKAGE_DOWNLOADING && progress.BytesDownloaded > 0 && progress.BytesDownloaded == progress.BytesTotal) {
                SetPackageState(package, PackageWrapper.PackageState.PACKAGE_DOWNLOADED);
            }

            NotifyPackageProgress(package);
            NotifyProgress();
        }

        /// <summary>
        /// Returns the first wrapper whose package has the same name, category, subcategory and
        /// version, or null.
        /// </summary>
        private PackageWrapper FindPackageWrapper(Package package) {
            foreach (PackageWrapper itr in this.RequiredPackages) {
                if (itr.Package.Name == package.Name && itr.Package.Category == package.Category && itr.Package.SubCategory == package.SubCategory && itr.Package.Version == package.Version) {
                    return itr;
                }
            }

            return null;
        }

        /// <summary>
        /// Only GamePackage entries can match, by FriendlyName and Version, so the dependency
        /// packages created as plain Package are never returned.
        /// </summary>
        private PackageWrapper FindGamePackage(string package, Version gameVersion) {
            foreach (PackageWrapper itr in this.RequiredPackages) {
                GamePackage gamePackage = itr.Package as GamePackage;
                if (gamePackage != null && gamePackage.FriendlyName == package && gamePackage.Version == gameVersion) {
                    return itr;
                }
            }

            return null;
        }

        private void InstallPackages() {
            if (InstallationState != InstallState.DOWNLOADING) {
                throw new InvalidOperationException("Invalid state transition, can only enter InstallPackages from InstallState.DOWNLOADING");
            }

            // RequiredPackages is not empty here, because DownloadPackages finalises directly when
            // the list is empty, so index 0 exists.
            InstallationState = InstallState.INSTALLING;

            // Create the target directory
            Directory.CreateDirectory(this.InstallDirectory);

            // Extract the packages one-by-one to the target directory
            InstallPackage(0);
        }

        /// <summary>
        /// Extracts one package and hands the result to PackageExtracted; PackageInstalled then
        /// starts the next index, so packages are extracted one after another in list order.
        /// </summary>
        private void InstallPackage(int index) {
            PackageWrapper gpw = this.RequiredPackages[index];

            // We're extracting this package
            SetPackageState(gpw, PackageWrapper.PackageState.PACKAGE_INSTALLING);
            NotifyPackageProgress(gpw);
            NotifyProgress();

            // Extract and install the next package
            var packageProgress = new ThrottledProgress<FileArchiveBatchExtractProgress>(p => {
                // Extraction progress is throttled to one update a second and is matched back to
                // the package by its index.
                ExtractPackageProgress(p.TotalBytesExtracted, p.TotalBytesToExtract, index);
            }, TimeSpan.FromSeconds(1));

            // The continuation disposes the throttle before anything else, so no queued update can
            // arrive after the result.
            ExtractPackageAsync(gpw.Package, packageProgress).ContinueWith(r => {
                // Stop any outstanding progress update messages
                packageProgress.Dispose();

                // A faulted extraction marks only this package as failed and stops the chain, so
                // later packages are never started.
                if (r.IsFaulted) {
                    SetPackageState(gpw, PackageWrapper.PackageState.PACKAGE_ERROR);
                    InstallationFailed("Failed to extract all required files from zip archive", r.Exception?.InnerException ?? r.Exception);
                    return;
                }

                // r.Result is the directory the files went to; the non-game branch of
                // PackageExtracted installs from it.
                PackageExtracted(r.Result, index);
            }, CancellationToken.None, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>
        /// Game packages extract only their RequiredFiles, straight into the install directory. Any
        /// other package is unpacked whole into a temp folder under the app data directory, and the
        /// folder used is returned.
        /// </summary>
        private async Task<string> ExtractPackageAsync(Package package, IProgress<FileArchiveBatchExtractProgress> packageProgress) {
            string packagePath = package?.GetLocalPath(mPackageDownloader.PackageCacheDirectory);
            // A null package, or one with no local path in the download cache, fails the task here
            // instead of opening the archive.
            if (string.IsNullOrWhiteSpace(packagePath)) {
                throw new InvalidOperationException("Could not get local package path for package '" + (package?.ToString() ?? "NULL") + "'");
            }

            using (var zipArchive = new ZipFileArchive(packagePath)) {
                GamePackage gamePackage = package as GamePackage;
                if (gamePackage != null) {
                    await zipArchive.ExtractFilesToDirectoryAsync(gamePackage.RequiredFiles, this.InstallDirectory, true, packageProgress).ConfigureAwait(false);
                    return this.InstallDirectory;
                } else {
                    // Example: Category "c", SubCategory null, Version null and Name "n" give the
                    // folder name "c____n", because the missing parts become empty strings.
                    string tempfolder = Path.Combine(mApplicationPaths.AppDataDirectory, @"temp", package.Category + "__" + (package.SubCategory ?? string.Empty) + (package.Version?.ToString() ?? string.Empty) + "__" + package.Name);
                    await zipArchive.ExtractToDirectoryAsync(tempfolder, packageProgress).ConfigureAwait(false);
                    return tempfolder;
                }
            }
        }

        /// <summary>
        /// Example: 250 of 1000 bytes stores 0.25; with zero bytes to extract and none extracted,
        /// the float division gives NaN instead of throwing.
        /// </summary>
        private void ExtractPackageProgress(long bytesExtracted, long bytesToExtract, int packageIndex) {
            PackageWrapper package = this.RequiredPackages[packageIndex];
            if (package != null) {
                package.InstallProgressPercent = (float)bytesExtracted / bytesToExtract;
                NotifyPackageProgress(package);
                NotifyProgress();
            }
        }

        /// <summary>
        /// Finishes one extracted package. Game packages run their ".patch" entries against the
        /// archives now in the install directory, and other packages are copied into place by
        /// PackageInstaller from the temp folder. Both paths end in PackageInstalled or
        /// InstallationFailed.
        /// </summary>
        private void PackageExtracted(string outputDirectory, int index) {
            PackageWrapper gpw = this.RequiredPackages[index];

            GamePackage gp = gpw.Package as GamePackage;
            if (gp != null) {
                // Any patch files need to be executed to produce the target files
                var patchesToExecute = new List<string>();
                foreach (string requiredFile in gp.RequiredFiles) {
                    // Patch entries are the names that AddPrePatchesForFile and
                    // AddPostPatchesForFile add with the ".patch" suffix.
                    if (requiredFile.EndsWith(".patch", StringComparison.OrdinalIgnoreCase)) {
                        patchesToExecute.Add(requiredFile);
                    }
                }

                // No patches? We can complete the install as usual here
                if (patchesToExecute.Count == 0) {
                    PackageInstalled(gpw, index);
                } else {
                    // Apply each patch and finalise when done
                    ThreadPool.QueueUserWorkItem(o => {
                        // Patches run in RequiredFiles order; the first failure stops the rest and
                        // fails the installation.
                        foreach (string file in patchesToExecute) {
                            // Apply the patch to the file
                            if (!ExecutePatch(file)) {
                                SetPackageState(gpw, PackageWrapper.PackageState.PACKAGE_ERROR);
                                InstallationFailed("Failed to apply patch file " + file, null);
                                return;
                            }
                        }

                        PackageInstalled(gpw, index);
                    });
                }
            } else {
                // Full files, simply copy the extracted files over the install directory
                ThreadPool.QueueUserWorkItem(o => {
                    // The temp folder is deleted whether or not the copy worked, and errors while
                    // deleting it are ignored.
                    bool copyState = PackageInstaller.InstallPackage(outputDirectory, mDiagnostics);
                    try {
                        Directory.Delete(outputDirectory, true);
                    } catch {
                    }

                    if (copyState) {
                        PackageInstalled(gpw, index);
                    } else {
                        SetPackageState(gpw, PackageWrapper.PackageState.PACKAGE_ERROR);
                        InstallationFailed("Failed to install dependency package", null);
                    }
                });
            }
        }

        /// <summary>
        /// Marks the package installed, validates it, then moves on to the next index. The last
        /// package only triggers validation; FinaliseInstallation starts from
        /// ValidatePackageComplete once every package reports INSTALLED again.
        /// </summary>
        private void PackageInstalled(PackageWrapper package, int index) {
            if (package == null) {
                throw new ArgumentNullException(nameof(package));
            }

            // All files from this package have been installed, validate them against the target game version
            SetPackageState(package, PackageWrapper.PackageState.PACKAGE_INSTALLED);
            package.InstallProgressPercent = 1f;
            NotifyPackageProgress(package);
            NotifyProgress();

            // Validate all files in this package against the target version
            ValidatePackage(index);

            // Next package
            if (++index < RequiredPackages.Count) {
                // Extraction continues on the current thread, while validation of the previous
                // package may still be running.
                InstallPackage(index);
                return;
            }
        }

        /// <summary>
        /// Sets VALIDATING, collects the target manifest entries for this package's files and
        /// validates them; the package index is passed along as the user state.
        /// </summary>
        private void ValidatePackage(int index) {
            PackageWrapper gpw = this.RequiredPackages[index];

            SetPackageState(gpw, PackageWrapper.PackageState.PACKAGE_VALIDATING);

            // Collect a list of files relating to the game package that require validation
            var filesToValidate = new List<GameManifest.GameManifestFile>();

            GamePackage gp = gpw.Package as GamePackage;
            if (gp != null) {
                foreach (string requiredFile in gp.RequiredFiles) {
                    GameManifest.GameManifestFile manifestFile = this.TargetManifest.FindFile(requiredFile);

                    if (manifestFile != null) {
                        // Example: a package at version 1.2 validates a file whose UnchangedSince
                        // is 1.2, but not one unchanged since 1.1.
                        Version fileGameVersion = manifestFile.UnchangedSince != null ? manifestFile.UnchangedSince : TargetManifest.GameVersion;

                        // Only files belonging to this game package need validation
                        if (gp.Version == fileGameVersion) {
                            filesToValidate.Add(manifestFile);
                        }
                    }
                }
            }

            if (filesToValidate.Count == 0) {
                // With nothing to check, the completion handler runs directly on this thread, so
                // the package is INSTALLED before the next package starts.
                ValidatePackageComplete(new List<GameManifest.GameManifestFile>(), null, index);
            } else {
                // Validate the files in this package against the target version
                GameManifest.ValidateFilesAsync(InstallDirectory, filesToValidate, ValidatePackageComplete, index);
            }
        }

        private void ValidatePackageComplete(List<GameManifest.GameManifestFile> invalidFiles, Exception error, object userState) {
            if (invalidFiles == null) {
                throw new ArgumentNullException(nameof(invalidFiles));
            }

            // Get the index from the user state
            int packageIndex = (int)userState;

            // userState is the boxed index that ValidatePackage passed.
            PackageWrapper gpw = this.RequiredPackages[packageIndex];

            // At this point we need to be sure that all files are valid, if they're not valid this indicates
            // corruption
            if (error != null || invalidFiles.Count > 0) {
                // The failure is reported first, and the names of the invalid files are logged
                // after it.
                SetPackageState(gpw, PackageWrapper.PackageState.PACKAGE_ERROR);
                InstallationFailed("One or more files failed validation.", error);

                // Report the invalid files since this is highly unusual
                var message = "  Package: '" + gpw.Package.Name + "', Invalid Files: " + string.Join(", ", invalidFiles.Select(f => f.Filename));
                mDiagnostics.LogError(message, null);

                return;
            }

            // Mark the package as validated
            lock (RequiredPackages) {
                // Holding the lock on RequiredPackages makes the state change and the
                // all-installed check a single step for every completion, so two validations
                // finishing together cannot both find the list complete and finalise twice.
                SetPackageState(gpw, PackageWrapper.PackageState.PACKAGE_INSTALLED);

                // Finished?
                if (RequiredPackages.All(p => p.State == PackageWrapper.PackageState.PACKAGE_INSTALLED)) {
                    FinaliseInstallation();
                }
            }
        }

        /// <summary>
        /// Applies one extracted patch to the file of the same name without its last extension, so
        /// "data.mix.patch" patches "data.mix" in the install directory. On any failure it logs the
        /// error and returns false, and the patch file is deleted in every case.
        /// </summary>
        private bool ExecutePatch(string file) {
            if (file == null) {
                throw new ArgumentNullException(nameof(file));
            }

            if (!file.EndsWith(".patch", StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidOperationException("Cannot call ExecutePatch with non-patch file " + file);
            }

            // Load the patch file
            var filePath = Path.Combine(this.InstallDirectory, file);
            var mixFilePath = Path.Combine(this.InstallDirectory, file.Substring(0, file.LastIndexOf('.')));

            try {
                // Changes are written only by Commit, so a failed ApplyPatch returns before
                // anything is committed.
                using (var archivePatcher = new MixArchivePatcher()) {
                    archivePatcher.Initialise(mixFilePath);

                    // Apply the patch to the archive
                    try {
                        archivePatcher.ApplyPatch(filePath);
                    } catch (Exception patchExp) {
                        mDiagnostics.LogError("Failed to apply patch '" + Path.GetFileName(filePath) + "' to archive '" + Path.GetFileName(mixFilePath) + "'", patchExp);
                        return false;
                    }

                    // Write any modifications made to the output stream
                    archivePatcher.Commit();
                }
            } catch (Exception exp) {
                mDiagnostics.LogError(exp);
                return false;
            } finally {
                try {
                    File.Delete(filePath);
                } catch {
                }
            }

            return true;
        }

        /// <summary>
        /// Chooses the manifest the same way DetermineRequiredPackages does, and deletes files
        /// removed at or before the target version. Delete errors are ignored, so a file that
        /// cannot be removed does not fail the installation.
        /// </summary>
        private void CleanupRemovedFiles() {
            GameManifest removedFilesManifest = this.InstallationType == InstallType.PATCH ? GameManifest.DiffManifests(this.SourceManifest, this.TargetManifest) : this.TargetManifest;
            foreach (GameManifest.GameManifestFile file in removedFilesManifest.Files) {
                if (file.RemovedSince != null && file.RemovedSince <= TargetGameVersion) {
                    var path = Path.Combine(this.InstallDirectory, file.Filename);
                    if (File.Exists(path)) {
                        try {
                            File.Delete(path);
                        } catch {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in this order: cleanup, registry values, the channel's post-install event, game
        /// settings, then completion. Any exception turns into FAILED.
        /// </summary>
        private void FinaliseInstallation() {
            try {
                CleanupRemovedFiles();

                // Example: "D:\Apps\Chan\" becomes "D:\Apps\Chan", and InstallPath becomes
                // "D:\Apps\Chan\game.exe"; GetFullPath also resolves a relative directory.
                var installDir = Path.GetFullPath(this.InstallDirectory).TrimEnd(new[] { '\\', '/' });
                // For a repair, the target version written here is the version that was already
                // installed.
                mRegistry.WriteString(this.ApplicationChannel.MachineRegistryKey, "InstalledVersion", this.TargetGameVersion.ToString(), RegistryView.Default);
                mRegistry.WriteString(this.ApplicationChannel.MachineRegistryKey, "InstallDir", installDir, RegistryView.Default);
                mRegistry.WriteString(this.ApplicationChannel.MachineRegistryKey, "InstallPath", installDir + "\\game.exe", RegistryView.Default);

                // Run post install events
                if (!this.ApplicationChannel.PostInstallEvent(this.InstallDirectory)) {
                    // A false result from the post-install event fails the installation, although
                    // the registry values have already been written.
                    InstallationFailed("An error occurred during the post install events for the application channel", null);
                    return;
                }

                // Full or repair install? Write any outstanding game settings
                if (InstallationType != InstallType.PATCH) {
                    var settings = new GameSettings(mRegistry, mFileIo, mDiagnostics);
                    // A full install loads settings without a channel and a repair loads them from
                    // the channel; both then save them to the channel.
                    settings.LoadSettings(this.InstallationType == InstallType.INSTALL ? null : this.ApplicationChannel);
                    settings.SaveSettings(this.ApplicationChannel);
                }

                InstallationCompleted();
            } catch (Exception ex) {
                InstallationFailed("An error occurred whilst finialising the installation", ex);
            }
        }

        private void InstallationCompleted() {
            // All done!
            this.InstallationState = InstallState.FINISHED;
            // The channel re-evaluates its own state only after FINISHED has been raised.
            this.ApplicationChannel.EvaluateInstallationState();
        }

        private void InstallationFailed(string reason, Exception exp = null) {
            // The reason is stored before the state changes, so FAILED handlers can already read
            // it.
            this.InstallationError = reason;
            // Failed install
            this.InstallationState = InstallState.FAILED;
            this.ApplicationChannel.EvaluateInstallationState();
            this.mDiagnostics.LogError(string.Format("A game installation of type '{0}' failed. Reason: {1}", this.InstallationType, reason), exp);
        }

        /// <summary>
        /// Changes a package's state and raises PackageStateChangedEvent with the old state.
        /// </summary>
        private void SetPackageState(PackageWrapper package, PackageWrapper.PackageState state) {
            PackageWrapper.PackageState oldState = package.State;
            package.State = state;
            NotifyPackageStateChanged(package, oldState);
        }
        #endregion

        #region Events
        private void NotifyStateChanged(InstallState oldState) {
            StateChangedEvent?.Invoke(this, new StateChangedEventArgs() {
                OldState = oldState,
                NewState = InstallationState
            });
        }

        /// <summary>
        /// Adds up the download bytes and averages the 0 to 1 install fraction over every package.
        /// This is called only once a package exists, which matters because Enumerable.Average
        /// throws on an empty sequence.
        /// </summary>
        private void NotifyProgress() {
            this.ProgressEvent?.Invoke(this, new ProgressEventArgs() {
                DownloadBytesTotal = this.RequiredPackages.Sum(p => p.DownloadTotalBytes),
                DownloadBytesComplete = this.RequiredPackages.Sum(p => p.DownloadProgressBytes),
                InstallProgressPercent = this.RequiredPackages.Average(p => p.InstallProgressPercent)
            });
        }

        private void NotifyPackageStateChanged(PackageWrapper package, PackageWrapper.PackageState oldState) {
            this.PackageStateChangedEvent?.Invoke(this, new PackageStateChangedEventArgs() {
                Package = package,
                OldState = oldState,
                NewState = package.State
            });
        }

        /// <summary>
        /// Reports one package's current byte counts and extraction fraction.
        /// </summary>
        private void NotifyPackageProgress(PackageWrapper package) {
            this.PackageProgressEvent?.Invoke(this, new PackageProgressEventArgs() {
                Package = package,
                DownloadBytesTotal = package.DownloadTotalBytes,
                DownloadBytesComplete = package.DownloadProgressBytes,
                InstallProgressPercent = package.InstallProgressPercent
            });
        }
        #endregion
    }
}
