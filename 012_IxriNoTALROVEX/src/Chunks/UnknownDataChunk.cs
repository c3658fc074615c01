/*
 * Keeps the raw bytes of an unregistered leaf chunk so it can be written back unchanged.
 */
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    internal class UnknownDataChunk : DataChunk
    {
        public override uint ChunkType { get; }
        public override uint Size => (uint)Data.Length;
        public byte[] Data { get; private set; }

        public UnknownDataChunk(uint type, IContainerChunk parent) : base("Unknown Chunk")
        {
            ChunkType = type;
            Parent = parent;
        }

        protected override void ReadData(Stream source, uint bytes)
        {
            // A size above int.MaxValue, or, on a seekable stream, beyond the bytes left, is
            // rejected before allocating. The enclosing container's read loop catches the
            // exception and skips the chunk.
            if (bytes > int.MaxValue || (source.CanSeek && bytes > source.Length - source.Position))
            {
                throw new IOException("Chunked file appears to be corrupted");
            }

            Data = new byte[bytes];

            source.ReadExactly(Data, 0, (int)bytes);
        }

        protected override void WriteData(Stream dest) => dest.Write(Data, 0, (int)Size);
    }
}
