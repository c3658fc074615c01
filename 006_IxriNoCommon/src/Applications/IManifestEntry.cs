/*
 * Declares named manifest entries, file patches that add a target file, patch type and version
 * range, and an allocator that maps an entry to a package name.
 */
using System;

namespace IxriNo.Common.Applications
{
    public interface IManifestEntry
    {
        string Name { get; }
    }

    public interface IManifestFilePatch : IManifestEntry
    {
        ManifestFile File { get; }

        string PatchType { get; }

        Version FromVersion { get; }

        Version ToVersion { get; }
    }

    public interface IManifestPackageAllocator
    {
        string GetPackage(IManifestEntry manifestEntry);
    }
}
