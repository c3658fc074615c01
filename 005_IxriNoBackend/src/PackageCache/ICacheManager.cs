/*
 * Contract for listing the packages held in a cache.
 */
using System.Collections.Generic;
using IxriNo.Backend.Packages;

namespace IxriNo.Backend.PackageCache
{
	public interface ICacheManager
	{
		IEnumerable<Package> EnumeratePackages();
	}
}
