/*
 * Exercises the launcher's services below its screens. These are settings persistence, installing,
 * repairing and uninstalling a game channel from manifests and zip packages, the self-updater,
 * game settings, launching the game and launching the voice client. Each test gets a fresh
 * container, an in-memory registry and a temporary folder. The constructor swaps the shared
 * fixture's applications.json for cApplications and points the package cache and install root into
 * that folder. Dispose restores the fixture's file and removes what was written. Packages are
 * written under fixture paths, zips are built in memory, and executables are replaced by shell
 * scripts that record their arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IxriNo.Backend.Authentication;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.Launcher;
using IxriNo.Launcher.Configuration;
using IxriNo.Launcher.Servicing;
using IxriNo.Launcher.Servicing.Legacy;
using IxriNo.Launcher.VoiceServer;
using IxriNo.Stubs.Registry;
using IxriNo.TALROVEX.Mix;
using IxriNo.Tests.Backend;
using IxriNo.Tests.TALROVEX;
using IxriNo.Utilities;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;
using Unity;
using Xunit;
using static IxriNo.Launcher.Servicing.Legacy.GameVersionInstaller;
using static IxriNo.Tests.Common.CommonContainer;

namespace IxriNo.Tests.Launcher
{
    /// <summary>
    /// The launcher's own work beneath its screens, through a container made as App makes it, with
    /// the applications, manifests and packages of the backend stand-in written here. The settings
    /// files land under the user's profile, as the program keeps them, and are removed afterwards.
    /// </summary>
    [Collection("Backend stand-in")]
    public sealed class LauncherTests : IDisposable
    {
        private const string cApplications = """
            [ { "id": "ixr", "category": "games", "name": "Ixr", "type": "talrovex-game",
                "extended-data": [ { "name": "usesEngineCfg", "value": "true" } ],
                "channels": [ { "id": "release", "name": "Release", "user-level": "public", "current-version": "1.1.0.0" } ] },
              { "id": "launcher", "category": "core-apps", "name": "Launcher", "type": "launcher",
                "extended-data": [ { "name": "minimum-version", "value": "98.0" } ],
                "channels": [ { "id": "stable", "name": "Stable", "user-level": "public", "current-version": "99.0.0.0" } ] } ]
            """;
        /// <summary>
        /// A Render and a Sound section in engine.cfg's CRLF, semicolon-terminated form. The
        /// install test expects only Render to change.
        /// </summary>
        private const string cRender = "Render :\r\n{\r\n  Width = 640;\r\n};\r\nSound :\r\n{\r\n  Volume = 80;\r\n};\r\n";

        private readonly BackendStandInFixture mFixture;
        /// <summary>
        /// The fixture is shared across the collection, so its original applications.json is kept
        /// here to be written back in Dispose.
        /// </summary>
        private readonly byte[] mFixtureApplications;
        private readonly TestFolder mFolder = new TestFolder();
        private readonly InMemoryRegistry mRegistry = new InMemoryRegistry();
        private readonly IUnityContainer mContainer;
        /// <summary>
        /// Set by ChannelAsync so that Dispose can delete the channel's user data folder, which
        /// lies outside mFolder.
        /// </summary>
        private IApplicationChannel mChannel;

        public LauncherTests(BackendStandInFixture fixture)
        {
            mFixture = fixture;
            mFixtureApplications = File.ReadAllBytes(fixture.Data.File("applications.json"));
            // The file is overwritten before the container is created, so every application list
            // the test loads comes from cApplications.
            fixture.Write("applications.json", cApplications);
            mContainer = LauncherContainer.Create(mRegistry, fixture.Diagnostics);
            var settings = mContainer.Resolve<ILauncherSettings>();
            // The cache and install root go into mFolder, which Dispose deletes.
            settings.PackageCacheDirectoryPath = mFolder.File("cache");
            settings.AppInstallRootDirectoryPath = mFolder.File("games");
        }

        public void Dispose()
        {
            // The user data folder is only known through a resolved channel. mChannel stays null
            // in tests that never call ChannelAsync.
            if (mChannel != null && Directory.Exists(mChannel.UserDataFolder))
            {
                Directory.Delete(mChannel.UserDataFolder, true);
            }
            mContainer.Dispose();
            mFixture.Write("applications.json", mFixtureApplications);
            LauncherContainer.RemoveProfileFiles();
            mFolder.Dispose();
        }

        [Fact]
        public void SettingsAreKeptAcrossARestartAndAnInvalidFileGivesTheDefaults()
        {
            var paths = mContainer.Resolve<IApplicationPaths>();
            var launcher = mContainer.Resolve<ILauncherSettings>();
            launcher.AlwaysUpdateLauncher = true;
            launcher.Save();
            var user = mContainer.Resolve<IUserSettings>();
            user.Nickname = "Tester";
            user.SelectedLanguage = "de-DE";
            user.JoinVoiceServerMode = JoinVoiceServerMode.AlwaysJoin;
            // The nickname setter throws FormatException on a value with spaces and keeps
            // "Tester". The restart below reads that value back.
            Assert.Throws<FormatException>(() => user.Nickname = "no spaces");
            user.Save();
            // One object serves both IUserSettings and ITokenPersistence.
            Assert.Same(user, mContainer.Resolve<ITokenPersistence>());
            // Launcher settings go under the roaming company folder, while user settings go under
            // the local one.
            Assert.True(File.Exists(Path.Combine(paths.CompanyAppDataDirectory, "Launcher", "settings.json")));
            Assert.True(File.Exists(Path.Combine(paths.CompanyLocalAppDataDirectory, "Launcher", "usersettings.json")));

            // The second container gets an empty registry, so the values it reads must come from
            // the JSON files.
            using (var restarted = LauncherContainer.Create(new InMemoryRegistry(), mFixture.Diagnostics))
            {
                var launcherAgain = restarted.Resolve<ILauncherSettings>();
                Assert.True(launcherAgain.AlwaysUpdateLauncher);
                Assert.Equal(mFolder.File("games"), launcherAgain.AppInstallRootDirectoryPath);
                var userAgain = restarted.Resolve<IUserSettings>();
                Assert.Equal(("Tester", "de-DE", JoinVoiceServerMode.AlwaysJoin), (userAgain.Nickname, userAgain.SelectedLanguage, userAgain.JoinVoiceServerMode));
            }

            // An unparsable settings.json must yield the defaults rather than an exception, so
            // AlwaysUpdateLauncher reads false.
            File.WriteAllText(Path.Combine(paths.CompanyAppDataDirectory, "Launcher", "settings.json"), "{ not json");
            using (var restarted = LauncherContainer.Create(new InMemoryRegistry(), mFixture.Diagnostics))
            {
                Assert.False(restarted.Resolve<ILauncherSettings>().AlwaysUpdateLauncher);
            }
        }

        [Fact]
        public async Task ChannelIsInstalledRepairedAndUninstalled()
        {
            // Version 1.0 ships the game and a Mix archive; 1.1 patches the archive.
            var (oldMix, newMix, patch) = MixAndPatch();
            var game = Encoding.ASCII.GetBytes("the game");
            // The full manifest lists each file with the SHA-256 of its content and the package it
            // comes from. The 1.1 manifest is a patch on base 1.0 that rebuilds data/always.dat
            // from the file's .patch in always-1.1.
            mFixture.Write("packages/games/ixr/1.0.0.0/manifest.xml.package", $"""
                <BHP_Game_Manifest game="ixr" version="1.0.0.0" type="Full">
                  <File name="game.exe" checksum="{Sha256(game)}" package="base" />
                  <File name="data/always.dat" checksum="{Sha256(oldMix)}" package="base" />
                </BHP_Game_Manifest>
                """);
            mFixture.Write("packages/games/ixr/1.1.0.0/manifest.xml.package", $"""
                <BHP_Game_Manifest game="ixr" version="1.1.0.0" type="Patch" baseVersion="1.0.0.0">
                  <File name="data/always.dat" checksum="{Sha256(newMix)}"><Patch from="1.0.0.0" package="always-1.1" /></File>
                </BHP_Game_Manifest>
                """);
            // Each package's zip is stored as <package>.zip.package beside manifest.xml.package,
            // under packages/<category>/<app>/<version>.
            mFixture.Write("packages/games/ixr/1.0.0.0/base.zip.package", Zip(("game.exe", game), ("data/always.dat", oldMix)));
            mFixture.Write("packages/games/ixr/1.1.0.0/always-1.1.zip.package", Zip(("data/always.dat.patch", patch)));
            var channel = await ChannelAsync();
            Directory.CreateDirectory(channel.UserDataFolder);
            // engine.cfg exists before the install, so the installer's rewrite of it can be
            // compared with cRender.
            File.WriteAllText(Path.Combine(channel.UserDataFolder, "engine.cfg"), cRender);

            // bStart is false, so the installer is only created here; RunAsync starts it.
            var installer = GameVersionInstaller.CreateInstaller(mContainer, channel, bStart: false);
            Assert.Equal(InstallState.Finished, await RunAsync(installer));

            var folder = installer.InstallDirectory;
            Assert.Equal(game, File.ReadAllBytes(Path.Combine(folder, "game.exe")));
            // The installed archive must equal newMix, meaning 1.0 was installed and then patched
            // to 1.1. The .patch file must not be left behind.
            Assert.Equal(newMix, File.ReadAllBytes(Path.Combine(folder, "data/always.dat")));
            Assert.False(File.Exists(Path.Combine(folder, "data/always.dat.patch")));
            Assert.All(installer.RequiredPackages, p => Assert.Equal(PackageWrapper.PackageState.PackageInstalled, p.State));
            Assert.Equal("1.1.0.0", mRegistry.ReadString(channel.MachineRegistryKey, "InstalledVersion"));
            Assert.Equal(Path.GetFullPath(folder), mRegistry.ReadString(channel.MachineRegistryKey, "InstallDir"));
            Assert.Contains(@"RegClient=games\ixr-release", File.ReadAllText(Path.Combine(folder, @"data\paths.ini")));
            // Worked through cRender: Width 640 becomes 1024, and Height 768, DisableVSync false
            // and FullscreenMode 1 are inserted after it. The Sound section stays as it was.
            Assert.Equal(cRender.Replace("640;", "1024;\r\n  Height = 768;\r\n  DisableVSync = false;\r\n  FullscreenMode = 1;"), File.ReadAllText(Path.Combine(channel.UserDataFolder, "engine.cfg")));
            // The width is also written to the registry, in the 32-bit view under the channel's
            // Render subkey.
            Assert.Equal(1024, mRegistry.ReadDWord(channel.UserRegistryKey + "\\Render", "RenderDeviceWidth", null, RegistryView.Registry32));

            // On Windows the channel reads its folder back with a backslash at the end; on Linux
            // that names another folder, so the installed one moves there and its name links to it.
            Directory.Move(folder, folder + "\\");
            Directory.CreateSymbolicLink(folder, folder + "\\");
            // The channel's state is evaluated again after the move. IsUpToDate must then hold for
            // the installed 1.1.0.0.
            channel.EvaluateInstallationState();
            Assert.True(channel.IsInstalled && channel.IsUpToDate);

            // Damaging one file lets the repair show that it restores content by checksum. Both
            // files must then match the manifest again.
            File.WriteAllText(Path.Combine(channel.InstallDirectory, "game.exe"), "damaged");
            Assert.Equal(InstallState.Finished, await RunAsync(GameVersionInstaller.CreateRepairer(mContainer, channel, bStart: false)));
            Assert.Equal(game, File.ReadAllBytes(Path.Combine(channel.InstallDirectory, "game.exe")));
            Assert.Equal(newMix, File.ReadAllBytes(Path.Combine(channel.InstallDirectory, "data/always.dat")));

            // The folder is kept beforehand so its removal can be checked once the channel is
            // uninstalled.
            var installDirectory = channel.InstallDirectory;
            Assert.Equal(InstallState.Finished, await RunAsync(GameVersionInstaller.CreateUninstaller(mContainer, channel, bStart: false)));
            Assert.False(Directory.Exists(installDirectory));
            // The uninstall removes the channel's whole machine key, not just its values.
            Assert.Null(mRegistry.OpenKey(channel.MachineRegistryKey, RegistryView.Default));
            Assert.False(channel.IsInstalled);

            // A channel that is not installed has nothing to uninstall or repair.
            Assert.Null(GameVersionInstaller.CreateUninstaller(mContainer, channel, bStart: false));
            Assert.Null(GameVersionInstaller.CreateRepairer(mContainer, channel, bStart: false));
        }

        [Fact]
        public async Task PackageWhoseFileFailsItsChecksumFailsTheInstall()
        {
            // The checksum is of "the real game", but the zip holds "another game", so the file
            // fails its check after extraction.
            mFixture.Write("packages/games/ixr/1.2.0.0/manifest.xml.package", $"""
                <BHP_Game_Manifest game="ixr" version="1.2.0.0" type="Full">
                  <File name="game.exe" checksum="{Sha256(Encoding.ASCII.GetBytes("the real game"))}" package="broken" />
                </BHP_Game_Manifest>
                """);
            mFixture.Write("packages/games/ixr/1.2.0.0/broken.zip.package", Zip(("game.exe", Encoding.ASCII.GetBytes("another game"))));
            var channel = await ChannelAsync();
            // CurrentVersion is raised to 1.2 so the installer uses the 1.2 manifest instead of
            // the release's 1.1.
            channel.CurrentVersion = new Version(1, 2, 0, 0);

            var installer = GameVersionInstaller.CreateInstaller(mContainer, channel, bStart: false);
            Assert.Equal(InstallState.Failed, await RunAsync(installer));
            Assert.StartsWith("Failed to install package", installer.InstallationError);
            Assert.Equal(PackageWrapper.PackageState.PackageError, Assert.Single(installer.RequiredPackages).State);
            // A failed install leaves no InstalledVersion, and the channel does not count as
            // installed.
            Assert.Null(mRegistry.ReadString(channel.MachineRegistryKey, "InstalledVersion"));
            Assert.False(channel.IsInstalled);
        }

        [Fact]
        public async Task SelfUpdaterStagesTheNewerLauncherAndFinalisesAnUpdate()
        {
            var paths = mContainer.Resolve<IApplicationPaths>();
            // The staged installer is a file whose version is not the update's, so the updater
            // stops before it hands over to it.
            mFixture.Write("packages/core-apps/launcher/99.0.0.0/launcher.zip.package",
                Zip(("setup.exe", File.ReadAllBytes(typeof(LauncherTests).Assembly.Location)), ("readme.txt", Encoding.ASCII.GetBytes("new launcher"))));
            // The applications list is loaded before the updater is resolved and initialised.
            await mContainer.Resolve<IApplicationsModel>().InitialiseAsync();
            var updater = mContainer.Resolve<SelfUpdater>();
            var states = new List<SelfUpdaterState>();
            updater.StateChanged += (sender, state) => states.Add(state);

            updater.Initialise();
            Assert.True(updater.IsUpdateAvailable);
            Assert.False(updater.IsCurrentVersionSupported);
            Assert.False(await updater.UpdateToLatestVersionAsync());
            Assert.Equal(new[] { SelfUpdaterState.CheckingForUpdate, SelfUpdaterState.DownloadingUpdate }, states);
            Assert.StartsWith("Update aborted, staging file version 1.0.0.0 doesn't match update version 99.0.0.0", updater.ErrorMessage);
            // The staging folder's name joins category, application, version and package file name
            // with double underscores.
            var staging = Path.Combine(paths.AppDataDirectory, "temp", "core-apps__launcher__99.0.0.0__launcher.zip");
            Assert.Equal("new launcher", File.ReadAllText(Path.Combine(staging, "readme.txt")));
            Assert.True(File.Exists(Path.Combine(staging, "setup.exe")));

            // The first start of a new version takes over the older version's registry settings.
            mRegistry.WriteString(paths.CurrentUserRegistryKey, "Nickname", "OldNick");
            mRegistry.WriteDWord(paths.CurrentUserRegistryKey, "AlwaysUpdateLauncher", true);
            // FinaliseUpdateAsync carries the current-user registry values into the JSON settings
            // and deletes that key. It also records the running version under the local-machine
            // key.
            await updater.FinaliseUpdateAsync();
            Assert.Equal("OldNick", mContainer.Resolve<IUserSettings>().Nickname);
            Assert.True(mContainer.Resolve<ILauncherSettings>().AlwaysUpdateLauncher);
            Assert.Null(mRegistry.OpenKey(paths.CurrentUserRegistryKey, RegistryView.Default));
            Assert.Equal(mContainer.Resolve<IApplicationInfo>().Version, mRegistry.ReadVersionString(paths.LocalMachineRegistryKey, "Version"));
        }

        [Fact]
        public async Task GameSettingsAreReadFromAndWrittenToTheRegistryAndEngineCfg()
        {
            var channel = await ChannelAsync();
            // The values sit in the 32-bit registry view under the channel's user key. "music
            // volume", with its space, is the value's name.
            mRegistry.WriteDWord(channel.UserRegistryKey + "\\Sound", "music volume", 40, RegistryView.Registry32);
            mRegistry.WriteDWord(channel.UserRegistryKey + "\\Render", "RenderDeviceWidth", 1920, RegistryView.Registry32);
            mRegistry.WriteDWord(channel.UserRegistryKey + "\\Render", "RenderDeviceHeight", 1080, RegistryView.Registry32);
            Directory.CreateDirectory(channel.UserDataFolder);
            var engineCfg = Path.Combine(channel.UserDataFolder, "engine.cfg");
            File.WriteAllText(engineCfg, "Render :\r\n{\r\n  Width = 1280;\r\n  Height = 720;\r\n  DisableVSync = true;\r\n  FullscreenMode = 2;\r\n};\r\n");

            var settings = mContainer.Resolve<GameSettings>();
            // Worked through the inputs: the registry gives volume 40, but engine.cfg's 1280x720
            // wins over the registry's 1920x1080. DisableVSync true becomes VSyncEnabled false,
            // and FullscreenMode 2 becomes Borderless.
            settings.LoadSettings(channel);
            Assert.Equal(40, settings.Audio.MusicVolume);
            Assert.Equal(Tuple.Create(1280, 720), settings.Video.Resolution);
            Assert.Equal((false, WindowMode.Borderless), (settings.Video.VSyncEnabled, settings.Video.WindowMode));

            settings.Audio.MusicVolume = 60;
            settings.Video.Resolution = Tuple.Create(800, 600);
            settings.Video.WindowMode = WindowMode.Windowed;
            // Saving writes both places. Windowed sets RenderDeviceWindowed to 1 in the registry
            // and FullscreenMode to 0 in engine.cfg, while DisableVSync keeps its true.
            settings.SaveSettings(channel);
            Assert.Equal(60, mRegistry.ReadDWord(channel.UserRegistryKey + "\\Sound", "music volume", null, RegistryView.Registry32));
            Assert.Equal(1, mRegistry.ReadDWord(channel.UserRegistryKey + "\\Render", "RenderDeviceWindowed", null, RegistryView.Registry32));
            Assert.Equal("Render :\r\n{\r\n  Width = 800;\r\n  Height = 600;\r\n  DisableVSync = true;\r\n  FullscreenMode = 0;\r\n};\r\n", File.ReadAllText(engineCfg));

            // An engine.cfg that does not parse leaves the registry's values in place.
            File.WriteAllText(engineCfg, "Width = 1024;\r\n");
            // The resolution falls back to 800x600, which the last save wrote to the registry.
            settings.LoadSettings(channel);
            Assert.Equal(Tuple.Create(800, 600), settings.Video.Resolution);

            // Saved before engine.cfg exists, the window mode is kept in a new Render section.
            File.Delete(engineCfg);
            settings.Video.WindowMode = WindowMode.Borderless;
            // With no engine.cfg, saving must create one holding a Render section, so that
            // Borderless survives the reload.
            settings.SaveSettings(channel);
            settings.LoadSettings(channel);
            Assert.Equal(WindowMode.Borderless, settings.Video.WindowMode);
        }

        [Fact]
        public async Task GameIsStartedOfflineAndToJoinAServerAndReportedWhenItEnds()
        {
            var channel = await ChannelAsync();
            var folder = Directory.CreateDirectory(mFolder.File("installed")).FullName;
            // The install is recorded straight into the registry under the machine key, without
            // running an installer.
            mRegistry.WriteString(channel.MachineRegistryKey, "InstalledVersion", "1.1.0.0");
            mRegistry.WriteString(channel.MachineRegistryKey, "InstallDir", folder);
            // A stand-in game: it writes its arguments beside itself and runs until told to quit.
            // On Linux the channel's folder is the one named with a backslash at the end.
            var game = Path.Combine(Directory.CreateDirectory(folder + "\\").FullName, "game.exe");
            // The script writes its arguments to game.exe.args, then loops every 0.05 s until
            // game.exe.quit exists.
            StandInExecutable(game, "echo \"$@\" > \"$0.args\"\nwhile [ ! -e \"$0.quit\" ]; do sleep 0.05; done");
            channel.EvaluateInstallationState();
            var user = mContainer.Resolve<IUserSettings>();
            user.Nickname = "Tester";

            var model = mContainer.Resolve<GameInstancesModel>();
            var launched = new List<GameInstance>();
            var ended = new List<GameInstance>();
            model.GameInstanceLaunched += (sender, e) => launched.Add(e.Instance);
            model.GameInstanceExited += (sender, e) => ended.Add(e.Instance);

            Assert.True(model.LaunchGameInstance(channel, user));
            // A second launch while the first is running is refused.
            Assert.False(model.LaunchGameInstance(channel, user));
            await WaitUntil(() => File.Exists(game + ".args"), "the game starts");
            File.WriteAllText(game + ".quit", "");
            await WaitUntil(() => ended.Count == 1, "the game ends");
            // The offline start passes only -launcher.
            Assert.Equal("-launcher", File.ReadAllText(game + ".args").Trim());
            Assert.Same(launched.Single(), ended.Single());
            // Once the game exits, the same instance is reported and the current slot is cleared.
            Assert.Null(model.CurrentGameInstance);

            var server = GameServerFactory.Create(Guid.NewGuid(), channel);
            server.Address = IPAddress.Loopback;
            server.Port = 4848;
            Assert.True(model.LaunchGameInstance(channel, user, server, "s3cret"));
            // No quit file is written this time. The one from the first run still exists, so the
            // script ends at once.
            await WaitUntil(() => ended.Count == 2, "the game joins and ends");
            Assert.Equal("-launcher +connect 127.0.0.1:4848 +netplayername Tester +password s3cret", File.ReadAllText(game + ".args").Trim());

            // A game that cannot be started is not reported, and the slot stays free.
            File.Delete(game);
            // With game.exe deleted, the launch returns false.
            Assert.False(model.LaunchGameInstance(channel, user));
            Assert.Null(model.CurrentGameInstance);
            // So is a server that takes the account name while nobody is signed in.
            server.Flags = GameServerFlags.GameSpyAuthenticatedUseAccountName;
            Assert.False(model.LaunchGameInstance(channel, user, server));
            Assert.Null(model.CurrentGameInstance);
            // Neither failed launch raised GameInstanceLaunched, so the count stays at the two
            // successful runs.
            Assert.Equal(2, launched.Count);
        }

        [Fact]
        public async Task VoiceServerClientIsFoundThroughTheRegistryAndGivenTheJoinLink()
        {
            const string cKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\TeamSpeak 3 Client";
            // With no registry value yet, the client counts as not installed, and Connect returns
            // false.
            var voiceServer = new Teamspeak3Model("voice.example", 9987, "Lobby One", mRegistry, mFixture.Diagnostics);
            Assert.False(voiceServer.IsClientInstalled);
            Assert.False(voiceServer.Connect("Big Al"));

            // The registry names the client's folder; the executable is that folder's path with
            // "\ts3client_win32.exe" added, which on Linux is a file beside it.
            mRegistry.WriteString(cKey, "InstallLocation", mFolder.File("ts3"), RegistryView.Registry32);
            var client = mFolder.File("ts3") + @"\ts3client_win32.exe";
            // This script records only its first argument, the join link.
            StandInExecutable(client, "echo \"$1\" > \"$0.args\"");
            Assert.True(voiceServer.IsClientInstalled);
            Assert.Equal("voice.example:9987", voiceServer.Server);

            Assert.True(voiceServer.Connect("Big Al"));
            // The wait is for the trailing newline as well, so the file is read only after echo
            // has finished writing it.
            await WaitUntil(() => File.Exists(client + ".args") && File.ReadAllText(client + ".args").EndsWith("\n"), "the client is started");
            // Worked: the spaces in the nickname and the channel become %20, and the port 9987
            // goes in the query string, not the host.
            Assert.Equal("ts3server://voice.example?port=9987&nickname=Big%20Al&channel=Lobby%20One", File.ReadAllText(client + ".args").Trim());
        }

        private async Task<IApplicationChannel> ChannelAsync()
        {
            var applications = mContainer.Resolve<IApplicationsModel>();
            await applications.InitialiseAsync();
            // Single fails the test unless exactly one application has the id "ixr".
            mChannel = applications.Applications.Single(a => a.Id == "ixr").GetChannel("release");
            return mChannel;
        }

        /// <summary>
        /// Starts the installer as AppServicingManager does and waits until it finishes or fails.
        /// </summary>
        private static async Task<InstallState> RunAsync(GameVersionInstaller installer)
        {
            // RunContinuationsAsynchronously keeps the awaiting test from running on the
            // installer's thread inside TrySetResult.
            var done = new TaskCompletionSource<InstallState>(TaskCreationOptions.RunContinuationsAsynchronously);
            installer.StateChangedEvent += (sender, e) =>
            {
                // Only Finished or Failed complete the task; intermediate states pass through.
                if (e.NewState == InstallState.Finished || e.NewState == InstallState.Failed)
                {
                    done.TrySetResult(e.NewState);
                }
            };
            installer.StartInstallation();
            var state = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));

            // The installer evaluates the channel's state again just after it reports the end.
            while (installer.ApplicationChannel.IsInstalling)
            {
                // Polling IsInstalling keeps the caller from seeing the channel while it is still
                // being evaluated.
                await Task.Delay(10);
            }
            return state;
        }

        /// <summary>
        /// The Mix archive of version 1.0, of 1.1 (as the patch makes it from 1.0), and the patch
        /// between them.
        /// </summary>
        private (byte[] Old, byte[] New, byte[] Patch) MixAndPatch()
        {
            // Old holds a.ini and b.ini. New changes a.ini, drops b.ini and adds c.ini, so the
            // patch covers a change, a removal and an addition.
            File.WriteAllBytes(mFolder.File("old.dat"), TALROVEXTests.Mix(("a.ini", "alpha"), ("b.ini", "bravo")));
            File.WriteAllBytes(mFolder.File("new.dat"), TALROVEXTests.Mix(("a.ini", "ALPHA"), ("c.ini", "charlie")));
            // An empty Mix is written first so MixArchive can open it and take the patch's files.
            File.WriteAllBytes(mFolder.File("patch.dat"), TALROVEXTests.Mix());
            using (var oldArchive = new MixArchive(mFolder.File("old.dat")))
            using (var newArchive = new MixArchive(mFolder.File("new.dat")))
            using (var patch = new MixArchive(mFolder.File("patch.dat")))
            {
                patch.ReplaceFiles(Patcher.CreatePatch(oldArchive, newArchive).MixFiles);
                patch.Save();
            }
            // The expected 1.1 bytes are produced by applying the patch to a copy of old.dat. They
            // are therefore what the patcher writes, which is compared later, rather than new.dat
            // itself.
            File.Copy(mFolder.File("old.dat"), mFolder.File("patched.dat"));
            using (var patcher = new MixArchivePatcher())
            {
                patcher.Initialise(mFolder.File("patched.dat"));
                patcher.ApplyPatch(mFolder.File("patch.dat"));
                patcher.Commit();
            }
            return (File.ReadAllBytes(mFolder.File("old.dat")), File.ReadAllBytes(mFolder.File("patched.dat")), File.ReadAllBytes(mFolder.File("patch.dat")));
        }

        private static void StandInExecutable(string path, string script)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            // The execute bit makes the #!/bin/sh script runnable as a program. SetUnixFileMode
            // throws on Windows.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        /// <summary>
        /// The checksum is the SHA-256 of the content as a hex string, in the form the manifests
        /// above carry.
        /// </summary>
        private static string Sha256(byte[] content) => Hashing.HashToHexString(SHA256.HashData(content));

        private static byte[] Zip(params (string Name, byte[] Content)[] files)
        {
            var stream = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after the archive is disposed.
            // Disposing writes the zip's central directory, so ToArray must come after the using.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, content) in files)
                {
                    using (var entry = zip.CreateEntry(name).Open())
                    {
                        entry.Write(content);
                    }
                }
            }
            return stream.ToArray();
        }
    }
}
