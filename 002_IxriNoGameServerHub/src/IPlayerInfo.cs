namespace IxriNo.GameServerHub
{
	/// <summary>
	/// Describes a player within a game server.
	/// </summary>
	public interface IPlayerInfo
	{
		/// <summary>
		/// "6" - The IxriNo account ID of the player or null if they are playing without a IxriNo account.
		/// </summary>
		int? AccountId { get; }

		/// <summary>
		/// "player_nick".
		/// </summary>
		string Nickname { get; }

		/// <summary>
		/// "1" - Team number should start with "1" and then increment for each additional team.
		/// Do not attempt to set the team number to a color id as any integers are acceptable.
		/// </summary>
		byte TeamNumber { get; }

		/// <summary>
		/// "10".
		/// </summary>
		int Score { get; }

		/// <summary>
		/// Kills and deaths are compared by the status comparer, so any change to them counts as a
		/// player change.
		/// </summary>
		int Kills { get; }

		int Deaths { get; }
	}
}
