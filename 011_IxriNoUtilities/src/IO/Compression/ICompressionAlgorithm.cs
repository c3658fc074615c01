/*
 * Contract for stream-to-stream compression and decompression run as tasks, with optional progress
 * reports and cancellation; decompression progress also carries the decompressed size.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.IO.Compression
{
    public interface ICompressionAlgorithm
    {
        Task CompressToAsync(Stream input, Stream output, IProgress<CompressionProgress> progress = null, CancellationToken ct = default);

        Task DecompressFromAsync(Stream input, Stream output, IProgress<DecompressionProgress> progress = null, CancellationToken ct = default);
    }
}
