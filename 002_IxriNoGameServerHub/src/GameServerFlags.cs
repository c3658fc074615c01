using System;

namespace IxriNo.GameServerHub
{
	/// <summary>
	/// Values are single bits so a server can carry several flags at once.
	/// </summary>
	[Flags]
	public enum GameServerFlags
	{
		/// <summary>
		/// Zero means no restrictions, and it is the serialized default.
		/// </summary>
		None = 0,

		/// <summary>
		/// The server requires all players to be logged in with a IxriNo account (cannot play as a guest user).
		/// </summary>
		RequiresIxrinoLogin = (1 << 0),

		/// <summary>
		/// The server does not allow players to customize their nickname while joined.
		/// </summary>
		DisableCustomNicknames = (1 << 1)
	}
}
