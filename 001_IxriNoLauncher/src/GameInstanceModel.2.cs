/*
 * Keeps at most one running game process. LaunchGameInstance claims the CurrentGameInstance slot
 * under a lock and builds start info for either a server join or a plain channel launch. It then
 * starts the process and raises GameInstanceLaunchedEvent, and frees the slot if any of this
 * fails. When the process exits, GameInstanceExited clears the slot and posts
 * GameInstanceTerminatedEvent through the AsyncOperation captured at launch. That event's handlers
 * therefore run on the launching thread's synchronization context.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using IxriNo.Backend.Authentication;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;

namespace IxriNo.Launcher
{
    public class GameInstanceModel
    {
        public delegate void GameInstanceLaunchedEventHandler(GameInstanceModel sender, GameInstanceLaunchedEventArgs e);
        public event GameInstanceLaunchedEventHandler GameInstanceLaunchedEvent;

        public delegate void GameInstanceTerminatedEventHandler(GameInstanceModel sender, GameInstanceTerminatedEventArgs e);
        public event GameInstanceTerminatedEventHandler GameInstanceTerminatedEvent;

        public class GameInstance
        {
            public Process GameProcess { get; private set; }
            public IApplicationChannel Channel { get; private set; }
            public AsyncOperation AsyncOp { get; private set; }

            public GameInstance(Process instance, IApplicationChannel channel)
            {
                GameProcess = instance;
                Channel = channel;
                // CreateOperation captures the current SynchronizationContext, so the instance
                // must be built on the thread that should receive the termination event. The
                // operation is ended either by OperationCompleted on a failed launch or by
                // PostOperationCompleted on exit.
                AsyncOp = AsyncOperationManager.CreateOperation(GameProcess);
            }
        }

        public class GameInstanceLaunchedEventArgs : EventArgs
        {
            public GameInstance Instance { get; set; }
        }

        public class GameInstanceTerminatedEventArgs : EventArgs
        {
            public GameInstance Instance { get; set; }
        }

        private readonly IAuthenticationModel mAuthenticationModel;
        private readonly Utilities.Diagnostics.IDiagnostics mDiagnostics;

        public GameInstance CurrentGameInstance { get; private set; }

        public GameInstanceModel(IAuthenticationModel authenticationModel, Utilities.Diagnostics.IDiagnostics diagnostics)
        {
            mAuthenticationModel = authenticationModel ?? throw new ArgumentNullException(nameof(authenticationModel));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        public bool LaunchGameInstance(IApplicationChannel channel, IGameServer gameServer = null, string password = null)
        {
            // The lock makes checking and claiming the slot one step, so a second concurrent
            // launch returns false. The steps after the lock run outside it, but the slot is
            // already taken.
            lock (this)
            {
                if (CurrentGameInstance != null)
                {
                    return false;
                }

                CurrentGameInstance = new GameInstance(new Process(), channel);
            }

            // Exited is only raised when EnableRaisingEvents is true.
            CurrentGameInstance.GameProcess.EnableRaisingEvents = true;
            CurrentGameInstance.GameProcess.Exited += GameInstanceExited;

            // The start info is built inside the try, so a failure there also frees the slot.
            try
            {
                if (gameServer != null)
                {
                    string nickname = AppSettings.Instance.Nickname;

                    // HasFlag with the combined mask needs both flags. A server with only
                    // ReqPublic set keeps the saved nickname; one with both uses the authenticated
                    // username.
                    if (gameServer.Flags.HasFlag(GameServerFlags.ReqPublic | GameServerFlags.ReqAuthenticated))
                        nickname = mAuthenticationModel.User.Username;

                    CurrentGameInstance.GameProcess.StartInfo = gameServer.CreateJoinServerProcessStartInfo(nickname, password);
                }
                else
                {
                    CurrentGameInstance.GameProcess.StartInfo = channel.CreateProcessStartInfo();
                }

                // Start throws if the executable cannot be launched, and control then moves to the
                // catch below.
                CurrentGameInstance.GameProcess.Start();
            }
            catch (Exception ex)
            {
                // On a failed start, or start info that could not be built, the slot is freed and
                // the async operation completed, so a later launch can go ahead.
                mDiagnostics.LogError("Failed to launch " + CurrentGameInstance.GameProcess.StartInfo.FileName, ex);

                // The handler is detached before the slot is cleared, so this failed process can
                // never reach GameInstanceExited.
                CurrentGameInstance.GameProcess.Exited -= GameInstanceExited;
                CurrentGameInstance.AsyncOp.OperationCompleted();
                CurrentGameInstance = null;

                return false;
            }

            // Raised synchronously on the caller's thread, outside the lock.
            GameInstanceLaunchedEvent?.Invoke(this, new GameInstanceLaunchedEventArgs() { Instance = CurrentGameInstance });

            return true;
        }

        private void GameInstanceExited(object o, EventArgs e)
        {
            // The instance is captured before the slot is nulled so the posted callback can still
            // report it.
            var exitedInstance = CurrentGameInstance;

            lock (this)
            {
                CurrentGameInstance.GameProcess.Exited -= GameInstanceExited;
                CurrentGameInstance = null;
            }

            // Exited arrives on a thread-pool thread. PostOperationCompleted marshals the callback
            // to the captured context and ends the operation.
            exitedInstance.AsyncOp.PostOperationCompleted(delegate (object ao) {
                GameInstanceTerminatedEvent?.Invoke(this, new GameInstanceTerminatedEventArgs() { Instance = exitedInstance });
            }, null);
        }
    }
}
