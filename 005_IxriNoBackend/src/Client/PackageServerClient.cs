/*
 * Talks to the launcher package API to fetch an application's manifest as XML, get details for
 * many packages in one call, and stream one package's bytes into a caller's stream. The service
 * address is BackendUri resolved against "apis/launcher/1/", so the bare endpoint names used here
 * append to that path. Each request carries package identity fields in one JSON "data" value.
 * GetPackageDetailsAsync pairs response entries back with the input packages by name, category,
 * subcategory and version text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using static IxriNo.Backend.DataContracts.GetPackageDetails;
using IxriNo.Backend.Models;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.Serialization;
using IxriNo.Utilities.Threading;
using GetPackage = IxriNo.Backend.DataContracts.GetPackage;

namespace IxriNo.Backend.Client
{
    public class PackageServerClient : WebServiceClient, IPackageServerClient {

        public PackageServerClient(IWebClient webClient, ITokenProvider tokenProvider, IBackendConfiguration backendConfiguration)
            : base(webClient, tokenProvider, CreateWebServiceUri(backendConfiguration)) { }

        private static Uri CreateWebServiceUri(IBackendConfiguration backendConfiguration) {
            if(backendConfiguration == null) {
                throw new ArgumentNullException(nameof(backendConfiguration));
            }
            // Relative resolution keeps the base path only when it ends in a slash: a base path of
            // /x/ gives /x/apis/launcher/1/, while /x gives /apis/launcher/1/.
            return new Uri(backendConfiguration.BackendUri, "apis/launcher/1/");
        }

        public Task<XDocument> GetApplicationManifestXmlAsync(string applicationId, Version applicationVersion, CancellationToken cancellationToken = default(CancellationToken)) {
            // Only the application ID is checked; a null applicationVersion becomes an empty
            // version value in the query.
            if(string.IsNullOrWhiteSpace(applicationId)) {
                throw new ArgumentException("Application ID must not be null or empty", nameof(applicationId));
            }

            // An absolute URL replaces the service address when combined with it, so this request
            // ignores the configured backend URI; IXRINO_API_URI may name another API host.
            return GetXmlAsync(new Uri(new Uri(Environment.GetEnvironmentVariable("IXRINO_API_URI") ?? "https://api.ixrino.com/"), $"packages/get-manifest.v1.php?app={applicationId}&version={applicationVersion}"), cancellationToken);
        }

        public async Task<IReadOnlyDictionary<Package, PackageDetails>> GetPackageDetailsAsync(IReadOnlyCollection<Package> packages, CancellationToken cancellationToken = default(CancellationToken)) {
            if(null == packages) {
                throw new ArgumentNullException(nameof(packages));
            }

            // Prepare request
            PackageDetails[] packagesToRequest = packages.Select(CreatePackageDetailsRequest).ToArray();

            if(packagesToRequest.Length == 0) {
                return new Dictionary<Package, PackageDetails>();
            }

            Dictionary<string, string> opParameters = new Dictionary<string, string>() {
                { "data", JsonSerialization.FromDataContract<Request>(new Request() {
                        Packages = packagesToRequest
                    })
                }
            };

            // We're currently using the async+await pattern here.
            // This is waiting for the invoke operation to return before continuing our own method.
            Response operationResponse = await InvokeApiAsync<Response>("get-package-details", opParameters, cancellationToken).ConfigureAwait(false);

            // Ensure response contained expected data

            if(operationResponse.Packages.Length != packagesToRequest.Length) {
                // Only the count is checked. A response with the right number of entries but no
                // match for some package makes First throw InvalidOperationException, and two
                // input packages that are equal as keys make ToDictionary throw ArgumentException.
                throw new Exception($"Unexpected package count in 'get-package-details' API method response ({operationResponse.Packages.Length} instead of {packagesToRequest.Length})");
            }

            // Build result
            return packages.ToDictionary(p => p, (p) => operationResponse.Packages.First(pd => DoPackageDetailsMatch(p, pd)));
        }

        /// <summary>
        /// A null package version, and a version missing from the response, count as the empty
        /// string the request sent, so unversioned packages match.
        /// </summary>
        private static bool DoPackageDetailsMatch(Package p, PackageDetails pd) {
            // All four fields must agree exactly; if two response entries match one package, the
            // first in response order is used.
            return StringComparer.Ordinal.Equals(p.Category, pd.Category) &&
                    StringComparer.Ordinal.Equals(p.SubCategory, pd.SubCategory) &&
                    StringComparer.Ordinal.Equals(p.Version?.ToString() ?? string.Empty, pd.Version ?? string.Empty) &&
                    StringComparer.Ordinal.Equals(p.Name, pd.Name);
        }

        /// <summary>
        /// Builds the wire form of one package, with the same empty-string version fallback used by
        /// DoPackageDetailsMatch and DownloadPackage.
        /// </summary>
        private PackageDetails CreatePackageDetailsRequest(Package package) {
            return new PackageDetails() {
                Name = package.Name,
                Category = package.Category,
                SubCategory = package.SubCategory,
                Version = package.Version != null ? package.Version.ToString() : string.Empty
            };
        }

        public async Task DownloadPackage(Package package, Stream destinationStream, long resumePoint = 0, IProgress<PackageDownloadProgress> progressCallback = null, CancellationToken cancellationToken = default(CancellationToken)) {
            if(package == null) {
                throw new ArgumentNullException(nameof(package));
            }

            // Resolves to get-package under the launcher path and posts straight through
            // WebClient, writing the body into destinationStream instead of parsing it.
            Uri endpointUri = CreateEndpointUri("get-package");

            // Prepare operationd arguments
            Dictionary<string, string> opParameters = new Dictionary<string, string>(){{ "data", JsonSerialization.FromDataContract(new GetPackage.Request() {
                        Name = package.Name,
                        Category = package.Category,
                        SubCategory = package.SubCategory,
                        Version = package.Version?.ToString() ?? string.Empty,
                    })}};

            // If the caller has requested resuming, tell the server
            Tuple<long, long> rangeHeader = null;

            // Only a positive resumePoint adds a range pair starting at that offset; zero or a
            // negative value downloads from the start.
            if(resumePoint > 0) {
                rangeHeader = new Tuple<long, long>(resumePoint, 0xFFFFFFFF);
            }

            // Optionally create a progress-reporter to forward progress report from IWebClient to this callers progress callback
            ThrottledProgress<WebRequestProgress> webProgressCallback = null;
            if(progressCallback != null) {
                // Gives ThrottledProgress a 500 ms interval and shifts byte counts by resumePoint,
                // so resuming at 1,000 with 500 bytes received reports 1,500 downloaded;
                // BytesTotalSize is passed on as the total.
                webProgressCallback = new ThrottledProgress<WebRequestProgress>((wrp) => progressCallback.Report(new PackageDownloadProgress(package, (ulong)(resumePoint + wrp.BytesRecieved), (ulong)wrp.BytesTotalSize)), TimeSpan.FromMilliseconds(500), TaskScheduler.Default);
            }

            // Invoke the API method
            await WebClient.PostAsync(endpointUri, opParameters, destinationStream, rangeHeader, TokenProvider, webProgressCallback, cancellationToken).ConfigureAwait(false);

            // A null progress callback leaves nothing to dispose here.
            webProgressCallback?.Dispose();
        }
    }
}
