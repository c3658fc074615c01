/*
 * Declares a local package cache: listing, presence checks, per-package paths, and removal of one
 * package or all.
 */
using System.Collections.Generic;

namespace IxriNo.Backend.Packages
{
    public interface IPackageCache 
    {
        IEnumerable<Package> EnumeratePackages();
        bool IsPackageAvailable(Package package);
        string GetCachePath(Package package);
        void ClearCache();
        void RemoveFromCache(Package package);
    }
}
