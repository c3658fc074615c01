/*
 * Carries a text reason for a failed server list update to event handlers.
 */
using System;

namespace IxriNo.Common.GameServers
{
	public class ServerListUpdateFailedEventArgs
		: EventArgs
	{
		public string Reason
		{
			get;
			set;
		}
	}
}
