namespace IxriNo.Backend.Packages {
    /// <summary>
    /// Represents the state of a package's download
    /// </summary>
    public class PackageDownloadProgress {

        /// <summary>
        /// Package that is being downloaded
        /// </summary>
        public Package Package { get; }

        /// <summary>
        /// Gets the amount of bytes downloaded thus far
        /// </summary>
        public ulong BytesDownloaded { get; }

        /// <summary>
        /// Gets the expected total size of the download
        /// </summary>
        public ulong BytesTotal { get; }

        /// <summary>
        /// Holds values as passed, with no check that BytesDownloaded stays at or below BytesTotal.
        /// </summary>
        public PackageDownloadProgress(Package package, ulong bytesDownloaded, ulong bytesTotal) {
            Package = package;
            BytesDownloaded = bytesDownloaded;
            BytesTotal = bytesTotal;
        }
    }
}
