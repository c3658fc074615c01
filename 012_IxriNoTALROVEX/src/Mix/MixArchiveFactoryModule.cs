/*
 * Lets the archive system open MIX archives, either from a file path or from bytes already in
 * memory. Each overload checks the requested type name and builds a MixArchive from the matching
 * source. It sets the out value and returns an already-completed result.
 */
using System;
using System.Threading.Tasks;
using IxriNo.Utilities.IO;

namespace IxriNo.TALROVEX.Mix
{
	public class MixArchiveFactoryModule : IFileArchiveFactoryModule
	{
		public ValueTask<bool> TryOpenArchiveAsync(string archivePath, string archiveType, out IFileArchive archive)
		{
			// The match ignores case, so "MIX" also works. Any other type returns false and leaves
			// archive null.
			if (archiveType.Equals("mix", StringComparison.OrdinalIgnoreCase))
			{
				archive = new MixArchive(archivePath);
				return new ValueTask<bool>(true);
			}

			archive = null;
			return new ValueTask<bool>(false);
		}

		public ValueTask<bool> TryOpenArchiveAsync(ReadOnlyMemory<byte> archiveData, string archiveType, out IFileArchive archive)
		{
			if (archiveType.Equals("mix", StringComparison.OrdinalIgnoreCase))
			{
				archive = new MixArchive(archiveData);
				return new ValueTask<bool>(true);
			}

			archive = null;
			return new ValueTask<bool>(false);
		}
	}
}
