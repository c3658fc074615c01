/*
 * Leaf chunk for an unregistered type id without children, holding its payload as raw bytes so it
 * is written back unchanged.
 */
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public class UnknownDataChunk<F> : DataChunk<F> where F : IChunkFactory<F>, new()
    {
        uint m_chunkType;

        public override uint ChunkType
        {
            get
            {
                return m_chunkType;
            }
        }

        public override uint Size
        {
            get
            {
                return (uint)Data.Length;
            }
        }

        public byte[] Data { get; private set; }

        public UnknownDataChunk(uint type, IContainerChunk parent) : base("Unknown Chunk")
        {
            m_chunkType = type;
            Parent = parent;
        }

        protected override void ReadData(Stream source, uint bytes)
        {
            // Before allocating the buffer, rejects lengths that cannot index an array or that run
            // past the end of a seekable stream.
            if (bytes > int.MaxValue || (source.CanSeek && bytes > source.Length - source.Position))
                throw new IOException("Chunked file appears to be corrupted");

            Data = new byte[bytes];
            // ReadExactly throws if the stream ends before all of bytes has arrived.
            source.ReadExactly(Data, 0, (int)bytes);
        }

        protected override void WriteData(Stream dest)
        {
            dest.Write(Data, 0, (int)Size);
        }
    }
}
