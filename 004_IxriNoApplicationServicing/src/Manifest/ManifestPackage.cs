/*
 * Describes one downloadable package that takes a file from any of its FromChecksums states to
 * ToChecksum. A package with no from checksums is treated as a clean install. Name, type and
 * target checksum are required, while category, sub-category and version may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.ApplicationServicing.Manifest
{
    public class ManifestPackage : ManifestEntryBase, IManifestPackage
    {
        /// <summary>
        /// Passes null as category, so packages built this way carry no category or sub-category.
        /// </summary>
        public ManifestPackage(string name, string type, string checksum, IReadOnlyList<string>? fromChecksums = null, Version version = null)
            : this(name, type, checksum, fromChecksums, null, version: version)
        {
        }

        public ManifestPackage(string name, string type, string toChecksum, IReadOnlyList<string>? fromChecksums, string category, string subCategory = null, Version version = null)
        {
            PackageName = name ?? throw new ArgumentNullException(nameof(name));
            Category = category;
            SubCategory = subCategory;
            Version = version;
            PackageType = type ?? throw new ArgumentNullException(nameof(type));
            // A null list becomes an empty one, so FromChecksums is never null and a missing list
            // also means a clean install.
            FromChecksums = fromChecksums ?? Array.Empty<string>();
            ToChecksum = toChecksum ?? throw new ArgumentNullException(nameof(toChecksum));

            // An empty string among the from checksums marks the state "file absent". If it is the
            // only entry, for example [""], the list becomes empty and the package counts as a
            // clean install; ["", "abc"] throws instead.
            if (FromChecksums.Count > 0 && FromChecksums.Contains(string.Empty))
            {
                if (FromChecksums.Count == 1)
                {
                    FromChecksums = Array.Empty<string>();
                }
                else
                {
                    throw new InvalidOperationException("A clean install package cannot have additional from checksum states");
                }
            }
        }

        public string PackageName { get; }

        public string PackageType { get; }

        public string ToChecksum { get; }

        public IReadOnlyList<string> FromChecksums { get; }

        public string Category { get; }

        public string SubCategory { get; }

        public Version Version { get; }
    }
}
