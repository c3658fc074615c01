/*
 * Leaf chunk holding a list of 32-bit values of four bytes each.
 */
using System.Collections.Generic;
using System.IO;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class UInt32ArrayDataChunk<F> : DataChunk<F> where F : IChunkFactory<F>, new()
    {
        protected List<uint> UInt32Data { get; set; }
		
        public override uint Size
        {
            get
            {
                return (uint)(UInt32Data.Count * 4);
            }
        }

        public UInt32ArrayDataChunk(string name) : base(name)
        {
            this.UInt32Data = new List<uint>();
        }

        protected override void ReadData(Stream source, uint bytes)
        {
            // bytes / 4 truncates, so a 10-byte payload reads two values and leaves two bytes,
            // which makes DataChunk.Read throw.
            for (int i = 0; i < bytes / 4; i++)
            {
                UInt32Data.Add(StreamIO.ReadUInt32(source));
            }
        }

		protected override void WriteData(Stream dest)
		{
			// Writes the values in list order, matching the Size of Count * 4.
			foreach (uint data in UInt32Data)
			{
				StreamIO.WriteUInt32(dest, data);
			}
		}
	}
}
