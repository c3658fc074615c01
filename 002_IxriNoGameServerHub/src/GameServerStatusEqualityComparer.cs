/*
 * Compares two game server statuses, checking only the sections chosen by its flags: basic scalar
 * fields, the team list and the player list. Equals runs the enabled checks in that order and
 * returns false at the first difference. GetHashCode hashes only basic fields, so statuses that
 * are equal under any flag set hash alike. Shared static instances cover the common flag
 * combinations.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.GameServerHub
{
	public class GameServerStatusEqualityComparer : IEqualityComparer<IGameServerStatus>
	{
		public static GameServerStatusEqualityComparer Basic { get; } = new GameServerStatusEqualityComparer(GameServerStatusComparisons.Basic);
		public static GameServerStatusEqualityComparer Teams { get; } = new GameServerStatusEqualityComparer(GameServerStatusComparisons.Teams);
		public static GameServerStatusEqualityComparer Players { get; } = new GameServerStatusEqualityComparer(GameServerStatusComparisons.Players);
		public static GameServerStatusEqualityComparer TeamsAndPlayers { get; } = new GameServerStatusEqualityComparer(GameServerStatusComparisons.Teams | GameServerStatusComparisons.Players);
		public static GameServerStatusEqualityComparer Complete { get; } = new GameServerStatusEqualityComparer(GameServerStatusComparisons.Complete);

		private readonly GameServerStatusComparisons mComparisonTypes;

		/// <summary>
		/// Any combination is accepted; with None, Equals returns true for any two non-null
		/// statuses because every section check is skipped.
		/// </summary>
		public GameServerStatusEqualityComparer(GameServerStatusComparisons comparisonTypes)
		{
			mComparisonTypes = comparisonTypes;
		}

		public bool Equals(IGameServerStatus x, IGameServerStatus y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			if (mComparisonTypes.HasFlag(GameServerStatusComparisons.Basic))
			{
				// Strings compare ordinally, so names differing only in case count as different.
				if (x.MaxPlayers != y.MaxPlayers
					|| x.CurrentPlayers != y.CurrentPlayers
					|| x.StartTime != y.StartTime
					|| x.TimeRemaining != y.TimeRemaining
					|| x.HasPassword != y.HasPassword
					|| !string.Equals(x.MapName, y.MapName, StringComparison.Ordinal)
					|| !string.Equals(x.Name, y.Name, StringComparison.Ordinal))
				{
					return false;
				}
			}

			if (mComparisonTypes.HasFlag(GameServerStatusComparisons.Teams))
			{
				if (!CompareTeams(x, y))
				{
					return false;
				}
			}

			if (mComparisonTypes.HasFlag(GameServerStatusComparisons.Players))
			{
				if (!ComparePlayers(x, y))
				{
					return false;
				}
			}

			return true;
		}

		private bool CompareTeams(IGameServerStatus x, IGameServerStatus y)
		{
			// The same list, or both null, counts as equal; exactly one null does not.
			if (ReferenceEquals(x.Teams, y.Teams))
			{
				return true;
			}
			if (x.Teams == null || y.Teams == null)
			{
				return false;
			}
			if (x.Teams.Count != y.Teams.Count)
			{
				return false;
			}

			// Teams are matched by index, so the same teams in a different order make the statuses
			// unequal.
			for (var i = 0; i < x.Teams.Count; i++)
			{
				var xTeam = x.Teams[i];
				var yTeam = y.Teams[i];

				if (xTeam.TeamNumber != yTeam.TeamNumber
					|| xTeam.Score != yTeam.Score
					|| xTeam.Kills != yTeam.Kills
					|| xTeam.Deaths != yTeam.Deaths
					|| !string.Equals(xTeam.Name, yTeam.Name, StringComparison.Ordinal))
				{
					return false;
				}
			}

			return true;
		}

		private bool ComparePlayers(IGameServerStatus x, IGameServerStatus y)
		{
			if (ReferenceEquals(x.Players, y.Players))
			{
				return true;
			}
			if (x.Players == null || y.Players == null)
			{
				return false;
			}
			if (x.Players.Count != y.Players.Count)
			{
				return false;
			}

			for (var i = 0; i < x.Players.Count; i++)
			{
				var xPlayer = x.Players[i];
				var yPlayer = y.Players[i];

				// AccountId is compared as a nullable int: null equals only null.
				if (xPlayer.TeamNumber != yPlayer.TeamNumber
					|| xPlayer.Score != yPlayer.Score
					|| xPlayer.Kills != yPlayer.Kills
					|| xPlayer.Deaths != yPlayer.Deaths
					|| xPlayer.AccountId != yPlayer.AccountId
					|| !string.Equals(xPlayer.Nickname, yPlayer.Nickname, StringComparison.Ordinal))
				{
					return false;
				}
			}

			return true;
		}

		public int GetHashCode(IGameServerStatus obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException(nameof(obj));
			}
			// Without Basic, Equals may treat statuses with different basic fields as equal, so
			// only a constant hash stays consistent.
			if (!mComparisonTypes.HasFlag(GameServerStatusComparisons.Basic))
			{
				return 0;
			}
			// Uses only fields that the Basic check compares, so equal statuses hash alike; a null
			// map makes the product zero, e.g. every status without a map hashes to 0.
			return obj.Name.GetHashCode() * (obj.MapName?.GetHashCode() ?? 0) * obj.MaxPlayers.GetHashCode();
		}
	}
}
