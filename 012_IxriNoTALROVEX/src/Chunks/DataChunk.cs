/*
 * Base for leaf chunks. Read passes the byte count to ReadData and then requires that exactly that
 * many bytes were consumed. Write emits a non-container header carrying Size and then calls
 * WriteData. Subclasses must keep Size equal to the bytes WriteData produces, or Write throws
 * after writing.
 */
using IxriNo.Utilities;
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class DataChunk : Chunk
    {
        protected abstract void ReadData(Stream source, uint bytes);
        protected abstract void WriteData(Stream dest);

        public override bool HasChildren => false;

        protected DataChunk(string name) : base(name) { }

        public override void Read(Stream source, uint bytes)
        {
            long initialPosition = source.Position;

            ReadData(source, bytes);

            // Example: a ReadData that consumes 8 of 10 declared bytes raises IOException here.
            if (source.Position != (initialPosition + bytes))
            {
                throw new IOException("Chunked file appears to be corrupted");
            }
        }

        public override void Write(Stream dest)
        {
            var header = new ChunkHeader(ChunkType, false, Size);

            header.Write(dest);

            long dataStart = dest.Position;

            WriteData(dest);

            if (dest.Position != (dataStart + header.Size))
            {
                throw new IOException("Wrote less data than the size written to the chunk header!");
            }
        }

        public override string ToString() => $"[{ChunkType:X4}] {ChunkName}, Size {Size}b";
    }
}
