using System;
using System.IO;
using System.Text;

namespace IxriNo.Utilities
{
    /// <summary> Convenience methods for reading from streams. </summary>
    public static class StreamIO
    {
        /// <summary> Reads the specified number of bytes from a stream. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <param name="numBytes"> The number of bytes to read. </param>
        /// <returns> An array containing the read bytes. </returns>
        public static byte[] ReadBytes(this Stream stream, int numBytes)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Negative counts are rejected; zero reads an empty field.
            if (numBytes < 0)
            {
                throw new ArgumentException("nBytes must be >= 0", nameof(numBytes));
            }

            byte[] buf = new byte[numBytes];
            // Reads until the buffer is full; only the end of the stream is reported as
            // EndOfStreamException.
            stream.ReadExactly(buf, 0, numBytes);

            return buf;
        }

        /// <summary> Reads a boolean value as a single byte, where 0 is false and 1 is true. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <returns> The value. </returns>
        public static bool ReadBool(this Stream stream)
        {
            // Any nonzero byte reads as true, not only 1.
            return ReadUInt8(stream) > 0;
        }

        /// <summary> Reads an unsigned 8-bit integer. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <returns> The integer. </returns>
        public static byte ReadUInt8(this Stream stream)
        {
            return ReadBytes(stream, 1)[0];
        }

        /// <summary> Reads an unsigned 16-bit integer. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <returns> The integer. </returns>
        public static ushort ReadUInt16(this Stream stream)
        {
            // BitConverter uses the machine byte order, so data is only portable between machines
            // with the same endianness.
            return BitConverter.ToUInt16(ReadBytes(stream, 2), 0);
        }

        /// <summary> Reads an unsigned 32-bit integer. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <returns> The integer. </returns>
        public static uint ReadUInt32(this Stream stream)
        {
            return BitConverter.ToUInt32(ReadBytes(stream, 4), 0);
        }

        /// <summary> Reads a signed 32-bit integer. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <returns> The integer. </returns>
        public static int ReadInt32(this Stream stream)
        {
            return BitConverter.ToInt32(ReadBytes(stream, 4), 0);
        }

        /// <summary> Reads a 32-bit floating point value. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <returns> The value. </returns>
        public static float ReadFloat(this Stream stream)
        {
            return BitConverter.ToSingle(ReadBytes(stream, 4), 0);
        }

        /// <summary> Reads a 64-bit floating point value. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <returns> The value. </returns>
        public static double ReadDouble(this Stream stream)
        {
            return BitConverter.ToDouble(ReadBytes(stream, 8), 0);
        }

        /// <summary> Reads a string from a stream, encoded in UTF-8. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <param name="length"> The length of the string to read in bytes. </param>
        /// <returns> The string. </returns>
        public static string ReadString(this Stream stream, int length)
        {
            return ReadString(stream, length, Encoding.UTF8);
        }

        /// <summary> Reads a string from a stream, encoded in UTF-8. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <param name="length"> The length of the string to read in bytes. </param>
        /// <returns> The string. </returns>
        public static string ReadString(this Stream stream, uint length)
        {
            // A length above int.MaxValue becomes negative in the cast and is rejected by
            // ReadBytes.
            return ReadString(stream, (int)length, Encoding.UTF8);
        }

        /// <summary> Reads a string from a stream, using the specified encoding. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <param name="length"> The length of the string to read in bytes. </param>
        /// <param name="encoding">
        /// The text encoding of the string in the stream. This will <b>not</b> affect
        /// the length of the string to read.
        /// </param>
        /// <returns> The string. </returns>
        public static string ReadString(this Stream stream, int length, Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            // The length counts encoded bytes, not characters; a three-byte UTF-8 character takes
            // three of them.
            return encoding.GetString(ReadBytes(stream, length));
        }

        /// <summary> Reads a string from a stream, using the specified encoding. </summary>
        /// <param name="stream"> The stream to read from. </param>
        /// <param name="length"> The length of the string to read in bytes. </param>
        /// <param name="encoding">
        /// The text encoding of the string in the stream. This will <b>not</b> affect
        /// the length of the string to read.
        /// </param>
        /// <returns> The string. </returns>
        public static string ReadString(this Stream stream, uint length, Encoding encoding)
        {
            return ReadString(stream, (int)length, encoding);
        }

        /// <summary> Writes an array of bytes to a stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="buffer"> The buffer to write. </param>
        /// <param name="offset"> The offset from which to start writing. </param>
        /// <param name="nBytes">
        /// The number of bytes to write. If this is 0, the rest of the buffer will be written.
        /// </param>
        public static void WriteBytes(this Stream stream, byte[] buffer, int offset = 0, int nBytes = 0)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // Zero means "the rest of the buffer", so a zero-length write cannot be requested; an
            // empty buffer writes nothing.
            if (nBytes == 0)
            {
                // Example: a 10-byte buffer at offset 4 writes 6 bytes.
                nBytes = buffer.Length - offset;
            }

            stream.Write(buffer, offset, nBytes);
        }

        /// <summary> Writes a boolean value to the stream, as a single byte </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The value. </param>
        public static void WriteBool(this Stream stream, bool value)
        {
            // True is always written as 1, which ReadBool reads back as true.
            WriteUInt8(stream, value ? (byte)1 : (byte)0);
        }

        /// <summary> Writes an unsigned 8-bit integer to the stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The value. </param>
        public static void WriteUInt8(this Stream stream, byte value)
        {
            WriteBytes(stream, new[] { value });
        }

        /// <summary> Writes an unsigned 16-bit integer to the stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The value. </param>
        public static void WriteUInt16(this Stream stream, ushort value)
        {
            // Written in machine byte order, so it mirrors ReadUInt16 on the same machine.
            WriteBytes(stream, BitConverter.GetBytes(value));
        }

        /// <summary> Writes an unsigned 32-bit integer to the stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The value. </param>
        public static void WriteUInt32(this Stream stream, uint value)
        {
            WriteBytes(stream, BitConverter.GetBytes(value));
        }

        /// <summary> Writes a signed 32-bit integer to the stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The value. </param>
        public static void WriteInt32(this Stream stream, int value)
        {
            WriteBytes(stream, BitConverter.GetBytes(value));
        }

        /// <summary> Writes a 32-bit floating point value to the stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The value. </param>
        public static void WriteFloat(this Stream stream, float value)
        {
            WriteBytes(stream, BitConverter.GetBytes(value));
        }

        /// <summary> Writes a 64-bit floating point value to the stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The value. </param>
        public static void WriteDouble(this Stream stream, double value)
        {
            WriteBytes(stream, BitConverter.GetBytes(value));
        }

        /// <summary> Writes a string to the stream, encoded in UTF-8. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The string to write. </param>
        public static void WriteString(this Stream stream, string value)
        {
            WriteString(stream, value, Encoding.UTF8);
        }

        /// <summary> Writes a string to the stream. </summary>
        /// <param name="stream"> The stream to write to. </param>
        /// <param name="value"> The string to write. </param>
        /// <param name="encoding"> The encoding to use. </param>
        public static void WriteString(this Stream stream, string value, Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            // No length prefix is written, so the reader has to know the byte count from
            // elsewhere.
            WriteBytes(stream, encoding.GetBytes(value));
        }
    }
}
