/*
 * Keeps the launcher in the lobby IRC channel while a user is signed in. It connects when
 * authentication reports a user, joins the lobby once the server registers the client, and
 * disconnects when authentication ends. Any other channel is left as soon as it is joined, and the
 * lobby is rejoined if parted while still connected. Lobby messages, joins and leaves, plus
 * messages the client receives directly, are re-raised through this class's own events. The lock
 * guards creating, connecting and disposing the client.
 */
using System;
using System.Windows;
using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.Common.IRC;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;

namespace IxriNo.Launcher.Lobby
{
	class ServerLobbyModel : IDisposable
	{
		const string cLobbyServer = "irc.lobbychat.example";
		const string cLobbyChannel = "ixrino";
		const ushort cLobbyPort = 6667;
		/// <summary>
		/// The lobby's IRC server as host:port, the one IXRINO_IRC_SERVER names if it is set.
		/// </summary>
		static string msLobbyServer => Environment.GetEnvironmentVariable("IXRINO_IRC_SERVER") ?? $"{cLobbyServer}:{cLobbyPort}";

		readonly object mLock = new object();
		readonly IAuthenticationModel mAuthenticationModel;
		readonly IApplicationInfo mApplicationInfo;
		readonly IDiagnostics mDiagnostics;

		ClientBase mClient;

		public IChannel LobbyChannel { get; private set; }
		public bool IsConnected => mClient?.IsConnected ?? false;
		public bool IsInLobbyChannel => LobbyChannel != null;

		public IUser LocalUser
		{
			get
			{
				if (!IsConnected)
				{
					return null;
				}

				return mClient.LocalUser;
			}
		}

		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChangedEvent;
		public event EventHandler IsInLobbyChannelChanged;
		public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;
		public event EventHandler<UserJoinedChannelEventArgs> UserJoined;
		public event EventHandler<UserLeftChannelEventArgs> UserLeft;


		public ServerLobbyModel(IAuthenticationModel authenticationModel, IApplicationInfo applicationInfo, IDiagnostics diagnostics)
		{
			mAuthenticationModel = authenticationModel ?? throw new ArgumentNullException(nameof(authenticationModel));
			mApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

			// An authentication event raised on another thread blocks on this lock until the
			// constructor's connect has created the client, and then reuses that client.
			lock (mLock)
			{
				mAuthenticationModel.AuthenticationStateChangedEvent += AuthenticationStateChanged;

				// Covers a user who signed in before this model existed; otherwise the Connected
				// event starts the connection.
				if (mAuthenticationModel.User != null)
				{
					BeginConnect();
				}
			}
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
				lock (mLock)
				{
					// Unsubscribing first stops authentication events from reconnecting this model
					// after disposal.
					mAuthenticationModel.AuthenticationStateChangedEvent -= AuthenticationStateChanged;
					mClient?.Dispose();
					mClient = null;
				}
			}
		}


		void BeginConnect()
		{
			lock (mLock)
			{
				// The client is created once and reused across reconnects, so its handlers are
				// attached only once.
				if (mClient == null)
				{
					mClient = new ClientBase($"IxriNoLauncher_{mApplicationInfo.Version}", mDiagnostics);
					mClient.ConnectionStateChangedEvent += ClientConnectionStateChanged;
					mClient.ChannelStateChangedEvent += ChannelStateChanged;
					mClient.MessageReceivedEvent += GlobalMessageReceived;
				}

				// For example, display name Player1 gives nickname |L|Player1, and the account
				// username is sent as the IRC username.
				string nickname = $"|L|{mAuthenticationModel.User.DisplayName}";
				string username = mAuthenticationModel.User.Username;

				// With the default this splits into the host and 6667, and the port is parsed in
				// the invariant culture. An override without a colon leaves index 1 out of range.
				var lobbyServer = msLobbyServer.Split(':');
				mClient.Connect(lobbyServer[0], ushort.Parse(lobbyServer[1], System.Globalization.CultureInfo.InvariantCulture), nickname, username);
			}
		}

		void Disconnect()
		{
			lock (mLock)
			{
				mClient?.Disconnect();

				SetLobbyChannel(null);
			}
		}


