// Stand-in for the LZMA SDK's SevenZip namespaces, which no package registry serves. It holds only
// the members that 011's LzmaCompressionAlgorithm calls (ICodeProgress, LZMA Encoder and Decoder)
// and hands the coding on to SharpCompress's LzmaStream. Compiled into IxriNo.Utilities.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    /// <summary>
    /// Receives the number of bytes read and written while a coder runs.
    /// </summary>
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// Writes the raw LZMA data of the whole input stream, with default properties and no header.
    /// </summary>
    public class Encoder
    {
        /// <summary>
        /// Writes the 5 property bytes that Code encodes with.
        /// </summary>
        public void WriteCoderProperties(Stream outStream)
        {
            using (var lzma = new LzmaStream(LzmaEncoderProperties.Default, false, Stream.Null))
            {
                outStream.Write(lzma.Properties, 0, lzma.Properties.Length);
            }
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            var buffer = new byte[81920];
            long bytesIn = 0;
            using (var lzma = new LzmaStream(LzmaEncoderProperties.Default, false, outStream))
            {
                int bytesRead;
                while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lzma.Write(buffer, 0, bytesRead);
                    bytesIn += bytesRead;
                    progress?.SetProgress(bytesIn, outStream.CanSeek ? outStream.Position : 0);
                }
            }
        }
    }

    /// <summary>
    /// Decodes raw LZMA data with the 5 property bytes given before.
    /// </summary>
    public class Decoder
    {
        private byte[] mProperties;

        public void SetDecoderProperties(byte[] properties)
        {
            if (properties == null || properties.Length < 5)
            {
                throw new ArgumentException("LZMA properties must be 5 bytes", nameof(properties));
            }
            mProperties = properties;
        }

        /// <summary>
        /// Writes exactly outSize bytes; input that ends before them throws.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            if (mProperties == null) throw new InvalidOperationException("Decoder properties are not set");

            // Not disposed: disposing LzmaStream would close the caller's input stream.
            var lzma = new LzmaStream(mProperties, inStream, inSize, outSize);
            var buffer = new byte[81920];
            long bytesOut = 0;
            while (bytesOut < outSize)
            {
                int bytesRead = lzma.Read(buffer, 0, (int)Math.Min(buffer.Length, outSize - bytesOut));
                if (bytesRead <= 0)
                {
                    throw new InvalidDataException("LZMA data ended before the expected size");
                }
                outStream.Write(buffer, 0, bytesRead);
                bytesOut += bytesRead;
                progress?.SetProgress(inStream.CanSeek ? inStream.Position : 0, bytesOut);
            }
        }
    }
}
