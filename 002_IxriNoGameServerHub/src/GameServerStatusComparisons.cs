/*
 * Bit flags selecting which parts of a status the comparer checks; Complete sets all three.
 */
using System;

namespace IxriNo.GameServerHub
{
	[Flags]
	public enum GameServerStatusComparisons
	{
		None = 0,

		Basic = (1 << 0),
		Teams = (1 << 1),
		Players = (1 << 2),

		Complete = Basic | Players | Teams
	}
}
