/*
 * Shared base for MIX archive entries. It holds the entry's name and a CRC of that name. It also
 * holds a size that is kept in the int range.
 */
using System;
using System.IO;

namespace IxriNo.TALROVEX.Mix
{
	public abstract class MixArchiveFileBase : IxriNo.Utilities.IO.IFileArchiveEntry
	{
		public string FileName { get; }
		public string FilePath => FileName;
		public uint FileNameCrc { get; }
		private int mFileSize;
		public virtual long FileSize
		{
			get => mFileSize;
			protected set
			{
				// Sizes are stored as int, so setting a value above int.MaxValue or below zero
				// throws instead of truncating.
				if (value > int.MaxValue || value < 0)
					throw new ArgumentOutOfRangeException($"The maximum size for a MIX archive file is {int.MaxValue} (got {value})");
				mFileSize = (int)value;
			}
		}

		public long ArchiveFileSize => FileSize;

		public abstract Stream OpenRead();

		/// <summary>
		/// Derives the CRC from the name, for callers that only have the name.
		/// </summary>
		protected MixArchiveFileBase(string fileName)
			: this(fileName, CrcHash.Calculate(fileName))
		{
		}

		protected MixArchiveFileBase(string fileName, uint fileNameCrc)
		{
			FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
			FileNameCrc = fileNameCrc;
		}

		/// <summary>
		/// Writes the size field directly, bypassing the setter's range check.
		/// </summary>
		protected MixArchiveFileBase(string fileName, uint fileNameCrc, int fileSize)
		{
			FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
			FileNameCrc = fileNameCrc;
			mFileSize = fileSize;
		}
	}
}
