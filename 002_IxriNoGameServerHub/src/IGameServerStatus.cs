using System;
using System.Collections.Generic;

namespace IxriNo.GameServerHub
{
	/// <summary>
	/// Contains the current status of a game server.
	/// </summary>
	public interface IGameServerStatus
	{
		/// <summary>
		/// "Human-readable name of game server".
		/// </summary>
		string Name { get; }

		/// <summary>
		/// "Map name here".
		/// </summary>
		string MapName { get; }

		/// <summary>
		/// "256".
		/// </summary>
		short MaxPlayers { get; }

		/// <summary>
		/// "123".
		/// </summary>
		short CurrentPlayers { get; }

		/// <summary>
		/// Is this server password protected?
		/// </summary>
		bool HasPassword { get; }

		/// <summary>
		/// Timestamp of when the current game started.
		/// </summary>
		DateTimeOffset StartTime { get; }

		/// <summary>
		/// Time left in the game.
		/// </summary>
		TimeSpan TimeRemaining { get; }

		/// <summary>
		/// A read-only list of teams (if the game has teams, or null otherwise).
		/// </summary>
		IReadOnlyList<ITeamInfo> Teams { get; }

		/// <summary>
		/// A read-only list of players (can be empty).
		/// </summary>
		IReadOnlyList<IPlayerInfo> Players { get; }
	}
}
