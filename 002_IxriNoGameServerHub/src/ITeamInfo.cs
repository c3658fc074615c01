namespace IxriNo.GameServerHub
{
	/// <summary>
	/// Describes a team within a game server.
	/// </summary>
	public interface ITeamInfo
	{
		/// <summary>
		/// "1" - Team number should start with "1" and then increment for each additional team.
		/// Do not attempt to set the team number to a color id as any integers are acceptable.
		/// </summary>
		byte TeamNumber { get; }

		/// <summary>
		/// "Team name here".
		/// </summary>
		string Name { get; }

		/// <summary>
		/// "5000".
		/// </summary>
		int Score { get; }

		/// <summary>
		/// Kills and deaths are compared by the status comparer, so any change to them counts as a
		/// team change.
		/// </summary>
		int Kills { get; }

		int Deaths { get; }
	}
}
