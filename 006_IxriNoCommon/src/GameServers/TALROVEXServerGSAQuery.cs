/*
 * Queries one game server over UDP and reports its map, player counts, host name, host port and
 * ping through GotServerInfoEvent, passing back the caller's state object. QueryServerInfo opens
 * the socket if needed and sends the request. The receive callback buffers datagrams until the
 * text "\final" appears, then parses the buffered key/value text with regular expressions. A
 * stopwatch measures the ping from the send to the first datagram, and it also decides when to
 * switch from the info request to the status request.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.GameServers
{
	internal class TALROVEXServerGSAQuery
		: IDisposable
	{
		#region ServerInfo class
		public class ServerInfo
		{
			public string Map   { get; set; }
			public short  Players { get; set; }
			public short  MaxPlayers { get; set; }
			public int    Ping  { get; set; }

			/// <summary>
			/// HostPort is a short, so ports above 32767 are stored as negative values; see
			/// ParseServerInfo.
			/// </summary>
			public short HostPort { get; internal set; }
			public string HostName { get; internal set; }

			public ServerInfo()
			{
			}
		}

		public delegate void GotServerInfo(ServerInfo info, Exception error, object userState);
		public event GotServerInfo GotServerInfoEvent;
		#endregion

		private IPEndPoint mServerEndPoint;

		public IPEndPoint ServerEndPoint
		{
			get { return mServerEndPoint; }
			private set { mServerEndPoint = value; }
		}

		private UdpClient mUdpClient;
		private string mBuffer = string.Empty;
		private readonly object mUserState;
		/// <summary>
		/// Restarted on each send and stopped when a datagram arrives or the socket closes. Its
		/// elapsed time therefore stays frozen at the last reply delay, or keeps running while no
		/// reply has come.
		/// </summary>
		private readonly Stopwatch mPingTimer;
		/// <summary>
		/// Once set, it stays set for the life of the object.
		/// </summary>
		private bool mUseStatusRequest;

		private readonly IDiagnostics mDiagnostics;

		public TALROVEXServerGSAQuery(IPAddress server, int queryPort, object userState, IDiagnostics diagnostics)
		{
			this.ServerEndPoint = new IPEndPoint(server, queryPort);
			this.mUserState = userState;
			this.mPingTimer = new Stopwatch();
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
		}

		public void Dispose()
		{
			Shutdown();
		}

		public void Shutdown()
		{
			CloseQuerySocket();
		}

		/// <summary>
		/// Replaces any existing socket, connects it to ServerEndPoint and starts the receive loop;
		/// errors are logged and reported as false.
		/// </summary>
		private bool CreateQuerySocket()
		{
			try
			{
				CloseQuerySocket();

				mUdpClient = new UdpClient(ServerEndPoint.AddressFamily);
				mUdpClient.Connect(ServerEndPoint);

				mUdpClient.BeginReceive(ReadSocket, null);
				
				return true;
			}
			catch (Exception ex)
			{
				mDiagnostics.LogError(ex);
				CloseQuerySocket();
			}

			return false;
		}

		private void CloseQuerySocket()
		{
			mPingTimer.Stop();

			if (mUdpClient != null)
			{
				try
				{
					mUdpClient.Close();
				}
				catch (Exception ex)
				{
					mDiagnostics.LogError(ex);
				}
			}

			mUdpClient = null;
		}

		public void QueryServerInfo()
		{
			if (mUdpClient == null)
			{
				if (!CreateQuerySocket())
				{
					GotServerInfoEvent?.Invoke(null, new Exception("Async tx failed"), mUserState);
				}
			}

			// Switches for good when the previous query took, or is still waiting, more than 5
			// seconds. A call made 6000 ms after an unanswered send sees 6000 > 5000 and sends
			// \status\ from then on.
			if (!mUseStatusRequest && mPingTimer.ElapsedMilliseconds > 5000)
			{
				mUseStatusRequest = true;
			}

			string send = mUseStatusRequest ? "\\status\\" : "\\info\\";

			try
			{
				mPingTimer.Restart();
				mUdpClient.Send(Encoding.ASCII.GetBytes(send), send.Length);
			}
			catch (Exception ex)
			{
				// On a failed send the error is reported and a new socket is built, so the next
				// call can try again.
				GotServerInfoEvent?.Invoke(null, new Exception("Async tx failed", ex), mUserState);
				CloseQuerySocket();
				CreateQuerySocket();
			}

			return;
		}

		/// <summary>
		/// EndReceive writes the sender into mServerEndPoint. Receiving is re-armed before parsing,
		/// so a later datagram can arrive while this one is handled. Any exception is reported
		/// through the event and closes the socket.
		/// </summary>
		protected void ReadSocket(IAsyncResult result)
		{
			mPingTimer.Stop();

			if (result.IsCompleted)
			{
				try
				{
					var bytes = mUdpClient.EndReceive(result, ref mServerEndPoint);
					var datastring = mBuffer + Encoding.ASCII.GetString(bytes);

					mUdpClient.BeginReceive(ReadSocket, null);

					// Example: "\hostname\A\mapname\M" is kept in mBuffer, and a following
					// "\numplayers\3\final\" completes the text, which is then parsed as a whole.
					if (!datastring.Contains("\\final"))
					{
						mBuffer = datastring;
						return;
					}

					mBuffer = string.Empty;

					var serverInfo = ParseServerInfo(datastring);

					GotServerInfoEvent?.Invoke(serverInfo, null, mUserState);
				}
				catch (Exception ex)
				{
					GotServerInfoEvent?.Invoke(null, ex, mUserState);
					CloseQuerySocket();
					return;
				}
			}
			else
			{
				GotServerInfoEvent?.Invoke(null, new Exception("Async rx failed"), mUserState);
				CloseQuerySocket();
				return;
			}
		}

		/// <summary>
		/// Each key is optional and leaves its default (null or 0) when missing; a value matches
		/// only when a backslash follows it.
		/// </summary>
		private ServerInfo ParseServerInfo(string datastring)
		{
			var s = new ServerInfo();

			// Reads the stopped stopwatch, that is, the milliseconds from the last send to the
			// first datagram after it.
			s.Ping = (int) mPingTimer.ElapsedMilliseconds;

			var match = Regex.Match(datastring, @"\\mapname\\([^\\]+)\\");
			if (match.Success)
			{
				s.Map = match.Groups[1].Value;
			}

			match = Regex.Match(datastring, @"\\numplayers\\(\d+)\\");
			if (match.Success)
			{
				// Convert.ToInt16 throws OverflowException above 32767, which ReadSocket reports
				// as an error.
				s.Players = Convert.ToInt16(match.Groups[1].Value, CultureInfo.InvariantCulture);
			}

			match = Regex.Match(datastring, @"\\maxplayers\\(\d+)\\");
			if (match.Success)
			{
				s.MaxPlayers = Convert.ToInt16(match.Groups[1].Value, CultureInfo.InvariantCulture);
			}

			match = Regex.Match(datastring, @"\\hostport\\(\d+)\\");
			if (match.Success)
			{
				// Parsed as unsigned and reinterpreted, so 40000 becomes -25536; values above
				// 65535 throw.
				s.HostPort = unchecked((short) Convert.ToUInt16(match.Groups[1].Value, CultureInfo.InvariantCulture));
			}

			match = Regex.Match(datastring, @"\\hostname\\([^\\]+)\\");
			if (match.Success)
			{
				s.HostName = match.Groups[1].Value;
			}

			return s;
		}
	}
}
