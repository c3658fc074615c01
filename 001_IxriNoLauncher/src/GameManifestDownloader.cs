/*
 * Fetches a game's manifest for a given version through the package downloader. If it is a patch,
 * the full file list is rebuilt by downloading each earlier manifest along its base-version chain
 * and merging them oldest first. Results are offered as an awaitable task or through a callback
 * delegate, and parse failures are logged before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Diagnostics;



namespace IxriNo.Launcher
{
    public class GameManifestDownloader
    {
        private readonly IPackageDownloader mPackageDownloader;
        private readonly IDiagnostics mDiagnostics;

        public GameManifestDownloader(IPackageDownloader packageDownloader, IDiagnostics diagnostics)
        {
            mPackageDownloader = packageDownloader ?? throw new ArgumentNullException("packageDownloader");
            mDiagnostics = diagnostics ?? throw new ArgumentNullException("diagnostics");
        }

        /// <summary>
        /// Callback wrapper over DownloadManifestAsync that returns immediately. The handler runs
        /// from a task continuation, not through a captured synchronization context, and receives
        /// either the manifest or the failure.
        /// </summary>
        public void GetManifest(string gameId, Version gameVersion, GotManifest gotManifestHandler, object userState = null)
        {
            if (null == gameVersion)
            {
                throw new ArgumentNullException("gameVersion");
            }

            if (gotManifestHandler == null)
            {
                throw new ArgumentNullException("gotManifestHandler");
            }

            DownloadManifestAsync(gameId, gameVersion).ContinueWith( t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    // t.Exception is an AggregateException wrapping the real failure; a cancelled task has none.
                    gotManifestHandler?.Invoke(null, t.Exception ?? (Exception)new TaskCanceledException(t), userState);
                }
                else
                {
                    gotManifestHandler?.Invoke(t.Result, null, userState);
                }
            });
        }

        public async Task< GameManifest > DownloadManifestAsync(string gameId, Version gameVersion)
        {
            var manifest = await DownloadManifestFileAsync(gameId, gameVersion).ConfigureAwait(false);
            
            if ( null == manifest.PatchBaseVersion )
            {
                return manifest;
            }
            
            // Follows PatchBaseVersion links back until a manifest has no base, pushing each one,
            // so that base ends up on top. For example, requesting 1.2 (based on 1.1, which is
            // based on full 1.0) pushes 1.1 and then 1.0. Then 1.0 is popped, 1.1 is applied to
            // it, and finally the requested 1.2, giving a Composite at 1.2.
            Stack<GameManifest> patchBaseManifests = new Stack<GameManifest>();
            for ( Version patchVersion = manifest.PatchBaseVersion; patchVersion != null;  )
            {
                var patchManifest = await DownloadManifestFileAsync(gameId, patchVersion).ConfigureAwait(false);

                patchVersion = patchManifest.PatchBaseVersion;

                patchBaseManifests.Push(patchManifest);
            }

            var latestManifest = patchBaseManifests.Pop();

            while (patchBaseManifests.Count > 0)
            {
                latestManifest.ApplyPatch(patchBaseManifests.Pop());
            }

            latestManifest.ApplyPatch(manifest);

            return latestManifest;
        }

        private async Task< GameManifest > DownloadManifestFileAsync(string applicationId, Version applicationVersion)
        {
            var package = new Package(@"manifest.xml", @"games", applicationId, applicationVersion);
            
            // The downloader yields the local path of the fetched manifest.xml, which is then
            // parsed from disk.
            string manifestFilePath = await mPackageDownloader.DownloadPackageAsync(package, null).ConfigureAwait(false);
            
            return ReadManifest(manifestFilePath);
        }

        /// <summary>
        /// Logs parse failures with the file path and rethrows with throw, so callers keep the
        /// original exception and stack trace.
        /// </summary>
        private GameManifest ReadManifest(string manifestFilePath)
        {
            try
            {
                var manifest = GameManifest.LoadFromXml(manifestFilePath);

                return manifest;
            }
            catch (Exception e)
            {
                mDiagnostics.LogError(@"An error occurred whilst reading the manifest file '" + manifestFilePath + @"'", e);

                throw;
            }
        }

        public delegate void GotManifest(GameManifest manifest, Exception error, object userState);
    }
}
