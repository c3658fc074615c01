/*
 * Immutable team record: a name, which must not be null, and its server-side team number.
 */
using System;

namespace IxriNo.Common.GameServers
{
	internal class GameServerTeam : IGameServerTeam
	{
		public string Name { get; }
		public byte TeamNumber { get; }

		public GameServerTeam(string name, byte teamNumber)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			TeamNumber = teamNumber;
		}
	}
}
