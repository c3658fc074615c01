using System;
using System.Collections.Generic;

namespace IxriNo.ApplicationServicing.Manifest
{
    /// <summary>
    /// A type that represents an application manifest. An application manifest describes the various files that are
    /// installed as part of an application and the packages that can be used to modify them
    /// </summary>
    public interface IManifest
    {
        /// <summary>
        /// The identifier of the application described by this instance
        /// </summary>
        string ApplicationId { get; }

        /// <summary>
        /// The version of the application that this manifest describes
        /// This is the application version not the version of the manifest
        /// file itself
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// The collection of files that are part of the application installation
        /// </summary>
        IReadOnlyList<IManifestFile> Files { get; }
    }
}
