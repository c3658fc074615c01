using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.ApplicationServicing.Installer;
using IxriNo.Backend;
using IxriNo.Backend.Client;
using IxriNo.TALROVEX.Mix;
using IxriNo.Tests.Backend;
using IxriNo.Tests.TALROVEX;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.IO;
using Xunit;

namespace IxriNo.Tests.ApplicationServicing
{
    /// <summary>
    /// 004's installer as a caller joins it: the channel, manifest and packages from the stand-in
    /// through 005, archives and checksums from 011, Mix archives and their patcher from 012.
    /// Each test installs its own version of "tlx", whose manifest and packages it writes.
    /// </summary>
    [Collection("Backend stand-in")]
    public class ApplicationInstallerTests
    {
        /// <summary>
        /// This is the same fixture for every class in the collection, so its data folder keeps the
        /// files written by earlier tests; that is why each test uses its own version folder.
        /// </summary>
        private readonly BackendStandInFixture mFixture;

        /// <summary>
        /// xUnit passes in the single collection fixture instance.
        /// </summary>
        public ApplicationInstallerTests(BackendStandInFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public async Task ChannelVersionIsInstalledFromItsManifest()
        {
            // work holds the archive build files and the package cache; install is the target
            // directory. Both are removed when disposed.
            using (var work = new TestFolder())
            using (var install = new TestFolder())
            {
                // The Mix archive's old and new states, the new one as MixArchive writes it, and
                // the patch between them.
                File.WriteAllBytes(work.File("old.dat"), TALROVEXTests.Mix(("a.ini", "alpha"), ("b.ini", "bravo")));
                // The two states differ by a changed entry (a.ini), a dropped one (b.ini) and an
                // added one (c.ini).
                File.WriteAllBytes(work.File("new.dat"), TALROVEXTests.Mix(("a.ini", "ALPHA"), ("c.ini", "charlie")));
                // patch.dat starts as an empty Mix so that MixArchive can open it; its contents
                // are replaced before the save below.
                File.WriteAllBytes(work.File("patch.dat"), TALROVEXTests.Mix());
                using (var oldArchive = new MixArchive(work.File("old.dat")))
                using (var newArchive = new MixArchive(work.File("new.dat")))
                using (var patch = new MixArchive(work.File("patch.dat")))
                {
                    // This save must come before new.dat is hashed below, or newState would not
                    // match what the patch produces.
                    newArchive.Save();
                    // CreatePatch compares the old archive with the new one; only its MixFiles go
                    // into the patch archive.
                    patch.ReplaceFiles(Patcher.CreatePatch(oldArchive, newArchive).MixFiles);
                    patch.Save();
                }
                // The states are hashed after the using block, once all three archives are saved
                // and closed.
                var oldState = Md5(File.ReadAllBytes(work.File("old.dat")));
                var newState = Md5(File.ReadAllBytes(work.File("new.dat")));

                var game = Encoding.ASCII.GetBytes("the game");
                var readme = Encoding.ASCII.GetBytes("read me");
                // Each package is stored at packages/games/tlx/<version>/<name>.package, where
                // name is the Package element's name in the manifest below.
                mFixture.Write("packages/games/tlx/2.1.0.0/game.exe.package", game);
                mFixture.Write("packages/games/tlx/2.1.0.0/docs.zip.package", Zip("Docs/readme.txt", readme));
                // The patch archive is zipped under the entry name Data/always.dat.patch.
                mFixture.Write("packages/games/tlx/2.1.0.0/always.dat.patch.zip.package", Zip("Data/always.dat.patch", File.ReadAllBytes(work.File("patch.dat"))));
                // For the two plain files, toState equals the file checksum. For the Mix file,
                // fromState is the old archive's MD5 and toState the new one's.
                mFixture.Write("manifests/tlx/2.1.0.0.xml", $"""
                    <Manifest>
                      <File name="Bin/game.exe" checksum="{Md5(game)}"><Package name="game.exe" toState="{Md5(game)}" /></File>
                      <File name="Docs/readme.txt" checksum="{Md5(readme)}"><Package name="docs.zip" type="CompressedFile" toState="{Md5(readme)}" /></File>
                      <File name="Data/always.dat" checksum="{newState}">
                        <Package name="always.dat.patch.zip" type="CompressedFile.MixPatch" fromState="{oldState}" toState="{newState}" />
                      </File>
                    </Manifest>
                    """);
                // The install starts from the old archive, so the patch's fromState matches and
                // one patch reaches newState. Without this copy no patch chain would start, as the
                // third test shows.
                Directory.CreateDirectory(install.File("Data"));
                File.Copy(work.File("old.dat"), install.File("Data/always.dat"));

                var installer = await NewInstallerAsync("2.1.0.0", install.Path, work.File("cache"));
                await installer.ExecuteAsync(CancellationToken.None);

                // Every action must have completed, not just the installer as a whole.
                Assert.Equal(InstallerState.Completed, installer.State);
                Assert.All(installer.Actions, a => Assert.Equal(InstallerActionState.Completed, a.State));
                Assert.Equal(game, File.ReadAllBytes(install.File("Bin/game.exe")));
                Assert.Equal(readme, File.ReadAllBytes(install.File("Docs/readme.txt")));
                Assert.Equal(newState, Md5(File.ReadAllBytes(install.File("Data/always.dat"))));
            }
        }

        [Fact]
        public async Task PackageTheServerDoesNotHaveFailsTheInstaller()
        {
            using (var work = new TestFolder())
            {
                mFixture.Write("manifests/tlx/2.2.0.0.xml", """
                    <Manifest><File name="missing.exe" checksum="00"><Package name="missing.exe" toState="00" /></File></Manifest>
                    """);

                var installer = await NewInstallerAsync("2.2.0.0", work.File("install"), work.File("cache"));
                // ThrowsAnyAsync accepts any exception type, since only the message is checked.
                var error = await Assert.ThrowsAnyAsync<Exception>(() => installer.ExecuteAsync(CancellationToken.None));

                Assert.Equal(InstallerState.Failed, installer.State);
                // The installer keeps the exception's message as its StateMessage.
                Assert.Equal(error.Message, installer.StateMessage);
                Assert.Contains("package-not-found", installer.StateMessage);
            }
        }

        [Fact]
        public async Task MixFileInAStateNoPatchChainReachesFailsTheInstaller()
        {
            using (var install = new TestFolder())
            {
                // This is a chain from state 11 through 22 to 33. Neither zip is written, since
                // the run is expected to fail before any download.
                mFixture.Write("manifests/tlx/2.3.0.0.xml", """
                    <Manifest>
                      <File name="always.dat" checksum="33">
                        <Package name="p12.zip" type="CompressedFile.MixPatch" fromState="11" toState="22" />
                        <Package name="p23.zip" type="CompressedFile.MixPatch" fromState="22" toState="33" />
                      </File>
                    </Manifest>
                    """);
                // The MD5 of this content is 32 hex characters, so it can never equal "11" or
                // "22", and no chain can start from it.
                File.WriteAllBytes(install.File("always.dat"), TALROVEXTests.Mix(("a.ini", "unknown state")));

                // The cache lives inside the install folder and is removed with it.
                var installer = await NewInstallerAsync("2.3.0.0", install.Path, install.File("cache"));
                await Assert.ThrowsAsync<InvalidOperationException>(() => installer.ExecuteAsync(CancellationToken.None));

                Assert.Equal(InstallerState.Failed, installer.State);
                Assert.Equal("Failed to generate package sequence for MIX archive file", installer.StateMessage);
                // One File element gives exactly one action, and that action is the one marked
                // Failed.
                Assert.Equal(InstallerActionState.Failed, installer.Actions.Single().State);
            }
        }

        /// <summary>
        /// The installer as a caller makes it, with the real classes of 005, 011 and 012.
        /// </summary>
        private async Task<ApplicationInstaller> NewInstallerAsync(string version, string installDirectory, string cacheDirectory)
        {
            var channel = await mFixture.NewLauncherBackendClient().GetApplicationChannelAsync("tlx", "release");
            // This client has its own in-memory token store, so it logs in separately from the
            // channel client.
            var packageClient = new PackageServerClient(mFixture.WebClient, mFixture.NewAuthenticationModel(new MemoryTokenPersistence()), new BackendConfiguration());
            // The lambda builds a new MixArchivePatcher each time the factory asks for one.
            var actionFactory = new TALROVEXInstallerActionFactory(mFixture.NewPackageDownloader(cacheDirectory),
                new FileArchiveFactory(new[] { new MixArchiveFactoryModule() }), new ChecksumGenerator(), () => new MixArchivePatcher(), new FileIo());
            return new ApplicationInstaller(channel, new Version(version), installDirectory, packageClient, actionFactory, mFixture.Diagnostics);
        }

        /// <summary>
        /// Upper-case hex, as 011's ChecksumGenerator writes it: the patch chain matches states exactly.
        /// </summary>
        private static string Md5(byte[] content) => Convert.ToHexString(MD5.HashData(content));

        private static byte[] Zip(string entryName, byte[] content)
        {
            // leaveOpen is true so the stream outlives the archive. ToArray comes after the using
            // block because disposing the ZipArchive writes its central directory.
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry(entryName).Open())
            {
                // The entry stream is disposed before the archive, in reverse order of the using
                // statements.
                entry.Write(content);
            }
            return stream.ToArray();
        }
    }
}
