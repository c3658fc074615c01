/*
 * Defines an asynchronous single-package download returning a string, with optional progress
 * reporting.
 */
using System;
using System.Threading.Tasks;

namespace IxriNo.Backend.Packages
{
    public interface IAsyncPackageDownloader
    {
        Task<string> DownloadPackageAsync(Package package, IProgress<PackageDownloadProgress> progressCallback = null);
    }
}
