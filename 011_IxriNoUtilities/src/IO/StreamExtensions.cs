/*
 * Copies one stream into another in fixed-size blocks while reporting a running byte count, which
 * the archive extraction code turns into its progress reports.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.IO
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies the rest of the source to the destination, reporting the running count of bytes
        /// copied after each block.
        /// </summary>
        public static async Task CopyToAsync(this Stream source, Stream destination, IProgress<long> progress, CancellationToken cancellationToken = default)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (destination == null) throw new ArgumentNullException(nameof(destination));

            var buffer = new byte[81920];
            long totalBytesCopied = 0;
            int bytesRead;
            // A read of zero bytes marks the end. If each read fills the 81920-byte buffer, a
            // 200000-byte source reports 81920, 163840 and 200000, and an empty source reports
            // nothing.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesCopied += bytesRead;
                progress?.Report(totalBytesCopied);
            }
        }
    }
}
