/*
 * Maps packages to files under the configured cache directory, and maps those files back to
 * packages. GetCachePath builds directory/category/[subcategory]/[version]/name.package.
 * EnumeratePackages walks every file below the root and parses paths of that shape back into
 * packages with a regex. Availability checks, single removals and clearing the cache all go
 * through GetCachePath and the injected file system, which defaults to a new FileSystem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxriNo.Utilities.Abstractions;

namespace IxriNo.Backend.Packages
{
    public class PackageCache : IPackageCache
    {
        private readonly IPackageCacheSettings mSettings;
        private readonly IFileSystem mFileSystem;


        public PackageCache(IPackageCacheSettings settings, IFileSystem fileSystem = null)
        {
            mSettings = settings ?? throw new ArgumentNullException(nameof(settings));
            mFileSystem = fileSystem ?? new FileSystem();
        }

        public IEnumerable<Package> EnumeratePackages()
        {
            var rootPath = Path.GetFullPath(mSettings.PackageCacheDirectoryPath).TrimEnd(new[] { '\\', '/' });
            // Skips the root prefix plus one separator by length. It then captures the category,
            // an optional subcategory, an optional version of three or four numbers, and the name
            // before '.package'. The subcategory group is lazy, so a single middle folder that
            // looks like a version is taken as the version. Example: root/Games/1.2.3/Core.package
            // gives category Games, version 1.2.3 and name Core, while root/Games/Sub/Core.package
            // gives subcategory Sub. Deeper folders do not match and are skipped.
            var packagePattern = new Regex($@"^.{{{rootPath.Length + 1}}}([^\\/]+)[\\/](?:([^\\/]+)[\\/])??(?:(\d+\.\d+\.\d+(?:\.\d+)?)[\\/])?([^\\/]+)\.package$");

            foreach (var file in mFileSystem.EnumerateFiles(rootPath, "*", SearchOption.AllDirectories))
            {
                var match = packagePattern.Match(file);
                if (!match.Success)
                    continue;

                // A matched segment that holds characters Package rejects makes the constructor
                // throw, which ends the enumeration.
                yield return new Package(match.Groups[4].Value, match.Groups[1].Value,
                    match.Groups[2].Success ? match.Groups[2].Value : null,
                    match.Groups[3].Success ? Version.Parse(match.Groups[3].Value) : null);
            }
        }

        public bool IsPackageAvailable(Package package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            return mFileSystem.FileExists(GetCachePath(package));
        }

        public string GetCachePath(Package package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            if (string.IsNullOrWhiteSpace(mSettings.PackageCacheDirectoryPath))
                throw new InvalidOperationException("Package cache directory path not set");

            // Null parts are filtered out, so a missing subcategory or version removes that folder
            // level instead of reaching Path.Combine, which throws on a null element.
            return Path.Combine(new List<string> {
                mSettings.PackageCacheDirectoryPath,
                package.Category,
                package.SubCategory,
                package.Version?.ToString(),
                package.Name + ".package",
            }.Where(x => x != null).ToArray());
        }

        /// <summary>
        /// Only files that parse as packages are removed; other files and all folders are left in
        /// place.
        /// </summary>
        public void ClearCache()
        {
            foreach (var package in EnumeratePackages())
                RemoveFromCache(package);
        }

        public void RemoveFromCache(Package package)
        {
            mFileSystem.TryDeleteFile(GetCachePath(package));
        }
    }
}
