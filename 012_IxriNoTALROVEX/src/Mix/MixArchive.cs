using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommunityToolkit.HighPerformance;
using IxriNo.Utilities;
using IxriNo.Utilities.IO;

namespace IxriNo.TALROVEX.Mix
{
	/// <summary>
	/// A MIX archive: the tag "MIX1", the offsets of the index and of the name table and a reserved
	/// int, then each entry's data padded to 8 bytes, the index (a count, then the name's CRC, the
	/// offset and the size of each entry) and the name table (a count, then a length byte and a
	/// NUL-terminated name for each entry, in the index's order).
	/// </summary>
	public sealed class MixArchive : FileArchiveBase
	{
		private List<MixArchiveFileBase> mFiles = new List<MixArchiveFileBase>();

		static MixArchive()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// The archive file's full path; null for an archive read from memory or made from entries.
		/// </summary>
		public string Filename { get; }

		public IReadOnlyList<MixArchiveFileBase> MixFiles => mFiles;

		public override IReadOnlyList<IFileArchiveEntry> Files => mFiles;

		public MixArchive(string filename)
		{
			Filename = Path.GetFullPath(filename);
			using (var fs = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				LoadFileIndex(fs, (name, crc, size, offset) => new MixArchiveFileInArchive(name, crc, size, Filename, offset));
			}
		}

		public MixArchive(ReadOnlyMemory<byte> archiveData)
		{
			using (var s = archiveData.AsStream())
			{
				LoadFileIndex(s, (name, crc, size, offset) => new MixArchiveFileInArchive(name, crc, size, archiveData, offset));
			}
		}

		public MixArchive(IEnumerable<MixArchiveFileBase> files)
		{
			ReplaceFiles(files);
		}

		public void ReplaceFiles(IEnumerable<MixArchiveFileBase> files)
		{
			mFiles = new List<MixArchiveFileBase>(files);
		}

