/*
 * Extracts archive entries to streams, files or folders, built on the entry list and read method
 * that a derived archive supplies. Each overload taking a path string resolves it to an entry with
 * FindFile and passes it to the entry overload. Batch extraction calls the per-entry directory
 * extraction, which picks a destination path, which creates the file, which copies the entry's
 * stream into it. Progress is counted in bytes, per file and as a running batch total.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Utilities.Threading;

namespace IxriNo.Utilities.IO
{
    /// <summary>
    /// Implements extraction for any archive from its list of entries; a derived class gives the
    /// entries and how each is read.
    /// </summary>
    public abstract class FileArchiveBase : IFileArchive
    {
        public abstract IReadOnlyList<IFileArchiveEntry> Files { get; }

        /// <summary>
        /// A path not in the archive throws FileNotFoundException from FindFile; the returned
        /// stream belongs to the caller, who must dispose it.
        /// </summary>
        public Stream OpenFile(string filePath)
        {
            return OpenFile(FindFile(filePath));
        }

        public Stream OpenFile(IFileArchiveEntry file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            return file.OpenRead();
        }

        public Task ExtractFileAsync(string filePath, Stream destination, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            return ExtractFileAsync(FindFile(filePath), destination, progress, cancellationToken);
        }

        public async Task ExtractFileAsync(IFileArchiveEntry file, Stream destination, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            if (destination == null) throw new ArgumentNullException(nameof(destination));

            // Only the entry's stream is disposed here; the destination stays open and remains the
            // caller's.
            using (var source = OpenFile(file))
            {
                // Copy progress gives the bytes of this entry copied so far, paired here with the
                // entry's path and uncompressed size; with no progress sink, nothing is wrapped.
                var copyProgress = progress == null ? null : new DelegateProgress<long>(bytes => progress.Report(new FileArchiveExtractProgress(file.FilePath, bytes, file.FileSize)));
                await source.CopyToAsync(destination, copyProgress, cancellationToken).ConfigureAwait(false);
            }
        }

        public Task ExtractFileAsync(string filePath, string destinationPath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            return ExtractFileAsync(FindFile(filePath), destinationPath, progress, cancellationToken);
        }

        public async Task ExtractFileAsync(IFileArchiveEntry file, string destinationPath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            // GetFullPath makes a bare file name resolve against the current directory, so
            // GetDirectoryName never gives CreateDirectory an empty folder name.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath)));
            // File.Create replaces any existing file; if the copy fails or is cancelled, the
            // partly written file is left behind.
            using (var destination = File.Create(destinationPath))
            {
                await ExtractFileAsync(file, destination, progress, cancellationToken).ConfigureAwait(false);
            }
        }

        public Task ExtractFileToDirectoryAsync(string filePath, string destinationDirectory, bool keepRelativePath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            return ExtractFileToDirectoryAsync(FindFile(filePath), destinationDirectory, keepRelativePath, progress, cancellationToken);
        }

        /// <summary>
        /// Throws when the entry's relative path would place it outside the destination directory.
        /// </summary>
        public Task ExtractFileToDirectoryAsync(IFileArchiveEntry file, string destinationDirectory, bool keepRelativePath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            var destinationPath = keepRelativePath
                ? Zip.GetEntryPath(destinationDirectory, file.FilePath)
                : Path.Combine(destinationDirectory, file.FileName);
            return ExtractFileAsync(file, destinationPath, progress, cancellationToken);
        }

        public async Task ExtractFilesToDirectoryAsync(IReadOnlyList<IFileArchiveEntry> files, string destinationDirectory, bool keepRelativePaths, IProgress<FileArchiveBatchExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            if (files == null) throw new ArgumentNullException(nameof(files));

            // The total is summed before the first file so that each report can show it; for files
            // of 100 and 50 bytes, 30 bytes into the second file the report is 130 of 150.
            long totalBytesToExtract = files.Sum(f => f.FileSize);
            long totalBytesExtracted = 0;
            foreach (var file in files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The lambda reads totalBytesExtracted when it runs, so it counts the bytes of all
                // files already finished, not yet those of this one.
                var fileProgress = progress == null ? null : new DelegateProgress<FileArchiveExtractProgress>(p => progress.Report(new FileArchiveBatchExtractProgress(totalBytesExtracted + p.BytesExtracted, totalBytesToExtract)));
                await ExtractFileToDirectoryAsync(file, destinationDirectory, keepRelativePaths, fileProgress, cancellationToken).ConfigureAwait(false);
                totalBytesExtracted += file.FileSize;
            }
            // Sent after the loop so that an empty list, or files whose copy reported nothing,
            // still ends with a final total.
            progress?.Report(new FileArchiveBatchExtractProgress(totalBytesExtracted, totalBytesToExtract));
        }

        public Task ExtractFilesToDirectoryAsync(IReadOnlyList<string> filePaths, string destinationDirectory, bool keepRelativePaths, IProgress<FileArchiveBatchExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            if (filePaths == null) throw new ArgumentNullException(nameof(filePaths));
            // ToList resolves every path before any extraction starts, so an unknown path throws
            // before any file is written.
            return ExtractFilesToDirectoryAsync(filePaths.Select(FindFile).ToList(), destinationDirectory, keepRelativePaths, progress, cancellationToken);
        }

        public Task ExtractToDirectoryAsync(string destinationDirectory, IProgress<FileArchiveBatchExtractProgress> progress = default, CancellationToken cancellationToken = default)
        {
            return ExtractFilesToDirectoryAsync(Files, destinationDirectory, true, progress, cancellationToken);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base class has nothing to release; derived archives override this to close what they
        /// hold.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Finds an entry by its path in the archive, whichever separator the path uses and in any
        /// case.
        /// </summary>
        protected IFileArchiveEntry FindFile(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            // Both sides use forward slashes for the comparison, so "Data\a.txt" matches an entry
            // stored as "data/A.TXT"; if two entries match, the first in Files wins.
            var wantedPath = filePath.Replace('\\', '/');
            return Files.FirstOrDefault(f => String.Equals(f.FilePath.Replace('\\', '/'), wantedPath, StringComparison.OrdinalIgnoreCase))
                ?? throw new FileNotFoundException($"File '{filePath}' was not found in the archive", filePath);
        }
    }
}
