/*
 * Wraps an IGameServer for one row of the server list. It exposes the server's fields as bindable
 * properties, plus an ApplicationViewModel and a JoinServerCommand resolved from the root
 * container with this server's application, channel and server passed as overrides. Server status
 * updates refresh every binding, and channel state changes refresh the command's enabled state.
 * Dispose unsubscribes both handlers and disposes the application view model.
 */
using System;
using System.Globalization;
using System.Windows;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher
{
    internal class GameServerViewModel : ViewModelBase, IDisposable
    {
        public readonly IGameServer GameServer;

        public ApplicationViewModel Application { get; private set; }
        public string ChannelName => GameServer.ApplicationChannel.Name;
        public string Name => GameServer.Name;
        /// <summary>
        /// A null region stays null; otherwise it is upper-cased using the current culture.
        /// </summary>
        public string Region => GameServer.Region?.ToUpper(CultureInfo.CurrentCulture);
        public string Map => GameServer.Map;
        public int Players => GameServer.Players;
        public int MaxPlayers => GameServer.MaxPlayers;
        public int Ping => GameServer.Ping;

        public GameCommands.GameCommand JoinServerCommand { get; private set; }

        internal GameServerViewModel(IGameServer gameServer)
        {
            GameServer = gameServer;
            Application = App.RootContainer.Resolve<ApplicationViewModel>(new Unity.Resolution.DependencyOverride<IApplication>(GameServer.ApplicationChannel.Application));
            JoinServerCommand = App.RootContainer.Resolve<GameCommands.JoinServerCommand>(new Unity.Resolution.DependencyOverride<IApplicationChannel>(GameServer.ApplicationChannel), new Unity.Resolution.DependencyOverride<IGameServer>(GameServer));

            GameServer.ApplicationChannel.StateChanged += ApplicationChannel_StateChanged;
            GameServer.ServerStatusUpdatedEvent += GameServerUpdated;
        }

        private void ApplicationChannel_StateChanged(object sender, EventArgs e)
        {
            // StateChanged may be raised off the UI thread, so the refresh is queued on the
            // dispatcher without blocking.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => JoinServerCommand.NotifyCanExecuteChanged()));
        }

        private void GameServerUpdated(object sender, EventArgs e)
        {
            // A null property name tells WPF bindings that every property changed.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// The server's events hold references to this view model, so without these unsubscriptions
        /// it stays reachable and keeps reacting.
        /// </summary>
        public void Dispose()
        {
            Application.Dispose();
            GameServer.ServerStatusUpdatedEvent -= GameServerUpdated;
            GameServer.ApplicationChannel.StateChanged -= ApplicationChannel_StateChanged;
        }
    }
}
