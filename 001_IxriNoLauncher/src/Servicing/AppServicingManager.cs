/*
 * Creates install, patch, repair and uninstall jobs for servicable app channels and tracks the
 * ones still running. CreateAppServicer builds a GameVersionInstaller without starting it, adds it
 * to ActiveAppServicers, subscribes to its state changes, queues a progress dialog on the
 * dispatcher, raises AppServicerCreated and only then starts it. When the installer reports
 * Finished or Failed, the handler unsubscribes, raises AppServicerCompleted and drops the
 * installer from the active list. The active list is never changed in place: under a lock, a new
 * copy replaces it, so a reader holding the old list never sees it change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using IxriNo.Common.Applications;
using IxriNo.Launcher.Configuration;
using IxriNo.Launcher.Dialogs;
using IxriNo.Launcher.Servicing.Legacy;

using Unity;
using Unity.Injection;
using Unity.Resolution;

namespace IxriNo.Launcher.Servicing
{
    internal class AppServicingManager : IAppServicingManager
    {
        public event EventHandler<AppServicerEventArgs> AppServicerCreated;
        public event EventHandler<AppServicerEventArgs> AppServicerCompleted;

        public event EventHandler ActiveAppServicersChanged;

        /// <summary>
        /// Copy-on-write snapshot that starts empty: each change builds a new list and swaps the
        /// reference, so an enumeration already in progress stays valid.
        /// </summary>
        public IReadOnlyList<GameVersionInstaller> ActiveAppServicers { get; private set; } = Array.Empty<GameVersionInstaller>();

        /// <summary>
        /// Serialises the copy-and-replace of ActiveAppServicers between creation and completion,
        /// which may run on different threads.
        /// </summary>
        private readonly object mActiveAppServicersLock = new object();

        private readonly IUnityContainer mContainer;
        /// <summary>
        /// Used so that the installer dialog is always created on the dispatcher's thread, whatever
        /// thread calls CreateAppServicer.
        /// </summary>
        private readonly Dispatcher mDispatcher;


        public AppServicingManager(IUnityContainer container, Dispatcher dispatcher)
        {
            mContainer = container ?? throw new ArgumentNullException("container");
            mDispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
        }

        /// <summary>
        /// Returns the started installer, or null when the factory returns none; throws for a null
        /// or non-servicable channel and for any service type not listed below.
        /// </summary>
        public GameVersionInstaller CreateAppServicer(IApplicationChannel channel, GameVersionInstaller.InstallType serviceType)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            if (!channel.IsServicable)
                throw new InvalidOperationException($"This app cannot be installed or uninstalled by the launcher (app: '{channel.Application.Id}', channel: '{channel.Id}')");

            GameVersionInstaller installer;

            switch (serviceType)
            {
                case GameVersionInstaller.InstallType.Install:
                // Install and Patch both go through CreateInstaller; the requested type is not
                // passed on to it.
                case GameVersionInstaller.InstallType.Patch:
                    // bStart false keeps the installer idle until it is registered and subscribed,
                    // so no state change can fire before the handler is attached.
                    installer = GameVersionInstaller.CreateInstaller(mContainer, channel, bStart: false);
                    break;

                case GameVersionInstaller.InstallType.Repair:
                    installer = GameVersionInstaller.CreateRepairer(mContainer, channel, bStart: false);
                    break;

                case GameVersionInstaller.InstallType.Uninstall:
                    installer = GameVersionInstaller.CreateUninstaller(mContainer, channel, bStart: false);
                    break;

                default:
                    throw new InvalidOperationException($"Unsupported servicing type '{serviceType}'");
            }

            if (installer == null)
                return null;

            lock (mActiveAppServicersLock)
            {
                var activeServicers = new List<GameVersionInstaller>(ActiveAppServicers);
                activeServicers.Add(installer);
                ActiveAppServicers = activeServicers;
                ActiveAppServicersChanged?.Invoke(this, EventArgs.Empty);
            }

            installer.StateChangedEvent += Installer_StateChangedEvent;

            // BeginInvoke only queues the dialog, so it may appear after installation has already
            // started.
            mDispatcher.BeginInvoke(new Action(() =>
            {
                var installerUI = new GameVersionInstallerDialog(installer);
                installerUI.Show();
            }));

            AppServicerCreated?.Invoke(this, new AppServicerEventArgs(installer));

            // Started last so that listeners of ActiveAppServicersChanged and AppServicerCreated
            // see the installer before any of its state changes.
            installer.StartInstallation();

            return installer;
        }

        /// <summary>
        /// Only the Finished and Failed states matter; any other transition is ignored and the
        /// subscription stays in place.
        /// </summary>
        private void Installer_StateChangedEvent(object sender, GameVersionInstaller.StateChangedEventArgs e)
        {
            if (sender is GameVersionInstaller installer)
            {
                if (e.NewState == GameVersionInstaller.InstallState.Finished ||
                    e.NewState == GameVersionInstaller.InstallState.Failed)
                {
                    // Unsubscribing first means a repeated terminal state cannot raise
                    // AppServicerCompleted a second time.
                    installer.StateChangedEvent -= Installer_StateChangedEvent;

                    AppServicerCompleted?.Invoke(this, new AppServicerEventArgs(installer));

                    lock (mActiveAppServicersLock)
                    {
                        // The Contains check keeps ActiveAppServicersChanged from firing when the
                        // installer is already gone from the list.
                        if (ActiveAppServicers.Contains(installer))
                        {
                            var activeServicers = new List<GameVersionInstaller>(ActiveAppServicers);
                            activeServicers.Remove(installer);
                            ActiveAppServicers = activeServicers;
                            ActiveAppServicersChanged?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }
    }
}
