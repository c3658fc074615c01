/*
 * Holds the description of one application: a required id and version, set once in the
 * constructor, plus a list of file entries that grows through AddFile and is exposed read-only.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.ApplicationServicing.Manifest
{
    /// <summary>
    /// Top level manifest that describes the entire application and all files etc
    /// </summary>
    public class ApplicationManifest : IManifest
    {
        public ApplicationManifest(string applicationId, Version version)
        {
            ApplicationId = applicationId ?? throw new ArgumentNullException(nameof(applicationId));
            Version = version ?? throw new ArgumentNullException(nameof(version));
        }

        public string ApplicationId { get; }

        public Version Version { get; }

        /// <summary>
        /// Exposes the live backing list, so files added later show up through references already
        /// handed out.
        /// </summary>
        public IReadOnlyList<IManifestFile> Files => mFiles;

        public void AddFile(IManifestFile file)
        {
            mFiles.Add(file);
        }

        private readonly List<IManifestFile> mFiles = new List<IManifestFile>();
    }
}
