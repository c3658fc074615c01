using System;
using System.Net;

namespace IxriNo.GameServerHub
{
	/// <summary>
	/// Contains the definition of a game server. See: IGameServerStatus for the status (players online, map, etc)
	/// </summary>
	public interface IGameServerDefinition
	{
		/// <summary>
		/// The unique identifier of this game server.
		/// </summary>
		Guid Id { get; }

		/// <summary>
		/// The game identifier (IxriNo game id).
		/// </summary>
		string GameId { get; }

		/// <summary>
		/// The game channel/branch identifier (IxriNo game channel id).
		/// </summary>
		string GameChannelId { get; }

		/// <summary>
		/// The IP address of the server.
		/// </summary>
		IPAddress Address { get; }

		/// <summary>
		/// The port of the game server. This is typically not the query port.
		/// </summary>
		short Port { get; }

		/// <summary>
		/// (Optional) The datacenter/colocation region of the server instance.
		/// </summary>
		string Region { get; }

		/// <summary>
		/// Flags for this game server instance.
		/// </summary>
		GameServerFlags Flags { get; }
	}
}
