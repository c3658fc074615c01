using System.Collections.Generic;

namespace IxriNo.ApplicationServicing.Manifest
{
    /// <summary>
    /// Defines the interface for a type that is used within a manifest and provides access to the collection of
    /// packages that can install it
    /// </summary>
    public interface IManifestEntry
    {
        /// <summary>
        /// The collection of packages that can be used to install this manifest entity
        /// </summary>
        IReadOnlyList<IManifestPackage> Packages { get; }
    }
}
