/*
 * Places every manifest entry, whatever its kind, in the single package "misc".
 */
namespace IxriNo.Common.Applications
{
	public class DefaultManifestPackageAllocator
		: IManifestPackageAllocator
	{
		public string GetPackage(IManifestEntry manifestEntry) => "misc";
	}
}
