/*
 * Keeps the client's list of game servers in step with the game server hub. It combines hub push
 * notifications (register, unregister, status change) with a full pull, which runs at start-up,
 * every five minutes, and whenever the applications list or the login state changes. Each hub
 * definition must map to an application channel, and servers without one are left out. Writers
 * replace mServers with a new list under mServersLock instead of editing it, so readers of Servers
 * enumerate a fixed snapshot without locking. mStatusLevels records the status level each server
 * is subscribed at, and list and status changes are announced through the two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend.Authentication;
using IxriNo.Common.Applications;
using IxriNo.GameServerHub;
using IxriNo.Utilities.Diagnostics;
using static System.FormattableString;

namespace IxriNo.Common.GameServers
{
	public class GameServersModel : IGameServersModel
	{
		/// <summary>
		/// Interval between ping rounds over every listed server; the first round comes one
		/// interval after construction, while new servers are also pinged as they are created.
		/// </summary>
		private static readonly TimeSpan cPingServersInterval = TimeSpan.FromSeconds(15);
		
		private readonly IGameServerHubClient mGameServerHubClient;

		private readonly IApplicationsModel mApplications;

		private readonly IAuthenticationModel mAuthenticationModel;

		private readonly IDiagnostics mDiagnostics;

		/// <summary>
		/// Fires RefreshFromGameServerHub on a thread-pool thread 100 ms after construction and
		/// then every five minutes.
		/// </summary>
		private readonly Timer mServerListTimer;

		private readonly Timer mPingServersTimer;

		/// <summary>
		/// Token source for the pull in flight; it is replaced on each refresh, so a newer refresh
		/// cancels the older one.
		/// </summary>
		private CancellationTokenSource mGetServersCancellationSource;

		public event EventHandler<ServerListUpdatedEventArgs> ServerListUpdated;

		public event EventHandler<ServerStatusUpdatedEventArgs> ServerStatusUpdated;

		public IReadOnlyList<IGameServer> Servers => mServers;

		/// <summary>
		/// Held while mServers is swapped for a new list; lists assigned to mServers are not
		/// changed after assignment.
		/// </summary>
		private readonly object mServersLock = new object();
		private List<IGameServer> mServers = new List<IGameServer>();

		/// <summary>
		/// Status level each known server is subscribed at; UpdateServerDetails treats a missing
		/// entry as Basic, and RequestPerPlayerInformation ignores ids without one.
		/// </summary>
		private readonly Dictionary<Guid, GameServerStatusLevel> mStatusLevels = new Dictionary<Guid, GameServerStatusLevel>();

		/// <summary>
		/// Guards only the swap of mGetServersCancellationSource, so refreshes started from timers,
		/// login changes and application changes cannot interleave on it.
		/// </summary>
		private readonly object mLock = new object();

		public GameServersModel(
		IApplicationsModel applications,
		IAuthenticationModel authenticationModel,
		IDiagnostics diagnostics,
		IGameServerHubClient gameServerHubClient)
		{
			mApplications = applications ?? throw new ArgumentNullException(nameof(applications));
			mAuthenticationModel = authenticationModel ?? throw new ArgumentNullException(nameof(authenticationModel));
			mGameServerHubClient = gameServerHubClient ?? throw new ArgumentNullException(nameof(gameServerHubClient));
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

			// Setup event handlers
			mGameServerHubClient.GameServerRegistered += GameServerHubClient_GameServerRegistered;
			mGameServerHubClient.GameServerStatusChanged += GameServerHubClient_GameServerStatusChanged;
			mGameServerHubClient.GameServerUnregistered += GameServerHubClient_GameServerUnregistered;
			mApplications.ApplicationsUpdated += ApplicationsModel_ApplicationsListUpdatedEventHandler;
			mAuthenticationModel.AuthenticationStateChangedEvent += AuthenticationModel_AuthenticationStateChangedEvent;

			// Watch for new servers
			_ = mGameServerHubClient.SubscribeToPushNotificationsAsync();

			// Refresh the list of servers every ~5 minutes for anyone whose client failed to push
			mServerListTimer = new Timer(RefreshFromGameServerHub, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMinutes(5));

			// Setup a timer to refresh the server ping values
			mPingServersTimer = new Timer(UpdatePingForAllServers, null, cPingServersInterval, cPingServersInterval);
		}

		private void GameServerHubClient_GameServerRegistered(object sender, GameServerRegisteredEventArgs e)
		{
			IReadOnlyList<IGameServer> addedServers;
			lock (mServersLock)
			{
				// A null result and an existing match both give isNew false, so an unknown channel
				// or a repeat registration changes nothing and raises no event.
				var server = FindOrCreateGameServerFromDefinition(e.Definition, out var isNew);
				if (!isNew)
				{
					return;
				}

				addedServers = new[] {server};
				// A new list is built so anyone enumerating the old snapshot is unaffected.
				mServers = mServers.Concat(addedServers).ToList();
			}

			// Raised after the lock is released, so slow handlers do not hold up other threads'
			// updates.
			NotifyListUpdated(addedServers, null);
		}

		private void GameServerHubClient_GameServerStatusChanged(object sender, GameServerStatusEventArgs e)
		{
			// Reads the snapshot without locking; a status for a server not yet listed is dropped.
			var server = Servers.FirstOrDefault(s => s.Id == e.ServerId);
			if (server != null)
			{
				UpdateServerDetails(server, e.Status);
			}
		}

		private void GameServerHubClient_GameServerUnregistered(object sender, GameServerEventArgs e)
		{
			IReadOnlyList<IGameServer> removedServers;
			lock (mServersLock)
			{
				// Every entry with this id is removed, whatever its channel; the event still
				// fires, with an empty removed list, when nothing matched.
				removedServers = mServers.Where(s => s.Id == e.ServerId).ToList();
				mStatusLevels.Remove(e.ServerId);
				mServers = mServers.Where(s => s.Id != e.ServerId).ToList();
			}

			NotifyListUpdated(null, removedServers);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Timers go first so no further refresh or ping rounds are scheduled.
				mServerListTimer.Dispose();
				mPingServersTimer.Dispose();

				mApplications.ApplicationsUpdated -= ApplicationsModel_ApplicationsListUpdatedEventHandler;
				mGameServerHubClient.GameServerRegistered -= GameServerHubClient_GameServerRegistered;
				mAuthenticationModel.AuthenticationStateChangedEvent -= AuthenticationModel_AuthenticationStateChangedEvent;
				mGameServerHubClient.GameServerStatusChanged -= GameServerHubClient_GameServerStatusChanged;
				mGameServerHubClient.GameServerUnregistered -= GameServerHubClient_GameServerUnregistered;

				// A pull still running stops at its next cancellation check.
				mGetServersCancellationSource?.Cancel();
				mGetServersCancellationSource?.Dispose();
			}
		}

		private void UpdatePingForAllServers(object o = null)
		{
			// Each UpdatePing returns before its ping finishes; this model raises no event for
			// ping results.
			foreach (var server in Servers)
			{
				server.UpdatePing();
			}
		}

		public IGameServer FindServer(Guid id, IApplicationChannel channel)
		{
			// Matches the id and the very same channel object, so the same id under a different
			// channel instance counts as a separate server.
			return Servers.FirstOrDefault(s => s.Id == id && ReferenceEquals(s.DefaultChannel, channel));
		}

		public IGameServer FindBestServerForApplicationChannel(IApplicationChannel channel)
		{
			// Get any servers that aren't full and sort them descending by current players
			var serversOrderedByPlayers = Servers
			.Where(s =>
			{
				// Application is compared by reference, and the channel id ignoring case.
				if (s.Application == channel.Application && s.DefaultChannel.Id.Equals(channel.ServerChannelId, StringComparison.OrdinalIgnoreCase))
				{
					if (s.RequiresPassword)
					{
						// A password-protected server qualifies only as an IEcwGameServer with a
						// non-blank stored Password; every other password server is skipped.
						if (!(s is IEcwGameServer ecwGameServer) || string.IsNullOrWhiteSpace(ecwGameServer.Password))
						{
							return false;
						}
					}

					return s.CurrentPlayers < s.MaxPlayers;
				}

				return false;
			})
			.OrderByDescending(s => s.CurrentPlayers);

			return serversOrderedByPlayers.FirstOrDefault();
		}

		private void RefreshFromGameServerHub(object o = null)
		{
			// Only faults are logged. A superseded pull ends Canceled rather than Faulted, and the
			// continuation is cancelled along with ct, so it stays silent.
			CancellationToken ct;
			lock (mLock)
			{
				// Cancel the previous request for status (if it's still in progress)
				mGetServersCancellationSource?.Cancel();
				mGetServersCancellationSource?.Dispose();

				// Create a new cancellation source for the new request
				mGetServersCancellationSource = new CancellationTokenSource();
				ct = mGetServersCancellationSource.Token;
			}
			
			// Refresh the hub's list of servers
			RefreshFromGameServerHubAsync(ct)
				.ContinueWith(t => mDiagnostics.LogError("Failed to refresh game servers list", t.Exception),
					ct, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
		}

		private async Task RefreshFromGameServerHubAsync(CancellationToken ct)
		{
			// The whole list is fetched at Basic level; servers held at a higher level are re-read
			// below.
			var hubServers = await mGameServerHubClient.GetAllServersAsync(GameServerStatusLevel.Basic).ConfigureAwait(false);
			// A refresh superseded while awaiting the hub stops here without touching the list.
			ct.ThrowIfCancellationRequested();
			
			var serversUpdated = false;
			List<IGameServer> addedServers, removedServers;
			lock (mServersLock)
			{
				addedServers = new List<IGameServer>();
				var updatedServers = new List<IGameServer>(hubServers.Count);
				foreach (var serverDefinition in hubServers)
				{
					ct.ThrowIfCancellationRequested();
					// Null means no application channel matched; such a server is left out of
					// updatedServers and so counts as removed if it was listed.
					var server = FindOrCreateGameServerFromDefinition(serverDefinition, out var isNew);
					if (server != null)
					{
						if (isNew)
						{
							serversUpdated = true;
							addedServers.Add(server);
						}
						// The list carries Basic statuses; a server held at a fuller level is read
						// again at that level, so its teams and players are not emptied.
						if (mStatusLevels.TryGetValue(server.Id, out var heldLevel) && heldLevel > GameServerStatusLevel.Basic)
						{
							FetchServerStatus(server.Id, heldLevel);
						}
						else
						{
							// Existing servers announce their new status; new ones stay quiet,
							// because ServerListUpdated reports them.
							UpdateServerDetails(server, serverDefinition.Status, !isNew);
						}

						updatedServers.Add(server);
					}
				}

				// Figure out who was removed
				removedServers = mServers.Except(updatedServers).ToList();
				if (removedServers.Count > 0)
				{
					serversUpdated = true;
					foreach (var server in removedServers)
					{
						mStatusLevels.Remove(server.Id);
					}
				}

				// Last cancellation check: past this point the swap and notification happen even
				// if a newer refresh starts.
				ct.ThrowIfCancellationRequested();

				// Update the server list
				if (serversUpdated)
				{
					// The list is swapped only when membership changed; otherwise the old
					// snapshot, holding the same servers, is kept.
					mServers = updatedServers;
				}
			}

			if (serversUpdated)
			{
				// And notify anyone who cares
				NotifyListUpdated(addedServers, removedServers);
			}
		}

		/// <summary>
		/// Returns the listed server matching the definition's id and channel, or else builds,
		/// pings and subscribes a new one at Basic level. Returns null when no channel matches or
		/// the factory yields nothing. A new server is not added to mServers here; the callers do
		/// that.
		/// </summary>
		private IGameServer FindOrCreateGameServerFromDefinition(IGameServerDefinition serverDefinition, out bool createdNew)
		{
			var channel = GetApplicationChannelForServer(serverDefinition);
			if (channel == null)
			{
				createdNew = false;
				return null;
			}

			var server = FindServer(serverDefinition.Id, channel);
			if (server != null)
			{
				createdNew = false;
				return server;
			}

			server = GameServerFactory.Create(serverDefinition.Id, channel);
			if (server == null)
			{
				createdNew = false;
				return null;
			}
			server.Address = serverDefinition.Address;
			server.Port = serverDefinition.Port;
			server.Region = serverDefinition.Region;
			server.Flags = TranslateFlags(serverDefinition);
			server.UpdatePing();

			// Recorded at once, so later pulls and RequestPerPlayerInformation treat the server as
			// tracked.
			mStatusLevels[server.Id] = GameServerStatusLevel.Basic;
			_ = mGameServerHubClient.SubscribeToServerStatusUpdatesAsync(server.Id, GameServerStatusLevel.Basic);
			
			createdNew = true;
			return server;
		}

		/// <summary>
		/// Switches a server between Complete (enabled) and Basic status; unknown ids and requests
		/// for the current level do nothing. Example: Basic to Complete records the level,
		/// resubscribes, then fetches a full status outside the lock; Complete to Basic only
		/// records and resubscribes.
		/// </summary>
		public void RequestPerPlayerInformation(Guid serverId, bool enabled)
		{
			var desiredLevel = enabled ? GameServerStatusLevel.Complete : GameServerStatusLevel.Basic;

			lock (mServersLock)
			{
				if (!mStatusLevels.TryGetValue(serverId, out var currentLevel) || currentLevel == desiredLevel)
				{
					return;
				}

				mStatusLevels[serverId] = desiredLevel;
				_ = mGameServerHubClient.SubscribeToServerStatusUpdatesAsync(serverId, desiredLevel);

				// Don't bother getting the status from the game server if we're downgrading
				if (desiredLevel < currentLevel)
				{
					return;
				}
			}

			// Fetch the status for the server at the new status level
			FetchServerStatus(serverId, desiredLevel);
		}

		/// <summary>
		/// Fire-and-forget read of one server's status. Faults are ignored. The result is applied
		/// to whichever server has that id in the snapshot when it arrives, or dropped if none
		/// does; this path raises no ServerStatusUpdated.
		/// </summary>
		private void FetchServerStatus(Guid serverId, GameServerStatusLevel desiredLevel)
		{
			mGameServerHubClient.GetServerStatusAsync(serverId, desiredLevel)
				.ContinueWith((t) =>
				{
					if (!t.IsFaulted)
					{
						var server = Servers.FirstOrDefault(s => s.Id.Equals(serverId));
						server?.UpdateStatus(t.Result, desiredLevel);
					}
				}, TaskScheduler.Default);
		}

		/// <summary>
		/// Copies only the login and nickname flags from the hub definition; RequiresPassword and
		/// any other hub flags are not carried over here.
		/// </summary>
		private static GameServerFlags TranslateFlags(IGameServerDefinition serverDefinition)
		{
			var flags = GameServerFlags.None;
			
			if (serverDefinition.Flags.HasFlag(IxriNo.GameServerHub.GameServerFlags.RequiresIxrinoLogin))
			{
				flags |= GameServerFlags.RequiresIxriNoLogin;
			}
			if (serverDefinition.Flags.HasFlag(IxriNo.GameServerHub.GameServerFlags.DisableCustomNicknames))
			{
				flags |= GameServerFlags.DisableCustomNickname;
			}

			return flags;
		}

		private IApplicationChannel GetApplicationChannelForServer(IGameServerDefinition serverDefinition)
		{
			// Null when the game id or the channel id has no match, including when the application
			// has no channel list.
			var application = mApplications.Applications.FirstOrDefault(a => a.Id == serverDefinition.GameId);

			return application?.Channels?.FirstOrDefault(
				c => c.Id == serverDefinition.GameChannelId);
		}

		private void UpdateServerDetails(IGameServer server, IGameServerStatus serverStatus, bool notifyUpdated = true)
		{
			if (server == null) throw new ArgumentNullException(nameof(server));

			try
			{
				// Figure out what the current status level is
				if (!mStatusLevels.TryGetValue(server.Id, out var level))
				{
					level = GameServerStatusLevel.Basic;
				}

				server.UpdateStatus(serverStatus, level);
				// False during a pull for newly created servers, whose arrival ServerListUpdated
				// announces instead.
				if (notifyUpdated)
				{
					NotifyServerStatusUpdated(server);
				}
			}
			catch (Exception e)
			{
				mDiagnostics.LogError(e);

				// This is to avoid a watchdog where bad server entries bring the entire server
				// refresh to a halt.
				lock (mServersLock)
				{
					// The server is dropped from the list without a ServerListUpdated event.
					if (Servers.Contains(server))
					{
						mServers = Servers.Except(new[] { server }).ToList();
					}
				}
			}
		}

		private void AuthenticationModel_AuthenticationStateChangedEvent(object sender, EventArgs e)
		{
			if (e is AuthenticationStateChangedEventArgs args)
			{
				// Refreshes after logout and after a successful authentication refresh; other
				// state changes are ignored.
				if (args.StateChange == AuthenticationStateChange.LoggedOut
					|| args.StateChange == AuthenticationStateChange.AuthenticationRefreshSucceeded)
				{
					RefreshFromGameServerHub();
				}
			}
		}

		private void ApplicationsModel_ApplicationsListUpdatedEventHandler(object sender, ApplicationsUpdatedEventArgs e)
		{
			// A changed applications list can change which channels servers map to, so the list is
			// rebuilt.
			RefreshFromGameServerHub();
		}

		private void NotifyListUpdated(IReadOnlyList<IGameServer> createdServers, IReadOnlyList<IGameServer> removedServers)
		{
			// Null lists become empty lists in the event args.
			ServerListUpdated?.Invoke(this, new ServerListUpdatedEventArgs(createdServers, removedServers));
		}

		private void NotifyServerStatusUpdated(IGameServer gameServer)
		{
			ServerStatusUpdated?.Invoke(this, new ServerStatusUpdatedEventArgs(gameServer));
		}
	}
}
