/*
 * Lists a zip archive's file entries once, when it is opened, and serves them to the shared
 * extraction code in the base class. Reading an entry decompresses it through the one ZipFile the
 * archive holds, which Dispose closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace IxriNo.Utilities.IO.Compression
{
    /// <summary>
    /// A zip file opened as an <see cref="IFileArchive"/>; its file entries are listed, folders are not.
    /// </summary>
    public class ZipFileArchive : FileArchiveBase
    {
        private readonly ZipFile mZipFile;
        private readonly IReadOnlyList<IFileArchiveEntry> mFiles;

        /// <summary>
        /// The file is opened read-only and shared for reading, so other readers can open it at the
        /// same time.
        /// </summary>
        public ZipFileArchive(string filePath)
            : this(new ZipFile(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
        {
        }

        /// <summary>
        /// ToArray copies the bytes, so the caller's memory may change after this returns; the
        /// stream is not writable.
        /// </summary>
        public ZipFileArchive(ReadOnlyMemory<byte> archiveData)
            : this(new ZipFile(new MemoryStream(archiveData.ToArray(), false)))
        {
        }

        private ZipFileArchive(ZipFile zipFile)
        {
            mZipFile = zipFile;
            mFiles = zipFile.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => (IFileArchiveEntry)new ZipFileArchiveEntry(zipFile, e)).ToList();
        }

        public override IReadOnlyList<IFileArchiveEntry> Files => mFiles;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mZipFile.Close();
            }
        }

        private class ZipFileArchiveEntry : IFileArchiveEntry
        {
            private readonly ZipFile mZipFile;
            private readonly ZipEntry mEntry;

            public ZipFileArchiveEntry(ZipFile zipFile, ZipEntry entry)
            {
                mZipFile = zipFile;
                mEntry = entry;
            }

            public string FileName => Path.GetFileName(mEntry.Name);
            public string FilePath => mEntry.Name;
            /// <summary>
            /// FileSize is the uncompressed size, which the progress reports use; ArchiveFileSize
            /// is the size stored in the zip.
            /// </summary>
            public long FileSize => mEntry.Size;
            public long ArchiveFileSize => mEntry.CompressedSize;

            public Stream OpenRead()
            {
                return mZipFile.GetInputStream(mEntry);
            }
        }
    }
}
