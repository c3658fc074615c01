/*
 * Declares checksum computation over a file, which also takes an offset, or over a stream; both
 * are async, cancellable and return the checksum as a string.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.IO
{
    public enum ChecksumAlgorithm
    {
        None,
        Sha256,
        /// <summary>
        /// Default aliases Sha256, so both are 1; Md5 takes the next value, 2, and None is 0.
        /// </summary>
        Default = Sha256,
        Md5,
    }

    public interface IChecksumGenerator
    {
        Task<string> ChecksumFileAsync(ChecksumAlgorithm algorithm, string filename, long offset = 0, long length = -1, CancellationToken cancellationToken = default);
        Task<string> ChecksumAsync(ChecksumAlgorithm algorithm, Stream stream, long length = -1, CancellationToken cancellationToken = default);
    }
}
