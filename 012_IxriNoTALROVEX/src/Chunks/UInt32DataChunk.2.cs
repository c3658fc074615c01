/*
 * Leaf chunk holding a single 32-bit value.
 */
using System;
using System.IO;

using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class UInt32DataChunk<F> : DataChunk<F> where F : IChunkFactory<F>, new()
    {
        protected uint UInt32Data { get; set; }
		
        public override uint Size
        {
            get
            {
                // Fixed at four, so the header that Write emits always declares four.
                return sizeof(UInt32);
            }
        }

        public UInt32DataChunk(string name) : base(name) { }

        protected override void ReadData(Stream source, uint bytes)
        {
            // Reads four bytes whatever bytes declares, so any other declared size fails the
            // position check in DataChunk.Read.
            UInt32Data = StreamIO.ReadUInt32(source);
        }

		protected override void WriteData(Stream dest)
		{
			StreamIO.WriteUInt32(dest, UInt32Data);
		}
	}
}
