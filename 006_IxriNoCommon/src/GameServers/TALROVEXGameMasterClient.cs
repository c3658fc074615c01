/*
 * Keeps a sorted list of game server query addresses fetched from a master server over TCP. A
 * timer starts a refresh 100 ms after construction and then every minute. Each refresh connects,
 * checks the welcome text, sends the list query and reads fixed 6-byte records until a terminator
 * record arrives. The list is replaced, and ServerAddressesUpdated raised, only when the sorted
 * result differs from the current one. Dispose stops the timer and, through a shared token,
 * cancels any socket read or write in progress. GsaGameServerAddress gives each entry value
 * equality and an ordering so lists can be sorted and compared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Common.Applications;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.GameServers
{
	public sealed class GsaGameMasterClient
		: IDisposable
	{
		/// <summary>
		/// Starts empty and is only ever replaced by a new list, never modified in place, so a
		/// reader keeps a consistent snapshot.
		/// </summary>
		public IReadOnlyList<GsaGameServerAddress> ServerAddresses
		{
			get;
			private set;
		} = Array.Empty<GsaGameServerAddress>();

		public GsaGameMasterClient(IDiagnostics diagnostics)
		{
			mDiagnostics = diagnostics;
			// The timer keeps its period whether or not the previous refresh has finished, and its
			// callbacks run on thread-pool threads.
			mRefreshTimer = new Timer(RefreshTimer_Tick, null, TimeSpan.FromMilliseconds(100), cRefreshInterval);
		}

		/// <summary>
		/// Raised on the thread-pool thread that finished the refresh.
		/// </summary>
		public event EventHandler ServerAddressesUpdated;

		/// <summary>
		/// Guarded by mIsDisposed, so repeated calls do nothing. Cancelling the token aborts
		/// pending reads and writes of a running refresh.
		/// </summary>
		public void Dispose()
		{
			if (!mIsDisposed)
			{
				mIsDisposed = true;

				mRefreshTimer?.Dispose();
				mDisposedCancellationSource?.Cancel();
				mDisposedCancellationSource?.Dispose();
			}
		}

		private readonly TimeSpan cRefreshInterval = TimeSpan.FromMinutes(1);
		private readonly Timer mRefreshTimer;
		private readonly CancellationTokenSource mDisposedCancellationSource = new CancellationTokenSource();
		private bool mIsDisposed;

		private readonly IDiagnostics mDiagnostics;

		private const string cGameMasterHost = "master-gsa.renlist.n00b.hk";
		private const short cGameMasterPort = 28900;
		/// <summary>
		/// The master server as host:port, the one IXRINO_GSA_MASTER names if it is set.
		/// </summary>
		private static string msGameMaster => Environment.GetEnvironmentVariable("IXRINO_GSA_MASTER") ?? $"{cGameMasterHost}:{cGameMasterPort}";
		private const string cServerListQuery = "\\gamename\\ccrenegade\\enctype\\0\\final";
		private static readonly byte[] cServerListQueryBytes = Encoding.ASCII.GetBytes("\\gamename\\ccrenegade\\enctype\\0\\final");
		/// <summary>
		/// Six ASCII bytes, the same length as one server record, so a whole record can be compared
		/// with it directly.
		/// </summary>
		private static readonly IReadOnlyCollection<byte> cServerListTerminatorBytes = Encoding.ASCII.GetBytes("\\final");
		private const string cServerListTerminator = "\\final";
		/// <summary>
		/// Only this prefix of the welcome text is checked, case-insensitively; anything after it
		/// is ignored.
		/// </summary>
		private const string cWelcomeMessage = "\\basic\\\\secure\\IGNORE";

		/// <summary>
		/// Fire and forget. A faulted refresh is logged as a warning with its inner exception,
		/// while a cancelled one is not logged because OnlyOnFaulted skips it.
		/// </summary>
		private void RefreshTimer_Tick(object state)
		{
			RefreshServersAsync()
				.ContinueWith(
					t => mDiagnostics.LogWarning("Failed to refresh GSA server addresses", t.Exception.InnerException),
					mDisposedCancellationSource.Token,
					TaskContinuationOptions.OnlyOnFaulted,
					TaskScheduler.Default
				);
		}

		private async Task RefreshServersAsync()
		{
			try
			{
				// OrderBy is deferred, so the sort runs again for SequenceEqual and for ToList.
				// Sorting first means the same servers sent in a different order count as no
				// change: [B, A] against a current [A, B] raises no event.
				var newServerAddresses = (await RequestServerAddressesAsync().ConfigureAwait(false))
					.OrderBy(sa => sa);

				// Compares with GsaGameServerAddress.Equals, that is IP address and query port.
				if (!ServerAddresses.SequenceEqual(newServerAddresses))
				{
					ServerAddresses = newServerAddresses.ToList();
					NotifyServerAddressesUpdated();
				}
			}
			catch
			{
				throw;
			}
		}

		private void NotifyServerAddressesUpdated()
			=> ServerAddressesUpdated?.Invoke(this, EventArgs.Empty);

		private async Task<IReadOnlyList<GsaGameServerAddress>> RequestServerAddressesAsync()
		{
			// The client from ConnectAsync has already passed the welcome check, and it is
			// disposed here however the loop ends.
			using (var client = await ConnectAsync().ConfigureAwait(false))
			{
				var stream = client.GetStream();
				var ct = mDisposedCancellationSource.Token;
				var results = new List<GsaGameServerAddress>(16);

				await stream.WriteAsync(cServerListQueryBytes, 0, cServerListQueryBytes.Length, ct).ConfigureAwait(false);

				// Each record is 4 IPv4 address bytes followed by a 2-byte port, high byte first.
				var serverListEntry = new byte[6];
				while (true)
				{
					// Reads until the record is whole, however the bytes arrive; only a connection
					// closed inside a record aborts the whole refresh.
					if (await stream.ReadAtLeastAsync(serverListEntry, serverListEntry.Length, false, ct).ConfigureAwait(false) != 6)
					{
						// A stream that ends cleanly between records also lands here, because the
						// read returns 0. The list is therefore accepted only once the terminator
						// record arrives.
						throw new InvalidOperationException("Expected to read multiples of 6 bytes of data");
					}

					// Any record whose six bytes equal the terminator ends the list.
					if (serverListEntry.SequenceEqual(cServerListTerminatorBytes))
					{
						// The server sent an EOT descriptor, so we can stop reading
						break;
					}
					else
					{
						// The four bytes are used in network order, so 10, 0, 0, 1 becomes
						// 10.0.0.1.
						var serverListIP = new IPAddress(serverListEntry.Take(4).ToArray());
						// The two port bytes are swapped before BitConverter reads them, which on
						// a little-endian machine decodes them as big-endian: bytes 0x1F, 0x90
						// give 0x1F90, port 8080.
						var serverListPort = BitConverter.ToUInt16(new[] { serverListEntry[5], serverListEntry[4] }, 0);

						results.Add(new GsaGameServerAddress(serverListIP, serverListPort));
					}
				}

				return results;
			}
		}

		/// <summary>
		/// Throws ObjectDisposedException once the client is disposed. On any failure the half-open
		/// client is disposed before the exception is rethrown; on success the caller owns the
		/// returned client.
		/// </summary>
		private async Task<TcpClient> ConnectAsync()
		{
			TcpClient client = null;

			try
			{
				if (mIsDisposed)
				{
					throw new ObjectDisposedException(nameof(GsaGameMasterClient));
				}

				client = new TcpClient();
				// The host:port value is split at every colon. A value with no colon fails at
				// index 1, and a value with more colons uses only its first two parts.
				var gameMaster = msGameMaster.Split(':');
				await client.ConnectAsync(gameMaster[0], int.Parse(gameMaster[1], CultureInfo.InvariantCulture)).ConfigureAwait(false);

				// A single read of at most 32 bytes is taken as the welcome message; only what
				// arrives in that read is decoded and checked.
				var welcomeMessageBytes = new byte[32];
				var readBytes = await client.GetStream().ReadAsync(welcomeMessageBytes, 0, welcomeMessageBytes.Length, mDisposedCancellationSource.Token).ConfigureAwait(false);

				var welcomeMessage = Encoding.ASCII.GetString(welcomeMessageBytes, 0, readBytes);
				if (!welcomeMessage.StartsWith(cWelcomeMessage, StringComparison.InvariantCultureIgnoreCase))
				{
					throw new InvalidOperationException($"Welcome message {welcomeMessage} did not begin with expected sequence {cWelcomeMessage}");
				}

				return client;
			}
			catch
			{
				client?.Dispose();
				throw;
			}
		}
	}

	/// <summary>
	/// Identifies a game server by IP address and query port; equality, hashing and ordering are
	/// all built on those two values.
	/// </summary>
	public class GsaGameServerAddress
		: IEquatable<GsaGameServerAddress>,
		  IComparable<GsaGameServerAddress>
	{
		public IPAddress IPAddress { get; }
		public ushort QueryPort { get; }

		public GsaGameServerAddress(IPAddress ip, ushort port)
		{
			IPAddress = ip;
			QueryPort = port;
		}

		public override bool Equals(object obj) => Equals(obj as GsaGameServerAddress);

		public bool Equals(GsaGameServerAddress other)
		{
			if (other == null)
			{
				return false;
			}

			return IPAddress.Equals(other.IPAddress)
			    && QueryPort == other.QueryPort;
		}

		public override int GetHashCode()
		{
			// Combines both fields, so equal addresses always hash alike.
			var hashCode = -397898456;
			hashCode = hashCode * -1521134295 + EqualityComparer<IPAddress>.Default.GetHashCode(IPAddress);
			hashCode = hashCode * -1521134295 + QueryPort.GetHashCode();
			return hashCode;
		}

		/// <summary>
		/// Any instance sorts after null.
		/// </summary>
		public int CompareTo(GsaGameServerAddress other)
		{
			if (other == null)
			{
				return 1;
			}

			var ipa = IPAddress.Address.CompareTo(other.IPAddress.Address);
			if (ipa != 0)
			{
				return ipa;
			}

			return QueryPort.CompareTo(other.QueryPort);
		}

		public override string ToString() => $"{IPAddress}:{QueryPort}";

		/// <summary>
		/// Two nulls are equal, and null never equals an instance.
		/// </summary>
		public static bool operator ==(GsaGameServerAddress left, GsaGameServerAddress right)
		{
			if (left is null)
			{
				return right is null;
			}

			return left.Equals(right);
		}

		public static bool operator !=(GsaGameServerAddress left, GsaGameServerAddress right) => !(left == right);

		/// <summary>
		/// null sorts before any instance, and null &lt; null is false.
		/// </summary>
		public static bool operator <(GsaGameServerAddress left, GsaGameServerAddress right)
		{
			if (left is null)
			{
				return !(right is null);
			}

			return left.CompareTo(right) < 0;
		}

		/// <summary>
		/// null &lt;= anything is true, while an instance &lt;= null is false because
		/// CompareTo(null) returns 1.
		/// </summary>
		public static bool operator <=(GsaGameServerAddress left, GsaGameServerAddress right)
		{
			return left is null || left.CompareTo(right) <= 0;
		}

		/// <summary>
		/// Always false when left is null; an instance &gt; null is true.
		/// </summary>
		public static bool operator >(GsaGameServerAddress left, GsaGameServerAddress right)
		{
			return (left is object) && left.CompareTo(right) > 0;
		}

		/// <summary>
		/// With a null left side, only null &gt;= null holds.
		/// </summary>
		public static bool operator >=(GsaGameServerAddress left, GsaGameServerAddress right)
		{
			if (left is null)
			{
				return right is null;
			}

			return left.CompareTo(right) >= 0;
		}
	}
}
