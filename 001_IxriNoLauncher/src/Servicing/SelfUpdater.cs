/*
 * Checks for, downloads and installs newer builds of the launcher itself, and finishes migration
 * once a newer build runs. Initialise reads the latest version from the launcher app's stable
 * channel, plus an optional minimum version. UpdateToLatestVersionAsync then downloads the
 * package, extracts it to a temp directory and installs it, either by moving files over the
 * install directory or by running a bundled installer. FinaliseUpdateAsync compares the version
 * recorded in the registry with the running one, applies per-version migrations and cleanup, and
 * then records the running version. Most failures are reported through ErrorMessage, StateChanged
 * and false or null returns.
 */
using IxriNo.Launcher.Configuration;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.IO;
using IxriNo.Utilities.IO.Compression;
using IxriNo.Utilities.Registry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IxriNo.Common.Applications;

namespace IxriNo.Launcher.Servicing
{
    internal class SelfUpdater : ISelfUpdater
    {
        public event EventHandler<SelfUpdaterState> StateChanged;
        public event EventHandler<PackageDownloadProgress> DownloadProgress;

        #region Private members
        /// <summary>
        /// Id of the launcher app's channel whose CurrentVersion is taken as the latest version.
        /// </summary>
        private const string cLauncherUpdateChannel = "stable";

        private readonly IApplicationInfo mApplicationInfo;
        private readonly IApplicationPaths mApplicationPaths;
        private readonly IRegistry mRegistry;

        private readonly IApplicationsModel mApplicationsModel;
        private readonly IPackageDownloader mPackageDownloader;
        private readonly ILauncherSettings mLauncherSettings;
        private readonly IUserSettings mUserSettings;

        private readonly IDiagnostics mDiagnostics;

        private SelfUpdaterState mState;

        /// <summary>
        /// Both stay null until Initialise finds the launcher app; a null latest version means no
        /// update is available, and a null minimum means any version is supported.
        /// </summary>
        private Version mLatestVersion;
        private Version mMinimumVersion;

        /// <summary>
        /// Version of the running launcher, the base for every comparison in this class.
        /// </summary>
        private Version CurrentVersion => mApplicationInfo.Version;

        public string ErrorMessage { get; private set; }
        public bool IsUpdateAvailable => mLatestVersion != null && mLatestVersion > CurrentVersion;
        /// <summary>
        /// E.g. a minimum of 1.0 with the running 0.12 gives false, so the caller can tell that the
        /// running build is no longer supported.
        /// </summary>
        public bool IsCurrentVersionSupported => mMinimumVersion == null || mMinimumVersion <= CurrentVersion;
        /// <summary>
        /// Full paths of install-directory files moved into BackupDirectory during an in-place
        /// upgrade, compared case-insensitively; AttemptRollback restores them and clears the list.
        /// </summary>
        private List<string> BackedUpFiles { get; } = new List<string>();
        #endregion

        public SelfUpdater(IApplicationInfo applicationInfo, IRegistry registry, IApplicationPaths applicationPaths,
            IApplicationsModel applicationsModel, IPackageDownloader packageDownloader, ILauncherSettings launcherSettings,
            IUserSettings userSettings, IDiagnostics diagnostics)
        {
            mApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
            mApplicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));

            mApplicationsModel = applicationsModel ?? throw new ArgumentNullException(nameof(applicationsModel));
            mPackageDownloader = packageDownloader ?? throw new ArgumentNullException(nameof(packageDownloader));
            mLauncherSettings = launcherSettings ?? throw new ArgumentNullException(nameof(launcherSettings));
            mUserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        /// <summary>
        /// Must run before any update call, since it sets the versions those calls compare against.
        /// </summary>
        public void Initialise()
        {
            FindLauncherVersions();
        }

