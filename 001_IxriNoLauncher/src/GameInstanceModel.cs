using System;
using System.Diagnostics;

using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;

using IxriNo.Launcher.Configuration;

using IxriNo.Backend.Authentication;

using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Launcher
{
    /// <summary>
    /// A game instance
    /// </summary>
    public class GameInstance
    {
        public GameInstance(Process instance, IApplicationChannel channel)
        {
            GameProcess = instance ?? throw new ArgumentNullException(nameof(instance));
            Channel = channel ?? throw new ArgumentNullException(nameof(channel));
        }

        public Process GameProcess { get; }

        public IApplicationChannel Channel { get; }
    }

    /// <summary>
    /// Event args carrying the game instance that was launched or exited.
    /// </summary>
    public class GameInstanceEventArgs : EventArgs
    {
        public GameInstanceEventArgs(GameInstance instance)
        {
            this.Instance = instance ?? throw new ArgumentNullException(nameof(instance));
        }

        public GameInstance Instance { get; }
    }

    /// <summary>
    /// Runs at most one game process at a time and raises events when it starts and when it exits.
    /// </summary>
    public class GameInstancesModel
    {
        /// <summary>
        /// A game instance was launched
        /// </summary>
        public event EventHandler<GameInstanceEventArgs> GameInstanceLaunched;

        /// <summary>
        /// The game exited.
        /// </summary>
        public event EventHandler<GameInstanceEventArgs> GameInstanceExited;


        public GameInstancesModel(IAuthenticationModel authenticationModel, IDiagnostics diagnostics)
        {
            mAuthenticationModel = authenticationModel ?? throw new ArgumentNullException(nameof(authenticationModel));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        public GameInstance CurrentGameInstance { get; private set; }

        /// <summary>
        /// Launch a new game instance.
        /// </summary>
        /// <param name="channel">Mod or map to launch.</param>
        /// <param name="userSettings">User settings.</param>
        /// <param name="gameServer">Server</param>
        /// <param name="password">Password.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public bool LaunchGameInstance(IApplicationChannel channel, IUserSettings userSettings, IGameServer gameServer = null, string password = null)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (userSettings == null)
            {
                throw new ArgumentNullException(nameof(userSettings));
            }

            // The null check and the assignment share a lock, so two launches that overlap cannot
            // both claim the single slot.
            lock (mLock)
            {
                if (this.CurrentGameInstance != null)
                {
                    // A game is already running, so the request is refused rather than queued.
                    return false;
                }

                // Create the instance
                this.CurrentGameInstance = new GameInstance(new Process(), channel);
            }
            
            // Exited is raised only when EnableRaisingEvents is true. Without it the slot would
            // never be freed.
            this.CurrentGameInstance.GameProcess.EnableRaisingEvents = true;
            this.CurrentGameInstance.GameProcess.Exited += GameProcess_Exited;

            // The start info is built inside the try, so a failure there also frees the slot.
            try
            {
                if (gameServer != null)
                {
                    string nickname = userSettings.Nickname;
                    // Servers with this flag take the account username as the nickname, which
                    // assumes a signed-in user: the join command asks a logged-out user to log in
                    // first.
                    if (gameServer.Flags.HasFlag(GameServerFlags.GameSpyAuthenticatedUseAccountName))
                    {
                        nickname = mAuthenticationModel.User.Username;
                    }

                    this.CurrentGameInstance.GameProcess.StartInfo = gameServer.CreateJoinServerProcessStartInfo(channel, nickname, password);
                }
                else
                {
                    this.CurrentGameInstance.GameProcess.StartInfo = channel.CreateProcessStartInfo();
                }

                this.CurrentGameInstance.GameProcess.Start();
            }
            catch (Exception e)
            {
                mDiagnostics.LogError($"Failed to launch '{channel.Application.Id}.{channel.Id}' - at file path '{this.CurrentGameInstance.GameProcess.StartInfo.FileName}' (working directory '{this.CurrentGameInstance.GameProcess.StartInfo.WorkingDirectory}')", e);

                // After a failed start, or start info that could not be built, the handler is
                // detached and the slot is cleared so a later launch can proceed. Returning false
                // instead of throwing lets callers treat this like a busy slot.
                this.CurrentGameInstance.GameProcess.Exited -= GameProcess_Exited;
                this.CurrentGameInstance.GameProcess.Dispose();
                this.CurrentGameInstance = null;

                return false;
            }

            // Raised on the calling thread, after the process has started.
            this.GameInstanceLaunched?.Invoke(this, new GameInstanceEventArgs(this.CurrentGameInstance));

            return true;
        }

        void GameProcess_Exited(object o, EventArgs e)
        {
            // The instance is captured before the slot is cleared so subscribers still receive it
            // in the event.
            var instance = this.CurrentGameInstance;

            // Dispose and clear the instance
            lock (mLock)
            {
                this.CurrentGameInstance.GameProcess.Exited -= GameProcess_Exited;
                this.CurrentGameInstance.GameProcess.Dispose();
                this.CurrentGameInstance = null;
            }

            // Raised outside the lock on the thread that delivered Exited. By then
            // CurrentGameInstance is null, so handlers may start a new game.
            this.GameInstanceExited?.Invoke(this, new GameInstanceEventArgs(instance));
        }

        readonly object mLock = new object();

        readonly IAuthenticationModel mAuthenticationModel;
        readonly IDiagnostics mDiagnostics;
    }
}
