/*
 * Adapts any archive entry to the mix file base type. Entries that already are mix files pass
 * through unchanged; others are wrapped, with the size copied when wrapping and reads forwarded to
 * the wrapped entry.
 */
using System.IO;
using IxriNo.Utilities.IO;

namespace IxriNo.TALROVEX.Mix
{
    public class MixArchiveWrappedFile : MixArchiveFileBase
    {
        private readonly IFileArchiveEntry mWrappedEntry;

        public static MixArchiveFileBase WrapFileIfRequired(IFileArchiveEntry entry)
        {
            if (entry is MixArchiveFileBase mixFile)
            {
                return mixFile;
            }

            return new MixArchiveWrappedFile(entry);
        }

        public MixArchiveWrappedFile(IFileArchiveEntry entry) : base(entry.FileName)
        {
            mWrappedEntry = entry;
            FileSize = entry.FileSize;
        }

        public override Stream OpenRead() => mWrappedEntry.OpenRead();
    }
}
