using System;
using System.Collections.Generic;
using IxriNo.Common.Applications;

namespace IxriNo.Common.GameServers
{
    /// <summary>
    /// Tracks game servers, their status, and the choice of a default server for a channel.
    /// </summary>
    public interface IGameServersModel
    {
        /// <summary>
        ///     Raised when the server list has changed (items added/removed).
        /// </summary>
        event EventHandler<ServerListUpdatedEventArgs> ServerListUpdated;

        /// <summary>
        ///     Raised when a server's status is updated.
        /// </summary>
        event EventHandler<ServerStatusUpdatedEventArgs> ServerStatusUpdated;

        /// <summary>
        ///     Get the current list of servers.
        /// </summary>
        IReadOnlyList<IGameServer> Servers { get; }

        /// <summary>
        ///     Set the <see cref="IGameServer.HasPerPlayerInformation" /> state for a given server, which dictates
        ///     whether to keep updated with <see cref="IGameServer.Players" /> and
        ///     <see cref="IGameServer.Teams" />.
        /// </summary>
        /// <param name="serverId">The ID of the server to effect.</param>
        /// <param name="enabled">
        ///     New state of the <see cref="IGameServer.HasPerPlayerInformation" /> for the server,
        ///     true to enable, false to disable.
        /// </param>
        void RequestPerPlayerInformation(Guid serverId,
                                         bool enabled);

        /// <summary>
        ///     Attempt to determine the best server for a given game.
        /// </summary>
        /// <param name="channel">
        ///     The <see cref="IApplicationChannel" /> which is to be used to find a corresponding
        ///     <see cref="IGameServer" />.  If null, the return result will always be null.
        /// </param>
        /// <returns>
        ///     A pre-configured server (which has the nickname applied to the <see cref="IGameServer.DefaultChannel" />),
        ///     or null if
        ///     no server could be determined from the given channel, or no server was found.
        /// </returns>
        IGameServer FindBestServerForApplicationChannel(IApplicationChannel channel);
    }
}
