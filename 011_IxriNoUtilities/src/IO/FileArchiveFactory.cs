/*
 * Opens archives from a path, from a byte buffer, or from a file inside another archive. The type
 * comes from the argument or from the path's extension, with any leading dot removed. ZIP, in any
 * letter case, is built directly on a thread-pool task. Other types are offered to each module in
 * the order supplied, and the first module to accept one wins. A nested archive is extracted fully
 * into memory and then opened through the buffer overload.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace IxriNo.Utilities.IO
{
    using Progress = System.IProgress<FileArchiveExtractProgress>;
    using Zip = IxriNo.Utilities.IO.Compression.ZipFileArchive;

    public class FileArchiveFactory : IFileArchiveFactory
    {
        private readonly IReadOnlyList<IFileArchiveFactoryModule> mModules;

        public FileArchiveFactory(IEnumerable<IFileArchiveFactoryModule> modules)
        {
            // The modules are copied once, so later changes to the supplied sequence do not affect
            // the lookup order.
            mModules = modules.ToList();
        }

        public async ValueTask<IFileArchive> OpenArchiveAsync(string filePath, string archiveType = null)
        {
            if (String.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("'filePath' cannot be null or whitespace.", nameof(filePath));
            // With no type given, 'data.ZIP' yields '.ZIP', which is trimmed to 'ZIP' below. A
            // path without an extension yields an empty type, which never matches ZIP.
            if (archiveType == null) archiveType = Path.GetExtension(filePath);
            if (archiveType.StartsWith(".", StringComparison.Ordinal)) archiveType = archiveType.Substring(1);

            if (archiveType.ToUpperInvariant() == "ZIP") return await Task.Run(() => (IFileArchive)new Zip(filePath)).ConfigureAwait(false);
            foreach (var module in mModules)
            {
                // Modules are tried in order; the first one that returns true supplies the
                // archive, and later modules are not asked.
                if (await module.TryOpenArchiveAsync(filePath, archiveType, out var result).ConfigureAwait(false)) return result;
            }
            // Reached when the type is not ZIP and no module accepts it.
            throw new NotSupportedException($"Unsupported file archive type '{archiveType}'");
        }

        public async ValueTask<IFileArchive> OpenArchiveAsync(ReadOnlyMemory<byte> archiveData, string archiveType)
        {
            // Unlike the path overload, this one requires a type, because raw bytes carry no
            // extension to derive it from.
            if (String.IsNullOrWhiteSpace(archiveType)) throw new ArgumentException("'archiveType' cannot be null or whitespace.", nameof(archiveType));
            if (archiveType.StartsWith(".", StringComparison.Ordinal)) archiveType = archiveType.Substring(1);

            if (archiveType.ToUpperInvariant() == "ZIP") return await Task.Run(() => (IFileArchive)new Zip(archiveData)).ConfigureAwait(false);
            foreach (var module in mModules)
            {
                if (await module.TryOpenArchiveAsync(archiveData, archiveType, out var result).ConfigureAwait(false)) return result;
            }
            throw new NotSupportedException($"Unsupported file archive type '{archiveType}'");
        }

        public async ValueTask<IFileArchive> OpenNestedArchiveAsync(IFileArchive parentArchive, string filePath, string archiveType = null, Progress progress = null, CancellationToken cancellationToken = default)
        {
            if (parentArchive == null) throw new ArgumentNullException(nameof(parentArchive));
            if (String.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("'filePath' cannot be null or whitespace.", nameof(filePath));
            if (archiveType == null) archiveType = Path.GetExtension(filePath);
            if (archiveType.StartsWith(".", StringComparison.Ordinal)) archiveType = archiveType.Substring(1);

            // Checked before extraction, so a call that is already cancelled does no work.
            cancellationToken.ThrowIfCancellationRequested();
            using (var patchFileStream = new MemoryStream())
            {
                // The whole entry is buffered in memory, so the size of the nested file bounds
                // memory use.
                await parentArchive.ExtractFileAsync(filePath, patchFileStream, progress, cancellationToken).ConfigureAwait(false);
                patchFileStream.Seek(0, SeekOrigin.Begin);
                // ToArray copies the bytes, so the returned archive does not depend on the stream
                // disposed when this block exits.
                return await OpenArchiveAsync(patchFileStream.ToArray(), archiveType).ConfigureAwait(false);
            }
        }
    }
}
