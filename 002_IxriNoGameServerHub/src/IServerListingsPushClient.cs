using System;

namespace IxriNo.GameServerHub
{
	/// <summary>
	/// This class defines the client interface of a IXRINO push client or WebSocket connection.
	/// </summary>
	public interface IServerListingsPushClient
	{
		/// <summary>
		/// This is sent to any subscribed client once a new game server has been reported to the server listing cluster.
		/// </summary>
		void ServerRegistered(IGameServerDefinition definition);

		/// <summary>
		/// This is sent to any subscribed client once a game server has been unreported from the server listing cluster.
		/// </summary>
		void ServerUnregistered(Guid serverId);

		/// <summary>
		/// This is sent to any subscribed client once a server has updated it's status in the server listing cluster.
		/// </summary>
		void ServerStatusChanged(Guid serverId, IGameServerStatus status);
	}
}
