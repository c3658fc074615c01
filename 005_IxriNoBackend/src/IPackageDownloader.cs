/*
 * Contract for downloading several packages at once. It raises events for progress and completion,
 * both per package and overall, and it exposes the cache directory used.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.Backend
{
	public interface IPackageDownloader
	{
		event EventHandler<PackageDownloader.CompletedEventArgs> CompletedEvent;
		event EventHandler<PackageDownloader.PackageCompletedEventArgs> PackageCompletedEvent;
		event EventHandler<PackageDownloader.PackageProgressEventArgs> PackageProgressEvent;
		event EventHandler<PackageDownloader.ProgressEventArgs> ProgressEvent;

		string PackageCacheDirectory { get; }

		/// <summary>
		/// The userState object is passed through with the request.
		/// </summary>
		void DownloadPackagesAsync(IEnumerable<Package> packages, object userState);
	}
}
