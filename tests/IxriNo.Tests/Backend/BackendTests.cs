/*
 * Exercises the authentication model, connectivity manager, launcher backend client, package
 * downloader and game server hub client against the HTTP backend run by BackendStandInFixture.
 * Most tests rewrite the fixture's JSON data files mid-test and check that the clients follow the
 * change. Each test builds its clients through the fixture's factory methods, so all of them talk
 * to the same backend. The collection attribute keeps these tests from running alongside other
 * tests that rewrite the same files. Token persistence comes either from the launcher's settings,
 * resolved from a fresh launcher container, or from an in-memory store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.Backend.Connectivity;
using IxriNo.Backend.Packages;
using IxriNo.GameServerHub;
using IxriNo.Stubs.Registry;
using IxriNo.Tests.Launcher;
using Unity;
using Xunit;

namespace IxriNo.Tests.Backend
{
    /// <summary>
    /// The jobs of 005 and 008 against the stand-in. The launcher keeps the refresh token in its
    /// UserSettings (usersettings.json), which it registers as the token persistence.
    /// </summary>
    [Collection("Backend stand-in")]
    public class BackendTests
    {
        /// <summary>
        /// Supplied by xUnit from the collection fixture, so every test here shares one backend and
        /// its data files.
        /// </summary>
        private readonly BackendStandInFixture mFixture;

        public BackendTests(BackendStandInFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public async Task PasswordLogonIsKeptByItsRefreshTokenUntilLogout()
        {
            try
            {
                // The refresh token from this logon is written to the launcher's settings, so a
                // second model built the same way can read it back.
                var model = mFixture.NewAuthenticationModel(LauncherTokenPersistence());
                var changes = new List<AuthenticationStateChange>();
                // Records every state change in order, so the first and last entries can be
                // checked after logon.
                model.AuthenticationStateChangedEvent += (sender, e) => changes.Add(((AuthenticationStateChangedEventArgs)e).StateChange);

                Assert.True(await model.TryLogonAsync("Alice", "Xmas%2024&+"));
                Assert.Equal(AuthenticationStateChange.AttemptingAuthentication, changes.First());
                Assert.Equal(AuthenticationStateChange.AuthenticatedSuccessfully, changes.Last());
                // The level comes from the logged-on user's per-studio levels, and the test
                // expects staff level for "studio-a".
                Assert.Equal(UserLevels.cStaff, model.GetUserLevelForStudio("studio-a"));

                // A new model and settings, as at the next start, log on from the kept token.
                var restored = mFixture.NewAuthenticationModel(LauncherTokenPersistence());
                // This model never logs on with a password, so the token is expected to come from
                // the refresh token that the first logon saved to the settings file.
                Assert.NotNull(await restored.GetTokenAsync());
                // The user is expected as "alice" although logon used "Alice", which shows that
                // User is taken from what the backend returns.
                Assert.Equal("alice", restored.User.Username);

                restored.Logout();
                Assert.Null(restored.User);
                // A freshly resolved persistence reads the settings again, so this checks that
                // logout removed the token from the settings file and not only from memory.
                Assert.Null(LauncherTokenPersistence().RefreshToken);
            }
            finally
            {
                // Removes the settings files the launcher container wrote, even when an assertion
                // fails, so later tests do not start with a kept refresh token.
                LauncherContainer.RemoveProfileFiles();
            }
        }

        /// <summary>
        /// Builds a whole launcher container on each call, with its own empty registry, so each
        /// returned persistence reads the profile files afresh and shares no state with an earlier
        /// one.
        /// </summary>
        private ITokenPersistence LauncherTokenPersistence()
        {
            return LauncherContainer.Create(new InMemoryRegistry(), mFixture.Diagnostics).Resolve<ITokenPersistence>();
        }

        [Fact]
        public async Task WrongPasswordOrUnknownRefreshTokenLogsNoOneOn()
        {
            // The backend never issued this token, so the refresh fails and the test expects the
            // model to clear it from persistence.
            var persistence = new MemoryTokenPersistence { RefreshToken = "never-issued" };
            var model = mFixture.NewAuthenticationModel(persistence);
            Assert.Null(await model.GetTokenAsync());
            Assert.Null(persistence.RefreshToken);

            string message = null;
            // The handler keeps only the last message, which is the one raised by the failed
            // logon.
            model.AuthenticationStateChangedEvent += (sender, e) => message = ((AuthenticationStateChangedEventArgs)e).Message;
            Assert.False(await model.TryLogonAsync("alice", "wrong"));
            Assert.Null(model.User);
            // Checks the exact text shown to the user for a rejected password.
            Assert.Equal("Wrong Username/E-Mail or Password. Please Try again.", message);
        }

        [Fact]
        public async Task ExpiredAccessTokenIsRefreshedBeforeTheCall()
        {
            var model = mFixture.NewAuthenticationModel(new MemoryTokenPersistence());
            // Carol's tokens expire as they are issued; the stand-in refuses an expired one.
            Assert.True(await model.TryLogonAsync("carol", "pass"));
            // After this logon the data is rewritten so that new tokens last an hour. The call
            // below can only succeed if the client first trades the already expired access token
            // for a new one.
            mFixture.Write("users.json", BackendStandInFixture.Users(carolTokenLifetime: 3600));

            Assert.NotEmpty(await mFixture.NewLauncherBackendClient(model).GetApplicationsAsync());
        }

        [Fact]
        public async Task ConnectivityCheckReadsTheServiceStatus()
        {
            // Built directly with a default BackendConfiguration and the fixture's web client,
            // outside any container.
            var manager = new ConnectivityManager(mFixture.WebClient, new BackendConfiguration(), mFixture.Diagnostics);
            var changedServices = new List<string>();
            // Collects the service name passed with each availability change.
            manager.ServiceAvailabilityChanged += (sender, service) => changedServices.Add(service);

            Assert.True(await manager.TestConnectivityAsync());
            Assert.True(manager.IsAuthenticationServiceAvailable);
            Assert.False(manager.IsPackageDownloadServiceAvailable);
            // The list holds only "authentication", because the download service, which is
            // reported unavailable, raises no change.
            Assert.Equal(new[] { "authentication" }, changedServices);
        }

        [Fact]
        public async Task ApplicationsAndTheirChannelsAreListed()
        {
            var client = mFixture.NewLauncherBackendClient();

            // The category filter leaves a single application.
            var games = await client.GetApplicationsAsync("game");
            Assert.Equal("tlx", Assert.Single(games).ID);
            Assert.Equal(new[] { "release", "beta" }, games[0].Channels.Select(c => c.ID));
            // Without a filter, both applications come back.
            Assert.Equal(2, (await client.GetApplicationsAsync()).Count);

            var channel = await client.GetApplicationChannelAsync("tlx", "release");
            Assert.Equal(new Version(1, 2, 3, 4), channel.ChannelVersion);
            // Metadata and web links are keyed by name, as the backend sends them.
            Assert.Equal("game.exe", channel.Metadata["exe"]);
            Assert.Equal("tlx.png", channel.Metadata["icon"]);
            Assert.Equal(new Uri("http://127.0.0.1/tlx"), channel.WebLinks["home"]);
            // An unknown channel gives null, not an exception.
            Assert.Null(await client.GetApplicationChannelAsync("tlx", "alpha"));
        }

        [Fact]
        public async Task NewsAndUserDetailsAreFetched()
        {
            var client = mFixture.NewLauncherBackendClient();

            var article = Assert.Single(await client.GetNewsArticlesAsync("launcher"));
            Assert.Equal("Patch 1.2", article.Title);
            Assert.Equal(new Uri("http://127.0.0.1/news/10"), article.Uri);

            Assert.Equal("bob", (await client.GetUserDetailsAsync(2)).Username);
            // Lookup by name is expected to ignore case, so "ALICE" finds user id 1.
            var alice = await client.GetUserDetailsAsync("ALICE");
            Assert.Equal(1, alice.UserId);
            Assert.Equal(new Uri("http://127.0.0.1/avatars/1.png"), alice.AvatarUri);
        }

        [Fact]
        public async Task PackageIsDownloadedThenTakenFromTheCacheAndResumedWhenCutShort()
        {
            using (var cache = new TestFolder())
            {
                var downloader = mFixture.NewPackageDownloader(cache.Path);
                var package = new Package("updater", "tools");
                // The total number of bytes that the progress reports are expected to reach.
                var size = mFixture.UpdaterContent.Length;

                var progress = new ProgressLog();
                var path = await downloader.DownloadPackageAsync(package, progress);
                // The cache path is built from the cache folder, then the category, then the
                // package name with a ".package" extension.
                Assert.Equal(Path.Combine(cache.Path, "tools", "updater.package"), path);
                Assert.Equal(mFixture.UpdaterContent, File.ReadAllBytes(path));
                // Progress reports are awaited separately from the download task, until they reach
                // the whole size.
                await progress.WaitForCompletionAsync(size);

                // A fixed write time. If the second call rewrote the file, this time would change.
                var untouched = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(path, untouched);
                Assert.Equal(path, await downloader.DownloadPackageAsync(package));
                // The unchanged write time shows that the second call returned the cached file
                // without downloading it again.
                Assert.Equal(untouched, File.GetLastWriteTimeUtc(path));

                // Two whole 64 KiB chunks are kept; the rest is asked for from there.
                using (var file = File.OpenWrite(path))
                {
                    // The file is cut to 150,000 bytes. That is 150,000 / 65,536 = 2 whole chunks,
                    // so 131,072 bytes are kept and the download is expected to resume from that
                    // offset.
                    file.SetLength(150_000);
                }
                var resumed = new ProgressLog();
                await downloader.DownloadPackageAsync(package, resumed);
                Assert.Equal(mFixture.UpdaterContent, File.ReadAllBytes(path));
                await resumed.WaitForCompletionAsync(size);
                // Every report from the resumed download is expected at or above 131,072 bytes,
                // which would fail if the download had restarted from zero.
                Assert.All(resumed.Reports, report => Assert.True(report.BytesDownloaded >= 131_072));
            }
        }

        [Fact]
        public async Task PackageNotMatchingItsChecksumIsRefused()
        {
            using (var cache = new TestFolder())
            {
                var downloader = mFixture.NewPackageDownloader(cache.Path);
                var package = new Package("dune", "maps", "desert", new Version(1, 2, 0));
                // The first download succeeds and its file is removed, so the next call has to
                // fetch the file again instead of using the cache.
                File.Delete(await downloader.DownloadPackageAsync(package));

                // The file is replaced behind the checksums the backend already gives for it.
                var replaced = new byte[100_000];
                // The fixed seed gives the same 100,000 bytes on every run.
                new Random(3).NextBytes(replaced);
                mFixture.Write("packages/maps/desert/1.2.0/dune.package", replaced);

                // Assert.ThrowsAsync requires the exact Exception type, not a subclass.
                var error = await Assert.ThrowsAsync<Exception>(() => downloader.DownloadPackageAsync(package));
                Assert.Equal("Downloaded file did not match expected checksum!", error.Message);
            }
        }

        [Fact]
        public async Task ServerListIsReadAndStatusChangesArePushed()
        {
            await using (var client = new GameServerHubClient())
            {
                // At Basic level the listing carries no player list, which is checked below as
                // null.
                var server = Assert.Single(await client.GetAllServersAsync(GameServerStatusLevel.Basic));
                Assert.Equal("Alpha", server.Status.Name);
                Assert.Null(server.Status.Players);
                Assert.Equal(GameServerFlags.RequiresIxrinoLogin, server.Flags);
                // Asking for a single server's status returns its players.
                Assert.Equal("alice", Assert.Single((await client.GetServerStatusAsync(server.Id)).Players).Nickname);

                // An unbounded channel turns the event callbacks into awaitable reads in arrival
                // order. TryWrite succeeds on an open unbounded channel.
                var pushed = System.Threading.Channels.Channel.CreateUnbounded<GameServerStatusEventArgs>();
                client.GameServerStatusChanged += (sender, e) => pushed.Writer.TryWrite(e);
                await client.SubscribeToPushNotificationsAsync();
                // Complete level asks for pushed statuses that include players, which are checked
                // on the change below.
                await client.SubscribeToServerStatusUpdatesAsync(server.Id, GameServerStatusLevel.Complete);
                // The subscription is answered with the current status.
                Assert.Equal("Desert", (await pushed.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10))).Status.MapName);
                // Rewriting the server data changes the map, and the hub is expected to push that
                // as a status change.
                mFixture.Write("servers.json", BackendStandInFixture.Servers("Canyon"));

                // Each read is limited to 10 seconds, so a missing push fails the test instead of
                // hanging it.
                var change = await pushed.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(server.Id, change.ServerId);
                Assert.Equal("Canyon", change.Status.MapName);
                Assert.Equal("alice", Assert.Single(change.Status.Players).Nickname);
            }
        }
    }
}
