/*
 * Downloads packages through a shared static cache and turns each downloaded file into a usable
 * object: an Icon for names ending in .ico, an XmlDocument for .xml, otherwise the file path
 * itself. Load finds or creates a Resource under a static lock. The private constructor starts the
 * download at once. The download continuation calls LoadResource, and the download and load paths
 * finish by calling NotifyComplete, which raises the completed event for every caller that
 * subscribed while the download was in flight.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Unity;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Launcher
{
    internal class Resource
    {
        #region Public Delegates
        /// <summary>
        /// Reports whether loading succeeded, along with the Resource itself and the userState
        /// given when it was created.
        /// </summary>
        public delegate void ResourceLoadedHandler(bool bSuccess, Resource resource, object userState);
        /// <summary>
        /// Forwards the downloader's byte counts together with the creator's userState.
        /// </summary>
        public delegate void ResourceDownloadingProgressHandler(UInt64 bytes, UInt64 totalBytes, object userState);
        #endregion

        #region Public Methods

        /// <summary>
        /// A loaded cache entry answers the callback at once, on the calling thread, while both
        /// locks are held. An entry still downloading gains the callback and progress handler as
        /// subscribers. An entry that is neither is dropped and a fresh download starts.
        /// </summary>
        public static void Load(Package package, ResourceLoadedHandler callback, object userState = null, ResourceDownloadingProgressHandler progressHandler = null)
        {
            lock (msResourcesCacheLock)
            {
                // The linear scan compares packages with Equals, so each equal package maps to at
                // most one entry.
                var cached = msResourcesCache.FirstOrDefault(rc => rc.Item1.Equals(package));
                if (cached != null)
                {
                    var resource = cached.Item2;
                    // Locking the instance serializes this check among concurrent Load calls for
                    // the same entry.
                    lock (resource)
                    {
                        if (resource.ResourceObject != null)
                        {
                            callback.Invoke(true, resource, userState);
                            return;
                        }

                        if (resource.IsDownloading)
                        {
                            resource.CompletedCallback += callback;
                            if (progressHandler != null) resource.ProgressCallback += progressHandler;
                            return;
                        }

                        // Removing the entry lets the new Resource below replace it, so a failed
                        // download is retried on the next Load.
                        msResourcesCache.Remove(cached);
                    }
                }

                // The constructor starts downloading before the entry is added. The cache lock
                // stays held, so no other Load can start a second download for this package
                // meanwhile.
                var newResource = new Resource(package, callback, userState,
                    App.RootContainer.Resolve<IPackageDownloader>(),
                    App.RootContainer.Resolve<IDiagnostics>());
                if (progressHandler != null)
                {
                    newResource.ProgressCallback += progressHandler;
                }
                msResourcesCache.Add(new Tuple<Package, Resource>(package, newResource));
            }
        }

        #endregion

        #region Public Properties

        public Package          Package         { get; }
        /// <summary>
        /// Stays null until loading succeeds, then holds an Icon, an XmlDocument or the local file
        /// path.
        /// </summary>
        public object           ResourceObject  { get; private set; }
        public object           UserState       { get; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Multicast: the creator's callback plus each callback added by Load while downloading.
        /// </summary>
        private event ResourceLoadedHandler     CompletedCallback;
        public event ResourceDownloadingProgressHandler ProgressCallback;
        /// <summary>
        /// Set before the download starts and cleared when it ends or fails to start. Load uses it
        /// to choose between subscribing and restarting.
        /// </summary>
        private bool                            IsDownloading   { get; set; }

        #endregion

        #region Private Members

        /// <summary>
        /// Holds every package requested so far, paired with its Resource. It is guarded by
        /// msResourcesCacheLock.
        /// </summary>
        private static readonly List<Tuple<Package, Resource>> msResourcesCache 
            = new List<Tuple<Package, Resource>>();
        private static readonly object msResourcesCacheLock = new object();

        private readonly IPackageDownloader mPackageDownloader;
        private readonly IDiagnostics mDiagnostics;

        #endregion

        #region Private Constructors

        private Resource(Package package, ResourceLoadedHandler callback, object userState, IPackageDownloader packageDownloader, IDiagnostics diagnostics)
        {
            mPackageDownloader = packageDownloader ?? throw new ArgumentNullException("packageDownloader");
            mDiagnostics = diagnostics ?? throw new ArgumentNullException("diagnostics");

            Package = package;
            UserState = userState;
            CompletedCallback += callback;
            DownloadResource();
        }

        #endregion

        #region Private Methods

        private void LoadResource(string filePath)
        {
            string extension = null;
            // Takes the text after the last dot and needs at least one character before it.
            // "icons.app.ico" gives "ico", while "readme" or ".xml" give no match and fall through
            // to the path case.
            var match = Regex.Match(Package.Name, @".+\.([^\.]+)$", RegexOptions.CultureInvariant);
            if (match.Success) extension = match.Groups[1].Value;

            if (!String.IsNullOrEmpty(extension))
            {
                if (extension.Equals("ico", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Picks the image in the file that is closest to 64 by 64 pixels.
                        var icon = new Icon(filePath, new Size(64, 64));
                        if (icon != null)
                        {
                            ResourceObject = icon;
                        }
                    }
                    catch (Exception error)
                    {
                        mDiagnostics.LogError($"Failed to load icon from resource file '{Package.Name}'", error);
                        NotifyComplete(false);
                        return;
                    }

                    NotifyComplete(true);
                    return;
                }

                if (extension.Equals("xml", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // The null resolvers keep the document and the reader from fetching
                        // external entities or DTDs.
                        var xData = new XmlDocument {XmlResolver = null};
                        using (Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (XmlReader xreader = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null }))
                        {
                            xData.Load(xreader);
                        }

                        ResourceObject = xData;
                    }
                    catch (Exception error)
                    {
                        mDiagnostics.LogError($"Failed to load XML data from resource file '{Package.Name}'", error);
                        NotifyComplete(false);
                        return;
                    }

                    NotifyComplete(true);
                    return;
                }
            }

            // Other extensions, or none, succeed with the downloaded file's path as the resource
            // object.
            ResourceObject = filePath;
            NotifyComplete(true);
        }

        private void DownloadResource()
        {
            try
            {
                IsDownloading = true;
                ResourceObject = null;

                // Progress<T> posts each report to the synchronization context captured here, if
                // there is one.
                var progress = new Progress<PackageDownloadProgress>((p) =>
                {
                    ProgressCallback?.Invoke(p.BytesDownloaded, p.BytesTotal, UserState);
                });
                // TaskScheduler.Current is read at this call, so the continuation and LoadResource
                // run on that scheduler.
                mPackageDownloader.DownloadPackageAsync(Package, progress).ContinueWith(t =>
                {
                    // Clearing this first lets a later Load see a failed entry as neither loaded
                    // nor downloading and replace it.
                    IsDownloading = false;

                    if (t.IsFaulted || t.IsCanceled)
                    {
                        mDiagnostics.LogError($"Failed to download resource file '{Package.Name}'", t.Exception);
                        NotifyComplete(false);
                        return;
                    }
                    else
                    {
                        LoadResource(t.Result);
                    }
                }, CancellationToken.None, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current);
            }
            catch (Exception error)
            {
                // This runs when DownloadPackageAsync throws instead of returning a task. The
                // callbacks then fire inside the constructor, before Load caches the entry.
                IsDownloading = false;
                mDiagnostics.LogError($"Failed to start download of resource file '{Package.Name}'", error);
                NotifyComplete(false);
                return;
            }
        }

        /// <summary>
        /// Every subscriber receives the creator's UserState, including subscribers added by Load
        /// calls that passed their own userState.
        /// </summary>
        private void NotifyComplete(bool success)
        {
            CompletedCallback?.Invoke(success, this, UserState);
        }

        #endregion
    }
}
