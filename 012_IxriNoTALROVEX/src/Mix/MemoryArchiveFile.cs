using System;
using System.Collections.Generic;
using System.IO;

namespace IxriNo.TALROVEX.Mix
{
    /// <summary>
    /// An archive file that's stored in memory
    /// </summary>
    internal class MemoryArchiveFile : MixArchiveFileBase, IDisposable
    {
        /// <summary>
        /// The data stored in memory
        /// </summary>
        private readonly MemoryStream memoryStream;

        /// <summary>
        /// The CRC is taken from the name once, here, so FileName and FileNameCRC stay in step only
        /// while FileName is not changed afterwards.
        /// </summary>
        public MemoryArchiveFile(string name)
        {
            FileName = name;
            FileNameCrc = W3DCRC.CRC(name);
            memoryStream = new MemoryStream();
        }

        /// <summary>
        /// File size not set as we don't have a file...
        /// </summary>
        public override long FileSize
        {
            // The size always follows the current buffer length, so writes through Stream show up
            // here at once.
            get
            {
                // return size of memory stream, which may be ok...
                return (int)memoryStream.Length;
            }
            // swallow updates...
            protected set
            {
            }
        }

        /// <summary>
        /// Method to copy the file data to a destination stream
        /// </summary>
        /// <param name="s"></param>
        public void CopyTo(Stream s)
        {
            // Rewinds first, because writes through Stream leave the position at the end, and
            // copying from there would copy nothing.
            memoryStream.Seek(0, SeekOrigin.Begin);
            memoryStream.CopyTo(s);
        }

        /// <summary>
        /// The stream to read and write to that is stored in memory
        /// </summary>
        public MemoryStream Stream
        {
            get
            {
                return memoryStream;
            }
        }

        /// <summary>
        /// This implementation returns a new MemoryStream...
        /// </summary>
        /// <returns></returns>
        public override Stream OpenRead()
        {
            // Returns an independent copy at position 0, so callers can read or dispose it without
            // touching the stored data. The cost is one full copy of the data for each call.
            MemoryStream copy = new MemoryStream((int)memoryStream.Length);
            memoryStream.Seek(0, SeekOrigin.Begin);
            memoryStream.CopyTo(copy);
            copy.Seek(0, SeekOrigin.Begin);
            return copy;
        }

        /// <summary>
        /// Cleans up our resources
        /// </summary>
        public void Dispose()
        {
            // After this call, Stream, CopyTo and OpenRead can no longer be used on the closed
            // buffer.
            memoryStream.Close();
            GC.SuppressFinalize(this);
        }
    }
}
