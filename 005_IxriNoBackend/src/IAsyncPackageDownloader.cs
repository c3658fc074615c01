/*
 * Contract for downloading one package, optionally reporting progress, asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace IxriNo.Backend
{
	public interface IAsyncPackageDownloader
	{
		Task<string> DownloadPackageAsync(Package package, IProgress<PackageProgress> progressCallback = null);
	}
}
