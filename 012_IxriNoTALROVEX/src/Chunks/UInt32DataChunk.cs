/*
 * Leaf chunk holding one 32-bit value. It always reads four bytes, so a declared size other than 4
 * makes DataChunk.Read throw IOException.
 */
using IxriNo.Utilities;
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class UInt32DataChunk : DataChunk
    {
        public override uint Size => 4;
        protected uint UInt32Data { get; set; }

        public UInt32DataChunk(string name) : base(name) { }

        protected override void ReadData(Stream source, uint bytes)
        {
            UInt32Data = StreamIO.ReadUInt32(source);
        }

        protected override void WriteData(Stream dest)
        {
            StreamIO.WriteUInt32(dest, UInt32Data);
        }
    }
}
