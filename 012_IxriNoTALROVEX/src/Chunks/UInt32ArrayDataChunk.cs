/*
 * Leaf chunk holding a list of 32-bit values, four bytes each.
 */
using IxriNo.Utilities;
using System.Collections.Generic;
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class UInt32ArrayDataChunk : DataChunk
    {
        public override uint Size => (uint)(4 * UInt32Data.Count);
        protected List<uint> UInt32Data { get; set; }

        public UInt32ArrayDataChunk(string name) : base(name)
        {
            UInt32Data = new List<uint>();
        }

        protected override void ReadData(Stream source, uint bytes)
        {
            // Reads bytes / 4 values and appends them to the list. With 10 declared bytes it reads
            // two values and leaves two bytes unread, so DataChunk.Read then throws IOException.
            for (uint i = 0; i < (bytes  / 4); i++)
            {
                UInt32Data.Add(StreamIO.ReadUInt32(source));
            }
        }

        protected override void WriteData(Stream dest)
        {
            foreach (uint u in UInt32Data)
            {
                StreamIO.WriteUInt32(dest, u);
            }
        }
    }
}
