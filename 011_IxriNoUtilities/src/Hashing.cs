using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace IxriNo.Utilities
{
    /// <summary> Methods for calculating hashes. </summary>
    public static class Hashing
    {
        /// <summary> Calculates the CRC of a string using a table. </summary>
        /// <param name="data"> The data to hash. </param>
        /// <param name="table"> The lookup table. </param>
        /// <returns> A 32-bit unsigned integer. </returns>
        public static uint Crc(string data, uint[] table)
        {
            return Crc(Encoding.UTF8.GetBytes(data), table);
        }

        /// <summary> Computes the CRC of a byte array using a table. </summary>
        /// <param name="data"> The data to hash. </param>
        /// <param name="table"> The lookup table. </param>
        /// <returns> A 32-bit unsigned integer. </returns>
        public static uint Crc(byte[] data, uint[] table)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            // Starts from all ones and inverts the result at the end, so leading zero bytes still
            // change the CRC.
            uint crc = 0xffffffff;
            for (int i = 0; i < data.Length; ++i)
            {
                // The low byte of the running CRC, xored with the data byte, indexes the table, so
                // the table must have at least 256 entries.
                crc = (crc >> 8) ^ table[((crc & 0xff) ^ data[i])];
            }

            return ~crc;
        }

        /// <summary> Calculates the SHA256 hash of a file. </summary>
        /// <param name="filePath"> The file to hash. </param>
        /// <returns> The hashed value as a string in hex format. </returns>
        public static string Sha256HashFileAsHex(string filePath)
        {
            byte[] hash;
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (!stream.CanRead)
                {
                    throw new IOException("Failed to open file '" + filePath + "' for reading");
                }

                using (var sha = SHA256.Create())
                {
                    hash = sha.ComputeHash(stream);
                }
            }

            return HashToHexString(hash);
        }

        /// <summary> Asynchronously calculates the SHA256 hash of a file. </summary>
        /// <param name="filename"> The file to hash. </param>
        /// <param name="offset"> The offset into the file to start hashing from. </param>
        /// <param name="length">
        /// The number of bytes to hash. Pass -1 to hash the entire file.
        /// </param>
        /// <returns> The hashed value as a string in hex format. </returns>
        public static async Task<string> Sha256HashFileAsHexAsync(string filename, long offset = 0, long length = -1)
        {
            using (var fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (!fs.CanRead)
                {
                    throw new IOException("Failed to open file for reading");
                }

                // A negative length means hash from the offset to the end, for example a 1000-byte
                // file at offset 100 hashes 900 bytes.
                return await Sha256HashAsHexAsync(fs, offset, length >= 0 ? length : fs.Length - offset).ConfigureAwait(false);
            }
        }

        /// <summary> Asynchronously calculates the SHA256 hash of a stream. </summary>
        /// <param name="stream"> The stream to hash. </param>
        /// <param name="offset"> The offset into the file to start hashing from. </param>
        /// <param name="length">
        /// The number of bytes to hash. Pass -1 to hash the entire stream.
        /// </param>
        /// <returns> The hashed value as a string in hex format. </returns>
        public static async Task<string> Sha256HashAsHexAsync(Stream stream, long offset, long length)
        {
            return HashToHexString(await Sha256HashAsync(stream, offset, length).ConfigureAwait(false));
        }

        /// <summary> Asynchronously calculates the SHA256 hash of a stream. </summary>
        /// <param name="stream"> The stream to hash. </param>
        /// <param name="offset"> The offset into the file to start hashing from. </param>
        /// <param name="length">
        /// The number of bytes to hash. Pass -1 to hash the entire stream.
        /// </param>
        /// <returns> The hashed value. </returns>
        public static async Task<byte[]> Sha256HashAsync(Stream stream, long offset, long length)
        {
            // Hashing runs on the thread pool because the stream reads here are synchronous.
            return await Task.Run(() =>
            {
                using (var sha = SHA256.Create())
                {
                    // The stream must be seekable, and its position is left after the last byte
                    // read.
                    stream.Seek(offset, SeekOrigin.Begin);

                    var buffer = new byte[10 * 1024];
                    long bytesLeft = length >= 0 ? length : long.MaxValue;

                    while (bytesLeft > 0)
                    {
                        // The cast is safe because the chunk is never larger than the 10 KiB
                        // buffer.
                        var bytesRead = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, bytesLeft));

                        // A short stream ends the loop early, so the hash covers only the bytes
                        // that were actually there, with no error.
                        if (bytesRead <= 0)
                        {
                            break;
                        }

                        bytesLeft -= bytesRead;
                        sha.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                    }

                    // A zero-length final block finishes the hash after all data has already been
                    // passed in.
                    sha.TransformFinalBlock(buffer, 0, 0);
                    return sha.Hash;
                }
            }).ConfigureAwait(false);
        }

        /// <summary> Converts a hash to a hex string. </summary>
        /// <param name="hash"> The hash to convert. </param>
        /// <returns> A string. </returns>
        public static string HashToHexString(byte[] hash)
        {
            if (hash == null)
            {
                throw new ArgumentNullException(nameof(hash));
            }

            var sb = string.Empty;
            foreach (byte a in hash)
            {
                // Two uppercase hex digits per byte, so a 32-byte SHA256 hash gives 64 characters.
                sb += string.Format(CultureInfo.InvariantCulture, "{0:X2}", a);
            }

            return sb;
        }
    }
}