		/// <summary>
		/// Writes the archive to a temporary file, which then replaces the archive file, since the
		/// entries read from that file are read while the new one is written.
		/// </summary>
		public void Save()
		{
			if (Filename is null)
			{
				throw new InvalidOperationException("Only an archive read from a file can be saved");
			}

			using (var tempFile = new TemporaryFile())
			{
				List<MixArchiveFileInArchive> files;
				using (var writer = File.Open(tempFile.Filename, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					files = UpdateContent(writer);
				}

				if (!tempFile.MakePermanent(Filename, overwrite: true))
				{
					throw new IOException("Failed to replace the MIX archive " + Filename);
				}

				mFiles = new List<MixArchiveFileBase>(files);
			}
		}

		private void LoadFileIndex(Stream fs, Func<string, uint, int, uint, MixArchiveFileBase> createEntry)
		{
			byte[] header = new byte[4];
			// The first four bytes must be the ASCII tag MIX1, otherwise the archive is rejected
			// before any offsets are trusted.
			if ((4 != fs.Read(header, 0, 4)) || (!Encoding.ASCII.GetString(header).Equals("MIX1"))) { throw new InvalidDataException("File is not a valid MIX archive - incorrect or missing MIX1 header"); }

			int indexOffset = StreamIO.ReadInt32(fs);
			int namesOffset = StreamIO.ReadInt32(fs);

			long streamLength = fs.Length;
			// Both tables start with a 4-byte count, so an offset within the last 4 bytes cannot
			// be read.
			if (indexOffset < 0 || indexOffset > streamLength - 4) { throw new InvalidDataException("File index offset lies outside of the MIX archive"); }
			if (namesOffset < 0 || namesOffset > streamLength - 4) { throw new InvalidDataException("File names offset lies outside of the MIX archive"); }

			fs.Seek(indexOffset, SeekOrigin.Begin);
			int fileCount = StreamIO.ReadInt32(fs);
			// Each index entry is 12 bytes (CRC, offset, size); the cast to long keeps fileCount *
			// 12 from overflowing int.
			if (fileCount < 0 || (long)fileCount * 12 > streamLength - fs.Position) { throw new InvalidDataException("Number of files in the index does not fit in the MIX archive"); }

			var index = new List<(uint NameCrc, uint Offset, int Size)>();
			for (int i = 0; i < fileCount; i++)
			{
				uint nameCrc = StreamIO.ReadUInt32(fs);
				uint offset = StreamIO.ReadUInt32(fs);
				int size = StreamIO.ReadInt32(fs);
				if (size < 0 || (long)offset + size > streamLength) { throw new InvalidDataException("File entry in the index lies outside of the MIX archive"); }
				index.Add((nameCrc, offset, size));
			}

			fs.Seek(namesOffset, SeekOrigin.Begin);
			if (fileCount != StreamIO.ReadInt32(fs)) { throw new InvalidDataException("Number of files in the index must match the number of file names"); }
			// Each name needs at least its 1-byte length prefix, so fileCount bytes is the minimum
			// the table can take.
			if (fileCount > streamLength - fs.Position) { throw new InvalidDataException("File names do not fit in the MIX archive"); }
			for (int i = 0; i < fileCount; i++)
			{
				byte nameLength = StreamIO.ReadUInt8(fs);
				// Names are matched to entries by position; stored names carry a trailing NUL,
				// counted in the length byte.
				string name = StreamIO.ReadString(fs, nameLength, Encoding.GetEncoding(1252)).TrimEnd('\0');
				mFiles.Add(createEntry(name, index[i].NameCrc, index[i].Size, index[i].Offset));
			}
		}

		/// <summary>
		/// Writes the header, each entry's data and the index, and gives the entries as they lie in
		/// the written file.
		/// </summary>
		private List<MixArchiveFileInArchive> UpdateContent(Stream writer)
		{
			// MIX1 in ascii; the next 12 bytes are the index offset, the names offset and a
			// reserved value, written once the index is.
			StreamIO.WriteBytes(writer, Encoding.ASCII.GetBytes("MIX1"));
			StreamIO.WriteBytes(writer, new byte[12]);

			var files = new List<MixArchiveFileInArchive>();
			// Entries are written sorted by their name's CRC, so the index is in CRC order.
			foreach (var f in mFiles.OrderBy(f => f.FileNameCrc))
			{
				uint offset = (uint)writer.Position;
				using (var source = f.OpenRead())
				{
					source.CopyTo(writer);
				}

				int size = (int)(writer.Position - offset);
				files.Add(new MixArchiveFileInArchive(f.FileName, f.FileNameCrc, size, Filename, offset));
				// Padding keeps all files aligned at 8 bytes.
				StreamIO.WriteBytes(writer, new byte[MixArchiveFileInArchive.GetRequiredPadding(size)]);
			}

			WriteFileIndex(writer, files);
			return files;
		}

		private static void WriteFileIndex(Stream fs, List<MixArchiveFileInArchive> files)
		{
			int indexOffset = (int)fs.Position;
			StreamIO.WriteInt32(fs, files.Count);
			foreach (var f in files)
			{
				StreamIO.WriteUInt32(fs, f.FileNameCrc);
				StreamIO.WriteUInt32(fs, f.ArchiveFileOffset);
				StreamIO.WriteInt32(fs, (int)f.FileSize);
			}

			int namesOffset = (int)fs.Position;
			StreamIO.WriteInt32(fs, files.Count);
			foreach (var f in files)
			{
				// The length byte includes the trailing NUL.
				StreamIO.WriteUInt8(fs, (byte)(f.FileName.Length + 1));
				StreamIO.WriteString(fs, f.FileName + '\0', Encoding.GetEncoding(1252));
			}

			// Offset 4 skips the MIX1 tag; the reserved 4 bytes after the two offsets stay zero.
			fs.Seek(4, SeekOrigin.Begin);
			StreamIO.WriteInt32(fs, indexOffset);
			StreamIO.WriteInt32(fs, namesOffset);
		}
	}
}
