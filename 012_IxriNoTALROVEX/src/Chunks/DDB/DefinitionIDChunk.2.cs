/*
 * Declares chunk type 0x100 and, on construction, registers an unsigned ID micro chunk under id 1
 * (default 0) and a Name string under id 3.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    class DefinitionIDChunk : MicroDataChunk
    {
        public const uint cChunkType = 0x00000100;

        public override uint ChunkType
        {
            get { return cChunkType; }
        }

        public DefinitionIDChunk()
            : base("Definition ID")
        {
            RegisterMicroChunk(new UIntMicroChunk(1, "ID", 0u));
            RegisterMicroChunk(new StringMicroChunk(3, "Name", ""));
        }
    }
}
