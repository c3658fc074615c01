/*
 * Client-side model of one server of the talrovex game type. Its creator sets the address and
 * flags. Each status update supplies the name, map, player counts, password state, teams and
 * players. Ping is measured with an ICMP echo, and the class also builds the process start info
 * used to join. UpdateStatus ends by raising StatusUpdated, and every Ping assignment raises
 * PingUpdated. Team and player objects that still match are reused across updates, and reused
 * players are updated in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.GameServerHub;
using IxriNo.Common.Applications;
using IxriNo.Utilities.Extensions;
using static System.FormattableString;

namespace IxriNo.Common.GameServers
{
	/// <summary>
	/// Only for applications in the "games" category whose type starts with "talrovex-game"; the
	/// constructor throws otherwise.
	/// </summary>
	internal class TALROVEXGameServer : IGameServer
	{
		private IReadOnlyList<GameServerPlayer> mPlayers = Array.Empty<GameServerPlayer>();

		private IReadOnlyList<GameServerTeam> mTeams = Array.Empty<GameServerTeam>();

		/// <summary>
		/// Last round-trip time in milliseconds, or -1 after a failed or unsuccessful ping; 0 until
		/// the first ping completes.
		/// </summary>
		private long mPing = 0;

		public event EventHandler StatusUpdated;

		public event EventHandler PingUpdated;

		public Guid Id { get; }

		public IApplication Application => DefaultChannel.Application;

		public IApplicationChannel DefaultChannel { get; }

		public IPAddress Address { get; set;  }

		public short Port { get; set; }

		public string FullAddress => Invariant($"{Address}:{Port}");

		public string Name { get; set; }

		public string Region { get; set; }

		public string Map { get; private set; }

		public short CurrentPlayers { get; private set; }

		public short MaxPlayers { get; private set; }

		public bool HasPerPlayerInformation { get; private set; }

		public IReadOnlyList<IGameServerPlayer> Players => mPlayers;

		public IReadOnlyList<IGameServerTeam> Teams => mTeams;

		public long Ping
		{
			get => mPing;
			// Every assignment raises PingUpdated, even when the value is unchanged.
			private set
			{
				mPing = value;
				NotifyPingUpdated();
			}
		}

		public bool RequiresPassword => Flags.HasFlag(GameServerFlags.RequiresPassword);

		public virtual GameServerFlags Flags { get; set; }

		public TALROVEXGameServer(Guid id, IApplicationChannel channel)
		{
			Id = id;
			DefaultChannel = channel ?? throw new ArgumentNullException(nameof(channel));

			// Both checks ignore case; Application is read through the channel, so DefaultChannel
			// must already be set.
			if (!Application.Category.EqualsOrdinalIgnoreCase("games") || !Application.Type.StartsWithOrdinalIgnoreCase("talrovex-game"))
			{
				throw new InvalidOperationException("Cannot create a TALROVEXServer model for a non-talrovex game!");
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
		
		public void UpdateStatus(IGameServerStatus status, GameServerStatusLevel statusLevel)
		{
			if (status == null) throw new ArgumentNullException(nameof(status));

			Name = status.Name;
			Map = status.MapName;
			MaxPlayers = status.MaxPlayers;
			CurrentPlayers = status.CurrentPlayers;

			// RequiresPassword follows status.HasPassword; all other flags are left as the creator
			// set them.
			if (status.HasPassword && !Flags.HasFlag(GameServerFlags.RequiresPassword))
			{
				Flags |= GameServerFlags.RequiresPassword;
			}
			else if (!status.HasPassword && Flags.HasFlag(GameServerFlags.RequiresPassword))
			{
				Flags &= ~GameServerFlags.RequiresPassword;
			}
			
			// Player details are only considered complete at Complete level.
			HasPerPlayerInformation = (statusLevel >= GameServerStatusLevel.Complete);
			// Teams and players are replaced before StatusUpdated fires, so handlers see the whole
			// new status.
			UpdateTeams(status.Teams);
			UpdatePlayers(status.Players);
			NotifyServerStatusUpdated();
		}
		
		private void UpdateTeams(IReadOnlyList<ITeamInfo> teams)
		{
			// Null or empty input clears the teams.
			if (teams == null || teams.Count <= 0)
			{
				if (Teams.Count != 0)
				{
					mTeams = Array.Empty<GameServerTeam>();
				}
				return;
			}

			var updatedTeams = new List<GameServerTeam>(teams.Count);

			// Find teams by servers' team number
			foreach (var team in teams.OrderBy(t => t.TeamNumber))
			{
				// Existing team objects are reused by exact name and number so consumers holding
				// references keep them; duplicates share one object.
				var newTeam = mTeams.FirstOrDefault(p => p.Name.Equals(team.Name, StringComparison.Ordinal) && p.TeamNumber == team.TeamNumber);

				if (newTeam == null)
				{
					newTeam = new GameServerTeam(team.Name, team.TeamNumber);
				}
				updatedTeams.Add(newTeam);
			}

			mTeams = updatedTeams;
		}

		private void UpdatePlayers(IReadOnlyList<IPlayerInfo> players)
		{
			// Null or empty input clears the players.
			if (players == null || players.Count <= 0)
			{
				if (Players.Count != 0)
				{
					mPlayers = Array.Empty<GameServerPlayer>();
				}
				return;
			}

			// Match players up with the players list by nickname
			var updatedPlayers = new List<GameServerPlayer>(players.Count);
			foreach (var player in players)
			{
				// The nickname match is exact and case-sensitive, so a renamed player becomes a
				// new object, and players absent from the update are dropped. A nickname already
				// present that appears twice gets the same object, left with the later entry's
				// score and team.
				var newPlayer = mPlayers.FirstOrDefault(p => p.Nickname.Equals(player.Nickname, StringComparison.Ordinal));

				if (newPlayer == null)
				{
					newPlayer = new GameServerPlayer(player.Nickname);
				}

				// Reused players change in place, so existing references see the new score and
				// team.
				newPlayer.Score = player.Score;
				newPlayer.TeamNumber = player.TeamNumber;

				updatedPlayers.Add(newPlayer);
			}

			mPlayers = updatedPlayers;
		}
		
		public void UpdatePing()
		{
			// Returns at once; a failed ping is only written to the trace output, after Ping has
			// been set to -1.
			UpdatePingAsync().ContinueWith(t =>
			{
				Trace.WriteLine($"Error pinging {Address} - {t.Exception}");
			}, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
		}

		private async Task UpdatePingAsync()
		{
			using (var ping = new Ping())
			{
				try
				{
					// Waits at most 1000 ms; a timeout or an unreachable host gives a non-success
					// status and so -1.
					var reply = await ping.SendPingAsync(Address, 1000).ConfigureAwait(false);
					switch (reply.Status)
					{
						case IPStatus.Success:
							Ping = reply.RoundtripTime;
							break;

						default:
							Ping = -1;
							break;
					}
				}
				catch (Exception)
				{
					Ping = -1;
					// Rethrown so UpdatePing's fault continuation traces it.
					throw;
				}
			}
		}

		private void NotifyServerStatusUpdated()
		{
			StatusUpdated?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyPingUpdated()
		{
			PingUpdated?.Invoke(this, EventArgs.Empty);
		}

		public ProcessStartInfo CreateJoinServerProcessStartInfo(IApplicationChannel channel, string nickname, string password = null)
		{
			if (channel == null) throw new ArgumentNullException(nameof(channel));
			if (nickname == null) throw new ArgumentNullException(nameof(nickname));
			// A password is required only when RequiresPassword is set; an empty string still
			// counts as given.
			if (password == null && RequiresPassword)
			{
				throw new ArgumentNullException(nameof(password));
			}

			// Create the initial process start info based on the application channel's path and standard arguments
			var processStartInfo = channel.CreateProcessStartInfo();

			// Add additional arguments to connect to this server
			processStartInfo.Arguments += $" +connect {FullAddress} +netplayername {QuoteArgument(nickname)}";
			if (password != null)
			{
				processStartInfo.Arguments += $" +password {QuoteArgument(password)}";
			}

			return processStartInfo;
		}

		/// <summary>
		/// Quotes an argument so the usual Windows argument parsing reads it back unchanged. A
		/// non-empty argument without whitespace or quotes is returned as is, and an empty one
		/// becomes "".
		/// </summary>
		private static string QuoteArgument(string argument)
		{
			if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
			{
				return argument;
			}

			var builder = new StringBuilder("\"");
			// Backslashes are counted rather than copied, because their meaning depends on whether
			// a quote follows them.
			var backslashes = 0;
			foreach (var c in argument)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}

				if (c == '"')
				{
					// Before a quote, each backslash is doubled and one more escapes the quote:
					// a\"b becomes a\\\"b.
					builder.Append('\\', backslashes * 2 + 1);
				}
				else
				{
					builder.Append('\\', backslashes);
				}

				builder.Append(c);
				backslashes = 0;
			}

			// Trailing backslashes are doubled so they do not escape the closing quote: my dir\
			// becomes "my dir\\".
			builder.Append('\\', backslashes * 2);
			builder.Append('"');
			return builder.ToString();
		}

		public string GetSortKey()
		{
			return FullAddress;
		}
	}
}
