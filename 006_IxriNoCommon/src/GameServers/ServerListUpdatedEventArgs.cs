/*
 * Event data listing servers added to and removed from the list; the constructor turns a null list
 * into an empty one.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.Common.GameServers
{
	public class ServerListUpdatedEventArgs : EventArgs
	{
		public IReadOnlyList<IGameServer> NewServers { get; }

		public IReadOnlyList<IGameServer> RemovedServers { get; }

		public ServerListUpdatedEventArgs(IReadOnlyList<IGameServer> newServers, IReadOnlyList<IGameServer> removedServers)
		{
			NewServers = newServers ?? Array.Empty<IGameServer>();
			RemovedServers = removedServers ?? Array.Empty<IGameServer>();
		}
	}
}
