/*
 * Downloads packages into the cache, first fetching server details for each: its size, a checksum
 * of the whole file and checksums per chunk. DownloadPackageAsync handles one package and
 * DownloadPackagesAsync handles many, with at most two downloads running at once; both end in
 * DownloadPackageContentAsync. That method reuses a cached file whose size and SHA-256 match.
 * Otherwise it resumes after the longest run of valid leading chunks and retries failures that
 * still made enough progress. It checks the finished file again before returning its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend.Client;
using static IxriNo.Backend.DataContracts.GetPackageDetails;
using IxriNo.Utilities;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Backend.Packages
{
    public class PackageDownloader : IPackageDownloader
    {
        /// <summary>
        /// Sets the size of the slot array in DownloadPackagesAsync; fewer slots are used when
        /// fewer packages are queued.
        /// </summary>
        private const int cMaxConcurrentDownloads = 2;
        /// <summary>
        /// A failed attempt is retried only if it wrote more than this many bytes (51,200) past its
        /// resume point. A failure with less progress is rethrown.
        /// </summary>
        private const uint cAutoResumeThresholdBytes = 50 * 1024;
        /// <summary>
        /// The pause before each automatic retry. The delay honours the cancellation token.
        /// </summary>
        private const uint cAutoResumeDelayMs = 1500;

        private readonly IPackageServerClient mPackageServerClient;
        private readonly IPackageCache mCache;
        private readonly IDiagnostics mDiagnostics;

        public PackageDownloader(IPackageServerClient packageServerClient, IPackageCache cache, IDiagnostics diagnostics)
        {
            mPackageServerClient = packageServerClient ?? throw new ArgumentNullException(nameof(packageServerClient));
            mCache = cache ?? throw new ArgumentNullException(nameof(cache));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }


        public async Task<string> DownloadPackageAsync(Package package, IProgress<PackageDownloadProgress> progressCallback = null, 
            CancellationToken cancellationToken = default)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            // Get package details
            var packageDetailResult = await mPackageServerClient.GetPackageDetailsAsync(new[] { package }, cancellationToken).ConfigureAwait(false);
            // The lookup relies on Package equality, which ignores case. On a miss packageDetails
            // is null, so the "got" part of the message comes out empty.
            if (!packageDetailResult.TryGetValue(package, out var packageDetails))
                throw new Exception($"Package details returned from backend didn't match the description of the requested package! (Requested {package.Category}.{package.SubCategory}.{package.Version}.{package.Name}, Got details for {packageDetails?.Category}.{packageDetails?.SubCategory}.{packageDetails?.Version}.{packageDetails?.Name}");
            if (!string.IsNullOrWhiteSpace(packageDetails.Error))
                throw new Exception($"Package details returned from backend contained the following error: '{packageDetails.Error}'");

            return await DownloadPackageContentAsync(package, packageDetails, progressCallback, cancellationToken).ConfigureAwait(false);
        }

        public async Task<IReadOnlyDictionary<Package, string>> DownloadPackagesAsync(IReadOnlyCollection<Package> packages,
            IProgress<PackageDownloadProgress> progressCallback = null, CancellationToken cancellationToken = default)
        {
            if (packages == null)
                throw new ArgumentNullException(nameof(packages));

            // Get package details
            var packageDetailResult = await mPackageServerClient.GetPackageDetailsAsync(packages, cancellationToken).ConfigureAwait(false);
            foreach (var package in packages)
            {
                if (!packageDetailResult.TryGetValue(package, out var packageDetails))
                    throw new Exception($"Missing package details returned from backend for a requested package! (Requested {package.Category}.{package.SubCategory}.{package.Version}.{package.Name})");
                if (!string.IsNullOrWhiteSpace(packageDetails.Error))
                    throw new Exception($"Package details for package {package.Category}.{package.SubCategory}.{package.Version}.{package.Name} returned from backend contained the following error: '{packageDetails.Error}'");
                
                // Each package gets a zero-progress report carrying its full size before any
                // content download starts.
                progressCallback?.Report(new PackageDownloadProgress(package, 0, packageDetails.Size));
            }

            // The queue is built from the whole server result, not from the packages argument, so
            // any extra entries the server returns are downloaded too.
            var downloadQueue = new Queue<KeyValuePair<Package, PackageDetails>>(packageDetailResult);
            // Each slot pairs a running task with its package so the result can be stored under
            // that package.
            var activeDownloads = new(Package package, Task<string> task)[Math.Min(downloadQueue.Count, cMaxConcurrentDownloads)];
            for (int index = 0; index < activeDownloads.Length && downloadQueue.Count > 0; ++index)
            {
                var nextDownload = downloadQueue.Dequeue();
                activeDownloads[index] = (nextDownload.Key, DownloadPackageContentAsync(nextDownload.Key, nextDownload.Value, progressCallback, cancellationToken));
            }

            var results = new Dictionary<Package, string>();

            // Each pass waits for any active task, records its result and refills its slot from
            // the queue. The loop stops once the queue is empty, and the WhenAll below finishes
            // the tasks still in the slots.
            while (downloadQueue.Count > 0)
            {
                // WhenAny does not throw when the finished task failed, so the failure is checked
                // here and rethrown wrapped.
                var finishedTask = await Task.WhenAny(activeDownloads.Select(ad => ad.task)).ConfigureAwait(false);
                if (finishedTask.IsFaulted)
                    throw new Exception("A package download failed", finishedTask.Exception);

                bool foundFinishedTask = false;
                for (int activeIndex = 0; activeIndex < activeDownloads.Length; activeIndex++)
                {
                    // Tasks are matched by reference. Example: with packages A, B and C, the slots
                    // hold A and B. If B finishes first, B's path is recorded and slot 1 is given
                    // C.
                    if (finishedTask == activeDownloads[activeIndex].task)
                    {
                        foundFinishedTask = true;
                        results.Add(activeDownloads[activeIndex].package, finishedTask.Result);

                        var nextPackage = downloadQueue.Dequeue();
                        activeDownloads[activeIndex] = (nextPackage.Key, DownloadPackageContentAsync(nextPackage.Key, nextPackage.Value, progressCallback, cancellationToken));
                    }
                }

                if (!foundFinishedTask)
                    throw new Exception("Could not find package in active downloads list for completed download task");
            }

            // Awaiting WhenAll rethrows a failure from any remaining task.
            await Task.WhenAll(activeDownloads.Select(ad => ad.task)).ConfigureAwait(false);
            foreach (var (package, task) in activeDownloads)
            {
                if (task.IsFaulted)
                    throw new Exception("A package download failed", task.Exception);

                results.Add(package, task.Result);
            }

            // Holds one cached file path per downloaded package. It is empty when the server
            // returned no entries.
            return results;
        }

        /// <summary>
        /// Returns the cache path of a complete copy of the package whose checksum has been
        /// verified, downloading only what is missing or invalid.
        /// </summary>
        private async Task<string> DownloadPackageContentAsync(Package package, PackageDetails packageDetails,
            IProgress<PackageDownloadProgress> progressCallback = null, CancellationToken cancellationToken = default)
        {
            long resumePoint = 0;
            var packageCachePath = mCache.GetCachePath(package);

            // Check is file already exist in cache
            if (File.Exists(packageCachePath))
            {
                // A cached file with the right size and checksum is returned at once, after a
                // progress report showing it complete.
                if (await ValidateCachedFileAsync(packageCachePath, packageDetails.Size, packageDetails.Checksum, cancellationToken).ConfigureAwait(false))
                {
                    progressCallback?.Report(new PackageDownloadProgress(package, packageDetails.Size, packageDetails.Size));
                    return packageCachePath;
                }

                // Find out resume point for partially downloaded file
                resumePoint = await CalculateResumePointAsync(packageCachePath, packageDetails.ChecksumChunkSize, packageDetails.ChecksumChunks).ConfigureAwait(false);
            }

            // In case package name contains directory structure create the directories
            Directory.CreateDirectory(Path.GetDirectoryName(packageCachePath));

            // Start package download
            using (FileStream fs = File.Open(packageCachePath, resumePoint > 0 ? FileMode.Open : FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (fs == null)
                    throw new Exception($"Failed to open file '{packageCachePath}' for writing");

                // Make sure the file is full size
                fs.SetLength(packageDetails.Size);

                // Retry package download in case it fails for connectivity reasons
                while (true)
                {
                    // Seek file to the resume point
                    fs.Seek(resumePoint, SeekOrigin.Begin);

                    // Each attempt first seeks to resumePoint. When resuming, the file was opened
                    // without truncation; otherwise it was truncated. In both cases it was then
                    // set to the full package length, so bytes after the resume point are
                    // overwritten in place.
                    try
                    {
                        // The server client writes the content from resumePoint onward into the
                        // stream. Success ends the retry loop.
                        await mPackageServerClient.DownloadPackage(package, fs, resumePoint, progressCallback, cancellationToken).ConfigureAwait(false);
                        break;
                    }
                    catch (Exception e)
                    {
                        // Position shows how far this attempt got. Example: resuming at 0 and
                        // failing at 80,000 bytes gives 80,000 > 51,200, so the code waits 1.5 s
                        // and resumes at 80,000; failing at 30,000 would rethrow.
                        var bytesDownloaded = fs.Position;
                        if (bytesDownloaded - resumePoint <= cAutoResumeThresholdBytes)
                            throw new Exception($"Failed to download package from the web backend (Requested {package.Category}.{package.SubCategory}.{package.Version}.{package.Name})", e);

                        await Task.Delay(TimeSpan.FromMilliseconds(cAutoResumeDelayMs), cancellationToken).ConfigureAwait(false);
                        // Each retry starts where the previous one stopped, so the threshold is
                        // measured per attempt. Retries go on as long as every attempt passes it.
                        resumePoint = bytesDownloaded;
                    }
                }
            }

            // Download completed, let's just check the downloaded package from cache matches expected size and has correct checksum
            if (!await ValidateCachedFileAsync(packageCachePath, packageDetails.Size, packageDetails.Checksum, cancellationToken).ConfigureAwait(false))
                throw new Exception("Downloaded file did not match expected checksum!");

            // Reached only after the size and whole-file checksum match the server details.
            return packageCachePath;
        }

        /// <summary>
        /// Walks the chunk checksums in offset order and returns the length of the longest leading
        /// run whose chunks all hash correctly. A chunk size of zero or less gives 0. Any offset
        /// that is not exactly 0, chunkSize, 2×chunkSize and so on also gives 0. Example: chunk
        /// size 100, checksums at 0, 100 and 200, and the chunk at 100 does not match: the result
        /// is 100.
        /// </summary>
        private static async Task<long> CalculateResumePointAsync(string packageCachePath, long chunkSize, IReadOnlyDictionary<long, string> chunkChecksums)
        {
            if (chunkSize <= 0)
                return 0;

            // Find the first chunk with invalid checksum
            long validBytesCount = 0;
            using (var fs = File.Open(packageCachePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A stream that cannot be read gives 0, so the whole partial file is downloaded
                // again.
                if (fs == null || !fs.CanRead)
                    return 0;

                foreach (var (offset, checksum) in chunkChecksums.OrderBy(kv => kv.Key))
                {
                    // If there is a gap in the chunk checksums => don't trust anything
                    if (offset != validBytesCount)
                        return 0;

                    // Compare the checksum of the chunk in the file before the given offset
                    var calculatedHash = await Hashing.Sha256HashAsHexAsync(fs, offset, chunkSize).ConfigureAwait(false);
                    // The hex comparison ignores letter case.
                    if (!checksum.Equals(calculatedHash, StringComparison.OrdinalIgnoreCase))
                        return validBytesCount;

                    validBytesCount += chunkSize;
                }
            }

            // Reached when every listed chunk matches; the result is the number of chunks times
            // chunkSize.
            return validBytesCount;
        }

        /// <summary>
        /// Checks that the file exists and has the exact expected length, and hashes the whole file
        /// with SHA-256 only if the length matches. A size or checksum mismatch is logged as a
        /// warning and returns false. Any exception is wrapped in InvalidOperationException naming
        /// the file.
        /// </summary>
        private async Task<bool> ValidateCachedFileAsync(string packageCachePath, uint packageSize, string packageChecksum, CancellationToken cancellationToken = default)
        {
            try
            {
                var file = new FileInfo(packageCachePath);
                if (!File.Exists(packageCachePath) || packageSize != file.Length)
                {
                    mDiagnostics.LogWarning($"File size '{file.Length}' for cached package file '{packageCachePath}' didn't match expected size '{packageSize}'");
                    return false;
                }

                // May take a while if this is a big file, but let's not care
                var validatedChecksum = await Hashing.Sha256HashFileAsHexAsync(packageCachePath).ConfigureAwait(false);

                // The hex comparison ignores letter case.
                var isMatch = packageChecksum.Equals(validatedChecksum, StringComparison.OrdinalIgnoreCase);
                if (!isMatch)
                    mDiagnostics.LogWarning($"Checksum '{validatedChecksum}' for cached package file '{packageCachePath}' didn't match expected checksum '{packageChecksum}'");
                return isMatch;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"An error occurred calculating the checksum for cached package file '{packageCachePath}'", e);
            }
        }
    }
}
