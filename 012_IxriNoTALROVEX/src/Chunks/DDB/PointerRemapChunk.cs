/*
 * Data chunk whose whole payload is one 32-bit pointer value, read and written through StreamIO.
 */
using System.Linq.Expressions;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    internal class PointerRemapChunk<F> : DataChunk<F> where F : DefinitionFactoryBase<F>, new()
    {
        public const uint ChunkTypeID = 0x100100;

        public override uint ChunkType
        {
            get
            {
                return PointerRemapChunk<F>.ChunkTypeID;
            }
        }

        /// <summary>
        /// The size is fixed whatever the header says, so a header that declares any other size
        /// leaves the stream at a different position and DataChunk.Read throws.
        /// </summary>
        public override uint Size
        {
            get
            {
                // Always size = uint32
                return 4;
            }
        }

        public uint Pointer
        {
            get;
            internal set;
        }
		
        public PointerRemapChunk() : base("Pointer Remap") {}
		
		/// <summary>
		/// Ignores bytes and consumes four bytes.
		/// </summary>
		protected override void ReadData(System.IO.Stream source, uint bytes)
		{
			this.Pointer = IxriNo.Utilities.StreamIO.ReadUInt32(source);
		}
		
		protected override void WriteData(System.IO.Stream dest)
		{
			IxriNo.Utilities.StreamIO.WriteUInt32(dest, this.Pointer);
		}
	}
}
