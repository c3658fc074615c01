using System;

namespace IxriNo.Common.GameServers
{
	/// <summary>
	/// Immutable team name; null is rejected.
	/// </summary>
	internal class GameServerTeam : IGameServerTeam
	{
		public string Name { get; }

		public GameServerTeam(string name)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
		}
	}
}
