/*
 * Downloads packages from the back-end into a local cache directory and keeps a file only once its
 * size and SHA-256 checksum match what the back-end reports. The awaitable path asks
 * 'get-package-details' about one package and reuses a valid cached file. Otherwise it finds a
 * resume offset from per-chunk checksums, streams 'get-package' into the file, and retries from
 * the new offset after failures that still made progress. The event path requests details for a
 * whole batch, then starts up to two downloads across thread-pool work items, tasks and timers.
 * One DownloadState is shared per batch, and its per-package records are updated under a lock on
 * that state. Each finished package starts the next outstanding one, and CompletedEvent fires once
 * nothing remains in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend.Models;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Interfaces.Web;

namespace IxriNo.Backend
{
  /// <summary>
  /// Both download APIs derive a package's file from package.GetLocalPath(PackageCacheDirectory),
  /// so a file partly written by one path can be validated or resumed by the other.
  /// </summary>
  public class PackageDownloader : BackendApiModel, IPackageDownloader, IAsyncPackageDownloader
  {
    /// <summary>
    /// Recomputed on each access from the application's data directory; every cached package path
    /// is derived beneath it.
    /// </summary>
    public string PackageCacheDirectory => System.IO.Path.Combine(mApplicationPaths.AppDataDirectory, "package-cache");

    /// <summary>
    /// Limits only how many downloads BeginPackageDownloading starts at once; after that, each
    /// completed package starts at most one more.
    /// </summary>
    private const int MAX_CONCURRENT_DOWNLOADS = 2;
    private const int API_VERSION = 1;

    /// <summary>
    /// 50 * 1024 = 51,200 bytes. A failed transfer is resumed automatically only if it wrote more
    /// than this since its last start, so a failure after exactly 51,200 new bytes is treated as
    /// final.
    /// </summary>
    private const uint AUTO_RESUME_THRESHOLD_BYTES = 50 * 1024;
    /// <summary>
    /// Pause before an automatic resume, used by both the awaited retry loop and the one-shot Timer
    /// in the event path.
    /// </summary>
    private const uint AUTO_RESUME_DELAY_MS = 1500;

    private readonly IApplicationPaths mApplicationPaths;
    /// <summary>
    /// Used only for the batch details request, which goes through the callback-style RequestAsync
    /// rather than PostAsync.
    /// </summary>
    private readonly IBackendWebClient mBackendWebClient;

    /// <summary>
    /// The base class and mBackendWebClient receive the same web client; a null webClient or
    /// applicationPaths throws before any request can be made.
    /// </summary>
    public PackageDownloader(IBackendWebClient webClient, IBackendConfiguration backendConfiguration, IApplicationPaths applicationPaths, IDiagnostics diagnostics)
      : base(webClient, backendConfiguration, diagnostics, "launcher", API_VERSION)
    {
      mBackendWebClient = webClient ?? throw new ArgumentNullException(nameof(webClient));
      mApplicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    /// <summary>
    /// Resolves the server's details for exactly one package, checks that they describe the
    /// requested package and carry no error, then hands off to DownloadPackageContentAsync. The
    /// returned string is the cache path of a file whose size and checksum have been validated;
    /// every failure surfaces as an exception, never as a null result.
    /// </summary>
    public async Task<string> DownloadPackageAsync(Package package, IProgress<PackageProgress> progressCallback = null)
    {
      // Get the metadata for the package from the back-end
      var apiParameters = new Dictionary<string, string>
      {
        ["data"] = Utilities.JsonSerialization.FromDataContract(new DataContracts.GetPackageDetails.Request
        {
          Packages = new[]
          {
            new DataContracts.GetPackageDetails.PackageDetails
            {
              // A null Version is sent as an empty string rather than left out.
              Name = package.Name,
              Category = package.Category,
              SubCategory = package.SubCategory,
              Version = package.Version != null ? package.Version.ToString() : string.Empty
            }
          }
        })
      };

      var packageDetailsResponse = await InvokeApiAsync<DataContracts.GetPackageDetails.Response>(cApiMethodGetPackageDetails, apiParameters).ConfigureAwait(false);

      // Expecting details for a single package in the response
      if (packageDetailsResponse.Packages.Length != 1)
      {
        // Zero entries and several entries both fail here, so no file is ever chosen from an
        // ambiguous response.
        throw new Exception($"Unexpected package count in '{cApiMethodGetPackageDetails}' API method response ({packageDetailsResponse.Packages.Length} instead of 1)");
      }
      var packageDetails = packageDetailsResponse.Packages[0];

      // Sanity check the package details correspond to the package we requested
      if (!DoPackageDetailsMatchPackage(package, packageDetails))
      {
        throw new Exception($"Package details returned from '{cApiMethodGetPackageDetails}' API method call didn't match the description of the requested package! (Requested {package.Category}.{package.SubCategory}.{package.Version}.{package.Name}, Got details for {packageDetails.Category}.{packageDetails.SubCategory}.{packageDetails.Version}.{packageDetails.Name}");
      }

      var error = packageDetails.Error;
      // A non-blank error from the server aborts before anything is written to the cache.
      if (!string.IsNullOrWhiteSpace(error))
      {
        throw new Exception($"Package details returned from '{cApiMethodGetPackageDetails}' API method call contained the following error: \'{error}\'");
      }

      return await DownloadPackageContentAsync(package, packageDetails, progressCallback).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns at once if the cached file already validates. Otherwise it writes into the cache
    /// file from either offset 0 or a verified chunk boundary, repeats request attempts while each
    /// failure still made progress, and validates the whole file at the end.
    /// </summary>
    private async Task<string> DownloadPackageContentAsync(Package package, DataContracts.GetPackageDetails.PackageDetails packageDetails, IProgress<PackageProgress> progressCallback = null)
    {
      // Check if we already have a copy of this package cached locally, in which case it may not require re-downloading!
      long resumePoint = 0;
      var packageCachePath = package.GetLocalPath(PackageCacheDirectory);
      if (File.Exists(packageCachePath))
      {
        if (await ValidateCachedFileAsync(packageCachePath, packageDetails.Size, packageDetails.Checksum).ConfigureAwait(false))
        {
          // File already exists and was valid, no further work to be done!
          return packageCachePath;
        }

        // Only reached for a file that exists but fails validation; a result of 0 means no trusted
        // prefix, and the file is recreated below.
        resumePoint = await CalculateResumePointAsync(packageCachePath, packageDetails.ChecksumChunkSize, packageDetails.ChecksumChunks).ConfigureAwait(false);
      }

      // Open a file stream in which to store the package contents from the back-end
      System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(packageCachePath));
      // Opening the existing file keeps its verified prefix for a resume, while File.Create
      // truncates it so a fresh download is not mixed with stale bytes.
      using (var fs = resumePoint > 0 ? File.Open(packageCachePath, FileMode.Open, FileAccess.ReadWrite) : File.Create(packageCachePath))
      {
        if (fs == null)
        {
          throw new Exception($"Failed to open file '{packageCachePath}' for writing");
        }

        // Each pass requests data from resumePoint; the loop ends on a successful request or
        // throws once a failed attempt added too little data.
        while (true)
        {
          // Request the package content from the back-end
          fs.Seek(resumePoint, System.IO.SeekOrigin.Begin);
          try
          {
            // The response is written at the stream's current position, which the Seek above set
            // to resumePoint.
            await RequestPackageContentFromBackend(package, fs, resumePoint, progressCallback).ConfigureAwait(false);
            break;
          }
          catch (Exception ex)
          {
            // Only resume if enough data came down since the last attempt
            var bytesDownloaded = fs.Position;
            // Example: resuming from 0, a failure with fs.Position at 60,000 gives 60,000 >
            // 51,200, so after the delay the next attempt starts at 60,000. A failure at 40,000
            // throws instead, with the original exception as the inner exception.
            if (bytesDownloaded - resumePoint <= AUTO_RESUME_THRESHOLD_BYTES)
            {
              throw new Exception($"Failed to download package from the web backend (Requested {package.Category}.{package.SubCategory}.{package.Version}.{package.Name})", ex);
            }
            // Pause between retry attempts, just in case it's something temporary
            await Task.Delay(TimeSpan.FromMilliseconds(AUTO_RESUME_DELAY_MS)).ConfigureAwait(false);

            // The next pass seeks to this offset and asks only for the bytes after it.
            resumePoint = bytesDownloaded;
          }
        }
      }

      // Validate the package that came down matches expectations
      if (!await ValidateCachedFileAsync(packageCachePath, packageDetails.Size, packageDetails.Checksum).ConfigureAwait(false))
      {
        // Thrown when the size or SHA-256 differ; the mismatching file stays in the cache and is
        // checked again, or resumed, on the next call.
        throw new Exception("Downloaded file did not match expected checksum!");
      }

      return packageCachePath;
    }

    /// <summary>
    /// Builds the 'get-package' POST and returns the web client's task without awaiting it, so any
    /// failure appears when the caller awaits; the response body goes into stream.
    /// </summary>
    private Task RequestPackageContentFromBackend(Package package, Stream stream, long resumePoint = 0, IProgress<PackageProgress> progressCallback = null)
    {
      // Build API path for the 'get-package' API method
      var requestUri = CreateApiMethodUri("get-package");

      // Build the API parameters for the request
      var requestParameters = new Dictionary<string, string>
      {
        ["data"] = Utilities.JsonSerialization.FromDataContract(new DataContracts.GetPackage.Request
        {
          Name = package.Name,
          Category = package.Category,
          SubCategory = package.SubCategory,
          Version = package.Version?.ToString() ?? string.Empty
        })
      };

      // Build (optional) data range for incomplete downloads
      Tuple<long, long> dataRange = null;
      if (resumePoint > 0)
      {
        // Open-ended range from resumePoint up to uint.MaxValue; with resumePoint 0 no range is
        // sent and the whole package is requested.
        dataRange = new Tuple<long, long>(resumePoint, uint.MaxValue);
      }

      // Build (optional) progress reporting callback
      Progress<WebRequestProgress> progress = null;
      if (progressCallback != null)
      {
        // BytesDownloaded adds resumePoint so progress counts from the start of the file. For
        // example, resuming at 3,145,728 with 1,000 bytes received reports 3,146,728.
        progress = new Progress<WebRequestProgress>(wrp => {
          progressCallback?.Report(
          new PackageProgress
          {
            Package = package,
            BytesDownloaded = (ulong)(resumePoint + wrp.BytesRecieved),
            BytesTotal = (ulong)wrp.BytesTotalSize,
          });
        });

      }
      // Request the package file content form the back-end API
      return WebClient.PostAsync(requestUri, requestParameters, stream, dataRange, progress);
    }

    /// <summary>
    /// Trusts the file up to the end of its last whole chunk only when that chunk's SHA-256 matches
    /// the server's entry for its offset; earlier chunks are not rehashed. Example: chunkSize
    /// 1,048,576 and a 3,670,016-byte file give numChunks 3 and startOffset 2,097,152. On a match,
    /// the resume point is 3,145,728 and the partial fourth chunk is rewritten.
    /// </summary>
    private static async Task<long> CalculateResumePointAsync(string packageCachePath, long chunkSize, IReadOnlyDictionary<long, string> chunkChecksums)
    {
      if (chunkSize <= 0) // Package doesn't support chunking for checksum validation, so we just always have to start from the beginning...
      {
        return 0;
      }

      using var fs = File.Open(packageCachePath, FileMode.Open, FileAccess.Read, FileShare.Read);
      if (fs == null || !fs.CanRead)
      {
        return 0;
      }

      // Integer division drops a trailing partial chunk, so a file shorter than one chunk gives 0
      // and the download restarts.
      var numChunks = fs.Length / chunkSize;
      if (numChunks <= 0)
      {
        return 0;
      }

      // No point validating the other chunks if the last chunk doesn't match up
      var startOffset = chunkSize * (numChunks - 1);
      // Having no checksum entry for that offset also means restarting from 0.
      if (chunkChecksums.ContainsKey(startOffset))
      {
        var expectedChecksum = chunkChecksums[startOffset];
        var actualChecksum = await Utilities.Hashing.Sha256HashAsHexAsync(fs, startOffset, chunkSize).ConfigureAwait(false);
        if (expectedChecksum.Equals(actualChecksum, StringComparison.OrdinalIgnoreCase))
        {
          return chunkSize * numChunks;
        }
      }

      return 0;
    }

    /// <summary>
    /// Compares the length first, so the full-file SHA-256 is computed only when the sizes agree;
    /// the hex comparison ignores case. Any exception while checking is rethrown as
    /// InvalidOperationException with the original inside.
    /// </summary>
    private async Task<bool> ValidateCachedFileAsync(string packageCachePath, uint packageSize, string packageChecksum)
    {
      try
      {
        var fileInfo = new FileInfo(packageCachePath);
        if (!File.Exists(packageCachePath)
          || packageSize != fileInfo.Length
        )
        {
          Diagnostics.LogWarning($"File size '{fileInfo.Length}' for cached package file '{packageCachePath}' didn't match expected size '{packageSize}'");
          return false;
        }

        var actualChecksum = await Utilities.Hashing.Sha256HashFileAsHexAsync(packageCachePath).ConfigureAwait(false);
        var checksumsMatch = packageChecksum.Equals(actualChecksum, StringComparison.OrdinalIgnoreCase);
        if (!checksumsMatch)
        {
          Diagnostics.LogWarning($"Checksum '{actualChecksum}' for cached package file '{packageCachePath}' didn't match expected checksum '{packageChecksum}'");
        }

        return checksumsMatch;
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException($"An error occurred calculating the checksum for cached package file '{packageCachePath}'", ex);
      }
    }

    /// <summary>
    /// Name and Category must match exactly under invariant culture. SubCategory and the version's
    /// string form may both be null, but a null on only one side is a mismatch.
    /// </summary>
    private static bool DoPackageDetailsMatchPackage(Package package, DataContracts.GetPackageDetails.PackageDetails packageDetails)
    {
      if (!(package.Name.Equals(packageDetails.Name, StringComparison.InvariantCulture)
        && package.Category.Equals(packageDetails.Category, StringComparison.InvariantCulture)
        ))
      {
        return false;
      }

      if (!(AreStringsEqualOrBothNull(package.SubCategory, packageDetails.SubCategory, StringComparison.InvariantCulture)
        && AreStringsEqualOrBothNull(package.Version?.ToString(), packageDetails.Version, StringComparison.InvariantCulture)
        ))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Two nulls count as equal and exactly one null as unequal; only two non-null strings reach
    /// the given comparison.
    /// </summary>
    private static bool AreStringsEqualOrBothNull(string s1, string s2, StringComparison stringComparison)
    {
      if (s1 == null && s2 == null)
      {
        return true;
      }

      if (s1 == null || s2 == null)
      {
        return false;
      }

      return s1.Equals(s2, stringComparison);
    }


        #region Legacy Methods and Structures

    /// <summary>
    /// Used by DownloadPackageAsync; the batch request in DownloadPackagesAsync writes the same
    /// method name literally.
    /// </summary>
    private const string cApiMethodGetPackageDetails = "get-package-details";

    /// <summary>
    /// Batch-wide progress; NotifyProgressEvent fills both byte counts by summing over every
    /// package in the batch.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
      public ulong BytesDownloaded { get; set; }
      public ulong BytesTotal { get; set; }
      public object UserState { get; set; }
    }

    public class CompletedEventArgs : EventArgs
    {
      public IEnumerable<Tuple<Package, string>> Packages { get; set; }
      /// <summary>
      /// Recomputed on each read; a package counts as failed whenever its error string is non-null,
      /// whatever its download state.
      /// </summary>
      public IEnumerable<Tuple<Package, string>> FailedPackages => Packages.Where(pe => null != pe.Item2);

      public object UserState { get; set; }
    }

    public class PackageProgressEventArgs : ProgressEventArgs
    {
      public Package Package { get; set; }
    }

    public class PackageCompletedEventArgs : EventArgs
    {
      public Package Package { get; set; }
      public string Error { get; set; }
      /// <summary>
      /// Success is defined only by the absence of an error string.
      /// </summary>
      public bool Success => null == Error;

      public object UserState { get; set; }
    }

    /// <summary>
    /// Per-batch state shared by every callback of one DownloadPackagesAsync call; the instance is
    /// also the lock object that guards its package records.
    /// </summary>
    private class DownloadState : IDisposable
    {
      public object userState;
      public List<PackageDownloadData> packages = new List<PackageDownloadData>();
      /// <summary>
      /// Receives the raw details response. GotPackageDetails closes it and sets it to null once it
      /// has been read, and Dispose skips it when it is null.
      /// </summary>
      public MemoryStream responseStream = new MemoryStream();

      /// <summary>
      /// The finalizer disposes the response stream if the batch was never disposed explicitly.
      /// </summary>
      ~DownloadState()
      {
        Dispose();
      }

      public void Dispose()
      {
        if (null != responseStream)
        {
          responseStream.Dispose();
          responseStream = null;
        }

        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// Pairs a package record with its batch, so callbacks that receive a single user-state object
    /// can reach both.
    /// </summary>
    private class PackageDownloadState
    {
      public DownloadState state;
      public PackageDownloadData packageData;
    }

    /// <summary>
    /// Mutable record for one package in a batch; it is filled from the details response and
    /// updated by the progress and completion callbacks.
    /// </summary>
    private class PackageDownloadData
    {
      public Package package;
      public string checksum;
      public uint size;
      /// <summary>
      /// Bytes counted as present in the cache file; when this equals size, the scheduler no longer
      /// treats the package as outstanding.
      /// </summary>
      public uint downloaded;
      public string error;
      /// <summary>
      /// Set while a download or file check is running, so PackageCompleted neither starts the
      /// package again nor declares the batch complete.
      /// </summary>
      public bool inProgress;
      public long checksumChunkSize;
      public IReadOnlyDictionary<long, string> checksumChunks;
      /// <summary>
      /// Offset the current request started from; progress adds received bytes to it, and the
      /// auto-resume threshold measures the bytes written since it.
      /// </summary>
      public uint lastResumedFrom;
    }

    /// <summary>
    /// These events may be raised from thread-pool threads, task continuations or timer callbacks
    /// rather than the caller's thread.
    /// </summary>
    public event EventHandler<ProgressEventArgs> ProgressEvent;

    public event EventHandler<CompletedEventArgs> CompletedEvent;

    public event EventHandler<PackageProgressEventArgs> PackageProgressEvent;

    public event EventHandler<PackageCompletedEventArgs> PackageCompletedEvent;

    /// <summary>
    /// Returns immediately. The details request completes through GotPackageDetails, which drives
    /// the rest of the batch and ends with CompletedEvent. The packages sequence is enumerated
    /// twice: once to build records and once for the request.
    /// </summary>
    public void DownloadPackagesAsync(IEnumerable<Package> packages, object userState)
    {
      var state = new DownloadState
      {
        userState = userState
      };

      foreach (var package in packages)
      {
        state.packages.Add(new PackageDownloadData
        {
          package = package
        });
      }

      var requestUri = CreateApiMethodUri("get-package-details");
      var requestParameters = new Dictionary<string, string>
      {
        ["data"] = Utilities.JsonSerialization.FromDataContract(new DataContracts.GetPackageDetails.Request
        {
          Packages = packages.Select(package => new DataContracts.GetPackageDetails.PackageDetails
          {
            Name = package.Name,
            Category = package.Category,
            SubCategory = package.SubCategory,
            Version = package.Version != null ? package.Version.ToString() : string.Empty
          }).ToArray()
        })
      };

      // The DownloadState is passed as user state so the callback can recover the batch.
      mBackendWebClient.RequestAsync(requestUri, state.responseStream, requestParameters, GotPackageDetails, null, state);
    }

    /// <summary>
    /// On a failed request or an unparsable response, every package is completed with an error code
    /// and the batch ends. Otherwise each returned entry is matched to its record by category,
    /// subcategory, version and name before downloading begins.
    /// </summary>
    private void GotPackageDetails(Uri url, Exception error, object userState)
    {

      var state = userState as DownloadState;
      if (null == state)
      {
        Diagnostics.LogError($"userState is not of expected type DownloadState. Actual type is {(null == userState ? "null" : userState.GetType().ToString())}");
        return;
      }

      if (null != error)
      {
        state.responseStream.Close();

        Diagnostics.LogError(error);
        foreach (var package in state.packages)
        {
          package.error = "api-request-failed";
          NotifyPackageCompleteEvent(package, state.userState);
        }

        NotifyCompletedEvent(state);
        return;
      }

      try
      {
        state.responseStream.Position = 0;
        var getPackageDetailsResponse = Utilities.JsonSerialization.ToDataContract<DataContracts.GetPackageDetails.Response>(state.responseStream);
        foreach (var package in getPackageDetailsResponse.Packages)
        {
          // Versions match when both are null or when the package's version string equals the
          // returned one; if the same package was requested twice, only the first matching record
          // receives the details.
          var packageData = state.packages.FirstOrDefault(p => ((p.package.Category == package.Category) && (p.package.SubCategory == package.SubCategory) && ((null != p.package.Version && p.package.Version.ToString() == package.Version) || ((null == p.package.Version && null == package.Version)))) && p.package.Name == package.Name);
          if (null == packageData)
          {
            Diagnostics.LogError($"Odd, got package details for an unrecognised package '{package.Category}.{package.SubCategory ?? "NULL"}.{package.Version ?? "NULL"}.{package.Name}'...");
          }
          else
          {
            packageData.error = package.Error;
            packageData.checksum = package.Checksum;
            packageData.size = package.Size;
            packageData.downloaded = 0;
            packageData.checksumChunkSize = package.ChecksumChunkSize;
            packageData.checksumChunks = package.ChecksumChunks;
          }
        }

        // A record with neither an error nor a checksum got no details, so it is completed here
        // with 'no-response-data'. The scheduler then skips it because it has an error.
        foreach (var noDetailsPackage in state.packages.Where(p => p.error == null && p.checksum == null))
        {
          noDetailsPackage.error = "no-response-data";
          NotifyPackageCompleteEvent(noDetailsPackage, state.userState);
        }

        // Package details response processed, time to download!
        BeginPackageDownloading(state);
      }
      catch (Exception ex)
      {
        Diagnostics.LogError("Failed to parse API package details response", ex);
        foreach (var package in state.packages)
        {
          package.error = "api-response-parse-failed";
          NotifyPackageCompleteEvent(package, state.userState);
        }

        NotifyCompletedEvent(state);
      }
      finally
      {
        // Runs after both the success and the parse-failure branches, releasing the buffer once
        // the response has been read.
        state.responseStream.Close();
        state.responseStream = null;
      }
    }

    /// <summary>
    /// Runs on the thread pool. It reports initial progress for packages without an error, then
    /// starts up to MAX_CONCURRENT_DOWNLOADS downloads; if nothing remains, it raises
    /// CompletedEvent directly.
    /// </summary>
    private void BeginPackageDownloading(DownloadState state)
    {
      ThreadPool.QueueUserWorkItem((o) =>
      {
        // Update everything to reflect progress as best we can
        foreach (var pdd in state.packages)
        {
          if (null != pdd.error)
          {
            continue;
          }

          NotifyPackageProgressEvent(pdd, state.userState);
        }
        NotifyProgressEvent(state);

        // Begin downloading packages up to the limit of the maximum number of simultaneous downloads
        // (or the packages themselves if there are less than MAX_CONCURRENT_DOWNLOADS outstanding)
        var packagesRemaining = state.packages.Where(p => (p.downloaded != p.size) && p.error == null);
        if (packagesRemaining.Count() == 0)
        {
          NotifyCompletedEvent(state);
          return;
        }

        for (var i = 0; i < MAX_CONCURRENT_DOWNLOADS && i < packagesRemaining.Count(); ++i)
        {
          var package = packagesRemaining.ElementAt(i);
          DownloadPackage(state, package);
        }
      });
    }

    /// <summary>
    /// Blocks on the resume-point calculation. A positive result resumes from one byte before that
    /// point; otherwise the file is downloaded again from the start.
    /// </summary>
    private void ResumeOrReplaceLocalFile(PackageDownloadState pds)
    {
      var resumePoint = CalculateResumePointAsync(pds.packageData).Result;
      if (resumePoint > 0)
      {
        // Resume the prior download from the calculated resume point
        pds.packageData.downloaded = (uint)resumePoint - 1;
        ResumeDownloadPackage(pds.state, pds.packageData);
      }
      else
      {
        // Restart the download from scratch
        BeginDownloadPackage(pds);
      }
    }

    /// <summary>
    /// Marks the record as in progress under the batch lock, then either checks an existing cache
    /// file asynchronously or starts a fresh download. A valid file completes the package without a
    /// request; an invalid or unreadable file goes to resume-or-replace, and a failure there falls
    /// back to a full restart.
    /// </summary>
    private void DownloadPackage(DownloadState state, PackageDownloadData pdd, bool bSkipChecksum = false)
    {
      lock (state)
      {
        pdd.inProgress = true;

        var localpath = pdd.package.GetLocalPath(PackageCacheDirectory);
        var packageState = new PackageDownloadState
        {
          state = state,
          packageData = pdd
        };

        try
        {
          if (!bSkipChecksum
            && File.Exists(localpath))
          {
            // The continuation is not covered by this lock; PackageCompleted and
            // ResumeDownloadPackage lock the batch themselves.
            ValidateLocalFileAsync(pdd).ContinueWith(t =>
            {
              // A faulted check is logged and then handled like a failed check, falling through to
              // resume-or-replace.
              if (t.IsFaulted)
              {
                Diagnostics.LogError(t.Exception);
              }
              else if (t.Result)
              {
                // File is good!
                pdd.downloaded = pdd.size;

                NotifyPackageProgressEvent(pdd, state.userState);
                PackageCompleted(state, pdd);
                return;
              }

              try
              {
                ResumeOrReplaceLocalFile(packageState);
              }
              catch (Exception ex)
              {
                Diagnostics.LogError($"An error occurred calculating the resume point for package '{pdd.package.ToString()}'", ex);
                BeginDownloadPackage(packageState);
              }
            });

            return;
          }
        }
        catch (Exception)
        {
          // Ignore IO failures and just try and re-download the package
        }


        // Reached when checksum checking is skipped, when no file exists, or when starting the
        // check threw.
        BeginDownloadPackage(packageState);
      }
    }

    /// <summary>
    /// Recreates the cache file empty and streams the whole package into it on a background task;
    /// success or failure is reported through BackendWebClient_DownloadComplete with the same
    /// PackageDownloadState.
    /// </summary>
    private void BeginDownloadPackage(PackageDownloadState pds)
    {
      var localpath = pds.packageData.package.GetLocalPath(PackageCacheDirectory);

      var requestUri = CreateApiMethodUri("get-package");
      var requestParameters = new Dictionary<string, string>
      {
        ["data"] = Utilities.JsonSerialization.FromDataContract(new DataContracts.GetPackage.Request
        {
          Name = pds.packageData.package.Name,
          Category = pds.packageData.package.Category,
          SubCategory = pds.packageData.package.SubCategory,
          Version = pds.packageData.package.Version != null ? pds.packageData.package.Version.ToString() : string.Empty
        })
      };

      Task.Run(async () =>
      {
        try
        {
          System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(localpath));
          // File.Create truncates any earlier partial content.
          using (var fs = File.Create(localpath))
          {
            if (null == fs)
            {
              throw new Exception($"Failed to open file '{localpath}' for writing");
            }

            var progress = new Progress<WebRequestProgress>(WebClient_DownloadProgress);
            // No data range is sent, so the whole package is requested; pds is passed as the user
            // state that WebClient_DownloadProgress reads back from each progress report.
            await WebClient.PostAsync(requestUri, requestParameters, fs, null, progress, pds).ConfigureAwait(false);
          }

          BackendWebClient_DownloadComplete(requestUri, null, pds);
        }
        catch (Exception ex)
        {
          Diagnostics.LogError($"An error occurred initiating the download of package '{pds.packageData.package.ToString()}'", ex);
          BackendWebClient_DownloadComplete(requestUri, ex, pds);
        }
      });

      // Reported right after the task is scheduled, before any bytes arrive.
      NotifyPackageProgressEvent(pds.packageData, pds.state.userState);
    }

    /// <summary>
    /// Under the batch lock, records the starting offset in lastResumedFrom and requests the bytes
    /// from pdd.downloaded onward into the existing file, keeping the bytes before it.
    /// </summary>
    private void ResumeDownloadPackage(DownloadState state, PackageDownloadData pdd)
    {
      lock (state)
      {
        var localpath = pdd.package.GetLocalPath(PackageCacheDirectory);

        var requestUri = CreateApiMethodUri("get-package");
        var requestParameters = new Dictionary<string, string>
        {
          ["data"] = Utilities.JsonSerialization.FromDataContract(new DataContracts.GetPackage.Request
          {
            Name = pdd.package.Name,
            Category = pdd.package.Category,
            SubCategory = pdd.package.SubCategory,
            Version = pdd.package.Version != null ? pdd.package.Version.ToString() : string.Empty
          })
        };

        var packageState = new PackageDownloadState
        {
          state = state,
          packageData = pdd
        };

        var resumeFrom = pdd.downloaded;
        pdd.lastResumedFrom = resumeFrom;

        Task.Run(async () =>
        {
          try
          {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(localpath));
            // FileMode.Open requires the file to exist; if it was removed, the exception reaches
            // the completion handler as a failed attempt.
            using (var fs = File.Open(localpath, FileMode.Open, FileAccess.ReadWrite))
            {
              if (null == fs)
              {
                throw new Exception($"Failed to open file '{localpath}' for writing");
              }
              
              fs.Seek(resumeFrom, System.IO.SeekOrigin.Begin);

              var progress = new Progress<WebRequestProgress>(WebClient_DownloadProgress);
              // Open-ended range from the resume offset up to uint.MaxValue.
              var dataRange = new Tuple<long, long>(resumeFrom, uint.MaxValue);
              await WebClient.PostAsync(requestUri, requestParameters, fs, dataRange, progress, packageState).ConfigureAwait(false);
            }
            
            BackendWebClient_DownloadComplete(requestUri, null, packageState);
          }
          catch (Exception ex)
          {
            Diagnostics.LogError($"An error occurred resuming the download of package '{packageState.packageData.package.ToString()}'", ex);
            BackendWebClient_DownloadComplete(requestUri, ex, packageState);
          }
        });

        NotifyPackageProgressEvent(pdd, state.userState);
      }
    }

    /// <summary>
    /// Performs the same last-chunk check as the static overload, taking the chunk size and
    /// checksums from the record. An exception here reaches DownloadPackage's continuation, which
    /// then restarts the download from scratch.
    /// </summary>
    private async Task<long> CalculateResumePointAsync(PackageDownloadData packageData)
    {
      var chunkSize = packageData.checksumChunkSize;
      if (chunkSize <= 0) // Package doesn't support chunking for checksum validation, so we just always have to start from the beginning...
      {
        return 0;
      }

      var localpath = packageData.package.GetLocalPath(PackageCacheDirectory);
      using (var fs = File.Open(localpath, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        if (null == fs || !fs.CanRead)
        {
          return 0;
        }

        var numChunks = fs.Length / chunkSize;
        if (numChunks <= 0)
        {
          return 0;
        }

        // No point validating the other chunks if the last chunk doesn't match up
        var startOffset = chunkSize * (numChunks - 1);
        if (packageData.checksumChunks.ContainsKey(startOffset))
        {
          var lastChunkChecksum = packageData.checksumChunks[startOffset];
          var calculatedLastChunkChecksum = await Utilities.Hashing.Sha256HashAsHexAsync(fs, startOffset, chunkSize);
          if (lastChunkChecksum.Equals(calculatedLastChunkChecksum, StringComparison.OrdinalIgnoreCase))
          {
            return chunkSize * numChunks;
          }
        }
      }

      return 0;
    }

    /// <summary>
    /// Downloaded bytes are the request's start offset plus the bytes received in this request. For
    /// example, a resume from 51,300 with 2,000 bytes received reports 53,300.
    /// </summary>
    private void WebClient_DownloadProgress(WebRequestProgress progress)
    {
      var packageState = progress.UserState as PackageDownloadState;
      if (null == packageState)
      {
        Diagnostics.LogError($"userState is not of expected type PackageDownloadState. Actual type is {(null == progress.UserState ? "null" : progress.UserState.GetType().ToString())}");
        return;
      }

      packageState.packageData.downloaded = packageState.packageData.lastResumedFrom + (uint)progress.BytesRecieved;

      NotifyPackageProgressEvent(packageState.packageData, packageState.state.userState);
      NotifyProgressEvent(packageState.state);
    }

    /// <summary>
    /// Final step for each request. A failure that wrote more than the threshold since
    /// lastResumedFrom schedules a resume after the delay; a smaller failure records
    /// 'download-failed' and completes the package. On success, the full file is validated before
    /// completion.
    /// </summary>
    private void BackendWebClient_DownloadComplete(Uri url, Exception error, object userState)
    {
      var packageState = userState as PackageDownloadState;
      if (null == packageState)
      {
        Diagnostics.LogError($"userState is not of expected type PackageDownloadState. Actual type is {(null == userState ? "null" : userState.GetType().ToString())}");
        return;
      }

      var state = packageState.state;
      var pdd = packageState.packageData;

      if (null != error)
      {
        // Error downloading package
        var resumeFrom = pdd.downloaded;
        // Bytes written since the current request started; this alone decides between auto-resume
        // and giving up.
        var bytesDownloaded = resumeFrom - pdd.lastResumedFrom;
        if (bytesDownloaded > AUTO_RESUME_THRESHOLD_BYTES)
        {
          // If a reasonably large amount of data came down before the failure,
          // then we'll attempt to resume it automatically
          var timer = default(Timer);
          // One-shot timer (period Timeout.Infinite) that resumes from pdd.downloaded and then
          // disposes itself.
          timer = new Timer((o) => {
            ResumeDownloadPackage(state, pdd);
            timer.Dispose();
          }, null, AUTO_RESUME_DELAY_MS, Timeout.Infinite);

          return;
        }
        else
        {
          pdd.error = "download-failed";
          var package = pdd.package;
          Diagnostics.LogError($"Failed to download the following package from the web backend; Name = {package.Name}, Category = {package.Category}, SubCategory = {(null == package.SubCategory ? "null" : package.SubCategory)}, Version = {(null == package.Version ? "null" : package.Version.ToString())}", error);

          PackageCompleted(state, pdd);
          return;
        }
      }

      // Validate the package that came down matches expectations
      pdd.downloaded = pdd.size;
      // The download is counted as complete before validation, so the scheduler stops treating it
      // as outstanding even when validation then records 'checksum-io-error' or
      // 'invalid-checksum'.
      ValidateLocalFileAsync(pdd).ContinueWith(t =>
      {
        if (t.IsFaulted)
        {
          Diagnostics.LogError(t.Exception);
          packageState.packageData.error = "checksum-io-error";
        }
        else
        {
          var checksumVerified = t.Result;
          if (!checksumVerified)
          {
            packageState.packageData.error = "invalid-checksum";
          }
        }

        PackageCompleted(packageState.state, packageState.packageData);
      });
    }

    /// <summary>
    /// Under the batch lock, clears the in-progress flag, reports the package and starts the next
    /// outstanding idle package. CompletedEvent fires only when no package is outstanding and none
    /// is in progress. Taking the lock again inside DownloadPackage works because Monitor locks are
    /// reentrant on the same thread.
    /// </summary>
    private void PackageCompleted(DownloadState state, PackageDownloadData packageData)
    {
      lock (state)
      {
        packageData.inProgress = false;
        NotifyPackageCompleteEvent(packageData, state.userState);

        var nextPackage = state.packages.Where(p => (p.downloaded != p.size) && p.error == null && !p.inProgress).FirstOrDefault();
        if (null != nextPackage)
        {
          DownloadPackage(state, nextPackage);
        }
        else if (0 == state.packages.Where(p => p.inProgress).Count())
        {
          NotifyCompletedEvent(state);
        }
      }
    }

    /// <summary>
    /// Performs the same size-then-SHA-256 check as ValidateCachedFileAsync, against the size and
    /// checksum stored in the record.
    /// </summary>
    private async Task<bool> ValidateLocalFileAsync(PackageDownloadData pdd)
    {
      var localFilePath = pdd.package.GetLocalPath(PackageCacheDirectory);
      try
      {
        var fileInfo = new FileInfo(localFilePath);
        if (!File.Exists(localFilePath)
          || pdd.size != fileInfo.Length
        )
        {
          Diagnostics.LogWarning($"File size '{fileInfo.Length}' for downloaded package '{localFilePath}' didn't match expected size '{pdd.size}'");
          return false;
        }

        var actualChecksum = await Utilities.Hashing.Sha256HashFileAsHexAsync(localFilePath).ConfigureAwait(false);
        var checksumsMatch = pdd.checksum.Equals(actualChecksum, StringComparison.OrdinalIgnoreCase);
        if (!checksumsMatch)
        {
          Diagnostics.LogWarning($"Checksum '{actualChecksum}' for downloaded package '{localFilePath}' didn't match expected checksum '{pdd.checksum}'");
        }

        return checksumsMatch;
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException($"An error occurred calculating the checksum for downloaded package '{localFilePath}'", ex);
      }
    }

    /// <summary>
    /// Totals cover every package in the batch, including failed ones, so BytesDownloaded may stay
    /// below BytesTotal when a batch ends with errors.
    /// </summary>
    private void NotifyProgressEvent(DownloadState state)
    {
      ProgressEvent?.Invoke(this, new ProgressEventArgs
      {
        BytesTotal = (ulong)state.packages.Sum(pdd => pdd.size),
        BytesDownloaded = (ulong)state.packages.Sum(pdd => pdd.downloaded),

        UserState = state.userState
      });
    }

    /// <summary>
    /// Builds the list at once, so handlers see a snapshot of each package's error as it stands
    /// now.
    /// </summary>
    private void NotifyCompletedEvent(DownloadState state)
    {
      CompletedEvent?.Invoke(this, new CompletedEventArgs
      {
        Packages = state.packages.Select(pdd => new Tuple<Package, string>(pdd.package, pdd.error)).ToList(),

        UserState = state.userState
      });
    }

    /// <summary>
    /// Reports the record's current counters; called before, during and after each download.
    /// </summary>
    private void NotifyPackageProgressEvent(PackageDownloadData pdd, object userState)
    {
      PackageProgressEvent?.Invoke(this, new PackageProgressEventArgs
      {
        Package = pdd.package,
        BytesTotal = pdd.size,
        BytesDownloaded = pdd.downloaded,

        UserState = userState
      });
    }

    /// <summary>
    /// Error is null for a package that succeeded.
    /// </summary>
    private void NotifyPackageCompleteEvent(PackageDownloadData pdd, object userState)
    {
      PackageCompletedEvent?.Invoke(this, new PackageCompletedEventArgs
      {
        Package = pdd.package,
        Error = pdd.error,

        UserState = userState
      });
    }

        #endregion
  }
}