        private void FindLauncherVersions()
        {
            // Sets the state to CheckingForUpdate, but this method never moves it on; later states
            // come only from the download and failure paths.
            UpdateState(SelfUpdaterState.CheckingForUpdate);

            // The launcher is looked up like any other app, by category core-apps and id launcher;
            // if it is absent, both versions stay unset.
            var launcherApp = mApplicationsModel.Applications.FirstOrDefault(a => a.Category == "core-apps" && a.Id == "launcher");
            if (launcherApp != null)
            {
                var channel = launcherApp.Channels.FirstOrDefault(c => c.Id == cLauncherUpdateChannel);
                if (channel != null)
                    mLatestVersion = channel.CurrentVersion;

                var minimumVersion = launcherApp.GetExtendedDataValue<string>("minimum-version", null);
                if (minimumVersion != null)
                {
                    // An unparsable minimum falls back to 0.0, which every version meets, so a bad
                    // value never marks the running build as unsupported.
                    if (!Version.TryParse(minimumVersion, out mMinimumVersion))
                        mMinimumVersion = new Version(0, 0);
                }
            }
        }

        private void UpdateState(SelfUpdaterState state)
        {
            mState = state;
            StateChanged?.Invoke(this, state);
        }

        /// <summary>
        /// Runs download, extract and install in order and returns false at the first step that
        /// yields null; true means the new build or its installer has been started and the running
        /// launcher is expected to close.
        /// </summary>
        public async Task<bool> UpdateToLatestVersionAsync()
        {
            // Refuses downgrades and reinstalls: calling this when the latest version is not newer
            // than the running one throws.
            if (CurrentVersion >= mLatestVersion)
                throw new InvalidOperationException($"Update version ({mLatestVersion}) must be newer than the current version ({CurrentVersion})!");

            var updatePackage = await DownloadUpdatePackageAsync().ConfigureAwait(false);
            if (updatePackage == null)
                return false;

            var stagingDir = await ExtractUpdatePackage(updatePackage).ConfigureAwait(false);
            if (stagingDir == null)
                return false;

            return InstallUpdate(stagingDir);
        }

        private async Task<string> ExtractUpdatePackage(string updatePackagePath)
        {
            // The extraction target lies under the app-data temp folder and is named after the
            // latest version, so each version extracts to its own directory.
            var tempfolder = Path.Combine(mApplicationPaths.AppDataDirectory, "temp",
                $"core-apps__launcher__{mLatestVersion}__launcher.zip");

            // The archive is disposed before returning, on success and on failure alike.
            using (var zipFile = new ZipFileArchive(updatePackagePath))
            {
                try
                {
                    await zipFile.ExtractToDirectoryAsync(tempfolder).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Only the exception message is kept here, whereas the download path keeps the
                    // full exception text.
                    ErrorMessage = "Failed to extract update package. Error: " + ex.Message;
                    UpdateState(SelfUpdaterState.UpdateFailed);
                    return null;
                }
            }

            return tempfolder;
        }

        private async Task<string> DownloadUpdatePackageAsync()
        {
            UpdateState(SelfUpdaterState.DownloadingUpdate);
            try
            {
                // Requests launcher.zip in core-apps/launcher at the latest version; Progress<T>
                // invokes its callback on the synchronization context captured at construction, so
                // DownloadProgress handlers may run there.
                var package = new Package("launcher.zip", "core-apps", "launcher", mLatestVersion);
                var progress = new Progress<PackageDownloadProgress>(p => DownloadProgress?.Invoke(this, p));
                // The downloader's result is used as the local package path that
                // ExtractUpdatePackage opens.
                return await mPackageDownloader.DownloadPackageAsync(package, progress).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.ErrorMessage = $"Failed to download update package. Error Details: {ex}";
                UpdateState(SelfUpdaterState.UpdateFailed);
                return null;
            }
        }

        /// <summary>
        /// With no recorded version, the previous install is taken as 0.11, so every migration
        /// block runs. If the recorded version is equal or newer, nothing happens. The version is
        /// written only after migration and cleanup complete, so an exception before that point
        /// leaves the old value, and the whole sequence repeats on the next call.
        /// </summary>
        public async Task FinaliseUpdateAsync()
        {
            var prevVersion = mRegistry.ReadVersionString(mApplicationPaths.LocalMachineRegistryKey, "Version", null);
            if (prevVersion == null)
                prevVersion = new Version(0, 11);

            if (prevVersion >= CurrentVersion)
                return;

            await FinaliseUpdateFromVersionAsync(prevVersion).ConfigureAwait(false);

            await PostUpdateCleanupAsync().ConfigureAwait(false);

            mRegistry.WriteString(mApplicationPaths.LocalMachineRegistryKey, "Version", CurrentVersion.ToString());
        }

