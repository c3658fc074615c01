/*
 * Starts one download per package and returns a task finishing when all have finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxriNo.Backend.Packages
{
    public static class IPackageDownloaderExtensions
    {
        public static Task DownloadPackagesAsync(this IAsyncPackageDownloader packageDownloader, IEnumerable<Package> packages,
                                                 IProgress<PackageDownloadProgress> progressCallback)
        {
            List<Task> tasks = new List<Task>();
            foreach (Package package in packages)
            {
                tasks.Add(packageDownloader.DownloadPackageAsync(package, progressCallback));
            }
            // Empty input completes at once; a failed download faults the combined task, and the
            // downloaded strings are discarded.
            return Task.WhenAll(tasks);
        }
    }
}
