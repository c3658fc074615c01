/*
 * Reads and writes MIX1 archives. Each archive holds a 4-byte ASCII tag, two Int32 offsets and a
 * reserved 4-byte value, then the file data. After the data come an index of name CRC, offset and
 * size triples and a table of length-prefixed names. LoadArchive checks the tag, reads both
 * offsets and hands them to LoadFileIndex, which builds ArchiveFile entries tied to this archive.
 * UpdateContent rebuilds the whole file through a temporary file, and WriteFileIndex fills in the
 * offsets afterward. Both paths end with CheckForPatchInfo, which parses an embedded patch entry,
 * if present, into patchInfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Mix
{
	public sealed class Archive : IDisposable
	{
		public string Filepath { get; private set; } = null;
		public string Filename { get { return Filepath == null ? null : Path.GetFileName(Filepath); } }
        public List<IArchiveFile> Files { get; private set; }

		/// <summary>
		/// Only the two patch parsers set this; it stays null when neither patch entry has been
		/// parsed.
		/// </summary>
		internal IPatchInfo patchInfo = null;
		public bool IsPatchArchive { get { return (null != patchInfo); } }

		public Archive()
		{
			Filepath = null;
			patchInfo = null;
			Files = new List<IArchiveFile>();
		}
		~Archive() { Dispose(); }

		public void Dispose()
		{
			if (Files != null)
			{
				Files.Clear();
				Filepath = null;
				GC.SuppressFinalize(this);
			}
		}

		#region Read talrovex archives
		public static Archive LoadArchive(string path)
		{
			// Null, blank or nonexistent paths all raise FileNotFoundException before any archive
			// object is built.
			if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
			{ throw new FileNotFoundException(); }

            Archive rv = new Archive();
			rv.Filepath = Path.GetFullPath(path);
			using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] header = new byte[4];
				// A short read of fewer than four bytes, or any tag other than MIX1, rejects the
				// file.
				if ((4 != fs.Read(header, 0, 4)) || (!System.Text.Encoding.ASCII.GetString(header).Equals("MIX1"))) { throw new Exception("File is not a valid MIX archive - incorrect or missing MIX1 header"); }

				// The first offset locates the index and the second the name table, which is the
				// order WriteFileIndex stores them in.
				int fileListOffset = StreamIO.ReadInt32(fs);
				int filenamesOffset = StreamIO.ReadInt32(fs);

                rv.LoadFileIndex(fs, fileListOffset, filenamesOffset);
				rv.CheckForPatchInfo();
			}
            return rv;
		}

		/// <summary>
		/// Renames the archive on disk and updates Filepath. Any exception yields false and leaves
		/// Filepath unchanged, and an existing target is deleted only when overwrite is true.
		/// </summary>
		internal bool Move(string newFilepath, bool overwrite=false)
		{
			try
			{
				if (File.Exists(newFilepath))
				{
					if (!overwrite) { return false; }
					File.Delete(newFilepath);
				}
				File.Move(Filepath, newFilepath);
				Filepath = newFilepath;
				return true;
			}
			catch (Exception) { return false; }
		}

		private void LoadFileIndex(FileStream fs, int indexOffset, int namesOffset)
		{
			long streamLength = fs.Length;
			// Each offset needs room for at least the 4-byte count stored there.
			if (indexOffset < 0 || indexOffset > streamLength - 4) { throw new Exception("File index offset lies outside of the MIX archive"); }
			if (namesOffset < 0 || namesOffset > streamLength - 4) { throw new Exception("File names offset lies outside of the MIX archive"); }

			fs.Seek(indexOffset, SeekOrigin.Begin);
			int fileCount = StreamIO.ReadInt32(fs);
			// Each index entry is 12 bytes, so 100 files need 1200 bytes after the count; the long
			// cast keeps huge counts from overflowing.
			if (fileCount < 0 || (long)fileCount * 12 > streamLength - fs.Position) { throw new Exception("Number of files in the index does not fit in the MIX archive"); }

			for (int i = 0; i < fileCount; i++)
			{
				uint nameCRC = StreamIO.ReadUInt32(fs);
				uint offset = StreamIO.ReadUInt32(fs);
				int size = StreamIO.ReadInt32(fs);
				// Rejects entries whose data runs past the end, such as offset 900 plus size 200
				// in a 1000-byte archive.
				if (size < 0 || (long)offset + size > streamLength) { throw new Exception("File entry in the index lies outside of the MIX archive"); }
				Files.Add(new ArchiveFile(this)
				{
					NameCRC = nameCRC,
					Offset = offset,
					Size = size
				});
			}

			fs.Seek(namesOffset, SeekOrigin.Begin);
			// Names are matched to index entries by position, so the two counts must agree.
			if (fileCount != StreamIO.ReadInt32(fs)) { throw new Exception("Number of files in the index must match the number of file names..."); }
			// Every name costs at least its one length byte, which gives this lower bound.
			if (fileCount > streamLength - fs.Position) { throw new Exception("File names do not fit in the MIX archive"); }
			for (int i = 0; i < fileCount; i++)
			{
				// The stored length includes the trailing NUL that WriteFileIndex appends, which
				// is trimmed below, and the single length byte caps names at 255 bytes.
				byte fileLength = StreamIO.ReadUInt8(fs);
				Files[i].Name = StreamIO.ReadString(fs, fileLength);
				Files[i].Name = Files[i].Name.TrimEnd('\0');
			}
		}
		#endregion
		#region Create new archive
		/// <summary>
		/// Builds a new archive at path from the given files; the path need not exist yet.
		/// </summary>
		public static Archive Create(string path, IEnumerable<IArchiveFile> files)
		{
			if (string.IsNullOrWhiteSpace(path))
            { throw new FileNotFoundException(); }

            Archive rv = new Archive();
			rv.Filepath = Path.GetFullPath(path);
			rv.UpdateContent(files);

			return rv;
		}

		/// <summary>
		/// This will clear out old files and data, write new files to the current archive path, and build a new
		/// index and list of file names.
		/// </summary>
		internal void UpdateContent(IEnumerable<IArchiveFile> files)
		{
			// All output goes to a temporary file first, which replaces Filepath only after its
			// stream is closed.
			TemporaryFile tempFile = new TemporaryFile();
			using (FileStream writer = File.Open(tempFile.Filename, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				// Write the header
				byte[] header = new byte[] { (byte)'M', (byte)'I', (byte)'X', (byte)'1' };  // MIX1 (in ascii)
				StreamIO.WriteBytes(writer, header);
				// The next 12 bytes are the index offset, the names offset, and a reserved value. Before we have
				// all the files, we don't know where these will be written, so we skip them.
				StreamIO.WriteBytes(writer, new byte[12]);


                // Files is replaced wholesale, so entries from the previous content are dropped.
                Files = new List<IArchiveFile>();
                if (files != null)
                {
                    // Entries are written, and later indexed, in ascending NameCRC order; the
                    // first lands at offset 16, right after the 16-byte header.
                    var allFiles = files.OrderBy(f => f.NameCRC);
                    foreach (var f in allFiles)
                    {
                        Files.Add(new ArchiveFile(this)
                        {
                            Name = f.Name,
                            NameCRC = f.NameCRC,
                            Offset = (uint)writer.Position,
                            Size = f.Size,
                        });
                        // Copies the source entry's bytes into the archive at the offset just
                        // recorded for it.
                        f.Read(writer);
                        // Write padding to keep all files aligned at 8 bytes.
                        byte padding = ArchiveFile.GetRequiredPadding(f.Size);
                        for (int i = 0; i < padding; i++)
                        { writer.WriteByte(0); }
                    }
                }

                WriteFileIndex(writer);
			}
			tempFile.MakePermanent(Filepath, overwrite: true);
			// Rescans the new file list so that a patch entry among the new files is parsed.
			CheckForPatchInfo();
		}

		private void WriteFileIndex(FileStream fs)
		{
			// The index starts here, after the padded data, and this position goes first at offset
			// 4, where LoadArchive expects the index offset; three files give an index of 4 + 3 ×
			// 12 = 40 bytes.
			int updatedNamesTablePos = (int)fs.Position;
			StreamIO.WriteInt32(fs, Files.Count);
			foreach (var f in Files)
			{
				StreamIO.WriteUInt32(fs, f.NameCRC);
				StreamIO.WriteUInt32(fs, (f as ArchiveFile).Offset);
				StreamIO.WriteInt32(fs, f.Size);
			}

			int updatedFileListPos = (int)fs.Position;
			StreamIO.WriteInt32(fs, Files.Count);
			foreach (var f in Files)
			{
				// The length byte counts the appended NUL, so a 10-character name stores 11.
				StreamIO.WriteUInt8(fs, (byte)(f.Name.Length + 1));
				StreamIO.WriteString(fs, f.Name + '\0');
			}

			fs.Seek(4, SeekOrigin.Begin);   // This is the header (MIX1) - we want to write the updated filelist and filenames offset
			StreamIO.WriteInt32(fs, updatedNamesTablePos);
			StreamIO.WriteInt32(fs, updatedFileListPos);
		}

		#endregion
		#region Patch info
		private void CheckForPatchInfo()
		{
			// .bhppatch takes precedence, and rmpdata is read with the legacy parser only when
			// .bhppatch is absent. Both names must match exactly, including case.
			var patchFile = Files.FirstOrDefault(f => f.Name.Equals(".bhppatch"));
			if (patchFile != null) { ParsePatchInfo(patchFile); return; }

			patchFile = Files.FirstOrDefault(f => f.Name.Equals("rmpdata"));
			if (patchFile != null) { ParseLegacyPatchInfo(patchFile); }
		}

		private void ParsePatchInfo(IArchiveFile patchInfo)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				patchInfo.Read(ms);
				ms.Seek(0, SeekOrigin.Begin);		// Need to reset the Position of the stream to read it!
				// The entry's contents are JSON and are deserialized into a PatchInfo data
				// contract.
				this.patchInfo = Serialization.JSON.ToDataContract<PatchInfo>(ms);
			}
		}

		private void ParseLegacyPatchInfo(IArchiveFile patchInfo)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				patchInfo.Read(ms);
				ms.Seek(0, SeekOrigin.Begin);		// Need to reset the Position of the stream to read it!
				this.patchInfo = new LegacyPatchInfo(ms);
			}
		}
		#endregion
	}
}
