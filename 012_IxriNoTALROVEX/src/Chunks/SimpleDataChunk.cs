/*
 * Leaf chunk that keeps its data as a raw byte array and writes it back unchanged.
 */
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    internal class SimpleDataChunk : DataChunk
    {
        public override uint ChunkType { get; }
        /// <summary>
        /// Data stays null until ReadData runs, so Size and writing need a prior read.
        /// </summary>
        public override uint Size => (uint)Data.Length;
        
        public byte[] Data { get; private set; }

        internal SimpleDataChunk(uint chunkType, string name, IContainerChunk parent) : base(name)
        {
            ChunkType = chunkType;
            Parent = parent;
        }

        protected override void ReadData(Stream source, uint bytes)
        {
            Data = new byte[bytes];

            // Reads exactly the declared number of bytes or throws at the end of the stream.
            source.ReadExactly(Data, 0, (int)bytes);
        }

        protected override void WriteData(Stream dest) => dest.Write(Data, 0, (int)Size);
    }
}
