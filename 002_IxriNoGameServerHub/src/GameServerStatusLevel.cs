namespace IxriNo.GameServerHub
{
	/// <summary>
	/// Specifies the level of information to retrieve from a game server over the query protocol.
	/// Certain game games do not support partial queries and therefore will always be downloaded in their entirety.
	/// </summary>
	public enum GameServerStatusLevel
	{
		/// <summary>
		/// Levels are ordered values, not flags, and they cannot be combined.
		/// </summary>
		None = 0,

		Basic = 1,

		Complete = 2
	}
}
