/*
 * Declares the package server calls: an application's manifest as XML for a given version, details
 * for a batch of packages keyed by each package, and writing one package into a caller-supplied
 * stream from an optional resume point, with optional progress reports and cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend.DataContracts;
using IxriNo.Backend.Packages;

namespace IxriNo.Backend.Client
{
    public interface IPackageServerClient
    {
        Task<System.Xml.Linq.XDocument> GetApplicationManifestXmlAsync(string applicationId, System.Version applicationVersion, CancellationToken cancellationToken = default);

        Task<IReadOnlyDictionary<Package, GetPackageDetails.PackageDetails>> GetPackageDetailsAsync(IReadOnlyCollection<Package> packages, CancellationToken cancellationToken = default);

        Task DownloadPackage(
            Package package,
            Stream destinationStream,
            long resumePoint = 0,
            IProgress<PackageDownloadProgress>? progressCallback = null,
            CancellationToken cancellationToken = default);
    }
}
