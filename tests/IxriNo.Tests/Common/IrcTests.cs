/*
 * Tests the lobby's IRC client against a real ngircd process started per test, and against a bare
 * TCP listener that drops the connection. The first test follows one client through registration,
 * joining the channel once Registered arrives, receiving the other client's message, renaming,
 * parting and disconnecting. It also checks the order of connection states. Events arrive on the
 * client's own threads, so results go into concurrent queues or TaskCompletionSources and are
 * awaited with timeouts or WaitUntil. Ngircd writes a config into a test folder, starts the server
 * in the foreground and polls its port until it accepts.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IxriNo.Common.IRC;
using IxriNo.Utilities.Diagnostics;
using Xunit;
using static IxriNo.Common.IRC.ConnectionStateChangedEventArgs;
using static IxriNo.Tests.Common.CommonContainer;

namespace IxriNo.Tests.Common
{
    /// <summary>
    /// The IRC client of the launcher's lobby against Debian's ngircd (.ci/run installs it), which
    /// each test starts on 127.0.0.1 with its own configuration.
    /// </summary>
    public class IrcTests
    {
        [Fact]
        public async Task ClientRegistersJoinsTalksRenamesPartsAndDisconnects()
        {
            // The try/finally sits inside the server's using. Both clients are therefore disposed
            // before ngircd is killed.
            var alice = new ClientBase("IxriNoLauncher_test", new Diagnostics());
            var bob = new ClientBase("IxriNoLauncher_test", new Diagnostics());
            using (var server = new Ngircd())
            try
            {
                var states = new ConcurrentQueue<StateChangeType>();
                alice.ConnectionStateChangedEvent += (sender, e) => states.Enqueue(e.StateChange);
                // The handlers are attached before Connect, so the Registered state cannot pass
                // before the join is wired up.
                var aliceLobby = JoinOnceRegistered(alice);
                var bobLobby = JoinOnceRegistered(bob);

                Assert.True(alice.Connect("127.0.0.1", server.Port, "|L|Alice", "alice"));
                Assert.True(bob.Connect("127.0.0.1", server.Port, "Bob", "bob"));
                // Connect's true result does not mean the channel is joined, so the join is
                // awaited separately.
                var lobby = await aliceLobby.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // The second client may join before or after the first, so the user count is
                // waited on rather than read right after the join.
                await WaitUntil(() => lobby.Users.Count == 2, "both users are listed");
                // Ordinal sorting puts "Bob" first because 'B' sorts below '|'. The "|L|" prefix
                // is part of the nickname as the server lists it.
                Assert.Equal(new[] { "Bob", "|L|Alice" }, lobby.Users.Select(u => u.User.Nickname).OrderBy(n => n, StringComparer.Ordinal));
                // At this point the states must be exactly these three, in this order;
                // ConnectionLost only appears after Disconnect.
                Assert.Equal(new[] { StateChangeType.Connecting, StateChangeType.Connected, StateChangeType.Registered }, states);

                string received = null;
                // received is written on the client's thread and polled by WaitUntil. The whole
                // "sender: text" string is compared, so a wrong sender also fails.
                lobby.MessageReceived += (sender, e) => received = $"{e.Sender.Nickname}: {e.Message}";
                (await bobLobby.Task).SendMessage("hello lobby");
                await WaitUntil(() => received == "Bob: hello lobby", "the message arrives");

                Assert.True(alice.SetNickname("|L|Alicia"));
                // The rename is waited for rather than asserted right after SetNickname returns.
                await WaitUntil(() => alice.LocalUser.Nickname == "|L|Alicia", "the new nickname is taken");

                alice.PartChannel(lobby);
                await WaitUntil(() => !alice.JoinedChannels.Any(), "the channel is parted");
                // The other client's view is checked too: its only channel must drop to one user
                // once the part reaches it.
                await WaitUntil(() => (bob.JoinedChannels.Single().Users.Count == 1), "the others see the part");

                alice.Disconnect();
                // The state is checked without waiting, so Disconnect has already raised
                // ConnectionLost by the time it returns.
                Assert.Equal(StateChangeType.ConnectionLost, states.Last());
                Assert.False(alice.IsConnected);
            }
            finally
            {
                alice.Dispose();
                bob.Dispose();
            }
        }

        [Fact]
        public async Task ServerClosingTheConnectionIsReported()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new ClientBase("IxriNoLauncher_test", new Diagnostics());
            try
            {
                var lost = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                client.ConnectionStateChangedEvent += (sender, e) =>
                {
                    if (e.StateChange == StateChangeType.ConnectionLost)
                    {
                        lost.TrySetResult(e.Message);
                    }
                };
                // The listener's port is cast to ushort because Connect takes one. The connection
                // is then accepted below.
                client.Connect("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port, "Alice", "alice");

                // The peer reads the registration, then closes the connection.
                using (var peer = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10)))
                {
                    var reader = new StreamReader(peer.GetStream());
                    // Registration must send NICK before USER, one line each, which StreamReader
                    // splits on the line ends.
                    Assert.StartsWith("NICK Alice", await reader.ReadLineAsync());
                    Assert.StartsWith("USER alice", await reader.ReadLineAsync());
                }

                // Leaving the using above closes the peer's socket. The client must then report
                // ConnectionLost with exactly this message and no longer count as connected.
                Assert.Equal("Connection closed by the server.", await lost.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.False(client.IsConnected);
            }
            finally
            {
                client.Dispose();
                listener.Stop();
            }
        }

        /// <summary>
        /// Joins the lobby once the nickname is registered, as the launcher's lobby does.
        /// </summary>
        private static TaskCompletionSource<IChannel> JoinOnceRegistered(ClientBase client)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from running inline on the
            // client's event thread inside TrySetResult.
            var joined = new TaskCompletionSource<IChannel>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.ConnectionStateChangedEvent += (sender, e) =>
            {
                if (e.StateChange == StateChangeType.Registered)
                {
                    // The channel is joined only once the nickname is registered, because an IRC
                    // server accepts JOIN only after registration.
                    client.JoinChannel("ixrino");
                }
            };
            client.ChannelStateChangedEvent += (sender, e) =>
            {
                if (e.StateChange == ChannelStateChangedEventArgs.StateChangeType.Joined)
                {
                    // TrySetResult is used so that a second Joined event does not throw.
                    joined.TrySetResult(e.Channel);
                }
            };
            return joined;
        }

        /// <summary>
        /// ngircd in the foreground on a free port of 127.0.0.1, stopped on dispose.
        /// </summary>
        private sealed class Ngircd : IDisposable
        {
            private readonly TestFolder mFolder = new TestFolder();
            private readonly Process mProcess;

            /// <summary>
            /// The port is picked before ngircd starts so the config can name it.
            /// </summary>
            public ushort Port { get; } = (ushort)FreePort.Tcp();

            public Ngircd()
            {
                // The server listens on loopback only, and DNS, Ident and PAM are off. The pid
                // file goes into the test folder, so it is deleted with it.
                File.WriteAllText(mFolder.File("ngircd.conf"), $"""
                    [Global]
                    Name = irc.ixrino.test
                    Info = IxriNo test server
                    Listen = 127.0.0.1
                    Ports = {Port}
                    MotdPhrase = Welcome
                    PidFile = {mFolder.File("ngircd.pid")}
                    [Limits]
                    MaxNickLength = 30
                    [Options]
                    DNS = no
                    Ident = no
                    PAM = no
                    """);
                // The absolute path is used when it exists, else PATH lookup. --nodaemon keeps the
                // server as this very process, so Kill stops it.
                var startInfo = new ProcessStartInfo(File.Exists("/usr/sbin/ngircd") ? "/usr/sbin/ngircd" : "ngircd", $"--nodaemon --config {mFolder.File("ngircd.conf")}")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                mProcess = Process.Start(startInfo);
                // Both redirected outputs are read continuously so the server cannot block on a
                // full pipe.
                mProcess.BeginOutputReadLine();
                mProcess.BeginErrorReadLine();

                // The loop tries up to about 100 connects, 100 ms apart, so roughly ten seconds.
                // Once that limit is passed or ngircd has exited, the when filter lets the
                // SocketException escape the constructor.
                for (var wait = 0; ; wait++)
                {
                    try
                    {
                        using (new TcpClient("127.0.0.1", Port))
                        {
                            return;
                        }
                    }
                    catch (SocketException) when (wait < 100 && !mProcess.HasExited)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            public void Dispose()
            {
                // Kill and then WaitForExit, so the process is gone before its folder is deleted.
                mProcess.Kill();
                mProcess.WaitForExit();
                mProcess.Dispose();
                mFolder.Dispose();
            }
        }
    }
}