        /// <summary>
        /// Migrations are cumulative: each block runs when the previous version is at or below its
        /// threshold, so upgrading from 0.11.1 runs the 0.11.2 and 0.11.5 blocks but not the 0.11
        /// block.
        /// </summary>
        private Task FinaliseUpdateFromVersionAsync(Version previousVersion)
        {
            // Settings are saved once at the end, and only when a migrated value was actually set.
            var updatedLauncherSettings = false;
            var updatedUserSettings = false;

            if (previousVersion <= new Version(0, 11, 0, 0))
            {
                // migrate settings to new settings API
                var storedNickname = mRegistry.ReadString(mApplicationPaths.CurrentUserRegistryKey, "Nickname", null);
                // The old registry nickname is copied only when the settings validator accepts it;
                // a missing value is read as null.
                if (mUserSettings.IsValidNickname(storedNickname))
                {
                    updatedUserSettings = true;
                    mUserSettings.Nickname = storedNickname;
                }

                var alwaysUpdate = mRegistry.ReadDWordAsBool(mApplicationPaths.CurrentUserRegistryKey, "AlwaysUpdateLauncher", false);
                // Only a true value is migrated, since false is both the default for a missing
                // entry and the value left untouched.
                if (alwaysUpdate == true)
                {
                    updatedLauncherSettings = true;
                    mLauncherSettings.AlwaysUpdateLauncher = true;
                }

                // clear out old launcher settings
                mRegistry.DeleteKey(mApplicationPaths.CurrentUserRegistryKey);
                // These deletes come after the reads above; deleting first would lose the nickname
                // and the update flag before they are migrated.
                mRegistry.DeleteKey(mApplicationPaths.CompanyCurrentUserRegistryKey + "TALROVEX Hub Launcher");

                // clear out potentially stuck files + directorties
                var appDataPath = Path.Combine(mApplicationPaths.CompanyAppDataDirectory, "TALROVEX Hub Launcher");
                // Deletion errors are swallowed, so a locked leftover folder does not stop the
                // migration.
                if (Directory.Exists(appDataPath))
                    try { Directory.Delete(appDataPath, true); } catch { }

                var localAppDataPath = Path.Combine(mApplicationPaths.CompanyLocalAppDataDirectory, "TALROVEX Hub Launcher");
                if (Directory.Exists(localAppDataPath))
                    try { Directory.Delete(localAppDataPath, true); } catch { }
            }


            if (previousVersion <= new Version(0, 11, 2, 0))
            {
                // clear out old cookiedata file
                var oldCookieDataFile = Path.Combine(mApplicationPaths.LocalAppDataDirectory, "cookiedata");
                // Unlike the directory deletes above, this delete is not wrapped, so an error here
                // propagates out of FinaliseUpdateAsync before the version is recorded.
                if (File.Exists(oldCookieDataFile))
                    File.Delete(oldCookieDataFile);
            }


            if (previousVersion <= new Version(0, 11, 5, 0))
            {
                if (Directory.Exists(mLauncherSettings.PackageCacheDirectoryPath))
                {
                    // clear out old-style package cache
                    var oldPackageCacheFiles = Directory.EnumerateFiles(mLauncherSettings.PackageCacheDirectoryPath, "*", SearchOption.AllDirectories).ToList();
                    // The old cache is cleared only if every file in it ends in .xml, .zip or
                    // .ico, so a folder holding anything else is left untouched; for an empty
                    // folder All is true but there is nothing to delete.
                    if (oldPackageCacheFiles.All(f => f.EndsWith(".xml",StringComparison.OrdinalIgnoreCase) || 
                                                      f.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ||
                                                      f.EndsWith(".ico", StringComparison.OrdinalIgnoreCase)))
                        Task.Run(() =>
                        {
                            // Deletion runs on a task that is not awaited, so FinaliseUpdateAsync
                            // can finish before the files are gone.
                            foreach (var file in oldPackageCacheFiles)
                                File.Delete(file);
                        });
                }
            }


            if (updatedUserSettings)
                mUserSettings.Save();

            if (updatedLauncherSettings)
                mLauncherSettings.Save();

            // All work above runs synchronously; the Task return lets FinaliseUpdateAsync await
            // this method like the cleanup step.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs on the thread pool and swallows every error, so cleanup can never fail the
        /// finalisation.
        /// </summary>
        private Task PostUpdateCleanupAsync()
        {
            return Task.Run(() =>
            {
                // remove executables from previous version
                var old_exe_regex = Regex.Escape("./" + mApplicationInfo.FileName) + @"\.\d+\.\d+\.\d+\.\d+";
                // The pattern is the launcher's FileName followed by four dot-separated numbers,
                // such as a .1.2.3.4 suffix, matched anywhere in paths listed from the current
                // working directory.
                try
                {
                    foreach (var file_path in Directory.EnumerateFiles("./"))
                        if (Regex.IsMatch(file_path, old_exe_regex))
                            File.Delete(file_path);

                    // delete staging directory - we don't need it anymore
                    var stagingDir = @"./staging/launcher";
                    if (Directory.Exists(stagingDir))
                        Directory.Delete(stagingDir, true);
                }
                catch
                {
                    // ignore errors
                }
            });
        }

        /// <summary>
        /// The in-place path is taken when major and minor match and the staged package contains
        /// the launcher executable, e.g. 1.4.2 to 1.4.7; a change such as 1.4 to 1.5, or a package
        /// without the executable, goes through the bundled installer.
        /// </summary>
        private bool InstallUpdate(string stagingDir)
        {
            // in place upgrade if major and minor version are unchanged
            var inPlaceUpgrade = CurrentVersion.Major == mLatestVersion.Major && CurrentVersion.Minor == mLatestVersion.Minor;
            var stagedLauncherFile = stagingDir + @"/TALROVEX Hub Launcher.exe";

            if (inPlaceUpgrade && File.Exists(stagedLauncherFile)) // check if dev is doing a hot file patch
                return UpdateWithInPlaceUpgrade(stagingDir);
            else
                return UpdateWithInstaller(stagingDir);
        }

        /// <summary>
        /// Takes the first top-level file in the staging directory ending in install.exe,
        /// installer.exe or setup.exe; subfolders are not searched.
        /// </summary>
        private bool UpdateWithInstaller(string stagingDir)
        {
            // find the install file
            var installerExe = Directory.GetFiles(stagingDir)
                .FirstOrDefault(f => f.EndsWith("install.exe", StringComparison.OrdinalIgnoreCase) ||
                                     f.EndsWith("installer.exe", StringComparison.OrdinalIgnoreCase) ||
                                     f.EndsWith("setup.exe", StringComparison.OrdinalIgnoreCase));

            // launch the installer and exit
            if (installerExe == null || !File.Exists(installerExe))
            {
                ErrorMessage = "Failed to complete installation, unable to locate installer setup file...";
                return false;
            }

            // Checked before launch, so an installer whose file version differs from the latest
            // version is never started.
            if (!VerifyFileVersion(installerExe))
                return false;

            // Launch and kill itself.
            Process.Start(new ProcessStartInfo()
            {
                FileName = installerExe,
                Arguments = "/isAutoUpdate /S /D=" + mApplicationInfo.Directory,
                ErrorDialog = true,
            });

            // Returns right after starting the installer, without waiting for it to finish.
            return true;
        }

        /// <summary>
        /// Directories are created first; then each existing target file is moved into the backup
        /// folder before the staged file is moved in. Any failure restores every backed-up file and
        /// returns false.
        /// </summary>
        private bool UpdateWithInPlaceUpgrade(string stagingDir)
        {
            var stagedLauncherFile = stagingDir + @"/TALROVEX Hub Launcher.exe";
            if (!File.Exists(stagedLauncherFile))
            {
                ErrorMessage = "Failed to complete installation, unable to locate required file TALROVEX Hub Launcher.exe...";
                return false;
            }

            if (!VerifyFileVersion(stagedLauncherFile))
                return false;

            try
            {
                // Target paths swap the staging prefix for the install directory, e.g. a staged
                // lang/en.dll ends up as lang/en.dll under the install directory.
                foreach (var stageFolder in Directory.GetDirectories(stagingDir, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(stageFolder.Replace(stagingDir, mApplicationInfo.Directory));

                foreach (var stageFile in Directory.GetFiles(stagingDir, "*.*", SearchOption.AllDirectories))
                {
                    var file = stageFile.Replace(stagingDir, mApplicationInfo.Directory);

                    // backup file
                    if (File.Exists(file))
                        BackupFile(file);

                    // move new file into position
                    File.Move(stageFile, file);
                }
            }
            catch (Exception e)
            {
                // Logged together with the exception before rollback, while ErrorMessage itself
                // stays a short summary.
                ErrorMessage = "Failed to perform in-place upgrade. Attempting to rollback...";
                mDiagnostics.LogError(ErrorMessage, e);
                AttemptRollback();
                return false;
            }

            // update completed, restart launcher
            Process.Start(mApplicationInfo.FileName);

            // close launcher
            return true;
        }

        /// <summary>
        /// Moves an install-directory file into BackupDirectory at the same relative path, at most
        /// once per path; a file outside the install directory throws, and in the in-place upgrade
        /// the catch turns that into a rollback.
        /// </summary>
        private void BackupFile(string filePath)
        {
            // Normalising to a full path lets the prefix check and the duplicate check compare
            // like with like.
            filePath = Path.GetFullPath(filePath);

            if (!filePath.StartsWith(mApplicationInfo.Directory, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Cannot backup files which are outside the install directory");

            if (!BackedUpFiles.Contains(filePath, StringComparer.InvariantCultureIgnoreCase))
            {
                // Work out the file's path in the backup dir
                var backupPath = filePath.Substring(mApplicationInfo.Directory.Length);
                var destinationfile = Path.Combine(BackupDirectory, backupPath);

                // ensure the file's folder in the backup directory is available
                if (!Directory.Exists(Path.GetDirectoryName(destinationfile)))
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationfile));

                // move file to backup dir
                File.Move(filePath, destinationfile);

                // Recorded only after the move succeeds, so rollback only restores files that were
                // actually moved.
                BackedUpFiles.Add(filePath);
            }
        }

        /// <summary>
        /// Deletes any new copy in each backed-up file's place and moves the original back; each
        /// file is tried on its own and its errors are ignored, and the list is cleared at the end.
        /// </summary>
        private void AttemptRollback()
        {
            foreach(var backedUp in BackedUpFiles)
            {
                try
                {
                    var backupPath = backedUp.Substring(mApplicationInfo.Directory.Length);
                    var backupFile = Path.Combine(BackupDirectory, backupPath);

                    if (File.Exists(backedUp))
                        File.Delete(backedUp);

                    File.Move(backupFile, backedUp);
                }
                catch
                {
                    // ignored
                }
            }

            BackedUpFiles.Clear();
        }

        private bool VerifyFileVersion(string filename)
        {
            FileVersionInfo fileVersion;

            try
            {
                fileVersion = FileVersionInfo.GetVersionInfo(filename);
            }
            catch (FileNotFoundException)
            {
                return false;
            }

            var updaterVersion = new Version(fileVersion.FileVersion);
            if(updaterVersion != mLatestVersion)
            {
                ErrorMessage = $"Update aborted, staging file version {updaterVersion} doesn't match update version {mLatestVersion}";
                ErrorMessage += Environment.NewLine + "Please report this issue on the bug tracker at ixrino.com";
                return false;
            }

            return true;
        }

        private string BackupDirectory => Path.Combine(mApplicationInfo.Directory, $"backup_{CurrentVersion}");
    }
}
