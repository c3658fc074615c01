/*
 * Base for leaf chunks whose payload is raw data rather than children. Read and Write wrap the
 * subclass's ReadData and WriteData with the header and a length check, so each subclass's Size
 * must equal what its WriteData emits.
 */
using System.IO;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class DataChunk<F> : Chunk<F> where F : IChunkFactory<F>, new()
    {
        #region "Children"
        public override bool HasChildren
        {
            get
            {
                return false;
            }
        }
        #endregion

        protected DataChunk(string name) : base(name) { }

        #region "Serialization"
        public override void Read(Stream source, uint bytes)
        {
            long startPosition = source.Position;

            ReadData(source, bytes);
            uint actualBytes = Size;

            // ReadData must consume exactly the declared bytes, and a subclass that reads fewer or
            // more makes this throw.
            if (source.Position != startPosition + bytes)
                throw new IOException("Chunked file appears to be corrupted");
        }

        public override void Write(Stream dest)
        {
            // false flags the chunk as a leaf, so an unregistered type reads back as an unknown
            // data chunk.
            ChunkHeader header = new ChunkHeader(ChunkType, false, Size);
            header.Write(dest);
            long startPosition = dest.Position;

            WriteData(dest);

            if (dest.Position != startPosition + header.Size)
                throw new IOException("Wrote less data than the size written to the chunk header!");
        }

        protected abstract void ReadData(System.IO.Stream source, uint bytes);

        protected abstract void WriteData(System.IO.Stream dest);
        #endregion
    }
}
