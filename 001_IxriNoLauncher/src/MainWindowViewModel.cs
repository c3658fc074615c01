/*
 * The view model behind the main launcher window: it tracks sign-in state, the signed-in user's
 * name and avatar, the combined progress of running installers, and provides the login/logout,
 * profile and settings commands. Authentication events update the login flag and refresh the user
 * properties, which starts an avatar load in the background. Changes to the servicing manager's
 * active installers are handed to the dispatcher. There a dictionary of per-installer progress is
 * brought in line with the active set, while subscriptions to each installer's progress event are
 * added or removed. Progress events write into that dictionary, and the progress properties read
 * from it, always under a lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Application = System.Windows.Application;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.Common.Users;

using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.Backend.Connectivity;

using IxriNo.CommonUI.Dialogs;
using IxriNo.Launcher.Configuration;
using IxriNo.Launcher.Servicing;
using IxriNo.Launcher.Servicing.Legacy;

using IxriNo.UIToolkit;
using IxriNo.UIToolkit.Media;

using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Helpers;

namespace IxriNo.Launcher
{
    class MainWindowViewModel : ViewModelBase
    {        
        public MainWindowViewModel(Dispatcher dispatcher, IAuthenticationModel authenticationModel, IApplicationInfo applicationInfo, IConnectivityManager connectivityManager, IUsersModel usersModel, IMediaProvider mediaProvider, IAppServicingManager appServicingManager, ILauncherSettings settings, IUserSettings userSettings, IDiagnostics diagnostics)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException(nameof(dispatcher));
            }

            if (authenticationModel == null)
            {
                throw new ArgumentNullException(nameof(authenticationModel));
            }

            if (connectivityManager == null)
            {
                throw new ArgumentNullException(nameof(connectivityManager));
            }

            if (usersModel == null)
            {
                throw new ArgumentNullException(nameof(usersModel));
            }

            if (mediaProvider == null)
            {
                throw new ArgumentNullException(nameof(mediaProvider));
            }

            if (appServicingManager == null)
            {
                throw new ArgumentNullException(nameof(appServicingManager));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (userSettings == null)
            {
                throw new ArgumentNullException(nameof(userSettings));
            }

            if (diagnostics == null)
            {
                throw new ArgumentNullException(nameof(diagnostics));
            }

            mDispatcher = dispatcher;
            mAuthenticationModel = authenticationModel;
            mConnectivityManager = connectivityManager;
            mUsersModel = usersModel;
            mMediaProvider = mediaProvider;
            mAppServicingManager = appServicingManager;
            mSettings = settings;
            mUserSettings = userSettings;
            mDiagnostics = diagnostics;

            this.ApplicationVersion = applicationInfo.Version;

            // Subscribing before the first refresh means any later change is caught, and the
            // refresh sets the properties and the avatar for a user who is already signed in.
            mAuthenticationModel.AuthenticationStateChangedEvent += AuthenticationStateChanged;
            this.RefreshLoginState();

            mAppServicingManager.ActiveAppServicersChanged += this.AppServicingManager_ActiveAppServicersChanged;

            this.LoginCommand = new DelegateCommand(this.ExecuteLoginLogout);
            this.ShowProfileCommand = new DelegateCommand(this.ExecuteShowProfile);
            this.OpenSettingsCommand = new DelegateCommand(this.ExecuteOpenSettings);
        }

        private void AuthenticationStateChanged(object sender, EventArgs e)
        {
            // Event args of any other type are logged and ignored, which leaves the login flag and
            // the user properties unchanged.
            if (!(e is AuthenticationStateChangedEventArgs authStateArgs))
            {
                mDiagnostics.LogError($"Event args were not of expected type {nameof(AuthenticationStateChangedEventArgs)}", null);
                return;
            }

            // IsLoginInProgress is true while a sign-in is being attempted, as in the login
            // prompt, and is cleared by any other state change.
            if (authStateArgs.StateChange == AuthenticationStateChange.StartingLogon)
            {
                this.IsLoginInProgress = true;
            }
            else
            {
                this.IsLoginInProgress = false;
            }

            // Runs after the flag is set, so the display name, the avatar and the signed-in state
            // follow every state change.
            this.RefreshLoginState();
        }

        private void RefreshLoginState()
        {
            this.NotifyPropertyChanged(nameof(this.IsUserLoggedIn));
            this.NotifyPropertyChanged(nameof(this.UserDisplayName));

            if (this.IsUserLoggedIn == true)
            {
                // The avatar load is not awaited. Its continuation is scheduled only if the task
                // faults or is cancelled, runs on the default scheduler, and has an empty body.
                _ = this.LoadUserAvatarAsync().ContinueWith(t =>
                    {
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.NotOnRanToCompletion,
                    TaskScheduler.Default);
            }            
            else
            {
                // Clearing the avatar on sign-out keeps the previous user's picture from staying
                // on screen.
                this.UserAvatar = null;
            }
        }

        private void AppServicingManager_ActiveAppServicersChanged(object sender, EventArgs args)
        {
            // The work is queued to the window's dispatcher with BeginInvoke, so the dictionary
            // sync and the property notifications run on that thread, whichever thread raised the
            // change.
            mDispatcher.BeginInvoke((Action)(() =>
            {
                lock (mActiveAppServicersProgress)
                {
                    // Looping over a ToList snapshot of the keys lets entries be removed inside
                    // the loop. Removing them while enumerating the live Keys collection would
                    // throw.
                    foreach (var servicer in mActiveAppServicersProgress.Keys.ToList())
                    {
                        if (mAppServicingManager.ActiveAppServicers.Contains(servicer) == false)
                        {                            
                            // The handler is detached before the entry is removed. Otherwise a
                            // later progress event would add the finished installer back through
                            // the indexer assignment in AppServicer_ProgressUpdated.
                            servicer.ProgressEvent -= AppServicer_ProgressUpdated;
                            mActiveAppServicersProgress.Remove(servicer);
                        }
                    }

                    foreach (var appServicer in mAppServicingManager.ActiveAppServicers)
                    {
                        // Installers that are already tracked keep their current progress and are
                        // not subscribed a second time, so their events are not handled twice.
                        if (mActiveAppServicersProgress.TryGetValue(appServicer, out double _))
                        {
                            continue;
                        }

                        // A newly seen installer starts at zero and counts in the average at once.
                        mActiveAppServicersProgress.Add(appServicer, 0.0);
                        appServicer.ProgressEvent += AppServicer_ProgressUpdated;
                    }
                }

                this.NotifyPropertyChanged(nameof(this.NumGameInstallationsInProgress));
                this.NotifyPropertyChanged(nameof(this.AreGameInstallationsInProgress));
                this.NotifyPropertyChanged(nameof(this.AverageGameInstallationProgress));
            }));
        }

        private void AppServicer_ProgressUpdated(object sender, GameVersionInstaller.ProgressEventArgs args)
        {
            // Events from senders that are not a GameVersionInstaller are dropped, because the
            // dictionary is keyed by that type.
            if (!(sender is GameVersionInstaller appServicer))
            {
                return;
            }

            // Download completion carries 70% of the weight and the install figure 30%. For
            // example, 50 of 100 bytes downloaded with an install figure of 0 gives 0.5 * 0.7 =
            // 0.35, which the average property then scales by 100.
            var progress = (double)args.DownloadBytesComplete / (double)args.DownloadBytesTotal * 0.7;
            progress += ((double)args.InstallProgressPercent * 0.3);

            lock (mActiveAppServicersProgress)
            {
                // Assigning through the indexer overwrites the installer's earlier value, or adds
                // an entry if the key is missing.
                mActiveAppServicersProgress[appServicer] = progress;
            }

            this.NotifyPropertyChanged(nameof(this.AverageGameInstallationProgress));
        }

        private void ExecuteLoginLogout(object sender)
        {
            // Without a backend connection the command does nothing: it neither logs out nor opens
            // the prompt.
            if (mConnectivityManager.HasConnectionToBackend == false)
            {
                return;
            }

            // A signed-in user gets a confirmation, and logout happens only on Yes. Otherwise the
            // modal login prompt opens, owned by the main window.
            if (mAuthenticationModel.User != null)
            {
                var messageBoxResult = MessageBox.Show("Are you sure you want to logout?", "Logout", MessageBoxButton.YesNo);

                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    mAuthenticationModel.Logout();
                }
            }
            else
            {
                var dialog = new LoginPrompt(mAuthenticationModel, mDiagnostics);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();

                GC.Collect();
            }
        }

        private void ExecuteShowProfile(object obj)
        {
            if (mConnectivityManager.HasConnectionToBackend == false)
            {
                return;
            }

            // When a user is signed in, the query opens that user's profile page by Id. Otherwise
            // it points at the registration section.
            var uriBuilder = new UriBuilder("https://secure.gamecommunity.example/forum/index.php");

            if (mAuthenticationModel.User != null)
            {
                uriBuilder.Query = $"showuser={mAuthenticationModel.User.Id}";
            }
            else
            {
                uriBuilder.Query = "app=core&module=global&section=register";
            }

            // A failure to open the browser is logged and not rethrown, so the command never
            // throws from here.
            try
            {
                UriHelper.OpenInBrowser(uriBuilder.Uri);
            }
            catch (Exception e)
            {
                mDiagnostics.LogError($"Failed to open profile URI '{uriBuilder.Uri}'", e);
            }
        }

        private void ExecuteOpenSettings(object obj)
        {
            // Each call builds a new modal dialog and a new SettingsViewModel over the same shared
            // settings objects.
            var window = new SettingsDialog();
            window.DataContext = new SettingsViewModel(mSettings, mUserSettings);
            window.ShowDialog();
        }
        
        /// <summary>
        /// Needs a signed-in user, because it reads User.Id at once; RefreshLoginState calls it
        /// only then. Because of ConfigureAwait(false), the later steps, including the UserAvatar
        /// setter, may run off the UI thread. A missing user or avatar URI leaves the current
        /// avatar unchanged.
        /// </summary>
        async Task LoadUserAvatarAsync()
        {
            var user = await mUsersModel.GetUserById(mAuthenticationModel.User.Id).ConfigureAwait(continueOnCapturedContext: false);

            if (user?.AvatarUri != null)
            {
                this.UserAvatar = await mMediaProvider.LoadImageFromUriAsync(user.AvatarUri, true).ConfigureAwait(continueOnCapturedContext: false);
            }
        }


        #region Backing Fields
        readonly IUsersModel mUsersModel;
        readonly IMediaProvider mMediaProvider;
        readonly IAppServicingManager mAppServicingManager;
        readonly ILauncherSettings mSettings;
        readonly IUserSettings mUserSettings;

        /// <summary>
        /// Maps each active installer to its last combined progress, a weighted fraction. The
        /// dictionary is also the lock object for every read and write, because progress events and
        /// dispatcher work can touch it at the same time.
        /// </summary>
        readonly Dictionary<GameVersionInstaller, double> mActiveAppServicersProgress = new Dictionary<GameVersionInstaller, double>();

        readonly Dispatcher mDispatcher;
        readonly IAuthenticationModel mAuthenticationModel;
        readonly IConnectivityManager mConnectivityManager;
        readonly IDiagnostics mDiagnostics;

        /// <summary>
        /// Application version
        /// </summary>
        public Version ApplicationVersion { get; }

        ImageSource mAvatar;
        bool mIsLoginInProgress;
        #endregion
        #region Properties and Commands
        /// <summary>
        /// Does have a user logged in?
        /// </summary>
        public bool IsUserLoggedIn => mAuthenticationModel.User != null;

        /// <summary>
        /// Empty when no user is signed in, so bindings never read a property of a null user.
        /// </summary>
        public string UserDisplayName => this.IsUserLoggedIn ? mAuthenticationModel.User.DisplayName : string.Empty;

        public ImageSource UserAvatar
        {
            get => mAvatar;
            private set => SetProperty(ref mAvatar, value);
        }

        public bool IsLoginInProgress
        {
            get => mIsLoginInProgress;
            set => SetProperty(ref mIsLoginInProgress, value);
        }

        public double AverageGameInstallationProgress
        {
            get
            {
                lock (mActiveAppServicersProgress)
                {
                    // An empty dictionary yields 0 instead of dividing by zero. Example:
                    // installers at 0.35 and 0.65 sum to 1.0, and 1.0 / 2 * 100 gives 50.
                    return mActiveAppServicersProgress.Count > 0 ? mActiveAppServicersProgress.Sum(p => p.Value) / mActiveAppServicersProgress.Count * 100 : 0;
                }
            }
        }

        public int NumGameInstallationsInProgress
        {
            get
            {
                lock (mActiveAppServicersProgress)
                {
                    return mActiveAppServicersProgress.Count;
                }
            }
        }

        /// <summary>
        /// Reads the count through the locked getter, so it agrees with the dictionary at the time
        /// of the read.
        /// </summary>
        public bool AreGameInstallationsInProgress => this.NumGameInstallationsInProgress > 0;


        /// <summary>
        /// Command to login if not logged in or logout if currently logged in.
        /// </summary>
        public DelegateCommand LoginCommand { get; }

        /// <summary>
        /// Command to open the "profile" for the user, this may be a login page instead if not logged in.
        /// </summary>
        public DelegateCommand ShowProfileCommand { get; }

        /// <summary>
        /// Gets a <see cref="ICommand"/> to open the settings.
        /// </summary>
        public ICommand OpenSettingsCommand { get; }
        #endregion
    }
}
