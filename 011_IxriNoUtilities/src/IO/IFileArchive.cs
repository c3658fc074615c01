/*
 * Declares archive reading in three layers. A factory opens an archive from a path or from bytes
 * in memory, and can open an archive stored inside another one. Factory modules each try one
 * archive type and report through a bool whether they succeeded. An opened archive lists its
 * entries in Files, opens them as streams, and extracts one entry to a stream, a path or a
 * directory, several entries to a directory, or the whole archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.IO
{
    /// <summary>
    /// Disposable, so whoever opens an archive owns it and disposes it.
    /// </summary>
    public interface IFileArchive : IDisposable
    {
        IReadOnlyList<IFileArchiveEntry> Files { get; }

        Stream OpenFile(string filePath);
        Stream OpenFile(IFileArchiveEntry file);

        /// <summary>
        /// Every extract operation has a string-path overload and an IFileArchiveEntry overload;
        /// single-file forms report FileArchiveExtractProgress, and batch forms report
        /// FileArchiveBatchExtractProgress.
        /// </summary>
        Task ExtractFileAsync(string filePath, Stream destination, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default);
        Task ExtractFileAsync(IFileArchiveEntry file, Stream destination, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default);

        Task ExtractFileAsync(string filePath, string destinationPath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default);
        Task ExtractFileAsync(IFileArchiveEntry file, string destinationPath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// keepRelativePath has no default value, so every caller has to choose it.
        /// </summary>
        Task ExtractFileToDirectoryAsync(string filePath, string destinationDirectory, bool keepRelativePath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default);
        Task ExtractFileToDirectoryAsync(IFileArchiveEntry file, string destinationDirectory, bool keepRelativePath, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default);

        Task ExtractFilesToDirectoryAsync(IReadOnlyList<IFileArchiveEntry> files, string destinationDirectory, bool keepRelativePaths, IProgress<FileArchiveBatchExtractProgress> progress = default, CancellationToken cancellationToken = default);
        Task ExtractFilesToDirectoryAsync(IReadOnlyList<string> filePaths, string destinationDirectory, bool keepRelativePaths, IProgress<FileArchiveBatchExtractProgress> progress = default, CancellationToken cancellationToken = default);

        Task ExtractToDirectoryAsync(string destinationDirectory, IProgress<FileArchiveBatchExtractProgress> progress = default, CancellationToken cancellationToken = default);
    }

    public interface IFileArchiveEntry
    {
        string FileName { get; }
        string FilePath { get; }
        long FileSize { get; }
        long ArchiveFileSize { get; }

        Stream OpenRead();
    }

    public interface IFileArchiveFactoryModule
    {
        /// <summary>
        /// The out parameter means an implementation cannot be declared async; it must assign
        /// archive before returning the ValueTask.
        /// </summary>
        ValueTask<bool> TryOpenArchiveAsync(string archivePath, string archiveType, out IFileArchive archive);
        ValueTask<bool> TryOpenArchiveAsync(ReadOnlyMemory<byte> archiveData, string archiveType, out IFileArchive archive);
    }

    public interface IFileArchiveFactory
    {
        ValueTask<IFileArchive> OpenArchiveAsync(string filePath, string archiveType = default);
        /// <summary>
        /// Unlike the path overload, raw bytes require archiveType, because this parameter has no
        /// default.
        /// </summary>
        ValueTask<IFileArchive> OpenArchiveAsync(ReadOnlyMemory<byte> archiveData, string archiveType);
        /// <summary>
        /// Takes the already-open parent archive and reports the same per-file progress type as
        /// ExtractFileAsync.
        /// </summary>
        ValueTask<IFileArchive> OpenNestedArchiveAsync(IFileArchive parentArchive, string filePath, string archiveType = default, IProgress<FileArchiveExtractProgress> progress = default, CancellationToken cancellationToken = default);
    }
}
