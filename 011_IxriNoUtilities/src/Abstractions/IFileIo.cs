/*
 * Declares file access as an interface: existence checks, opening read and write streams, and
 * copying files either synchronously or asynchronously with optional progress and cancellation.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.Abstractions
{
    public interface IFileIo
    {
        bool Exists(string path);

        Stream OpenRead(string path);
        /// <summary>
        /// The default FileMode.Create creates the file or truncates one that already exists.
        /// </summary>
        Stream OpenWrite(string path, FileMode mode = FileMode.Create);

        void CopyFile(string source, string destination, bool overwriteExisting = false);
        Task CopyFileAsync(string source, string destination, bool overwriteExisting = false, IProgress<long> progress = null, CancellationToken cancellationToken = default);
    }
}
