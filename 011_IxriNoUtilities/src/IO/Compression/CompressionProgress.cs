/*
 * Immutable pair of byte counts reported while a stream is compressed, plus a subclass that adds
 * the decompressed size, which, unlike the two counts, can be changed after construction.
 */
namespace IxriNo.Utilities.IO.Compression
{
    public class CompressionProgress
    {
        public long InputBytesConsumed { get; }
        public long OutputBytesWritten { get; }

        public CompressionProgress(long inputBytesConsumed, long outputBytesWritten)
        {
            InputBytesConsumed = inputBytesConsumed;
            OutputBytesWritten = outputBytesWritten;
        }
    }

    public class DecompressionProgress : CompressionProgress
    {
        public long DecompressedSizeBytes { get; set; }

        public DecompressionProgress(
            long inputBytesConsumed,
            long outputBytesWritten,
            long decompressedSizeBytes)
            : base(inputBytesConsumed, outputBytesWritten)
        {
            DecompressedSizeBytes = decompressedSizeBytes;
        }
    }
}
