/*
 * Declares downloading one package or a batch, with optional progress and cancellation. Each call
 * yields strings, one per package in the batch case.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Backend.Packages
{
    public interface IPackageDownloader
    {
        Task<string> DownloadPackageAsync(Package package, IProgress<PackageDownloadProgress>? progressCallback = null, CancellationToken cancellationToken = default);

        Task<IReadOnlyDictionary<Package, string>> DownloadPackagesAsync(
            IReadOnlyCollection<Package> packages,
            IProgress<PackageDownloadProgress>? progressCallback = null,
            CancellationToken cancellationToken = default);
    }
}
