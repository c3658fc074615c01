/*
 * Drives the Common models (applications, game servers, news, users, legacy manifests, ECW
 * settings and connectivity) through CommonContainer against the fixture's backend and hub. The
 * constructor saves the fixture's applications.json and servers.json, then writes its own two
 * applications and four servers. It also builds a container with an in-memory registry and a
 * temporary cache folder. Dispose writes the saved bytes back, so other tests in the collection
 * see the original data. Installations are faked by Install, which writes executables and the
 * registry values the channels read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using IxriNo.Backend.Connectivity;
using IxriNo.Backend.Packages;
using IxriNo.Common.Applications;
using IxriNo.Common.ApplicationSettings;
using IxriNo.Common.GameServers;
using IxriNo.Common.LegacyManifest;
using IxriNo.Common.News;
using IxriNo.Common.Users;
using IxriNo.Stubs.Registry;
using IxriNo.Tests.Backend;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using Unity;
using Unity.Resolution;
using Xunit;
using static IxriNo.Tests.Common.CommonContainer;

namespace IxriNo.Tests.Common
{
    /// <summary>
    /// 006's jobs against the backend and hub stand-in, through a container joined as the launcher
    /// joins it. The applications and servers written here are the fixture's again afterwards.
    /// </summary>
    [Collection("Backend stand-in")]
    public sealed class CommonTests : IDisposable
    {
        /// <summary>
        /// Server list with a {{MAP}} marker that each use replaces with a map name, so a rewrite
        /// changes only Alpha's map. The fourth server names an unknown game and no channel, and
        /// the server model is expected to leave it out of its list.
        /// </summary>
        private const string cServers = """
            [ { "id": "0b6c2a1e-0000-4000-8000-000000000001", "game": "ren", "channel": "release", "address": "127.0.0.1", "port": 4848, "flags": 3,
                "status": { "name": "Alpha", "map": "{{MAP}}", "maxplayers": 16, "numplayers": 1, "started": "2024-01-01T00:00:00+00:00", "remaining": "00:20:00",
                  "teams": [ { "id": 0, "name": "GDI", "score": 5, "kills": 3, "deaths": 1 } ],
                  "players": [ { "account": 1, "nick": "alice", "team": 0, "score": 5, "kills": 3, "deaths": 1 } ] } },
              { "id": "0b6c2a1e-0000-4000-8000-000000000002", "game": "ren", "channel": "release", "address": "127.0.0.1", "port": 4849,
                "status": { "name": "Bravo", "map": "Canyon", "maxplayers": 8, "numplayers": 8, "started": "2024-01-01T00:00:00+00:00", "remaining": "00:20:00" } },
              { "id": "0b6c2a1e-0000-4000-8000-000000000003", "game": "ren", "channel": "release", "address": "127.0.0.1", "port": 4850,
                "status": { "name": "Charlie", "password": true, "map": "Canyon", "maxplayers": 16, "numplayers": 2, "started": "2024-01-01T00:00:00+00:00", "remaining": "00:20:00" } },
              { "id": "0b6c2a1e-0000-4000-8000-000000000004", "game": "unknown", "address": "127.0.0.1", "port": 4851,
                "status": { "name": "Delta", "maxplayers": 16, "started": "2024-01-01T00:00:00+00:00", "remaining": "00:20:00" } } ]
            """;

        private readonly BackendStandInFixture mFixture;
        /// <summary>
        /// Raw bytes of the fixture's file, written back unchanged in Dispose.
        /// </summary>
        private readonly byte[] mFixtureApplications;
        private readonly byte[] mFixtureServers;
        /// <summary>
        /// Temporary folder for installs and the package cache, deleted in Dispose.
        /// </summary>
        private readonly TestFolder mFolder = new TestFolder();
        /// <summary>
        /// Registry shared with the container, so values seeded here are the ones the channels
        /// read.
        /// </summary>
        private readonly InMemoryRegistry mRegistry = new InMemoryRegistry();
        private readonly IUnityContainer mContainer;

        public CommonTests(BackendStandInFixture fixture)
        {
            mFixture = fixture;
            // Read before the writes below overwrite the files.
            mFixtureApplications = File.ReadAllBytes(fixture.Data.File("applications.json"));
            mFixtureServers = File.ReadAllBytes(fixture.Data.File("servers.json"));
            // The beta channel gives two registry paths joined by '¦' and a value name, used for
            // importing an existing install automatically. The release channels give neither.
            fixture.Write("applications.json", """
                [ { "id": "ren", "category": "games", "name": "Renegade", "type": "talrovex-game",
                    "channels": [
                      { "id": "release", "name": "Release", "user-level": "public", "current-version": "1.0.0.0" },
                      { "id": "beta", "name": "Beta", "user-level": "public", "current-version": "1.1.0.0",
                        "extended-data": [ { "name": "channel.import.auto.regpath", "value": "HKEY_LOCAL_MACHINE\\Software\\Westwood\\Renegade¦HKEY_LOCAL_MACHINE\\Software\\Other\\Renegade" },
                                           { "name": "channel.import.auto.regkey", "value": "InstallPath" } ] } ] },
                  { "id": "ecw", "category": "games", "name": "ECW", "type": "talrovex-game-ecw",
                    "channels": [ { "id": "release", "name": "Release", "user-level": "public", "current-version": "2.0.0.0" } ] } ]
                """);
            fixture.Write("servers.json", cServers.Replace("{{MAP}}", "Field"));
            // Each test gets a fresh container, so singletons such as the server model do not
            // carry over between tests.
            mContainer = CommonContainer.Create(mRegistry, fixture.Diagnostics, mFolder.File("cache"));
        }

        public void Dispose()
        {
            mContainer.Dispose();
            // Puts back the fixture's original data for later tests in the collection.
            mFixture.Write("applications.json", mFixtureApplications);
            mFixture.Write("servers.json", mFixtureServers);
            mFolder.Dispose();
        }

        [Fact]
        public async Task ApplicationsAreLoadedWithTheirInstallStateAndStartInfo()
        {
            // Both channels are recorded as installed at their current versions, so each counts as
            // up to date.
            Install("ren-release", "1.0.0.0", "game.exe");
            Install("ecw-release", "2.0.0.0", "game300.exe");
            // ECW's executable is chosen by this render distance, so 300 selects game300.exe,
            // which is checked at the end of the test.
            mRegistry.WriteDWord(@"HKEY_LOCAL_MACHINE\Software\Westwood\ECW\Render", "RenderDistance", 300);

            var model = mContainer.Resolve<IApplicationsModel>();
            await model.InitialiseAsync();

            // Names are expected in this order, not the file's order, so index 0 is ECW and index
            // 1 is Renegade below.
            Assert.Equal(new[] { "ECW", "Renegade" }, model.Applications.Select(a => a.Name));
            var release = model.Applications[1].GetChannel("release");
            Assert.True(release.IsInstalled && release.IsUpToDate);
            var start = release.CreateProcessStartInfo();
            Assert.Equal(Path.Combine(release.InstallDirectory, "game.exe"), start.FileName);
            // A plain launch from the launcher passes only "-launcher".
            Assert.Equal("-launcher", start.Arguments);

            var server = GameServerFactory.Create(Guid.NewGuid(), release);
            server.Address = IPAddress.Loopback;
            server.Port = 4848;
            // Joining a server appends the connect address, the quoted nickname and the password
            // to the plain start arguments.
            Assert.Equal("-launcher +connect 127.0.0.1:4848 +netplayername \"Big Al\" +password s3cret",
                         server.CreateJoinServerProcessStartInfo(release, "Big Al", "s3cret").Arguments);

            var beta = model.Applications[1].GetChannel("beta");
            Assert.False(beta.IsInstalled);
            var betaFolder = Directory.CreateDirectory(mFolder.File("beta")).FullName;
            File.WriteAllText(Path.Combine(betaFolder, "game.exe"), "");
            // Import needs game.exe in the folder. On success the channel writes its current
            // version and the folder to its machine key, which the next lines check.
            Assert.True(beta.TryImportInstallation(betaFolder));
            Assert.True(beta.IsInstalled && beta.IsUpToDate);
            Assert.Equal("1.1.0.0", mRegistry.ReadString(beta.MachineRegistryKey, "InstalledVersion"));
            Assert.Equal(betaFolder, mRegistry.ReadString(beta.MachineRegistryKey, "InstallDir"));

            // The channel class is picked from the application's type string, so ECW gets its own
            // channel class.
            var ecw = Assert.IsType<EcwApplicationChannel>(model.Applications[0].GetChannel("release"));
            Assert.Equal("game300.exe", Path.GetFileName(ecw.CreateProcessStartInfo().FileName));
        }

        [Fact]
        public async Task InstallStateNeedsTheExecutableAndImportsFromEitherRegistryView()
        {
            var folder = Install("ren-release", "1.0.0.0", "game.exe");
            // Install put the executable under folder + "\\", so the same path is deleted here.
            // The registry still records the install, but without its executable the channel is
            // expected to count as not installed.
            File.Delete(Path.Combine(folder + "\\", "game.exe"));
            var otherInstall = Directory.CreateDirectory(mFolder.File("other")).FullName;
            File.WriteAllText(Path.Combine(otherInstall, "game.exe"), "");
            // Only the second of beta's two import paths holds a value, in the 64-bit view, and
            // that value names the executable. The channel's install directory is expected to be
            // the folder holding it.
            mRegistry.WriteString(@"HKEY_LOCAL_MACHINE\Software\Other\Renegade", "InstallPath", Path.Combine(otherInstall, "game.exe"), IxriNo.Utilities.Registry.RegistryView.Registry64);

            var model = mContainer.Resolve<IApplicationsModel>();
            await model.InitialiseAsync();

            var ren = model.Applications.Single(a => a.Id == "ren");
            Assert.Equal(ApplicationChannelState.NotInstalled, ren.GetChannel("release").CurrentState);
            var beta = ren.GetChannel("beta");
            Assert.Equal(ApplicationChannelState.Installed, beta.CurrentState);
            Assert.Equal(otherInstall, beta.InstallDirectory);
        }

        [Fact]
        public async Task ServersAreListedFollowPushedChangesAndTheBestOneIsPicked()
        {
            var applications = mContainer.Resolve<IApplicationsModel>();
            await applications.InitialiseAsync();
            var release = applications.Applications.Single(a => a.Id == "ren").GetChannel("release");

            var model = mContainer.Resolve<IGameServersModel>();
            // Waits for three named servers, because the server of the unknown game is not
            // expected in the list.
            await WaitUntil(() => model.Servers.Count == 3 && model.Servers.All(s => s.Name != null), "the servers of known games are listed");
            var alpha = model.Servers.Single(s => s.Name == "Alpha");
            // Alpha's game and channel match the Renegade release channel, so its default channel
            // is that same channel object.
            Assert.Same(release, alpha.DefaultChannel);
            // The flags value in the server data is expected to read as these two flags.
            Assert.Equal(GameServerFlags.RequiresIxriNoLogin | GameServerFlags.DisableCustomNickname, alpha.Flags);
            Assert.True(model.Servers.Single(s => s.Name == "Charlie").RequiresPassword);
            // Bravo is full and Charlie needs a password.
            Assert.Same(alpha, model.FindBestServerForApplicationChannel(release));

            // Asks the model for per-player data on Alpha; the wait below polls until it has
            // arrived.
            model.RequestPerPlayerInformation(alpha.Id, true);
            await WaitUntil(() => alpha.HasPerPlayerInformation && alpha.Players.Count == 1, "the players are read");
            Assert.Equal("alice", alpha.Players[0].Nickname);
            var team = Assert.Single(alpha.Teams);
            // Team name and number come from the status's teams list.
            Assert.Equal(("GDI", (byte)0), (team.Name, team.TeamNumber));

            // Rewrites the file with Alpha's map changed and a fifth server appended. TrimEnd(']')
            // drops the closing bracket so that the extra entry and a new bracket can follow.
            mFixture.Write("servers.json", cServers.Replace("{{MAP}}", "Islands").TrimEnd(']') + """
                , { "id": "0b6c2a1e-0000-4000-8000-000000000005", "game": "ren", "channel": "release", "address": "127.0.0.1", "port": 4852,
                    "status": { "name": "Echo", "map": "Walls", "maxplayers": 16, "started": "2024-01-01T00:00:00+00:00", "remaining": "00:20:00" } } ]
                """);
            await WaitUntil(() => alpha.Map == "Islands", "the pushed status change is followed");
            // Echo did not exist when the model connected, so this checks that a newly registered
            // server appears together with its map.
            await WaitUntil(() => model.Servers.Any(s => s.Name == "Echo" && s.Map == "Walls"), "a server registered while connected is shown with its status");

            // A list refresh reads Basic statuses, Echo's last; Alpha, held at Complete, keeps its players.
            var refreshed = false;
            // The |= keeps the flag true once Echo's update has been seen, even if later updates
            // name other servers.
            model.ServerStatusUpdated += (sender, e) => refreshed |= e.GameServer.Name == "Echo";
            // Initialising the applications again is what triggers the server list refresh here.
            await applications.InitialiseAsync();
            await WaitUntil(() => refreshed, "the list is refreshed");
            // After the refresh Alpha still has its one player and one team, because per-player
            // data was requested for it.
            Assert.Equal(("alice", 1), (Assert.Single(alpha.Players).Nickname, alpha.Teams.Count));
        }

        [Fact]
        public async Task NewsAndUsersComeFromTheBackendAndUsersAreCached()
        {
            // DependencyOverride supplies the string constructor argument, here the "launcher"
            // news category, which the container cannot resolve by itself. The model is disposed
            // at the end of the block.
            using (var news = mContainer.Resolve<NewsModel>(new DependencyOverride<string>("launcher")))
            {
                await WaitUntil(() => news.NewsArticles.Count > 0, "the news is read");
                var article = Assert.Single(news.NewsArticles);
                Assert.Equal("Patch 1.2", article.Title);
                Assert.Equal("alice", article.Author);
                // The post time is stored as Unix seconds and is expected back as local time.
                Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime, article.WhenPosted);
            }

            var users = mContainer.Resolve<IUsersModel>();
            var alice = await users.GetUserById(1);
            Assert.Equal("alice", alice.Username);
            Assert.Equal(new Uri("http://127.0.0.1/avatars/1.png"), alice.AvatarUri);
            // The same instance comes back by name as by id, so the users model caches users under
            // both keys.
            Assert.Same(alice, await users.GetUserByUsername("alice"));
            var bob = await users.GetUserByUsername("bob");
            // A second resolve of the users model returns the cached user by id, so the cache
            // reaches beyond one resolved instance.
            Assert.Same(bob, await mContainer.Resolve<IUsersModel>().GetUserById(2));
            // An unknown name gives null.
            Assert.Null(await users.GetUserByUsername("nobody"));
        }

        [Fact]
        public async Task LegacyManifestIsFetchedAndItsPatchesApplied()
        {
            mFixture.Write("packages/games/ren/1.0.0.0/manifest.xml.package", """
                <BHP_Game_Manifest game="ren" version="1.0.0.0" type="Full">
                  <Dependency name="vcredist" />
                  <File name="always.dat" checksum="a1" package="base" />
                  <File name="old.dat" checksum="o1" package="base" />
                </BHP_Game_Manifest>
                """);
            mFixture.Write("packages/games/ren/1.1.0.0/manifest.xml.package", """
                <BHP_Game_Manifest game="ren" version="1.1.0.0" type="Patch" baseVersion="1.0.0.0">
                  <File name="always.dat" checksum="a2"><Patch from="1.0.0.0" package="always-1.1" /></File>
                  <File name="new.dat" checksum="n1" package="patch-1.1" />
                  <File name="old.dat" removedsince="1.1.0.0" />
                </BHP_Game_Manifest>
                """);

            var downloader = new GameManifestDownloader(mContainer.Resolve<IPackageDownloader>(), mContainer.Resolve<IDiagnostics>());
            var manifest = await downloader.DownloadManifestAsync("ren", new Version(1, 1, 0, 0));

            Assert.Equal(GameManifest.cManifestTypeComposite, manifest.ManifestType);
            Assert.Equal(new Version(1, 1, 0, 0), manifest.GameVersion);
            Assert.Equal(new[] { "vcredist" }, manifest.Dependencies);
            var always = manifest.FindFile("always.dat");
            // The checksum comes from the patch, while the base package stays as the full manifest
            // gave it.
            Assert.Equal(("a2", "base"), (always.Checksum, always.BasePackage));
            Assert.Equal("always-1.1", Assert.Single(always.PostPatches).Value);
            Assert.Equal("patch-1.1", manifest.FindFile("new.dat").BasePackage);
            Assert.Equal(new Version(1, 1, 0, 0), manifest.FindFile("old.dat").RemovedSince);
        }

        [Fact]
        public void EcwRenderDistanceIsKeptInTheRegistryAndChoosesTheExecutable()
        {
            const string cRenderKey = @"HKEY_LOCAL_MACHINE\Software\Westwood\ECW\Render";
            var factory = mContainer.Resolve<IApplicationChannelFactory>();
            // Created straight from the factory, outside the applications model, with the ECW
            // application type.
            var ecw = (EcwApplicationChannel)factory.Create(new Application("ecw", "ECW", "games", "talrovex-game-ecw", factory), "release", "Release");
            ecw.CurrentVersion = new Version(2, 0, 0, 0);
            var folder = Directory.CreateDirectory(mFolder.File("ecw")).FullName;
            File.WriteAllText(Path.Combine(folder, "game300.exe"), "");
            // With game300.exe present the import succeeds. Nothing is in the render key yet, so
            // the setting reads its default.
            Assert.True(ecw.TryImportInstallation(folder));
            Assert.Equal(EcwApplicationSettings.cRenderDistanceDefault, ecw.Settings.DrawDistance);

            ecw.Settings.DrawDistance = 500;
            // Setting the draw distance writes it straight to the registry as a DWord.
            Assert.Equal(500, mRegistry.ReadDWord(cRenderKey, "RenderDistance"));
            // The executable name follows the distance, so 500 gives game500.exe even though only
            // game300.exe exists.
            Assert.Equal(Path.Combine(folder, "game500.exe"), ecw.CreateProcessStartInfo().FileName);
            mRegistry.WriteDWord(cRenderKey, "RenderDistance", 300);
            // The setting is expected to show a value written directly to the registry, not the
            // 500 it was last given.
            Assert.Equal(300, ecw.Settings.DrawDistance);
        }

        [Fact]
        public async Task UnreachableBackendLeavesTheModelsEmpty()
        {
            // A separate container whose backend address has nothing listening, so the test's own
            // container is untouched.
            using (var container = CommonContainer.Create(new InMemoryRegistry(), mFixture.Diagnostics, mFolder.File("cache2"), new UnreachableBackend()))
            {
                var applications = container.Resolve<IApplicationsModel>();
                await applications.InitialiseAsync();
                // A failed load leaves the list empty instead of throwing.
                Assert.Empty(applications.Applications);
                // The users model returns null when the backend cannot be reached.
                Assert.Null(await container.Resolve<IUsersModel>().GetUserById(1));
                var connectivity = container.Resolve<IConnectivityManager>();
                Assert.False(await connectivity.TestConnectivityAsync());
                Assert.False(connectivity.HasConnectionToBackend);
            }
        }

        /// <summary>
        /// Records an installation as the installer does. On Windows the channel appends a backslash
        /// to the folder; on Linux that names a sibling "folder\", so the executable goes there.
        /// </summary>
        private string Install(string name, string version, string executable)
        {
            var folder = Directory.CreateDirectory(mFolder.File(name)).FullName;
            // Writes the executable into folder + "\\". On Windows that is the folder itself; on
            // Linux it is a sibling directory whose name ends in a backslash, which matches where
            // the channel looks.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder + "\\").FullName, executable), "");
            // The key sits under the company's machine key, then games\ and the channel name, for
            // example games\ren-release\.
            var key = $@"{mContainer.Resolve<IApplicationPaths>().CompanyLocalMachineRegistryKey}games\{name}\";
            mRegistry.WriteString(key, "InstalledVersion", version);
            mRegistry.WriteString(key, "InstallDir", folder);
            // Returns the folder without the trailing backslash, as recorded in InstallDir.
            return folder;
        }
    }
}
