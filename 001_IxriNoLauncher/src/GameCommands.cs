/*
 * Defines the WPF commands that install, update, repair or uninstall a game channel, or join one
 * of its servers. Each derives from GameCommand, which listens weakly to the channel's
 * StateChanged event and posts a can-execute refresh to the UI dispatcher, so bound buttons follow
 * install state. Servicing commands pass the channel and an install type to the
 * IAppServicingManager resolved from the root container. Joining runs a chain of gates (login for
 * some servers, game update, nickname, password) before GameInstancesModel launches the game, and
 * any declined gate stops the chain. JoinBestServerCommand picks a server first and then reuses
 * that chain.
 */
using System;
using System.Windows;
using Application = System.Windows.Application;
using System.Windows.Threading;
using Unity;
using IxriNo.Backend.Authentication;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.Launcher.Configuration;
using IxriNo.Launcher.Dialogs;
using IxriNo.Launcher.Servicing;
using IxriNo.Launcher.Servicing.Legacy;
using IxriNo.UIToolkit;
using IxriNo.UIToolkit.Dialogs;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Launcher
{
    /// <summary>
    /// Only a container for the nested command types; the static class keeps no state of its own.
    /// </summary>
    public static class GameCommands
    {
        /// <summary>
        /// A base command type that provides some common behaviors between 
        /// all game commands, primarily related to evaluating "can execute" 
        /// state whenever the application channel's state changes.
        /// </summary>
        public abstract class GameCommand : DelegateCommand
        {
            // Gets the associated game channel
            protected IApplicationChannel GameChannel { get; }

            // Gets a reference to the UI dispatcher
            protected Dispatcher Dispatcher { get; }

            // Constructor
            public GameCommand(IApplicationChannel gameChannel)
            {
                // The dispatcher is captured at construction, so a command must be built while
                // Application.Current exists; later refreshes are posted to this dispatcher.
                Dispatcher = Application.Current.Dispatcher;
                GameChannel = gameChannel ?? throw new ArgumentNullException(nameof(gameChannel));
                // The weak event pattern keeps the channel's event from holding the command alive,
                // so a command can be collected while its channel lives on.
                WeakEventManager<IApplicationChannel, EventArgs>.AddHandler(
                    gameChannel, nameof(IApplicationChannel.StateChanged), ApplicationChannel_StateChanged);
                // Both delegates point at virtual methods, so the subclass overrides decide what
                // the base command runs and reports.
                ExecuteDelegate = ExecuteImpl;
                CanExecuteDelegate = CanExecuteImpl;
            }

            // Executes the command
            protected abstract void ExecuteImpl(object obj);

            // Determines if we can execute the command
            protected virtual bool CanExecuteImpl(object obj)
            {
                return true;
            }

            // Reevaluate can execute state whenever channel state changes
            private void ApplicationChannel_StateChanged(object sender, EventArgs args)
            {
                // BeginInvoke queues the refresh on the UI thread and returns at once, so the
                // CanExecuteChanged notification happens later, not inside the StateChanged call.
                Dispatcher.BeginInvoke(new Action(NotifyCanExecuteChanged));
            }
        }

        /// <summary>
        /// Installs a game
        /// </summary>
        public class InstallGameCommand : GameCommand
        {
            public InstallGameCommand(IApplicationChannel gameChannel) : base(gameChannel) { }
            protected override void ExecuteImpl(object obj)
            {
                // Checked again here because the channel's state can change between the UI's last
                // refresh and the click.
                if (!CanExecute(obj))
                {
                    return;
                }

                // The servicer returned by the manager is not kept; progress is tracked through
                // the manager.
                App.RootContainer.Resolve<IAppServicingManager>().CreateAppServicer(GameChannel, GameVersionInstaller.InstallType.Install);
            }
            protected override bool CanExecuteImpl(object obj)
            {
                // Enabled only for a servicable channel that is neither installed nor being
                // installed.
                return GameChannel.IsServicable && !GameChannel.IsInstalled && !GameChannel.IsInstalling;
            }
        }

        /// <summary>
        /// Updates a game
        /// </summary>
        public class UpdateGameCommand : InstallGameCommand
        {
            /// <summary>
            /// Inherits InstallGameCommand's ExecuteImpl, so an update runs as InstallType.Install;
            /// only the guard differs.
            /// </summary>
            public UpdateGameCommand(IApplicationChannel gameChannel) : base(gameChannel) { }
            protected override bool CanExecuteImpl(object obj)
            {
                // Example: servicable, installed, not installing and not up to date gives true,
                // while the install command is false for the same channel because it is installed.
                return GameChannel.IsServicable && GameChannel.IsInstalled && !GameChannel.IsInstalling && !GameChannel.IsUpToDate;
            }
        }

        /// <summary>
        /// Repairs a game
        /// </summary>
        public class RepairGameCommand : GameCommand
        {
            public RepairGameCommand(IApplicationChannel gameChannel) : base(gameChannel) { }
            protected override void ExecuteImpl(object obj)
            {
                if (!CanExecute(obj))
                {
                    return;
                }

                App.RootContainer.Resolve<IAppServicingManager>().CreateAppServicer(GameChannel, GameVersionInstaller.InstallType.Repair);
            }
            protected override bool CanExecuteImpl(object obj)
            {
                // Same guard as uninstall: an installed, servicable channel with no install in
                // progress.
                return GameChannel.IsServicable && GameChannel.IsInstalled && !GameChannel.IsInstalling;
            }
        }

        /// <summary>
        /// Uninstalls a game
        /// </summary>
        public class UninstallGameCommand : GameCommand
        {
            public UninstallGameCommand(IApplicationChannel gameChannel) : base(gameChannel) { }
            protected override void ExecuteImpl(object obj)
            {
                if (!CanExecute(obj))
                {
                    return;
                }

                // Only OK starts the uninstall; Cancel or closing the box leaves the game
                // untouched.
                if (MessageBoxResult.OK == MessageBox.Show("Are you sure you want to uninstall " + GameChannel.Application.Name + "?", "Uninstall Game", MessageBoxButton.OKCancel))
                {
                    App.RootContainer.Resolve<IAppServicingManager>().CreateAppServicer(GameChannel, GameVersionInstaller.InstallType.Uninstall);
                }
            }

            protected override bool CanExecuteImpl(object obj)
            {
                return GameChannel.IsServicable && GameChannel.IsInstalled && !GameChannel.IsInstalling;
            }
        }

        /// <summary>
        /// Joins a specific game server
        /// </summary>
        internal class JoinServerCommand : GameCommand
        {
            // Game server
            protected IGameServer GameServer { get; set; }

            // Models
            private readonly IAuthenticationModel mAuthenticationModel;
            /// <summary>
            /// The remaining fields are null-checked in the constructor, unlike the game server.
            /// </summary>
            private readonly GameInstancesModel mGameInstanceModel;
            private readonly IUserSettings mUserSettings;
            private readonly IAppServicingManager mAppServicingManager;
            private readonly IDiagnostics mDiagnostics;

            // Constructor
            public JoinServerCommand(IApplicationChannel gameChannel, 
                IGameServer gameServer,
                IAuthenticationModel authenticationModel,
                GameInstancesModel gameInstanceModel,
                IAppServicingManager appServicingManager,
                IUserSettings userSettings,
                IDiagnostics diagnostics) : base(gameChannel)
            {
                // Not null-checked because JoinBestServerCommand passes null here and sets the
                // server before running the join chain.
                GameServer = gameServer;
                mAuthenticationModel = authenticationModel ?? throw new ArgumentNullException(nameof(authenticationModel));
                mGameInstanceModel = gameInstanceModel ?? throw new ArgumentNullException(nameof(gameInstanceModel));
                mUserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
                mAppServicingManager = appServicingManager ?? throw new ArgumentNullException(nameof(appServicingManager));
                mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
            }

            protected override void ExecuteImpl(object obj)
            {
                if (!CanExecute(obj))
                {
                    return;
                }

                //HACK: Priority servers, and servers that take the account name as the nickname
                if ((GameServer.Flags.HasFlag(GameServerFlags.IsPriorityGameServer) || GameServer.Flags.HasFlag(GameServerFlags.GameSpyAuthenticatedUseAccountName)) && mAuthenticationModel.User == null)
                {
                    // PromptUserToLogin always returns false, so a signed-out user never gets past
                    // this point for these servers.
                    if (!PromptUserToLogin())
                        return;
                }

                // An out-of-date game never launches from here; if the update finishes, the
                // handler in PromptUserToUpdateGame restarts this whole method, so every gate is
                // checked again.
                if (!GameChannel.IsUpToDate)
                {
                    PromptUserToUpdateGame();
                    return;
                }

                // Official servers need a valid nickname; ShowDialog returns a nullable bool, and
                // only true continues, so false or null cancels the join.
                if (!GameServer.Flags.HasFlag(GameServerFlags.IsUnofficialGameServer) && !mUserSettings.IsValidNickname(mUserSettings.Nickname))
                {
                    if (new ChangeNicknameDialog(Application.Current.MainWindow, mUserSettings, mDiagnostics).ShowDialog() != true)
                        return;
                }

                // Stays null for servers that need no password and is passed that way to the
                // launch.
                string password = null;

                if (GameServer.RequiresPassword)
                {
                    // These servers carry their own password, so the user is not prompted.
                    if (GameServer is IEcwGameServer ecwGameServer)
                    {
                        password = ecwGameServer.Password;
                    }
                    else
                    {
                        var prompt = new StringInputPrompt("Enter the server password", "");
                        if (prompt.ShowDialog() == true)
                        {
                            password = prompt.Response;
                        }
                    }
                    // A cancelled prompt leaves null, and an entry such as three spaces also
                    // counts as empty, so both stop the join.
                    if (string.IsNullOrWhiteSpace(password))
                        return;
                }

                mGameInstanceModel.LaunchGameInstance(GameChannel, mUserSettings, GameServer, password);
                return;
            }

            /// <summary>
            /// Static and stateless: it only tells the user, and its false result makes the caller
            /// stop.
            /// </summary>
            private static bool PromptUserToLogin()
            {
                MessageBox.Show("You must login to your IxriNo account before joining this server");
                return false;
            }

            private void PromptUserToUpdateGame()
            {
                if (MessageBoxResult.Yes == MessageBox.Show("An update is required to play online, install now?", "Update required", MessageBoxButton.YesNo))
                {
                    GameVersionInstaller gameVersionInstaller = null;
                    EventHandler<AppServicerEventArgs> handler = null;
                    // Declared as null first so the lambda can refer to itself and unsubscribe
                    // once its own servicer completes.
                    handler = (sender, args) =>
                    {
                        // Completions of other servicers share this event, so only the one created
                        // below is handled; the variable is compared by reference after
                        // CreateAppServicer has assigned it.
                        if (args.AppServicer == gameVersionInstaller)
                        {
                            mAppServicingManager.AppServicerCompleted -= handler;
                            if (args.AppServicer.InstallationState == GameVersionInstaller.InstallState.Finished)
                            {
                                // Only the Finished state retries the join; other end states just
                                // drop the handler. ExecuteImpl is virtual, so for
                                // JoinBestServerCommand this picks a best server again.
                                Dispatcher.BeginInvoke(new Action(() => ExecuteImpl(null)));
                            }
                        }
                    };
                    mAppServicingManager.AppServicerCompleted += handler;

                    try
                    {
                        gameVersionInstaller = mAppServicingManager.CreateAppServicer(GameChannel, GameVersionInstaller.InstallType.Install);
                        // A null result is treated as a failure so it reaches the catch block
                        // below.
                        if (gameVersionInstaller == null)
                            throw new InvalidOperationException("Failed to create app servicing instance");
                    }
                    catch (Exception ex)
                    {
                        // Removes the handler that was added above, because no servicer will ever
                        // complete for it.
                        mAppServicingManager.AppServicerCompleted -= handler;
                        Dispatcher.BeginInvoke(new Action(() => MessageBox.Show("Unable to install game updates due to error: " + ex.Message)));
                    }
                }
            }

            protected override bool CanExecuteImpl(object obj)
            {
                // Does not require an up-to-date game, so the command stays enabled and
                // ExecuteImpl can offer the update instead.
                return GameChannel.IsInstalled && !GameChannel.IsInstalling;
            }
        }

        /// <summary>
        /// Joins the best available official game server 
        /// </summary>
        internal class JoinBestServerCommand : JoinServerCommand
        {
            // Models
            private readonly IGameServersModel mGameServersModel;

            // Constructor
            public JoinBestServerCommand(IApplicationChannel gameChannel,
                IAuthenticationModel authenticationModel,
                GameInstancesModel gameInstanceModel,
                IGameServersModel gameServersModel,
                IAppServicingManager appServicingManager,
                IUserSettings userSettings,
                IDiagnostics diagnostics)
                : base(gameChannel, null, authenticationModel, gameInstanceModel, appServicingManager, userSettings, diagnostics)
            {
                // The server model is queried on each execution, not at construction, so the
                // choice reflects current server load.
                mGameServersModel = gameServersModel ?? throw new ArgumentNullException(nameof(gameServersModel));
            }

            protected override void ExecuteImpl(object obj)
            {
                if (!CanExecute(obj))
                {
                    return;
                }

                var gameServer = mGameServersModel.FindBestServerForApplicationChannel(GameChannel);
                if (gameServer == null)
                {
                    // Nothing is launched and the stored GameServer is left unchanged.
                    MessageBox.Show("There are no game servers available at this time, or all servers are full. Please try again later");
                    return;
                }

                // Stored before calling the base so the shared gates and the launch use this
                // server.
                GameServer = gameServer;
                base.ExecuteImpl(obj);
            }

            protected override bool CanExecuteImpl(object obj)
            {
                return GameChannel.IsInstalled && !GameChannel.IsInstalling;
            }
        }
    }
}
