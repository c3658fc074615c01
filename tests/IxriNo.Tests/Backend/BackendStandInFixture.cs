using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.Backend.Client;
using IxriNo.Backend.Packages;
using IxriNo.Stubs.BackendStandIn;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Interfaces.Web;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace IxriNo.Tests.Backend
{
    /// <summary>
    /// xUnit creates one BackendStandInFixture for all test classes marked with this collection
    /// name. It runs their tests one after another, not in parallel, so rewrites of the shared data
    /// files do not overlap.
    /// </summary>
    [CollectionDefinition("Backend stand-in")]
    public class BackendStandInCollection : ICollectionFixture<BackendStandInFixture>
    {
    }

    /// <summary>
    /// The stand-in in stubs/BackendStandIn on 127.0.0.1 over a data folder written here, the
    /// settings pointing 005 and 008 at it, and 005's classes joined as 001's Bootstrapper joins them.
    /// </summary>
    public sealed class BackendStandInFixture : IAsyncLifetime
    {
        /// <summary>
        /// This is set by InitializeAsync and is null until it runs.
        /// </summary>
        private WebApplication mStandIn;

        public TestFolder Data { get; } = new TestFolder();
        public IDiagnostics Diagnostics { get; } = new Diagnostics();
        public IWebClient WebClient { get; private set; }
        /// <summary>
        /// These are 200,000 seeded pseudo-random bytes, also written as the updater package, so a
        /// test can compare a download with them.
        /// </summary>
        public byte[] UpdaterContent { get; } = Bytes(200_000, 1);

        public async Task InitializeAsync()
        {
            // Users takes carol's token lifetime as a parameter, so a test can rewrite users.json
            // with another value.
            Write("users.json", Users(carolTokenLifetime: 0));
            Write("services.json", """{ "authentication": true, "packageDownload": false }""");
            // At 65,536 bytes a chunk, the 200,000-byte updater content spans four chunks: three
            // full ones and 3,392 bytes.
            Write("settings.json", """{ "checksum-chunk-size": 65536 }""");
            // tlx has a public release channel and a tester-level beta channel. The forum entry
            // has no channels at all.
            Write("applications.json", """
                [
                  { "id": "tlx", "category": "games", "name": "TALROVEX", "type": "game", "studio-id": "studio-a",
                    "web-links": [ { "name": "home", "uri": "http://127.0.0.1/tlx" } ],
                    "extended-data": [ { "name": "exe", "value": "launcher.exe" }, { "name": "icon", "value": "tlx.png" } ],
                    "channels": [
                      { "id": "release", "name": "Release", "user-level": "public", "current-version": "1.2.3.4",
                        "extended-data": [ { "name": "exe", "value": "game.exe" } ] },
                      { "id": "beta", "name": "Beta", "user-level": "tester", "current-version": "1.3.0.0" } ] },
                  { "id": "forum", "category": "web", "name": "Forum", "type": "webpage", "channels": [] }
                ]
                """);
            // The second news item has no timestamp field.
            Write("news.json", """
                [
                  { "category": "launcher", "topic-id": 10, "title": "Patch 1.2", "blurb": "Fixes", "author-id": 1, "author": "alice", "uri": "http://127.0.0.1/news/10", "timestamp": 1700000000 },
                  { "category": "game", "topic-id": 11, "title": "Tournament", "blurb": "Sign up", "author-id": 2, "author": "bob", "uri": "http://127.0.0.1/news/11" }
                ]
                """);
            // Servers takes the map name, so a test can rewrite servers.json with a different
            // status.
            Write("servers.json", Servers("Desert"));
            Write("packages/tools/updater.package", UpdaterContent);
            Write("packages/maps/desert/1.2.0/dune.package", Bytes(100_000, 2));

            // Port 0 lets the operating system pick a free port. Urls holds the bound address only
            // after StartAsync, which is why the settings are read from it after the start.
            mStandIn = Program.CreateApp(Data.Path, new[] { "--urls", "http://127.0.0.1:0" });
            await mStandIn.StartAsync();
            // These variables are process-wide. They are set before any BackendConfiguration is
            // made, and the helpers below make a new one per call. A trailing slash is added to
            // the bound address.
            foreach (var setting in new[] { "IXRINO_BACKEND_URI", "IXRINO_API_URI", "IXRINO_GAMESERVERHUB_URI" })
            {
                System.Environment.SetEnvironmentVariable(setting, mStandIn.Urls.First() + "/");
            }

            var applicationInfo = new ApplicationInfo();
            // One WebClient is shared by every client the fixture builds.
            WebClient = new WebClientImplementation(applicationInfo, new ApplicationPaths(applicationInfo), Diagnostics);
        }

        public async Task DisposeAsync()
        {
            // The app is stopped and disposed before its data folder is deleted.
            await mStandIn.StopAsync();
            await mStandIn.DisposeAsync();
            Data.Dispose();
        }

        public IxriNoAuthenticationModel NewAuthenticationModel(ITokenPersistence tokenPersistence)
        {
            // Each call builds a new authentication model around the given token store.
            return new IxriNoAuthenticationModel(WebClient, new BackendConfiguration(), tokenPersistence, Diagnostics);
        }

        public ILauncherBackendClient NewLauncherBackendClient(ITokenProvider tokenProvider = null)
        {
            // Without a token provider, the client gets a fresh model with its own memory store,
            // so it shares no tokens with other clients.
            return new LauncherBackendClient(WebClient, tokenProvider ?? NewAuthenticationModel(new MemoryTokenPersistence()), new BackendConfiguration());
        }

        public IPackageDownloader NewPackageDownloader(string cacheDirectory)
        {
            var serverClient = new PackageServerClient(WebClient, NewAuthenticationModel(new MemoryTokenPersistence()), new BackendConfiguration());
            // The cache goes in the caller's directory, so each test keeps its cached packages to
            // itself.
            var cache = new PackageCache(new CacheSettings { PackageCacheDirectoryPath = cacheDirectory }, new FileSystem());
            return new PackageDownloader(serverClient, cache, Diagnostics);
        }

        /// <summary>
        /// Replaces a data file at once, so the stand-in never reads it half written.
        /// </summary>
        public void Write(string relativePath, string text)
        {
            Write(relativePath, Encoding.UTF8.GetBytes(text));
        }

        public void Write(string relativePath, byte[] content)
        {
            var path = Data.File(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The content is first written beside the target under a .new name.
            File.WriteAllBytes(path + ".new", content);
            // Overwrite is true, so an existing data file is replaced in one move.
            File.Move(path + ".new", path, true);
        }

        public static string Users(int carolTokenLifetime)
        {
            // The $$ raw string treats single braces as JSON text; only {{...}} is interpolated.
            return $$"""
                [
                  { "id": 1, "username": "alice", "password": "Xmas%2024&+", "displayname": "Alice", "userlevel": "tester",
                    "studio-userlevels": { "studio-a": "staff" }, "avatar-uri": "http://127.0.0.1/avatars/1.png" },
                  { "id": 2, "username": "bob", "password": "hunter2", "displayname": "Bob", "userlevel": "user" },
                  { "id": 3, "username": "carol", "password": "pass", "displayname": "Carol", "userlevel": "user", "token-lifetime": {{carolTokenLifetime}} }
                ]
                """;
        }

        public static string Servers(string map)
        {
            // The same $$ raw string form is used, so only {{map}} is filled in.
            return $$"""
                [ { "id": "6f1c5d3e-8a45-4c59-9a44-3f1f0c6c2b11", "game": "tlx", "address": "127.0.0.1", "port": 4848, "region": "eu", "flags": 1,
                    "status": { "name": "Alpha", "map": "{{map}}", "maxplayers": 16, "numplayers": 1, "started": "2024-01-01T00:00:00+00:00", "remaining": "00:20:00",
                      "teams": [ { "id": 1, "name": "Red", "score": 5, "kills": 3, "deaths": 1 } ],
                      "players": [ { "account": 1, "nick": "alice", "team": 1, "score": 5, "kills": 3, "deaths": 1 } ] } } ]
                """;
        }

        private static byte[] Bytes(int length, int seed)
        {
            var content = new byte[length];
            // The bytes are fixed for a given seed, so each run gets the same content, and seeds 1
            // and 2 give different packages.
            new Random(seed).NextBytes(content);
            return content;
        }
    }

    /// <summary>
    /// Keeps the refresh token in memory; the launcher keeps it in its UserSettings.
    /// </summary>
    public sealed class MemoryTokenPersistence : ITokenPersistence
    {
        public string RefreshToken { get; set; }
    }

    public sealed class CacheSettings : IPackageCacheSettings
    {
        public string PackageCacheDirectoryPath { get; set; }
    }

    /// <summary>
    /// Collects the reports, which arrive from the thread pool, possibly after the download returns.
    /// </summary>
    public sealed class ProgressLog : IProgress<PackageDownloadProgress>
    {
        public ConcurrentQueue<PackageDownloadProgress> Reports { get; } = new ConcurrentQueue<PackageDownloadProgress>();

        public void Report(PackageDownloadProgress value)
        {
            Reports.Enqueue(value);
        }

        public async Task WaitForCompletionAsync(long size)
        {
            // This polls up to 100 times at 100 ms, about ten seconds, for a report whose
            // downloaded and total bytes both equal size.
            for (var wait = 0; wait < 100 && !Reports.Any(r => (long)r.BytesDownloaded == size && (long)r.BytesTotal == size); wait++)
            {
                await Task.Delay(100);
            }
            // If no such report arrived in time, the test fails here on Assert.Contains rather
            // than with a timeout.
            Assert.Contains(Reports, r => (long)r.BytesDownloaded == size && (long)r.BytesTotal == size);
        }
    }
}
