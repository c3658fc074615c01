using System;
using System.Collections.Generic;
using System.IO;

namespace IxriNo.TALROVEX.Mix
{
    /// <summary>
    /// Represents a file stored in a MIX archive
    /// </summary>
    public class ArchiveFile : MixArchiveFileBase
    {
        private const int READ_BUFFER_SIZE = 1024 * 10;

        /// <summary>
        /// The file offset in the archive
        /// </summary>
        internal uint Offset
        {
            get;
            set;
        }

        /// <summary>
        /// The archive which contains this file
        /// </summary>
        public MixArchive Archive
        {
            get;
        }

        /// <summary>
        /// Every entry must belong to an archive; its reads go through that archive.
        /// </summary>
        public ArchiveFile(MixArchive archive)
        {
            Archive = archive ?? throw new ArgumentNullException(nameof(archive));
        }

        /// <summary>
        /// Copies the contents of the file stream to the provided stream
        /// </summary>
        /// <param name="s"></param>
        public override void CopyTo(Stream s)
        {
            // Checked before opening the read stream, so a bad destination never opens the archive
            // data.
            if (s == null || !s.CanWrite)
            {
                throw new IOException("The destination stream must be provided and must be writable");
            }

            using (var readStream = OpenRead())
            {
                readStream.CopyTo(s);
            }
        }

        /// <summary>
        /// Bytes needed to reach the next multiple of 8. Size 13 gives 3, size 16 gives 0, and the
        /// result is always between 0 and 7.
        /// </summary>
        internal static byte GetRequiredPadding(long size)
        {
            return (byte)((-size % 8 + 8) % 8);
        }

        public override Stream OpenRead() => new ArchiveFileStream(this);
    }
}
