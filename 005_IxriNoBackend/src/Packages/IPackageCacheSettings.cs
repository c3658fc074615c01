namespace IxriNo.Backend.Packages
{
    public interface IPackageCacheSettings
    {
        /// <summary>
        /// Absolute path to package cache directory.
        /// </summary>
        string PackageCacheDirectoryPath { get; set; }
    }
}