		void AuthenticationStateChanged(object sender, EventArgs e)
		{
			// Only AuthenticationStateChangedEventArgs carry a state change; any other args are
			// ignored.
			if (!(e is AuthenticationStateChangedEventArgs args))
			{
				return;
			}
			
			if (args.StateChange == AuthenticationStateChange.Connected)
			{
				BeginConnect();
			}
			else if (args.StateChange == AuthenticationStateChange.Disconnected)
			{
				Disconnect();
			}
		}


		void ClientConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			// Joining waits for registration, because IRC servers refuse JOIN before a client is
			// registered.
			if (e.StateChange == ConnectionStateChangedEventArgs.StateChangeType.Registered)
			{
				mClient.JoinChannel(cLobbyChannel);
			}
			else if (e.StateChange == ConnectionStateChangedEventArgs.StateChangeType.ConnectionLost
				|| e.StateChange == ConnectionStateChangedEventArgs.StateChangeType.ConnectionFailed)
			{
				mClient.Disconnect();

				//channel states cleared on disconnect
				SetLobbyChannel(null);
			}

			// Forwarded after local handling, so listeners already see LobbyChannel cleared on a
			// lost or failed connection.
			ConnectionStateChangedEvent?.Invoke(this, e);
		}

		void ChannelStateChanged(object sender, ChannelStateChangedEventArgs e)
		{
			//immediately leave all channels except lobby
			if (!e.Channel.Name.Equals(cLobbyChannel, StringComparison.InvariantCultureIgnoreCase)
				&& e.StateChange == ChannelStateChangedEventArgs.StateChangeType.Joined)
			{
				mClient.PartChannel(e.Channel);
			}

			if (e.Channel.Name.Equals(cLobbyChannel, StringComparison.InvariantCultureIgnoreCase))
			{
				if (e.StateChange == ChannelStateChangedEventArgs.StateChangeType.Joined)
				{
					// Moves the forwarding handlers onto the newly joined channel object.
					SetLobbyChannel(e.Channel);
				}
				else
				{
					// Any other lobby state change, including a part, drops the channel and its
					// handlers before the rejoin below.
					SetLobbyChannel(null);
				}

				if (e.StateChange == ChannelStateChangedEventArgs.StateChangeType.Parted)
				{
					//if we left the channel but we're still connected to IRC, bounce back
					mClient.JoinChannel(cLobbyChannel);
				}
			}
		}

		void LobbyChannel_MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
		{
			MessageReceivedEvent?.Invoke(this, e);
		}

		void LobbyChannel_UserJoined(object sender, UserJoinedChannelEventArgs e)
		{
			UserJoined?.Invoke(this, e);
		}

		void LobbyChannel_UserLeft(object sender, UserLeftChannelEventArgs e)
		{
			UserLeft?.Invoke(this, e);
		}



		/// <summary>
		/// Messages the client receives directly surface through the same MessageReceivedEvent as
		/// lobby messages.
		/// </summary>
		void GlobalMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			MessageReceivedEvent?.Invoke(this, e);
		}


		void SetLobbyChannel(IChannel lobbyChannel)
		{
			// Returns early on the same channel, so handlers are never attached twice and
			// listeners hear only real changes.
			if (LobbyChannel == lobbyChannel)
			{
				return;
			}

			// Unhooking the old channel stops its object from still feeding events after a rejoin.
			if (LobbyChannel != null)
			{
				LobbyChannel.MessageReceived -= LobbyChannel_MessageReceivedEvent;
				LobbyChannel.UserJoined -= LobbyChannel_UserJoined;
				LobbyChannel.UserLeft -= LobbyChannel_UserLeft;
			}

			LobbyChannel = lobbyChannel;

			if (LobbyChannel != null)
			{
				LobbyChannel.MessageReceived += LobbyChannel_MessageReceivedEvent;
				LobbyChannel.UserJoined += LobbyChannel_UserJoined;
				LobbyChannel.UserLeft += LobbyChannel_UserLeft;
			}

			NotifyIsInLobbyChannelChanged();
		}

		void NotifyIsInLobbyChannelChanged()
		{
			IsInLobbyChannelChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
