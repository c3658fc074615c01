/*
 * Defines per-package byte progress and an extension that starts a download for every package
 * before awaiting any of them, so the downloads run concurrently and share one progress callback.
 * The await faults if any download fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxriNo.Backend
{
	public class PackageProgress
	{
		public Package Package
		{
			get;
			set;
		}

		public ulong BytesDownloaded
		{
			get;
			set;
		}

		public ulong BytesTotal
		{
			get;
			set;
		}
	}

	public static class IPackageDownloaderExtensions
	{
		public static async Task DownloadPackagesAsync(this IAsyncPackageDownloader packageDownloader, IEnumerable<Package> packages, IProgress<PackageProgress> progressCallback)
		{
			var tasks = new List<Task>();
			foreach (var package in packages)
			{
				tasks.Add(packageDownloader.DownloadPackageAsync(package, progressCallback));
			}
			await Task.WhenAll(tasks);
		}
	}
}
