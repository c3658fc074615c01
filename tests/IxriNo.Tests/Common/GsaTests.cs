/*
 * Tests the GSA query client and the master-server list client against loopback sockets that the
 * tests drive by hand. One socket is a UDP peer that answers the backslash-delimited info query.
 * The other is a TCP listener that acts as the master server. Each test receives the client's
 * request, checks its exact text, and writes a reply, sometimes in pieces. It then waits for the
 * client's event before checking the parsed values. The master test reaches its listener through
 * the process-wide IXRINO_GSA_MASTER variable and clears it in finally.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IxriNo.Common.GameServers;
using IxriNo.Utilities.Diagnostics;
using Xunit;
using static IxriNo.Tests.Common.CommonContainer;

namespace IxriNo.Tests.Common
{
    /// <summary>
    /// The GSA query of a game server and the master server's list, against peers made here.
    /// </summary>
    public class GsaTests
    {
        [Fact]
        public async Task ServerQueryReadsNameMapAndPlayers()
        {
            // Port 0 lets the system pick a free port. The query is built with the port read back
            // from LocalEndPoint, so the peer must exist first.
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var query = new TALROVEXServerGSAQuery(IPAddress.Loopback, ((IPEndPoint)peer.Client.LocalEndPoint).Port, null, new Diagnostics()))
            {
                // The handler can run on the client's receive thread. Replies therefore go into a
                // concurrent queue, and the test polls it through WaitUntil.
                var replies = new ConcurrentQueue<(TALROVEXServerGSAQuery.ServerInfo Info, Exception Error)>();
                query.GotServerInfoEvent += (info, error, state) => replies.Enqueue((info, error));

                query.QueryServerInfo();
                // The received datagram also carries the client's endpoint, which the reply goes
                // back to. The ten-second WaitAsync turns a client that never sends into a failure
                // rather than a hang.
                var request = await peer.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal("\\info\\", Encoding.ASCII.GetString(request.Buffer));
                await peer.SendAsync(Encoding.ASCII.GetBytes("\\hostname\\Alpha Server\\mapname\\C&C_Field.mix\\numplayers\\3\\maxplayers\\16\\hostport\\4848\\final\\"), request.RemoteEndPoint);

                await WaitUntil(() => replies.Count == 1, "the reply is read");
                var (info, error) = replies.Single();
                Assert.Null(error);
                // The counts and hostport come back as short, hence the casts. The hostport key,
                // 4848 here, is separate from the UDP port that was queried.
                Assert.Equal(("Alpha Server", "C&C_Field.mix", (short)3, (short)16, (short)4848), (info.HostName, info.Map, info.Players, info.MaxPlayers, info.HostPort));
            }
        }

        [Fact]
        public async Task ServerReplyWithoutFinalWaitsForTheRest()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var query = new TALROVEXServerGSAQuery(IPAddress.Loopback, ((IPEndPoint)peer.Client.LocalEndPoint).Port, null, new Diagnostics()))
            {
                var replies = new ConcurrentQueue<TALROVEXServerGSAQuery.ServerInfo>();
                query.GotServerInfoEvent += (info, error, state) => replies.Enqueue(info);

                query.QueryServerInfo();
                var request = await peer.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));
                await peer.SendAsync(Encoding.ASCII.GetBytes("\\hostname\\Alpha\\mapname\\Field\\"), request.RemoteEndPoint);
                // The first datagram has no final key, so no event may fire yet. The 300 ms pause
                // gives a premature event time to show up before the empty check.
                await Task.Delay(300);
                Assert.Empty(replies);

                // The second part starts right after the first part's trailing backslash. The
                // client must therefore join the datagrams' text before splitting it into
                // key/value pairs.
                await peer.SendAsync(Encoding.ASCII.GetBytes("numplayers\\3\\maxplayers\\16\\final\\"), request.RemoteEndPoint);
                await WaitUntil(() => replies.Count == 1, "the reply is completed");
                Assert.Equal(("Field", (short)3), (replies.Single().Map, replies.Single().Players));
            }
        }

        [Fact]
        public async Task MasterServerListIsReadThroughTheSetting()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The variable is set before the client is created. The client connects by itself once
            // constructed, which is the only reason the accept below completes.
            System.Environment.SetEnvironmentVariable("IXRINO_GSA_MASTER", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                using (var master = new GsaGameMasterClient(new Diagnostics()))
                using (var peer = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10)))
                {
                    var updated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    master.ServerAddressesUpdated += (sender, e) => updated.TrySetResult();
                    var stream = peer.GetStream();
                    // The master speaks first, and the client answers this greeting with the query
                    // checked below.
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("\\basic\\\\secure\\IGNORE"));

                    var query = "";
                    var buffer = new byte[64];
                    // TCP may deliver the query in several reads, so the text is appended until it
                    // ends with the final marker.
                    while (!query.EndsWith("\\final", StringComparison.Ordinal))
                    {
                        query += Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer));
                    }
                    Assert.Equal("\\gamename\\ccrenegade\\enctype\\0\\final", query);

                    var list = new MemoryStream();
                    // Each record is six bytes: four for the address and two for the port, high
                    // byte first. For example, 0x12, 0xF0 gives 0x12F0 = 4848, and 0x23, 0x28
                    // gives 9000.
                    list.Write(new byte[] { 10, 0, 0, 2, 0x12, 0xF0 });
                    list.Write(new byte[] { 10, 0, 0, 1, 0x23, 0x28 });
                    list.Write(Encoding.ASCII.GetBytes("\\final"));
                    // The list arrives split inside its first record.
                    await stream.WriteAsync(list.ToArray().AsMemory(0, 4));
                    // The pause makes the two writes likely to arrive as separate reads. The
                    // client must then hold the partial record until its last two bytes come.
                    await Task.Delay(300);
                    await stream.WriteAsync(list.ToArray().AsMemory(4));

                    await updated.Task.WaitAsync(TimeSpan.FromSeconds(10));
                    // The records were sent with the .2 address first, but the expected list
                    // starts with .1. ServerAddresses is therefore not in the order received.
                    Assert.Equal(new[] { "10.0.0.1:9000", "10.0.0.2:4848" }, master.ServerAddresses.Select(a => a.ToString()));
                }
            }
            finally
            {
                // The variable is cleared so that later tests in the same process do not reach
                // this stopped listener.
                System.Environment.SetEnvironmentVariable("IXRINO_GSA_MASTER", null);
                listener.Stop();
            }
        }
    }
}
