/*
 * Entry that points at a span of bytes inside a MIX archive. The source is either the archive file
 * on disk or the archive's bytes in memory. OpenRead chooses a reader based on which source was
 * given.
 */
using CommunityToolkit.HighPerformance;
using System;
using System.IO;

namespace IxriNo.TALROVEX.Mix
{
	public class MixArchiveFileInArchive : MixArchiveFileBase
	{
		internal uint ArchiveFileOffset { get; }

		internal string ArchiveFilePath { get; }

		internal ReadOnlyMemory<byte> MixArchiveData { get; }

		public MixArchiveFileInArchive(string fileName, uint fileNameCrc, int fileSize, string archiveFilePath, uint archiveFileOffset)
			: base(fileName, fileNameCrc, fileSize)
		{
			this.ArchiveFilePath = archiveFilePath;
			this.ArchiveFileOffset = archiveFileOffset;
		}

		public MixArchiveFileInArchive(string fileName, uint fileNameCrc, int fileSize, ReadOnlyMemory<byte> mixArchiveData, uint archiveFileOffset)
			: base(fileName, fileNameCrc, fileSize)
		{
			this.MixArchiveData = mixArchiveData;
			this.ArchiveFileOffset = archiveFileOffset;
		}

		public override Stream OpenRead()
		{
			// A non-blank path wins. The memory-backed constructor leaves the path null, so it
			// falls through to the slice.
			if (!string.IsNullOrWhiteSpace(ArchiveFilePath))
				return new ArchiveFileStream(this);

			// Offset 16 with size 100 exposes bytes 16 to 115 as a stream without copying them.
			return MixArchiveData.Slice((int)(ArchiveFileOffset), (int)FileSize).AsStream();
		}

		internal static byte GetRequiredPadding(long size)
		{
			// Gives the bytes needed to reach the next multiple of 8. For size 13: 13 & 7 = 5, and
			// -5 & 7 = 3. For size 16 the result is 0.
			return (byte)(-((int)(size) & 0x7) & 0x7);
		}
	}
}
