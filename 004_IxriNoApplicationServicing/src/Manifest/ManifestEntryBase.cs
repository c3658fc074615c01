/*
 * Gives manifest entries a list of packages that starts empty and only grows through AddPackage.
 * AddPackage rejects null, so every item in Packages is non-null.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.ApplicationServicing.Manifest
{
    /// <summary>
    /// Base class that provides common methods for package containing types
    /// </summary>
    public abstract class ManifestEntryBase : IManifestEntry
    {
        protected ManifestEntryBase()
        {
        }

        public IReadOnlyList<IManifestPackage> Packages => mPackages;

        public void AddPackage(IManifestPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            mPackages.Add(package);
        }

        private readonly List<IManifestPackage> mPackages = new List<IManifestPackage>();
    }
}
