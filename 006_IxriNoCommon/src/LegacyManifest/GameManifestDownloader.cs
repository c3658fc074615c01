/*
 * Assembles a complete manifest for a game version from files fetched through the package
 * downloader. Each manifest.xml is downloaded as a package from the games section and parsed with
 * GameManifest.LoadFromXml. If it is a patch, its chain of base versions is followed back to a
 * manifest with no base. The patches are then applied oldest first, giving a Composite manifest at
 * the requested version.
 */
using IxriNo.Backend.Packages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.LegacyManifest
{
    public class GameManifestDownloader
    {
        public GameManifestDownloader(IPackageDownloader packageDownloader, IDiagnostics diagnostics)
        {
            mPackageDownloader = packageDownloader ?? throw new ArgumentNullException(nameof(packageDownloader));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        /// <summary>
        /// Downloads run one at a time because each base version is only known once the manifest
        /// above it is parsed. Example: 1.2 has base 1.1, 1.1 has base 1.0, and 1.0 has none. The
        /// stack ends with 1.0 above 1.1, so 1.0 is popped as the start, then 1.1 is applied, and
        /// finally 1.2.
        /// </summary>
        public async Task<GameManifest> DownloadManifestAsync(string gameId, Version gameVersion)
        {
            var manifest = await DownloadManifestFileAsync(gameId, gameVersion).ConfigureAwait(false);
            // A manifest without a base version is returned exactly as loaded.
            if (manifest.PatchBaseVersion == null)
            {
                return manifest;
            }

            var patchBaseManifests = new Stack<GameManifest>();
            var version = manifest.PatchBaseVersion;
            while (version != null)
            {
                var patchBase = await DownloadManifestFileAsync(gameId, version).ConfigureAwait(false);
                version = patchBase.PatchBaseVersion;
                patchBaseManifests.Push(patchBase);
            }

            var patchedManifest = patchBaseManifests.Pop();
            while (patchBaseManifests.Count > 0)
            {
                patchedManifest.ApplyPatch(patchBaseManifests.Pop());
            }

            patchedManifest.ApplyPatch(manifest);
            return patchedManifest;
        }

        private async Task<GameManifest> DownloadManifestFileAsync(string applicationId, Version applicationVersion)
        {
            var package = new Package("manifest.xml", cRepositorySection, applicationId, applicationVersion);
            var manifestFilePath = await mPackageDownloader.DownloadPackageAsync(package).ConfigureAwait(false);

            return ReadManifest(manifestFilePath);
        }

        /// <summary>
        /// Logs the failing path before rethrowing; the bare throw keeps the original exception and
        /// stack trace for the caller.
        /// </summary>
        private GameManifest ReadManifest(string manifestFilePath)
        {
            try
            {
                return GameManifest.LoadFromXml(manifestFilePath);
            }
            catch (Exception e)
            {
                mDiagnostics.LogError("An error occurred whilst reading the manifest file '" + manifestFilePath + "'", e);
                throw;
            }
        }

        private readonly IPackageDownloader mPackageDownloader;
        private readonly IDiagnostics mDiagnostics;
        private const string cRepositorySection = "games";
    }
}
