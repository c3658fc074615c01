using System;
using System.Collections.Generic;

namespace IxriNo.ApplicationServicing.Manifest
{
    /// <summary>
    /// Defines an interface to a manifest entity that represents a means to modify a file
    /// </summary>
    public interface IManifestPackage : IManifestEntry
    {
        /// <summary>
        /// The name of the package that can be used to fetch it from a server
        /// </summary>
        string PackageName { get; }

        /// <summary>
        /// Describes the method that will be used to modify the file to move it to the target state,
        /// such as 'file', 'patch', 'vpatch', etc...
        /// </summary>
        string PackageType { get; }

        /// <summary>
        /// Describes the collection of checksums that must match a file in order for this
        /// package to be the package to use to modify the file
        /// </summary>
        IReadOnlyList<string> FromChecksums { get; }

        /// <summary>
        /// Describes the target checksum of the file when this package is applied
        /// </summary>
        string ToChecksum { get; }

        /// <summary>
        /// A grouping category for packages that will share a common file name for a given
        /// version, for example: 'Windows', 'Linux', etc...
        /// </summary>
        string? Category { get; }

        /// <summary>
        /// A sub-grouping category for packages that will share a common file name for a given
        /// version and category, for example: 'Game', 'Expansion1', 'Expansion2', etc...
        /// </summary>
        string? SubCategory { get; }

        /// <summary>
        /// The version of the package
        /// </summary>
        Version Version { get; }
    }
}
