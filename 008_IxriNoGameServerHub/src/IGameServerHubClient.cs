using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxriNo.GameServerHub
{
    /// <summary>
    /// Interface for a class for obtaining information on Gamespy server listings from the GameServerHub service.
    /// </summary>
    public interface IGameServerHubClient
    {
        #region Events

        /// <summary>
        /// Occurs when the status of a server changes.
        /// </summary>
        event EventHandler<GameServerStatusEventArgs> GameServerStatusChanged;

        /// <summary>
        /// Occurs when a server registers.
        /// </summary>
        event EventHandler<GameServerRegisteredEventArgs> GameServerRegistered;

        /// <summary>
        /// Occurs when a server unregisters.
        /// </summary>
        event EventHandler<GameServerEventArgs> GameServerUnregistered;

        #endregion

        /// <summary>
        /// Gets the status of all active servers.
        /// </summary>
        /// <param name="statusLevel">The status level.</param>
        /// <returns>A collection of game server status information.</returns>
        Task<IReadOnlyList<IGameServer>> GetAllServersAsync(GameServerStatusLevel statusLevel);

        /// <summary>
        /// Gets the current status of a server.
        /// </summary>
        /// <param name="serverId">The server identifier.</param>
        /// <param name="statusLevel">The status level.</param>
        /// <returns>Game server status information</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="statusLevel"/> is <see cref="GameServerStatusLevel.None"/>, which is not a valid value.
        /// </exception>
        Task<IGameServerStatus> GetServerStatusAsync(Guid serverId,
                                                     GameServerStatusLevel statusLevel = GameServerStatusLevel.Complete);

        /// <summary>
        /// Subscribes to push notifications for server full-status-refresh events such as server discovery,
        /// server status updates, and server shutdown.
        /// </summary>
        Task SubscribeToPushNotificationsAsync();

        /// <summary>
        /// Subscribes to push notifications for status information changes about the specified server.
        /// </summary>
        /// <param name="serverId">The server identifier.</param>
        /// <param name="detailLevel">The detail level.</param>
        Task SubscribeToServerStatusUpdatesAsync(Guid serverId,
                                                 GameServerStatusLevel detailLevel);
    }
}
