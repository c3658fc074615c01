/*
 * Base class for UDP query clients. It opens a UDP socket connected to one endpoint, keeps a
 * receive loop running on it and hands each datagram, decoded as ASCII, to HandleResponse. Derived
 * classes open the socket, send queries with SendQuery and parse the replies. Any send or receive
 * failure closes the socket, which must then be opened again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.GameServers
{
	public abstract class GsaProtocolUdpClient
		: IDisposable
	{
		protected bool IsDisposed
		{
			get;
			private set;
		}

		protected GsaProtocolUdpClient(IDiagnostics diagnostics)
		{
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Idempotent; the socket and token source are released only on the disposing path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			IsDisposed = true;

			if (disposing)
			{
				CloseQuerySocket();

				mDisposedCancellationSource.Cancel();
				mDisposedCancellationSource.Dispose();
			}
		}

		private UdpClient mUdpClient;
		private readonly IDiagnostics mDiagnostics;
		private readonly CancellationTokenSource mDisposedCancellationSource = new CancellationTokenSource();

		protected bool TryOpenQuerySocket(string host, short port)
		{
			try
			{
				// Resolves the host synchronously and uses only the first address returned.
				// Resolution or connect errors are logged and reported as false.
				var remote = Dns.GetHostEntry(host).AddressList[0];
				return TryOpenQuerySocket(new IPEndPoint(remote, port));
			}
			catch (Exception ex)
			{
				mDiagnostics.LogError(ex);
				CloseQuerySocket();
			}

			return false;
		}

		/// <summary>
		/// Closes any earlier socket first, so at most one is open. Connecting a UDP socket also
		/// drops datagrams from other sources, and the endpoint is passed as the receive state for
		/// EndReceive.
		/// </summary>
		protected bool TryOpenQuerySocket(IPEndPoint endpoint)
		{
			try
			{
				CloseQuerySocket();

				mUdpClient = new UdpClient(endpoint.AddressFamily);
				mUdpClient.Connect(endpoint);

				mUdpClient.BeginReceive(ReadSocket, endpoint);

				return true;
			}
			catch (Exception ex)
			{
				mDiagnostics.LogError("Failed to open UDP client", ex);
				CloseQuerySocket();
			}

			return false;
		}

		/// <summary>
		/// The field is cleared even when Close fails, so later calls see the socket as closed.
		/// </summary>
		protected void CloseQuerySocket()
		{
			if (mUdpClient != null)
			{
				try
				{
					mUdpClient.Close();
				}
				catch (Exception ex)
				{
					mDiagnostics.LogError(ex);
					mDiagnostics.LogError("Failed to close UDP client", ex);
				}
			}

			mUdpClient = null;
		}

		/// <summary>
		/// Receive callback, run on an I/O thread. It re-arms only after HandleResponse returns, so
		/// datagrams are handled one at a time. An exception from EndReceive or HandleResponse,
		/// including one raised after the socket was closed, ends the loop and closes the socket.
		/// </summary>
		private void ReadSocket(IAsyncResult result)
		{
			var endPoint = result.AsyncState as IPEndPoint;

			if (result.IsCompleted)
			{
				try
				{
					var bytes = mUdpClient.EndReceive(result, ref endPoint);
					var rawResponse = Encoding.ASCII.GetString(bytes);

					HandleResponse(rawResponse);

					mUdpClient.BeginReceive(ReadSocket, endPoint);
				}
				catch (Exception ex)
				{
					CloseQuerySocket();
					mDiagnostics.LogError("Failed to receive or handle UDP datagram", ex);
				}
			}
			else
			{
				CloseQuerySocket();
			}
		}

		/// <summary>
		/// Called once per datagram, with no buffering across datagrams.
		/// </summary>
		protected abstract void HandleResponse(string response);

		protected void SendQuery(string query)
		{
			if (mUdpClient == null)
			{
				throw new InvalidOperationException("UDP client is not connected");
			}
			else
			{
				try
				{
					// ASCII encodes one byte per character, so query.Length equals the byte count;
					// non-ASCII characters are sent as '?'.
					mUdpClient.Send(Encoding.ASCII.GetBytes(query), query.Length);
				}
				catch (Exception)
				{
					// After a failed send the socket is closed and the caller sees the exception.
					CloseQuerySocket();
					throw;
				}
			}
		}
	}
}
