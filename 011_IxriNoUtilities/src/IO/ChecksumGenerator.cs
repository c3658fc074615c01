/*
 * Computes a digest of a file region or of a stream and returns it as an uppercase hex string.
 * ChecksumFileAsync opens the file read-only and seeks to the offset, then hands the stream to
 * ChecksumAsync. ChecksumAsync hashes it in 10 KB chunks on a thread-pool task, and
 * HashToHexString formats the finished digest.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Security.Cryptography;

namespace IxriNo.Utilities.IO
{
    /// <summary>
    /// Computes SHA-256 or MD5 digests, as the algorithm argument asks, as uppercase hex strings.
    /// </summary>
    public class ChecksumGenerator : IChecksumGenerator
    {
        public async Task<string> ChecksumFileAsync(ChecksumAlgorithm algorithm, string filename, long offset = 0, long length = -1, CancellationToken cancellationToken = default)
        {
            using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (fs == null || !fs.CanRead) throw new IOException("Failed to open file for reading");
                // Only a positive offset seeks; zero or a negative offset leaves the stream at its
                // start.
                if (offset > 0) fs.Seek(offset, SeekOrigin.Begin);
                return await ChecksumAsync(algorithm, fs, length, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<string> ChecksumAsync(ChecksumAlgorithm algorithm, Stream stream, long length = -1, CancellationToken cancellationToken = default)
        {
            return HashToHexString(await Task.Run(() =>
            {
                // Any algorithm value other than Md5 selects SHA-256.
                using (HashAlgorithm hashAlg = algorithm == ChecksumAlgorithm.Md5 ? MD5.Create() : SHA256.Create())
                {
                    var buffer = new byte[1024 * 10];
                    // A negative length means read to the end of the stream; otherwise count
                    // tracks how many bytes are still to be read.
                    long count = length;
                    while (length < 0 || count > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // With length 25000, the reads ask for 10240, 10240 and then 4520 bytes.
                        var bytesToRead = length < 0 ? buffer.Length : (int)Math.Min(buffer.Length, count);
                        int bytesRead = stream.Read(buffer, 0, bytesToRead);
                        // End of stream stops the loop early, so a length past the end hashes only
                        // the bytes that are available.
                        if (bytesRead <= 0) break;
                        if (length >= 0) count -= bytesRead;
                        hashAlg.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                    }
                    // Finishes the hash with an empty block; Hash can only be read after this
                    // call.
                    hashAlg.TransformFinalBlock(buffer, 0, 0);
                    return hashAlg.Hash;
                }
            }
            ).ConfigureAwait(false));
        }

        private static string HashToHexString(byte[] hash)
        {
            if (hash == null) throw new ArgumentNullException(nameof(hash));
            var buffer = string.Empty;
            foreach (var h in hash)
            {
                // Each byte becomes two uppercase hex digits, so a SHA-256 digest yields 64
                // characters.
                buffer += string.Format(CultureInfo.InvariantCulture, "{0:X2}", h);
            }
            return buffer;
        }
    }
}
