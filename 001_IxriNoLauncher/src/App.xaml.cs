/*
 * Starts the WPF launcher: it builds the Unity container in three phases and asks once whether
 * error reports may be sent. It then shows a splash screen while it checks backend connectivity,
 * loads the application list and applies or offers a launcher self-update. Finally it opens the
 * main window unless an update was installed. The static RootContainer is shared by every step and
 * disposed on exit. OnStartup fixes the order: core services, the diagnostics opt-in, diagnostics,
 * command-line handling, full registration, then LaunchMainUi, which ends the process with code -1
 * on any exception.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Diagnostics;
using IxriNo.Backend;
using IxriNo.Backend.Connectivity;
using IxriNo.Launcher.Dialogs;
using IxriNo.Common.GameServers;
using IxriNo.Utilities.Extensions;
using Unity;
using Unity.Resolution;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Launcher.Configuration;
using IxriNo.Launcher.Servicing;
using IxriNo.Utilities.Registry;
using IxriNo.Launcher.Diagnostics;

namespace IxriNo.Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Fields
        /// <summary>
        /// Process-wide container filled by the Bootstrapper phases in OnStartup and disposed in
        /// OnExit.
        /// </summary>
        internal static IUnityContainer RootContainer { get; } = new UnityContainer();

        /// <summary>
        /// Set in LaunchMainUi before CheckForUpdatesAsync and PromptUserForLauncherUpdate read it.
        /// </summary>
        private SelfUpdater mSelfUpdater;
        #endregion

        #region Methods

        #region Overrides
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            base.OnStartup(e);

            // Only core services are registered first, because the user settings are needed to
            // read the diagnostics choice before diagnostics exist.
            Bootstrapper.BootstrapCore(RootContainer);
            var userSettings = RootContainer.Resolve<IUserSettings>();
            // Null means the user has never answered, so the dialog below appears only when the
            // setting is absent.
            var optedInToDiagnostics = userSettings.GetSetting<bool?>("diagnostics:sendErrorReports", null);
            if (!optedInToDiagnostics.HasValue)
            {
                // The opt-in dialog is the first window; under the default OnLastWindowClose,
                // closing it would shut the application down before the main UI opens.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                var userSelection = new DiagnosticsOptInDialog().ShowDialog();
                ShutdownMode = ShutdownMode.OnLastWindowClose;
                // ShowDialog returns a nullable bool, so closing the dialog without choosing
                // (null) is stored as false.
                userSettings.SetSetting("diagnostics:sendErrorReports", userSelection == true);
                userSettings.Save();
            }
            Bootstrapper.BootstrapDiagnostics(RootContainer);

            NativeMethods.SetCurrentProcessExplicitAppUserModelID("IxriNo.Launcher");

            if (!HandleCommandLineArguments(e.Args))
            {
                Environment.Exit(0);
            }
            // Full registration needs Application.Current.Dispatcher, which exists by now.
            Bootstrapper.Bootstrap(RootContainer);
            LaunchMainUi();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Disposes the container together with the registrations it owns before WPF finishes
            // exiting.
            RootContainer.Dispose();
            base.OnExit(e);
        }
        #endregion

        private static bool HandleCommandLineArguments(string[] args)
        {
            var otherLaunchers = from p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName)
                                 where p.Id != Process.GetCurrentProcess().Id
                                 select p;
            var otherLauncher = otherLaunchers.FirstOrDefault();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].EqualsOrdinalIgnoreCase("/uninstall"))
                {
                    // The prefix increment consumes the next argument as the product name, so it
                    // is not examined again as a switch; with no next argument the name is null.
                    var productName = ++i < args.Length ? args[i] : null;
                    if (productName is null || productName.EqualsOrdinalIgnoreCase("self"))
                    {
                        var uninstallArgs = ++i < args.Length ? args[i] : null;
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Declared async void so OnStartup can start it without awaiting; no caller can observe
        /// its exceptions, so all of them are caught here.
        /// </summary>
        private async void LaunchMainUi()
        {
            try
            {
                var settings = RootContainer.Resolve<IUserSettings>();
                if (!string.IsNullOrWhiteSpace(settings.SelectedLanguage))
                {
                    try
                    {
                        // An unknown culture name throws; the empty catch keeps the default
                        // culture.
                        Localisation.Culture = System.Globalization.CultureInfo.GetCultureInfo(settings.SelectedLanguage);
                    }
                    catch
                    {
                    }
                }

                mSelfUpdater = RootContainer.Resolve<SelfUpdater>();
                // The override hands the splash view model this exact updater, so the splash
                // reflects the same instance that is updated below.
                var splash = new Dialogs.Splash()
                {
                    DataContext = RootContainer.Resolve<SplashViewModel>(new DependencyOverride<IxriNo.Launcher.Servicing.ISelfUpdater>(mSelfUpdater))
                };
                splash.Show();

                // ConfigureAwait(true) keeps each continuation on the UI thread, which creating
                // and closing windows requires.
                var hasBackendConnection = await TestConnectivityAsync().ConfigureAwait(true);
                if (hasBackendConnection)
                {
                    await RootContainer.Resolve<IxriNo.Common.Applications.IApplicationsModel>().InitialiseAsync().ConfigureAwait(true);
                }

                // Initialising and finishing a pending update run even in offline mode; only the
                // check for a new update needs the backend.
                mSelfUpdater.Initialise();
                await mSelfUpdater.FinaliseUpdateAsync().ConfigureAwait(true);

                var requestedToUpdate = false;
                if (hasBackendConnection)
                {
                    requestedToUpdate = await CheckForUpdatesAsync().ConfigureAwait(true);
                }
                // True only when an update was installed successfully; then no main window is
                // opened and closing the splash leaves no window open.
                if (!requestedToUpdate)
                {
                    MainWindow = new MainWindow() { DataContext = RootContainer.Resolve<MainWindowViewModel>() };
                    MainWindow.Show();
                }

                splash.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured whilst launching the application. Please report this on the issue tracker at gitlab.com/ixrino/ixrino-launcher-net/issues or via our forums at ixrino.com/forum. Error details: " + ex.Message, "Fatal error launching application", MessageBoxButton.OK, MessageBoxImage.Hand);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        ///     Blocks until a connection to backend can be established and returns true, or user elects to
        ///     continue in offline mode, which returns false
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> TestConnectivityAsync()
        {
            var connectivityMan = RootContainer.Resolve<IConnectivityManager>();
            var online = false;
            // Loops until a test succeeds or the user answers anything but Yes, so a reachable
            // backend gives true and a decline gives false.
            while (!online)
            {
                online = await connectivityMan.TestConnectivityAsync().ConfigureAwait(true);
                if (!online)
                {
                    var warning = "An error occured whilst trying to connect to the IxriNo backend API. This may result in parts of the launcher not working correctly.";

                    // Version 6.1 is Windows 7, which gets an extra hint appended.
                    if (Environment.OSVersion.Version.Major == 6 &&
                        Environment.OSVersion.Version.Minor == 1)
                    {
                        warning += Environment.NewLine + Environment.NewLine + "You appear to be using Windows 7. Visit ixrino.com/launcher-win7 for information about using the launcher on Windows 7";
                    }

                    warning += Environment.NewLine + Environment.NewLine + "Would you like to retry the connection?";

                    if (MessageBox.Show(warning, "Failed to connect to backend", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        break;
                    }
                }
            }
            return online;
        }

        private async System.Threading.Tasks.Task<bool> CheckForUpdatesAsync()
        {
            // With no update available it returns false without prompting; AlwaysUpdateLauncher
            // short-circuits the prompt.
            if (mSelfUpdater.IsUpdateAvailable)
            {
                if (RootContainer.Resolve<ILauncherSettings>().AlwaysUpdateLauncher || PromptUserForLauncherUpdate())
                {
                    var success = await mSelfUpdater.UpdateToLatestVersionAsync().ConfigureAwait(true);
                    if (!success)
                    {
                        MessageBox.Show("Failed to install update. Error: " + mSelfUpdater.ErrorMessage, "Failed to install update", MessageBoxButton.OK);
                    }
                    // A failed install returns false so LaunchMainUi still opens the main window.
                    return success;
                }
            }
            return false;
        }

        private bool PromptUserForLauncherUpdate()
        {
            // The wording depends on whether this version is still supported; both ask the same
            // Yes/No question and only Yes returns true.
            var prompt = mSelfUpdater.IsCurrentVersionSupported ?
                    "An updated version of the launcher is available, would you like to update now?" :
                    "This version of the launcher is no longer supported. You must update to the latest version to play online. Update now?";

            return MessageBox.Show(prompt, "An update is available", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
        #endregion
    }
}
