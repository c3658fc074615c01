/*
 * Event data naming the one server whose status changed; null is rejected.
 */
using System;

namespace IxriNo.Common.GameServers
{
	public class ServerStatusUpdatedEventArgs : EventArgs
	{
		public IGameServer GameServer { get; }

		public ServerStatusUpdatedEventArgs(IGameServer gameServer)
		{
			GameServer = gameServer ?? throw new ArgumentNullException(nameof(gameServer));
		}
	}
}
