using System.Collections.Generic;

namespace IxriNo.Backend.PackageCache
{
	public interface ICacheManager
	{
		/// <summary>
		/// Lists the packages held in the local cache. Callers should allow for an empty sequence.
		/// </summary>
		IEnumerable<Package> EnumeratePackages();
	}
}
