/*
 * Installs, patches, repairs or uninstalls the game build for one application channel, moving
 * through the phases Initialising, GetManifests, optional Prevalidation, Downloading, Installing,
 * and ending in Finished or Failed. The static Create methods resolve an instance from the Unity
 * container with the channel and install type overridden, set the target version and install
 * directory, and can start the work on a thread-pool task. Installation downloads the target
 * manifest (and, for a patch, the source manifest) and builds RequiredPackages from base packages,
 * pre-patches, post-patch chains and dependencies. It downloads them all in one call, then
 * extracts, patches and validates them one at a time in list order, and finally writes registry
 * values and game settings. RequiredPackages and the progress fields of each wrapper are shared by
 * the planning, download-progress and install steps, and every phase, package state and progress
 * change is raised through the four public events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;
using IxriNo.Backend.Packages;
using IxriNo.Utilities;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.IO;
using IxriNo.Utilities.IO.Compression;
using IxriNo.Utilities.Registry;
using IxriNo.Utilities.Threading;
using IxriNo.Common.Applications;
using IxriNo.Common.LegacyManifest;
using IxriNo.TALROVEX.Mix;
using IxriNo.Launcher.Configuration;

namespace IxriNo.Launcher.Servicing.Legacy
{
    /// <summary>
    /// One instance covers one operation and is never reset: GetManifestsAsync only proceeds from
    /// Initialising, so a second start on the same instance fails.
    /// </summary>
    public class GameVersionInstaller
    {
        /// <summary>
        /// Each private step checks the current value before it advances, so the phases must be
        /// entered in the order PerformInstallationAsync uses.
        /// </summary>
        public enum InstallState
        {
            Initialising,

            GetManifests,

            Prevalidation,

            Downloading,

            Installing,

            Uninstalling,

            /// <summary>
            /// Set only by InstallationCompleted; Failed is set only by InstallationFailed, which
            /// also records InstallationError first.
            /// </summary>
            Finished,

            Failed
        }

        /// <summary>
        /// Chosen by the factory and passed as a constructor override; GetManifestsAsync can change
        /// Patch to Install at run time.
        /// </summary>
        public enum InstallType
        {
            Install,

            /// <summary>
            /// Used when the channel is already installed: the installed version is the source and
            /// the channel's current version is the target.
            /// </summary>
            Patch,

            /// <summary>
            /// Targets the installed version and skips DetermineRequiredPackages, so only files
            /// that fail prevalidation are downloaded again.
            /// </summary>
            Repair,

            Uninstall
        }

        /// <summary>
        /// Tracks one package through download, extraction and validation; the installer writes its
        /// fields and the events carry it to subscribers.
        /// </summary>
        public class PackageWrapper
        {
            public enum PackageState
            {
                PackagePending,

                PackageDownloading,

                PackageDownloaded,

                PackageInstalling,

                PackageValidating,

                PackageInstalled,

                PackageError
            }

            public Package Package { get; }

            /// <summary>
            /// Copied from each PackageDownloadProgress report in NotifyPackageDownloadProgress;
            /// the total field below is set the same way.
            /// </summary>
            public long DownloadProgressBytes { get; internal set; } = 0;

            public long DownloadTotalBytes { get; internal set; } = 0;

            /// <summary>
            /// Holds a fraction from 0 to 1 rather than a percentage: ExtractPackageProgress
            /// divides bytes extracted by bytes to extract, and PackageInstalled sets it to 1.0.
            /// </summary>
            public float InstallProgressPercent { get; internal set; } = 0.0f;

            public PackageWrapper(Package package)
            {
                this.Package = package;
            }

            public PackageState State { get; internal set; } = PackageState.PackagePending;

            public string ErrorMessage { get; internal set; } = null;

            /// <summary>
            /// Filled by DownloadPackagesAsync from the downloader's result; ExtractPackageAsync
            /// throws when it is still null or blank.
            /// </summary>
            public string LocalFilePath { get; internal set; } = null;
        };

        public class StateChangedEventArgs : EventArgs
        {
            public InstallState OldState { get; internal set; }

            public InstallState NewState { get; internal set; }
        }

        /// <summary>
        /// Describes all of RequiredPackages at once; NotifyPackageProgress sends the figures for
        /// one package.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public long DownloadBytesTotal { get; internal set; }

            public long DownloadBytesComplete { get; internal set; }

            /// <summary>
            /// The mean of the per-package fractions, so it also runs from 0 to 1.
            /// </summary>
            public float InstallProgressPercent { get; set; }
        }

        public class PackageStateChangedEventArgs : EventArgs
        {
            public PackageWrapper Package { get; internal set; }

            public PackageWrapper.PackageState OldState { get; internal set; }

            public PackageWrapper.PackageState NewState { get; internal set; }
        }

        public class PackageProgressEventArgs : EventArgs
        {
            public PackageWrapper Package { get; internal set; }

            public long DownloadBytesTotal { get; internal set; }

            public long DownloadBytesComplete { get; internal set; }

            /// <summary>
            /// Carries the wrapper's float fraction widened to double.
            /// </summary>
            public double InstallProgressPercent { get; internal set; }
        }

        /// <summary>
        /// Raised from the background work started with Task.Run and from download progress
        /// callbacks, so handlers run on thread-pool threads rather than the caller's thread.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChangedEvent;
        public event EventHandler<ProgressEventArgs> ProgressEvent;

        public event EventHandler<PackageStateChangedEventArgs> PackageStateChangedEvent;
        public event EventHandler<PackageProgressEventArgs> PackageProgressEvent;


        /// <summary>
        /// Injected services; the constructor throws ArgumentNullException when any of them is
        /// null.
        /// </summary>
        readonly IPackageDownloader mPackageDownloader;
        readonly IRegistry mRegistry;
        readonly IFileIo mFileIo;
        readonly IDiagnostics mDiagnostics;
        readonly IApplicationPaths mApplicationPaths;

        /// <summary>
        /// Backing field for InstallationState; every change should go through the property so that
        /// StateChangedEvent fires.
        /// </summary>
        InstallState mInstallationState = InstallState.Initialising;

        public InstallType InstallationType { get; private set; }

        /// <summary>
        /// Every assignment raises StateChangedEvent with the previous value, even when the new
        /// value equals the old one.
        /// </summary>
        public InstallState InstallationState
        {
            get => mInstallationState; 
            set
            {
                var oldValue = mInstallationState;
                mInstallationState = value;
                NotifyStateChanged(oldValue);
            }
        }

        /// <summary>
        /// Derived from the channel on each read, so it follows whatever application the channel
        /// reports.
        /// </summary>
        public IApplication Application => ApplicationChannel.Application;

        public IApplicationChannel ApplicationChannel { get; }

        /// <summary>
        /// Set by the factories: the channel's CurrentVersion for install and patch, and its
        /// InstalledVersion for repair and uninstall.
        /// </summary>
        public Version TargetGameVersion { get; private set; }
        /// <summary>
        /// Filled by GetManifestsAsync and read by prevalidation, planning, validation and cleanup;
        /// those later steps assume it is set.
        /// </summary>
        protected GameManifest TargetManifest { get; set; }

        /// <summary>
        /// Set only for a Patch; SourceManifest remains null unless the patch source manifest
        /// downloads.
        /// </summary>
        public Version SourceGameVersion { get; private set; }
        protected GameManifest SourceManifest { get; set; }

        /// <summary>
        /// The install plan; InstallPackagesAsync processes it front to back, and
        /// DetermineRequiredPackages inserts dependencies at the front.
        /// </summary>
        public List<PackageWrapper> RequiredPackages { get; }

        /// <summary>
        /// Both start methods require a non-blank value of at least 4 characters before any work
        /// begins.
        /// </summary>
        public string InstallDirectory { get; private set; }

        /// <summary>
        /// Holds the reason given to InstallationFailed; it is null until a failure.
        /// </summary>
        public string InstallationError { get; private set; }

        /// <summary>
        /// Chooses Patch for an installed channel and Install otherwise. A null channel throws, but
        /// every later failure is logged and returns null instead, including a channel that is
        /// already installing or an exception from StartInstallation, so callers must check the
        /// result.
        /// </summary>
        public static GameVersionInstaller CreateInstaller(IUnityContainer container, IApplicationChannel channel, bool bStart)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Resolved before the try so that the catch block can log; a failure to resolve it
            // propagates to the caller.
            var diag = container.Resolve<IDiagnostics>();
            try
            {
                if (channel.IsInstalling)
                {
                    throw new InvalidOperationException($"Cannot install a channel which is currently installing (state: {channel.CurrentState})");
                }

                var installType = channel.IsInstalled ? InstallType.Patch : InstallType.Install;

                // The overrides fill the channel and type constructor parameters, and the
                // container supplies the services; the constructor also sets the channel's
                // CurrentState at this point.
                var installer = container.Resolve<GameVersionInstaller>(new DependencyOverride<IApplicationChannel>(channel), new DependencyOverride<InstallType>(installType));

                installer.TargetGameVersion = channel.CurrentVersion;

                if (installer.InstallationType == InstallType.Patch)
                {
                    // A patch applies in place, so the source version and directory come from the
                    // existing installation.
                    installer.SourceGameVersion = channel.InstalledVersion;
                    installer.InstallDirectory = channel.InstallDirectory;
                }
                else
                {
                    var settings = container.Resolve<ILauncherSettings>();
                    // A fresh install goes to the default directory built from the launcher
                    // settings.
                    installer.InstallDirectory = GetDefaultInstallDirectory(channel, settings);
                }

                // Passing false returns an idle installer, which lets a caller attach event
                // handlers before any work or event begins.
                if (bStart)
                {
                    installer.StartInstallation();
                }
                return installer;
            }
            catch (Exception ex)
            {
                diag.LogError($"Failed to create an installer for application {channel.Application.Id}, channel {channel.Id}", ex);
                return null;
            }

        }

        /// <summary>
        /// Joins the settings root with Category\Id\ChannelId using hard-coded backslashes; for
        /// example, root D:\Apps, category Games, application A and channel beta give
        /// D:\Apps\Games\A\beta.
        /// </summary>
        private static string GetDefaultInstallDirectory(IApplicationChannel appChannel, ILauncherSettings settings)
        {
            if (appChannel == null)
            {
                throw new ArgumentNullException(nameof(appChannel));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            return Path.Combine(settings.AppInstallRootDirectoryPath, $"{appChannel.Application.Category}\\{appChannel.Application.Id}\\{appChannel.Id}");
        }

        /// <summary>
        /// Repair requires an installed channel that is not installing; it reinstalls the installed
        /// version into the existing directory, and like the other factories it logs and returns
        /// null on failure.
        /// </summary>
        public static GameVersionInstaller CreateRepairer(IUnityContainer container, IApplicationChannel channel, bool bStart)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }
            
            var diag = container.Resolve<IDiagnostics>();
            try
            {
                if ((!channel.IsInstalled) || channel.IsInstalling)
                {
                    throw new InvalidOperationException($"Cannot repair a channel which is not installed or is currently installing (state: {channel.CurrentState})");
                }

                var repairer = container.Resolve<GameVersionInstaller>(new DependencyOverride<IApplicationChannel>(channel), new DependencyOverride<InstallType>(InstallType.Repair));

                repairer.TargetGameVersion = channel.InstalledVersion;
                repairer.InstallDirectory = channel.InstallDirectory;

                if (bStart)
                {
                    repairer.StartInstallation();
                }

                return repairer;
            }
            catch (Exception ex)
            {
                diag.LogError($"Failed to create a repair installer for application {channel.Application.Id}, channel {channel.Id}", ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same preconditions as repair but starts through StartUninstallation; the target
        /// version is recorded but not used by uninstallation.
        /// </summary>
        public static GameVersionInstaller CreateUninstaller(IUnityContainer container, IApplicationChannel channel, bool bStart)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            var diag = container.Resolve<IDiagnostics>();
            try
            {
                if ((!channel.IsInstalled) || channel.IsInstalling)
                {
                    throw new InvalidOperationException($"Cannot uninstall a channel which is not installed or is currently installing (state: {channel.CurrentState})");
                }

                var uninstaller = container.Resolve<GameVersionInstaller>(new DependencyOverride<IApplicationChannel>(channel), new DependencyOverride<InstallType>(InstallType.Uninstall));

                uninstaller.TargetGameVersion = channel.InstalledVersion;
                uninstaller.InstallDirectory = channel.InstallDirectory;

                if (bStart)
                {
                    uninstaller.StartUninstallation();
                }

                return uninstaller;
            }
            catch (Exception ex)
            {
                diag.LogError($"Failed to create an uninstaller for application {channel.Application.Id}, channel {channel.Id}", ex);
                return null;
            }
        }

        /// <summary>
        /// Construction already marks the channel Repairing, Installing, Updating or Uninstalling,
        /// so a resolved instance shows the channel busy before anything starts; an undefined
        /// InstallType value throws ArgumentException.
        /// </summary>
        public GameVersionInstaller(IApplicationChannel channel, InstallType type, IPackageDownloader packageDownloader, IRegistry registry, IFileIo fileIo, IDiagnostics diagnostics, IApplicationPaths applicationPaths)
        {
            this.ApplicationChannel = channel ?? throw new ArgumentNullException(nameof(channel));
            this.mPackageDownloader = packageDownloader ?? throw new ArgumentNullException(nameof(packageDownloader));
            this.mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
            this.mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
            this.mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
            this.mApplicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));

            this.InstallationType = type;

            this.RequiredPackages = new List<PackageWrapper>();

            switch (InstallationType)
            {
                case InstallType.Repair:
                    ApplicationChannel.CurrentState = ApplicationChannelState.Repairing;
                    break;
                case InstallType.Install:
                    ApplicationChannel.CurrentState = ApplicationChannelState.Installing;
                    break;
                case InstallType.Patch:
                    ApplicationChannel.CurrentState = ApplicationChannelState.Updating;
                    break;
                case InstallType.Uninstall:
                    ApplicationChannel.CurrentState = ApplicationChannelState.Uninstalling;
                    break;
                default:
                    throw new ArgumentException($"Unrecognised install type {type}");
            }
        }

        /// <summary>
        /// Returns at once and runs the work on the thread pool without returning the task, so
        /// callers follow progress through the events and InstallationState. The length check
        /// rejects a drive root such as C:\ (3 characters); both start paths can later delete this
        /// directory recursively.
        /// </summary>
        public void StartInstallation()
        {
            if (String.IsNullOrWhiteSpace(this.InstallDirectory) || this.InstallDirectory.Length < 4)
            {
                throw new InvalidOperationException("Install directory not specified or not valid (got '" + (this.InstallDirectory ?? "null") + "')");
            }

            if (InstallType.Uninstall == this.InstallationType)
            {
                this.StartUninstallation();
            }
            else
            {
                // PerformInstallationAsync catches its own exceptions and reports them through
                // InstallationFailed, so the discarded task does not carry errors.
                Task.Run(this.PerformInstallationAsync);
            }
        }

        /// <summary>
        /// Deletes the install directory recursively, then the machine and user registry keys, then
        /// marks completion; an exception at any step skips the remaining steps and reports Failed,
        /// and nothing already deleted is restored.
        /// </summary>
        private void StartUninstallation()
        {
            if (String.IsNullOrWhiteSpace(this.InstallDirectory) || this.InstallDirectory.Length < 4)
            {
                throw new InvalidOperationException("Uninstall directory not specified or not valid (got '" + (this.InstallDirectory ?? "null") + "')");
            }

            Task.Run(() =>
            {
                try
                {
                    if (Directory.Exists(this.InstallDirectory))
                    {
                        Directory.Delete(this.InstallDirectory, true);
                    }

                    this.mRegistry.DeleteKey(this.ApplicationChannel.MachineRegistryKey);
                    this.mRegistry.DeleteKey(this.ApplicationChannel.UserRegistryKey);
                    this.InstallationCompleted();
                }
                catch (Exception ex)
                {
                    this.mDiagnostics.LogError("An error occurred whilst uninstalling " + this.Application.Id + ", channel " + this.ApplicationChannel.Id, ex);
                    this.InstallationFailed(ex.Message);
                }
            });
        }

        /// <summary>
        /// Install skips prevalidation because its directory has just been deleted, and Repair
        /// skips planning because prevalidation has already queued the broken files. A Patch does
        /// both: prevalidation queues fixes for files that are broken in the source build, and
        /// planning adds the changes from the manifest diff. CleanupPreviousInstallation runs
        /// before the manifests are fetched, so a patch that falls back to Install keeps its
        /// directory and is overwritten in place.
        /// </summary>
        private async Task PerformInstallationAsync()
        {
            try
            {
                this.CleanupPreviousInstallation();

                await GetManifestsAsync().ConfigureAwait(false);
                if (InstallationType != InstallType.Install)
                {
                    await PreValidateInstallationAsync().ConfigureAwait(false);
                }
                if (this.InstallationType != InstallType.Repair)
                {
                    DetermineRequiredPackages();
                }

                // Nothing to fetch, for example a repair where every file validates, so the run
                // finalises straight from the manifest or prevalidation phase.
                if (RequiredPackages.Count == 0)
                {
                    this.FinaliseInstallation();
                    return;
                }

                await DownloadPackagesAsync().ConfigureAwait(false);
                await InstallPackagesAsync().ConfigureAwait(false);

                this.FinaliseInstallation();
            }
            catch (Exception ex)
            {
                // Any exception from a step ends here, is logged with the type, application,
                // channel and directory, and becomes a Failed state carrying the exception
                // message.
                this.mDiagnostics.LogError(string.Format("An error occurred whilst performing a {0} installation of {1}, channel {2} into directory '{3}'", new object[] { this.InstallationType, this.Application.Id, this.ApplicationChannel.Id, this.InstallDirectory }), ex);
                this.InstallationFailed(ex.Message);
            }
        }

        /// <summary>
        /// Only Install removes an existing directory, so a fresh install never mixes with files
        /// left from an earlier attempt; Patch and Repair keep their files.
        /// </summary>
        private void CleanupPreviousInstallation()
        {
            if (Directory.Exists(this.InstallDirectory) && (InstallationType == InstallType.Install))
            {
                Directory.Delete(this.InstallDirectory, true);
            }
        }

        /// <summary>
        /// Must be the first phase: it throws unless the state is still Initialising. A failed
        /// target manifest download is fatal, but a failed source manifest download only downgrades
        /// the run to Install.
        /// </summary>
        private async Task GetManifestsAsync()
        {
            //Check that our current state allows this
            if (InstallationState != InstallState.Initialising)
            {
                throw new InvalidOperationException("Invalid state transition, can only enter GetManifests from InstallState.INITIALISING");
            }

            this.InstallationState = InstallState.GetManifests;

            // A new downloader is made on each call around the injected package downloader and
            // diagnostics.
            var gmd = new GameManifestDownloader(this.mPackageDownloader, this.mDiagnostics);
            try
            {
                this.TargetManifest = await gmd.DownloadManifestAsync(this.Application.Id, this.TargetGameVersion).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to download target game manifest ({this.Application.Id}: {this.TargetGameVersion})", ex);
            }
            if (InstallationType == InstallType.Patch)
            {
                //Getting the source manifest is not strictly required so treat it as a non fatal error
                try
                {
                    //Start from the current version
                    this.SourceManifest = await gmd.DownloadManifestAsync(this.Application.Id, this.SourceGameVersion).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    //Fall back to a full install
                    this.InstallationType = InstallType.Install;

                    // After this change, PerformInstallationAsync skips prevalidation and plans
                    // the full target manifest.
                    this.mDiagnostics.LogWarning(string.Format("Failed to download source game manifest ({0}: {1}), falling back to full installation", this.Application.Id, this.SourceGameVersion), ex);
                }
            }            
        }

        /// <summary>
        /// Hashes the files of the source manifest (Patch) or the target manifest (Repair) in the
        /// install directory and queues each mismatched or missing file that the target still
        /// contains. It passes no source version, so the file is fetched from its full base package
        /// plus any post patches.
        /// </summary>
        private async Task PreValidateInstallationAsync()
        {
            if (this.InstallationState != InstallState.GetManifests)
            {
                throw new InvalidOperationException("Invalid state transition, can only enter PreValidateInstallation from InstallState.GET_MANIFESTS");
            }

            this.InstallationState = InstallState.Prevalidation;

            // A Patch only reaches this point when SourceManifest downloaded, because a failed
            // download changes the type to Install, which skips prevalidation.
            var manifest = (InstallationType != InstallType.Repair) ? this.SourceManifest : this.TargetManifest;

            //Get a list of the files in the source manifest
            var invalidFiles = await ValidateFilesAsync(this.InstallDirectory, manifest.Files).ConfigureAwait(false);
            foreach (var gmf in invalidFiles)
            {
                //It's either a repair or this file should still exist in the target manifest
                var targetFile = this.TargetManifest.FindFile(gmf.Filename);
                // A file that is absent from the target or marked removed there is not queued;
                // CleanupRemovedFiles handles removed files later.
                if (targetFile != null && targetFile.RemovedSince == null)
                {
                    //Find and queue the file's base package
                    if (!AddFileToRequiredPackages(targetFile, null))
                    {
                        //Required packages already in error state
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Files with a null Checksum are skipped entirely. A missing file, an unreadable file or a
        /// hash that differs counts as invalid. The comparison is an exact ordinal string match
        /// against the hex text from Sha256HashFileAsHexAsync, so the manifest's checksum must use
        /// the same letter case.
        /// </summary>
        private static async Task<IReadOnlyList<GameManifestFile>> ValidateFilesAsync(string directory, List<GameManifestFile> files)
        {
            var invalidFiles = new List<GameManifestFile>();

            foreach (var file in files)
            {
                if (file.Checksum != null)
                {
                    //Get the relevant file's checksum
                    string checksum = null;
                    try
                    {
                        var filepath = Path.Combine(directory, file.Filename);
                        if (File.Exists(filepath))
                        {
                            checksum = await Hashing.Sha256HashFileAsHexAsync(filepath).ConfigureAwait(false);
                        }
                    }
                    catch (Exception)
                    { }

                    if ((checksum == null) || (file.Checksum != checksum))
                    {
                        invalidFiles.Add(file);
                    }
                    checksum = null;
                }
            }
            return invalidFiles;
        }

        /// <summary>
        /// Queues whatever brings one file from sourceVersion (its installed version, or null for
        /// none) to its target version. For example, with base version 2, installed version 1, a
        /// pre-patch from 1, and post patches 2 to 3 and 3 to 4 for target 4, it queues the
        /// pre-patch, sets the source to 2, then queues both post patches without downloading the
        /// base package. With installed version 3 it goes straight to the post patch from 3. It
        /// returns false only after calling InstallationFailed.
        /// </summary>
        private bool AddFileToRequiredPackages(GameManifestFile file, Version sourceVersion)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // Finds an existing base wrapper by package name and version so that many files share
            // one download.
            var fileBasePackage = FindGamePackage(file.BasePackage, file.BasePackageVersion);
            GameInstallerPackage fileBaseInstallerPackage = null;
            if (fileBasePackage != null)
            {
                fileBaseInstallerPackage = fileBasePackage.Package as GameInstallerPackage;
                // The file is already taken whole from this base package, so no patch route is
                // needed.
                if ((fileBaseInstallerPackage != null) && (fileBaseInstallerPackage.RequiredFiles.Contains(file.Filename)))
                {
                    //File is already queued
                    return true;
                }
            }

            //Try to add the package file's earliest relevant patch but if it's not available just use the full base package
            if ((sourceVersion != null) && (file.BasePackageVersion > sourceVersion))
            {
                if (!AddPrePatchesForFile(file, sourceVersion))
                {
                    // With no matching pre-patch, the retry with null takes the full base package
                    // route.
                    return AddFileToRequiredPackages(file, null);
                }
                // After the pre-patch, the file is at the base package version, which becomes the
                // starting point for the post patches.
                sourceVersion = file.BasePackageVersion;
            }

            //Add any post/overriding patches
            if ((sourceVersion == null) || (!AddPostPatchesForFile(file, sourceVersion)))
            {
                // The base wrapper is created with an empty file list; here the final constructor
                // argument is null, whereas the patch builders pass the version they patch from.
                if (fileBasePackage == null || fileBaseInstallerPackage == null)
                {
                    fileBaseInstallerPackage = new GameInstallerPackage(file.BasePackage, Application, file.BasePackageVersion, new List<string>(), null);
                    fileBasePackage = new PackageWrapper(fileBaseInstallerPackage);
                    RequiredPackages.Add(fileBasePackage);
                }
                // Queued without the .patch suffix, so extraction writes the whole file and
                // ExecutePatch is not run on it.
                fileBaseInstallerPackage.RequiredFiles.Add(file.Filename);

                // With null, the post patch route starts from the base package version; a file
                // without post patches returns true here.
                if (!AddPostPatchesForFile(file, null))
                {
                    // Marks the whole run Failed; the false return makes the planning loops stop
                    // queuing further files.
                    mDiagnostics.LogError($"Unable to find a viable post patch installation path for {Application.Id}: {TargetGameVersion}: {file.Filename}");
                    InstallationFailed("Unable to determine installer actions");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// PrePatches maps an installed version to a package name, and only an exact version match
        /// counts. The new wrapper is versioned with the file's base version, so FindGamePackage
        /// later finds it under the pre-patch name and that version. It returns false when the file
        /// has no pre-patches or sourceVersion is null.
        /// </summary>
        private bool AddPrePatchesForFile(GameManifestFile file, Version sourceVersion)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if ((file.PrePatches.Count == 0) || (null == sourceVersion))
            {
                return false;
            }

            //Pre patches must have a source exactly matching the installed version
            var pre = file.PrePatches.FirstOrDefault((pp) => pp.Key == sourceVersion);
            // FirstOrDefault on KeyValuePair yields the default pair when nothing matches, so
            // comparing with default detects the no-match case.
            if (!pre.Equals(default(KeyValuePair<Version, string>)))
            {
                var prePatch = FindGamePackage(pre.Value, pre.Key);
                GameInstallerPackage prePatchInstaller = prePatch?.Package as GameInstallerPackage;
                if (prePatchInstaller == null)
                {
                    prePatchInstaller = new GameInstallerPackage(pre.Value, Application, file.BasePackageVersion, new List<string>(), pre.Key);
                    prePatch = new PackageWrapper(prePatchInstaller);
                    this.RequiredPackages.Add(prePatch);
                }
                // The .patch entry is extracted next to the game files, and InstallGamePackage
                // then applies it to the archive of the same name without the suffix.
                prePatchInstaller.RequiredFiles.Add(file.Filename + ".patch");
                return true;
            }
            return false;
        }

        /// <summary>
        /// A file with no post patches is already at its final version, so this returns true.
        /// Otherwise it chains patches from sourceVersion (the base version when null) to
        /// UnchangedSince, or to the target build when UnchangedSince is null. For example, a file
        /// unchanged since 3 in a target-5 build only patches up to 3. It returns false when no
        /// chain exists.
        /// </summary>
        private bool AddPostPatchesForFile(GameManifestFile file, Version sourceVersion)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (file.PostPatches.Count == 0)
            {
                return true;
            }

            if (sourceVersion == null)
            {
                sourceVersion = file.BasePackageVersion;
            }
            var targetVersion = file.UnchangedSince ?? this.TargetManifest.GameVersion;

            //If we have a pre patch use that version as the base for the post patches
            var path = PostPatchPathSearch(file, sourceVersion, targetVersion);
            // Each step's wrapper takes the step's destination version, and its source is the
            // previous step's destination, so applying the steps in list order advances the file
            // one version at a time.
            if (path != null)
            {
                var previousVersion = sourceVersion;
                foreach (var post in path)
                {
                    var postPatch = FindGamePackage(post.Value, post.Key);
                    GameInstallerPackage postPatchInstaller = postPatch?.Package as GameInstallerPackage;
                    if (postPatchInstaller == null)
                    {
                        postPatchInstaller = new GameInstallerPackage(post.Value, Application, post.Key, new List<string>(), previousVersion);
                        postPatch = new PackageWrapper(postPatchInstaller);
                        this.RequiredPackages.Add(postPatch);
                    }
                    postPatchInstaller.RequiredFiles.Add(file.Filename + ".patch");
                    previousVersion = post.Key;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// PostPatches is keyed by a (from, to) version pair, and each value is a package name. A
        /// direct patch from source to target is preferred. Otherwise the search follows, depth
        /// first and in the collection's enumeration order, the first chain from sourceVersion that
        /// reaches the target, returning (destination version, package) pairs in apply order. For
        /// example, with patches 1 to 2, 2 to 4 and 1 to 3, a search from 1 to 4 returns [(2, p12),
        /// (4, p24)].
        /// </summary>
        private List<KeyValuePair<Version, string>> PostPatchPathSearch(GameManifestFile file, Version sourceVersion, Version targetVersion)
        {
            //Check for a matching patch first
            foreach (var postPatch in file.PostPatches)
            {
                if ((postPatch.Key.Item1 == sourceVersion) && (postPatch.Key.Item2 == targetVersion))
                {
                    // A new list is returned so that the recursive callers can prepend their own
                    // steps to it.
                    return new List<KeyValuePair<Version, string>> { new KeyValuePair<Version, string>(postPatch.Key.Item2, postPatch.Value) };
                }
            }

            //Otherwise recursively check for patch fragments that start from sourceVersion
            foreach (var postPatch in file.PostPatches)
            {
                if (postPatch.Key.Item1 == sourceVersion)
                {
                    var path = PostPatchPathSearch(file, postPatch.Key.Item2, targetVersion);
                    if (path != null)
                    {
                        path.Insert(0, new KeyValuePair<Version, string>(postPatch.Key.Item2, postPatch.Value));
                        return path;
                    }
                }
            }

            // Null means that no chain starts at sourceVersion and reaches targetVersion.
            return null;
        }

        /// <summary>
        /// Gives the version of the file now on disk, for patch planning: null outside a Patch or
        /// for a file absent from the source manifest (both mean a full base install). Otherwise it
        /// returns the file's UnchangedSince or the source build version, so a file unchanged since
        /// 3 in a version-5 install reports 3.
        /// </summary>
        private Version DetermineInstalledFileVersion(string filename)
        {
            if (InstallationType != InstallType.Patch)
            {
                return null;
            }

            //Find the source version of the file
            var file = this.SourceManifest.FindFile(filename);
            if (file == null)
            {
                //File is new
                return null;
            }
            else
            {
                //Find the source version of the file
                return file.UnchangedSince ?? this.SourceManifest.GameVersion;
            }
        }

        /// <summary>
        /// A Patch plans only the files in the manifest diff, while Install plans the whole target
        /// manifest. Packages queued by prevalidation stay in the list, and duplicates are caught
        /// by the RequiredFiles check in AddFileToRequiredPackages.
        /// </summary>
        private void DetermineRequiredPackages()
        {
            //Determine which manifest we're installing
            var manifest = InstallationType != InstallType.Patch ? TargetManifest : GameManifest.DiffManifests(this.SourceManifest, this.TargetManifest);

            try
            {
                //Insert dependencies
                foreach (var dependency in manifest.Dependencies)
                {
                    // Each dependency is inserted at index 0, so all of them come before the game
                    // packages in reverse manifest order; dependencies [A, B] become B, A, then
                    // the rest.
                    this.RequiredPackages.Insert(0, new PackageWrapper(new Package(dependency, "dependencies")));
                }

                //Determine the source version of all required files
                foreach (var file in manifest.Files)
                {
                    //Skip files that were removed prior to the target build
                    if (file.RemovedSince != null && file.RemovedSince <= TargetGameVersion)
                        continue;

                    //Find the matching package and patch
                    if (!AddFileToRequiredPackages(file, DetermineInstalledFileVersion(file.Filename)))
                    {
                        //Required packages already in error state
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // SourceManifest is null for Install and Repair, hence the null-conditional access
                // in the message.
                throw new Exception(string.Format("Failed to determine required game packages (target: {0}, source: {1})", this.TargetManifest.GameVersion, this.SourceManifest?.GameVersion), ex);
            }
        }

        /// <summary>
        /// Allowed after Prevalidation, or straight after GetManifests only for Install, since
        /// Patch and Repair always prevalidate. All packages are fetched in one downloader call,
        /// and every package must come back with a local path.
        /// </summary>
        private async Task DownloadPackagesAsync()
        {
            //Check that our current state allows this
            if ((InstallationState != InstallState.Prevalidation) && (InstallationState != InstallState.GetManifests || InstallationType != InstallType.Install))
            {
                throw new InvalidOperationException("Invalid state transition, can only enter DownloadPackages from InstallState.GET_MANIFESTS or InstallState.PREVALIDATION");
            }

            this.InstallationState = InstallState.Downloading;

            if (RequiredPackages.Count > 0)
            {
                // Progress reports go to NotifyPackageDownloadProgress, which moves each wrapper's
                // state and raises the progress events.
                var progressTracker = new Progress<PackageDownloadProgress>(NotifyPackageDownloadProgress);

                try
                {
                    var downloads = await mPackageDownloader.DownloadPackagesAsync(RequiredPackages.Select(pw => pw.Package).ToList(), progressTracker).ConfigureAwait(false);

                    //Set the local file path for all our required packages
                    foreach (var pw in RequiredPackages)
                    {
                        // The result is looked up with the same Package objects that were passed
                        // to the downloader.
                        if (downloads.TryGetValue(pw.Package, out var downloadPath))
                        {
                            pw.LocalFilePath = downloadPath;
                        }
                        else
                        {
                            throw new InvalidOperationException($"Missing local file path for package {pw.Package}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Adds to the inner exception a list of every package not in the Downloaded
                    // state, with its ErrorMessage, before wrapping it.
                    ex.Data.Add("failedPackages", string.Join(", ", RequiredPackages.Where((rp) => rp.State != PackageWrapper.PackageState.PackageDownloaded).Select((rp) => $"{rp.Package} ({rp.ErrorMessage})")));
                    throw new Exception("One or more packages failed to download", ex);
                }
            }
        }

        /// <summary>
        /// Moves a wrapper from Pending to Downloading on the first non-zero byte count and to
        /// Downloaded when the count reaches the total. The second check reads the updated state,
        /// so a single report of 500 of 500 bytes goes through both states in one call. Reports for
        /// packages not found in RequiredPackages are ignored.
        /// </summary>
        private void NotifyPackageDownloadProgress(PackageDownloadProgress progress)
        {
            //Get the relevant PackageWrapper
            var package = FindPackageWrapper(progress.Package);
            if (package != null)
            {
                if (package.State == PackageWrapper.PackageState.PackagePending && progress.BytesDownloaded > 0)
                {
                    this.SetPackageState(package, PackageWrapper.PackageState.PackageDownloading);
                }

                package.DownloadProgressBytes = (long)progress.BytesDownloaded;
                package.DownloadTotalBytes = (long)progress.BytesTotal;

                if (package.State == PackageWrapper.PackageState.PackageDownloading && progress.BytesDownloaded > 0 && progress.BytesDownloaded == progress.BytesTotal)
                {
                    this.SetPackageState(package, PackageWrapper.PackageState.PackageDownloaded);
                }
                
                this.NotifyPackageProgress(package);
                this.NotifyProgress();
            }
        }

        /// <summary>
        /// Matches on name, category, subcategory and version instead of reference, so a progress
        /// report carrying a different Package instance still finds its wrapper.
        /// </summary>
        private PackageWrapper FindPackageWrapper(Package package)
        {
            foreach (var pw in this.RequiredPackages)
            {
                if (pw.Package.Name == package.Name && pw.Package.Category == package.Category && pw.Package.SubCategory == package.SubCategory && pw.Package.Version == package.Version)
                {
                    return pw;
                }
            }
            return null;
        }

        /// <summary>
        /// Only game packages can match, compared by FriendlyName and version; dependency wrappers
        /// are never returned.
        /// </summary>
        private PackageWrapper FindGamePackage(string package, Version gameVersion)
        {
            foreach (var pw in this.RequiredPackages)
            {
                if ((pw.Package is GameInstallerPackage gamePackage) && (gamePackage.FriendlyName == package) && (gamePackage.Version == gameVersion))
                {
                    return pw;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs only after Downloading and installs one package at a time in list order. The first
        /// failure marks that package as PackageError and aborts, leaving later packages untouched.
        /// A package is marked installed only after both extraction and validation succeed.
        /// </summary>
        private async Task InstallPackagesAsync()
        {
            //Check that our current state allows this
            if (InstallationState != InstallState.Downloading)
            {
                throw new InvalidOperationException("Invalid state transition, can only enter InstallPackages from InstallState.DOWNLOADING");
            }

            this.InstallationState = InstallState.Installing;
            Directory.CreateDirectory(this.InstallDirectory);

            //Iterate our packages and install each in serial so they don't conflict
            foreach (var rp in this.RequiredPackages)
            {
                try
                {
                    await InstallPackageAsync(rp).ConfigureAwait(false);
                    await ValidatePackageAsync(rp).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this.SetPackageState(rp, PackageWrapper.PackageState.PackageError);
                    throw new Exception(string.Format("Failed to install package {0}", rp.Package), ex);
                }

                this.PackageInstalled(rp);
            }
        }

        /// <summary>
        /// Extracts with progress reports throttled to a one-second interval. A game package is
        /// extracted into the install directory and its .patch entries are then applied, while a
        /// dependency is extracted to a temporary folder and run through PackageInstaller.
        /// </summary>
        private async Task InstallPackageAsync(PackageWrapper gpw)
        {
            this.SetPackageState(gpw, PackageWrapper.PackageState.PackageInstalling);
            this.NotifyPackageProgress(gpw);
            this.NotifyProgress();

            string unzippedDirectory;
            try
            {
                using (var packageProgress = new ThrottledProgress<FileArchiveBatchExtractProgress>((p) =>
                {
                    this.ExtractPackageProgress(p.TotalBytesExtracted, p.TotalBytesToExtract, gpw);
                }, TimeSpan.FromSeconds(1)))
                {
                    unzippedDirectory = await ExtractPackageAsync(gpw.Package, gpw.LocalFilePath, packageProgress).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                this.SetPackageState(gpw, PackageWrapper.PackageState.PackageError);
                throw new Exception("Failed to extract all required files from archive", ex);
            }

            if (gpw.Package is GameInstallerPackage ip)
            {
                InstallGamePackage(gpw, ip);
            }
            else
            {
                await InstallDependencyPackageAsync(unzippedDirectory, gpw).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Plain files are already in place after extraction, so only the .patch entries need work.
        /// They are applied in RequiredFiles order, and the first failure marks the package as an
        /// error and throws.
        /// </summary>
        private void InstallGamePackage(PackageWrapper package, GameInstallerPackage gamePackage)
        {
            var patchFiles = new List<string>();
            foreach (var file in gamePackage.RequiredFiles)
            {
                if (file.EndsWith(".patch", StringComparison.OrdinalIgnoreCase))
                {
                    patchFiles.Add(file);
                }
            }

            //Patch those files that need it
            foreach (var file in patchFiles)
            {
                if (!this.ExecutePatch(file))
                {
                    this.SetPackageState(package, PackageWrapper.PackageState.PackageError);
                    throw new InvalidOperationException("Failed to apply patch file " + file);
                }
            }
        }

        /// <summary>
        /// Runs the blocking installer on the thread pool; the temporary folder is deleted whatever
        /// the result, ignoring deletion errors. A failed install throws inside the task, so
        /// awaiting the task raises the exception in InstallPackagesAsync.
        /// </summary>
        private Task InstallDependencyPackageAsync(string unzippedDirectory, PackageWrapper package)
        {
            //Installing directory can be a synchronous long running task so don't wait        
            return Task.Run(() =>
            {
                bool bInstallResult = PackageInstaller.InstallPackage(unzippedDirectory, this.mDiagnostics);
                try
                {
                    Directory.Delete(unzippedDirectory, true);
                }
                catch
                { }

                if (!bInstallResult)
                {
                    SetPackageState(package, PackageWrapper.PackageState.PackageError);
                    throw new InvalidOperationException($"Failed to install dependency package '{package.Package}'");
                }
            });
        }

        /// <summary>
        /// A game package extracts only its RequiredFiles entries, including .patch files, into the
        /// install directory. Any other package extracts the whole archive to a temporary folder
        /// named Category__SubCategoryVersion__Name, where a null subcategory or version is left
        /// empty. For example, category dependencies, no subcategory, no version and name vc give
        /// dependencies____vc. The archive is disposed when extraction ends.
        /// </summary>
        private async Task<string> ExtractPackageAsync(Package package, string localFilePath, IProgress<FileArchiveBatchExtractProgress> packageProgress)
        {
            if (String.IsNullOrWhiteSpace(localFilePath))
            {
                throw new InvalidOperationException("Could not get local package path for package '" + (package?.ToString() ?? "NULL") + "'");
            }

            using (var zipArchive = new ZipFileArchive(localFilePath))
            {
                if (package is GameInstallerPackage gameInstallPackage)
                {
                    await zipArchive.ExtractFilesToDirectoryAsync(gameInstallPackage.RequiredFiles, this.InstallDirectory, true, packageProgress).ConfigureAwait(false);
                    return this.InstallDirectory;
                }
                else
                {
                    //Unzip the package to a temporary directory
                    var tempfolder = Path.Combine(mApplicationPaths.AppDataDirectory, "temp", package.Category + "__" + (package.SubCategory ?? String.Empty) + (package.Version?.ToString() ?? String.Empty) + "__" + package.Name);

                    //Extract the file archive to the temporary directory
                    await zipArchive.ExtractToDirectoryAsync(tempfolder, packageProgress).ConfigureAwait(false);
                    return tempfolder;
                }
            }
        }

        /// <summary>
        /// Stores extracted bytes over total bytes; for example, 30 of 120 gives 0.25.
        /// </summary>
        private void ExtractPackageProgress(long bytesExtracted, long bytesToExtract, PackageWrapper gpw)
        {
            if (gpw != null)
            {
                gpw.InstallProgressPercent = ((float)bytesExtracted / (float)bytesToExtract);
                NotifyPackageProgress(gpw);
                NotifyProgress();
            }
        }

        /// <summary>
        /// Forcing the fraction to 1.0 makes the overall average reach completion even when
        /// throttled extraction reports missed the final figure.
        /// </summary>
        private void PackageInstalled(PackageWrapper package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            this.SetPackageState(package, PackageWrapper.PackageState.PackageInstalled);
            package.InstallProgressPercent = 1.0f;
            this.NotifyPackageProgress(package);
            this.NotifyProgress();
        }

        /// <summary>
        /// Dependencies are not checked. For a game package, only files whose final version equals
        /// this package's version are hashed, because a file that later patch steps still change
        /// cannot match the target checksum yet. For example, a file patched to 3 and then to 4 in
        /// a target-4 build is skipped for the version-3 package and checked for the version-4
        /// package.
        /// </summary>
        private async Task ValidatePackageAsync(PackageWrapper packageWrapper)
        {
            this.SetPackageState(packageWrapper, PackageWrapper.PackageState.PackageValidating);

            var filesToValidate = new List<GameManifestFile>();
            if (packageWrapper.Package is GameInstallerPackage gamePackage)
            {
                //Look up file version in target manifest and skip any we don't need
                foreach (var filename in gamePackage.RequiredFiles)
                {
                    // A .patch entry is looked up under the name of the archive it patches.
                    var manifestFilename = filename.EndsWith(".patch", StringComparison.OrdinalIgnoreCase) ? filename.Substring(0, filename.Length - ".patch".Length) : filename;
                    var file = this.TargetManifest.FindFile(manifestFilename);
                    if (file != null)
                    {
                        var fileVersion = file.UnchangedSince != null ? file.UnchangedSince : this.TargetManifest.GameVersion;
                        if (gamePackage.Version == fileVersion)
                        {
                            filesToValidate.Add(file);
                        }
                    }
                }
            }

            if (filesToValidate.Count == 0)
            {
                return;
            }

            //Validate the installed files from the package
            var invalidFiles = await ValidateFilesAsync(InstallDirectory, filesToValidate).ConfigureAwait(false);
            if (invalidFiles.Count > 0)
            {
                // The names of the failing files go into the exception data; InstallPackagesAsync
                // then marks the package as an error and stops.
                throw new InvalidOperationException("One or more files failed validation")
                {
                    Data = {
                        { "invalidFiles", string.Join(", ", invalidFiles.Select(f => f.Filename)) }
                    }
                };
            }

        }

        /// <summary>
        /// The target archive is the patch path without its last extension, so data\a.mix.patch
        /// patches data\a.mix. Commit runs only after ApplyPatch succeeds, and any failure is
        /// logged and returns false. The patch file is deleted in all cases, so another attempt
        /// needs it extracted again.
        /// </summary>
        private bool ExecutePatch(string file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (!file.EndsWith(".patch", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"Cannot call {nameof(ExecutePatch)} with non-patch file " + file);
            }

            var patchFile = Path.Combine(this.InstallDirectory, file);
            var archiveFile = Path.Combine(this.InstallDirectory, file.Substring(0, file.LastIndexOf('.')));

            try
            {
                using (var patcher = new MixArchivePatcher())
                {
                    patcher.Initialise(archiveFile);
                    try
                    {
                        patcher.ApplyPatch(patchFile);
                    }
                    catch (Exception ex)
                    {
                        this.mDiagnostics.LogError("Failed to apply patch actions from '" + Path.GetFileName(patchFile) + "' to archive '" + Path.GetFileName(archiveFile) + "'", ex);
                        return false;
                    }
                    patcher.Commit();
                }
            }
            catch (Exception ex)
            {
                this.mDiagnostics.LogError("Failed to apply patch '" + Path.GetFileName(patchFile) + "' to archive '" + Path.GetFileName(archiveFile) + "'", ex);
                return false;
            }
            finally
            {
                try { File.Delete(patchFile); } catch { }
            }

            return true;
        }

        /// <summary>
        /// Deletes from the install directory every planned file whose RemovedSince is at or before
        /// the target build, using the manifest diff for a Patch; a missing file or a failed delete
        /// is ignored.
        /// </summary>
        private void CleanupRemovedFiles()
        {
            var manifest = InstallationType != InstallType.Patch ? TargetManifest : GameManifest.DiffManifests(this.SourceManifest, this.TargetManifest);

            foreach (var file in manifest.Files)
            {
                //Skip files that are still part of the target build
                if (file.RemovedSince == null || file.RemovedSince > this.TargetGameVersion)
                    continue;

                //Delete the file
                var filepath = Path.Combine(InstallDirectory, file.Filename);
                if (File.Exists(filepath))
                {
                    try
                    {
                        File.Delete(filepath);
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Runs the steps in order: remove dropped files, write the registry values, run the
        /// channel's post-install hook, carry over game settings, then complete. When the hook
        /// returns false the run fails, but the registry values written just before remain. Any
        /// exception is logged and reported as a generic finalisation failure.
        /// </summary>
        private void FinaliseInstallation()
        {
            try
            {
                CleanupRemovedFiles();

                //Normalise the install path so it doesn't have directory separator at the end - game expects registry key to be in a specific format
                var normalisedInstallDir = Path.GetFullPath(this.InstallDirectory);
                // Trims trailing separators, for example turning D:\Apps\Games\A\beta\ into
                // D:\Apps\Games\A\beta.
                normalisedInstallDir = normalisedInstallDir.TrimEnd(new char[]{ '\\', '/' });
                
                //Update the registry
                this.mRegistry.WriteString(ApplicationChannel.MachineRegistryKey, "InstalledVersion", this.TargetGameVersion.ToString());
                this.mRegistry.WriteString(ApplicationChannel.MachineRegistryKey, "InstallDir", normalisedInstallDir);
                // The executable path is built from the trimmed directory with a fixed \game.exe
                // suffix.
                this.mRegistry.WriteString(ApplicationChannel.MachineRegistryKey, "InstallPath", normalisedInstallDir + "\\game.exe");

                //Give the applcation a chance to do anything it needs to post install
                if (!ApplicationChannel.PostInstallEvent(InstallDirectory))
                {
                    this.InstallationFailed("An error occurred during the post install events for the application channel");
                    return;
                }

                //Update default in game settings (if requried)
                if (InstallationType != InstallType.Patch)
                {
                    // Install passes null to LoadSettings while Repair passes this channel before
                    // saving, and a Patch leaves the settings untouched.
                    var settings = new GameSettings(mRegistry, mFileIo, mDiagnostics);
                    var oldAppChannel = InstallationType == InstallType.Install ? null : ApplicationChannel;
                    settings.LoadSettings(oldAppChannel);
                    settings.SaveSettings(ApplicationChannel);
                }

                //Done
                this.InstallationCompleted();
            }
            catch (Exception ex)
            {
                this.mDiagnostics.LogError("An error occurred whilst finialising the installation of " + this.Application.Id + ", channel " + this.ApplicationChannel.Id, ex);
                this.InstallationFailed("An error occurred whilst finialising the installation");
            }
        }

        /// <summary>
        /// The phase is set first, so StateChangedEvent fires before the channel re-evaluates its
        /// own state.
        /// </summary>
        private void InstallationCompleted()
        {
            this.InstallationState = InstallState.Finished;
            this.ApplicationChannel.EvaluateInstallationState();
        }

        private void InstallationFailed(string reason)
        {
            // The error is stored before the state changes, so StateChangedEvent handlers can read
            // it.
            this.InstallationError = reason;
            this.InstallationState = InstallState.Failed;
            this.ApplicationChannel.EvaluateInstallationState();
        }

        /// <summary>
        /// Always raises PackageStateChangedEvent, even when the state is unchanged.
        /// </summary>
        private void SetPackageState(PackageWrapper package, PackageWrapper.PackageState state)
        {
            var oldState = package.State;
            package.State = state;

            this.NotifyPackageStateChanged(package, oldState);
        }

        private void NotifyStateChanged(InstallState oldState)
        {
            this.StateChangedEvent?.Invoke(this, new StateChangedEventArgs
            {
                OldState = oldState,
                NewState = this.InstallationState
            });
        }

        /// <summary>
        /// Sums the byte counts and averages the install fractions over all RequiredPackages; for
        /// example, two packages at 1.0 and 0.5 give 0.75.
        /// </summary>
        private void NotifyProgress()
        {
            this.ProgressEvent?.Invoke(this, new ProgressEventArgs
            {
                DownloadBytesTotal = this.RequiredPackages.Sum((p) => p.DownloadTotalBytes),
                DownloadBytesComplete = this.RequiredPackages.Sum((p) => p.DownloadProgressBytes),
                InstallProgressPercent = this.RequiredPackages.Average((p) => p.InstallProgressPercent)
            });
        }

        private void NotifyPackageStateChanged(PackageWrapper package, PackageWrapper.PackageState oldState)
        {
            this.PackageStateChangedEvent?.Invoke(this, new PackageStateChangedEventArgs()
            {
                Package = package,
                OldState = oldState,
                NewState = package.State
            });
        }

        /// <summary>
        /// Sends one wrapper's current counters; NotifyProgress is usually raised right after it
        /// with the overall figures.
        /// </summary>
        private void NotifyPackageProgress(PackageWrapper package)
        {
            this.PackageProgressEvent?.Invoke(this, new PackageProgressEventArgs
            {
                Package = package,
                DownloadBytesTotal = package.DownloadTotalBytes,
                DownloadBytesComplete = package.DownloadProgressBytes,
                InstallProgressPercent = package.InstallProgressPercent
            });
        }
    }
}
