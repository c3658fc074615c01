using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using IxriNo.Common.Applications;
using IxriNo.GameServerHub;

namespace IxriNo.Common.GameServers
{
    /// <summary>
    ///     Defines a game server object with all required meta data and query methods.
    /// </summary>
    public interface IGameServer
    {
        /// <summary>
        ///     Triggered when server status data has changed.
        /// </summary>
        event EventHandler StatusUpdated;

        /// <summary>
        ///     Triggered when the ping to the server has changed.
        /// </summary>
        event EventHandler PingUpdated;

        /// <summary>
        ///     Get the associated <see cref="IApplication" />.
        /// </summary>
        IApplication Application { get; }

        /// <summary>
        ///     Get the <see cref="IApplicationChannel" /> to use by default when launching.
        /// </summary>
        IApplicationChannel DefaultChannel { get; }

        /// <summary>
        ///     Get the unique identifier for this server instance.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        ///     Get or set the user-provided name of the server.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        ///     Get or set the server address.
        /// </summary>
        IPAddress Address { get; set; }

        /// <summary>
        ///     Get or set the port number.
        /// </summary>
        short Port { get; set; }

        /// <summary>
        ///     Get or set the string identifier for the region in which the game server resides.
        /// </summary>
        string Region { get; set; }

        /// <summary>
        ///     Get or set the set of predefined server options/feature flags.
        /// </summary>
        GameServerFlags Flags { get; set; }

        /// <summary>
        ///     Get a value indicating whether the server additionally supports per-player information.
        /// </summary>
        bool HasPerPlayerInformation { get; }

        /// <summary>
        ///     Get a string which represents the current map, or null of no map information is available.
        /// </summary>
        string Map { get;  }

        /// <summary>
        ///     Get the current number of players present on the server, which is updated on every status update.
        /// </summary>
        short CurrentPlayers { get; }

        /// <summary>
        ///     Get the maximum number of players, which is updated on every status update.
        /// </summary>
        short MaxPlayers { get; }

        /// <summary>
        ///     Get a read-only list of players on the server.
        ///     Note that this depends on the server supporting the <code>HasPerPlayerInformation</code> and updated players
        ///     requested.
        /// </summary>
        IReadOnlyList<IGameServerPlayer> Players { get; }

        /// <summary>
        ///     Get a read-only list of teams on the server.
        ///     Note that this dependends on the server supporting the <code>HasPerPlayerInformation</code> and updated teams
        ///     requested.
        /// </summary>
        IReadOnlyList<IGameServerTeam> Teams { get; }

        /// <summary>
        ///     Get the currently calculated ping for this server.
        /// </summary>
        long Ping { get; }

        /// <summary>
        ///     Get a value indicating whether the server requires a password to enter.
        /// </summary>
        bool RequiresPassword { get; }

        /// <summary>
        ///     Update the server with the provided parameters.
        /// </summary>
        /// <param name="status">The current status of the server which dictates availability and additional flags (optional).</param>
        /// <param name="statusLevel">The level of server status data available to the caller, determined by logon state.</param>
        void UpdateStatus(IGameServerStatus status,
                          GameServerStatusLevel statusLevel);

        /// <summary>
        ///     Update the <see cref="Ping" /> value.
        ///     Possibly long running, triggers the <see cref="PingUpdated" /> event when complete.
        /// </summary>
        void UpdatePing();

        /// <summary>
        ///     Build a pre-filled <see cref="ProcessStartInfo" /> which can be used to connect to the server.
        /// </summary>
        ProcessStartInfo CreateJoinServerProcessStartInfo(IApplicationChannel channel,
                                                          string nickname,
                                                          string password = null);

        /// <summary>
        ///     Get a string constructed of meta data which is suitable for sorting a list of servers alphabetically.
        /// </summary>
        /// <returns>A string.</returns>
        string GetSortKey();
    }
}
