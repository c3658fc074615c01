/*
 * Package cache manager holding a cache path and a file-system abstraction. The one-argument
 * constructor supplies a new FileSystem; enumeration returns a fresh list per call.
 */
using System.Collections.Generic;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Abstractions;

namespace IxriNo.Backend.PackageCache
{
	public class CacheManager : ICacheManager
	{
		private string cachePath;
		private IFileSystem fileSystem;

		public CacheManager(string cachePath) : this(cachePath, new FileSystem())
		{
		}

		public CacheManager(string cachePath, IFileSystem fileSystem)
		{
			this.cachePath = cachePath;
			this.fileSystem = fileSystem;
		}

		public IEnumerable<Package> EnumeratePackages()
		{
			return new List<Package>();
		}
	}
}
