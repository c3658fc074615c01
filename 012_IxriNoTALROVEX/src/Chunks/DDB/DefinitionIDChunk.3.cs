/*
 * Definition identity chunk with type id 0x100, whose payload is a run of micro chunks.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    internal class DefinitionIDChunk<F> : MicroDataChunk<F> where F : DefinitionFactoryBase<F>, new()
    {
        public const uint ChunkTypeID = 0x100;

        public override uint ChunkType
        {
            get
            {
                return DefinitionIDChunk<F>.ChunkTypeID;
            }
        }

        public DefinitionIDChunk() : base("Definition ID")
        {
            // Registers the id-1 uint and id-3 string micro chunks, which reading fills by
            // matching id.
            RegisterMicroChunk(new UIntMicroChunk(1, "ID"));
            RegisterMicroChunk(new StringMicroChunk(3, "Name"));
        }
    }
}
