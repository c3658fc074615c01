/*
 * Wraps the SevenZip LZMA encoder and decoder in background tasks and frames the compressed output
 * as a 5-byte properties block, then the uncompressed length as 8 bytes least significant first,
 * then the LZMA data. Decompression reads that header back in the same order before decoding, so
 * it expects data framed by CompressToAsync. Encoder progress callbacks reach the caller's
 * IProgress through a private adapter.
 */
using SevenZip;
using SevenZip.Compression.LZMA;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.IO.Compression
{
    /// <summary>
    /// Implements the LZMA compression algorithm.
    /// </summary>
    public class LzmaCompressionAlgorithm : ICompressionAlgorithm
    {
        /// <summary>
        /// Zero sizes are passed to the encoder; the encoded data is preceded by the 5-byte
        /// properties block and the input size as 8 bytes, least significant first.
        /// </summary>
        public Task CompressToAsync(Stream input, Stream output, IProgress<CompressionProgress> progress = null, CancellationToken ct = default)
        {
            return Task.Run(() =>
            {
                var encoder = new Encoder();
                encoder.WriteCoderProperties(output);
                // Counts only the bytes from the current position on, which needs a stream that
                // supports Length; for example, length 1000 at position 200 gives 800, written as
                // the hex bytes 20 03 00 00 00 00 00 00.
                long inputSize = input.Length - input.Position;
                for (int i = 0; i < 8; i++)
                {
                    output.WriteByte((byte)(inputSize >> (8 * i)));
                }

                encoder.Code(input, output, 0, 0, new CoderProgressHandler(progress));
            }, ct);
        }

        public Task DecompressFromAsync(Stream input, Stream output, IProgress<DecompressionProgress> progress = null, CancellationToken ct = default)
        {
            return Task.Run(() =>
            {
                var decoder = new Decoder();

                byte[] propertiesbuffer = new byte[5];
                if (input.Read(propertiesbuffer, 0, 5) != 5)
                {
                    throw new InvalidOperationException("Input stream too short to contain LZMA properties");
                }
                decoder.SetDecoderProperties(propertiesbuffer);

                long decompressedSize = 0;
                for (int i = 0; i < 8; i++)
                {
                    int b = input.ReadByte();
                    if (b < 0)
                    {
                        throw new InvalidOperationException("Failed to read file size from input stream whilst decoding");
                    }
                    // Rebuilds the size least significant byte first, mirroring the compressor's
                    // loop; the cast to long comes before the shift so that bytes above the fourth
                    // are kept.
                    decompressedSize |= ((long)(byte)b) << (8 * i);
                }

                // Whatever follows the 13 header bytes is treated as compressed data.
                var inSize = input.Length - input.Position;
                decoder.Code(input, output, inSize, decompressedSize, null);
            }, ct);
        }

        /// <summary>
        /// Turns the encoder's ICodeProgress callbacks into CompressionProgress reports; when no
        /// IProgress was given, the reports are dropped.
        /// </summary>
        private class CoderProgressHandler : ICodeProgress
        {

            private readonly IProgress<CompressionProgress> mProgress;

            public CoderProgressHandler(IProgress<CompressionProgress> progress)
            {
                mProgress = progress;
            }

            public void SetProgress(long inSize, long outSize)
            {
                mProgress?.Report(new CompressionProgress(inSize, outSize));
            }
        }
    }
}
