/*
 * Container record of type 0x00040121 whose children are read with the spawner factory, which
 * recognises only the pointer-remap and persist chunks.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    internal class SpawnerDefinitionChunk : ContainerChunk<SpawnerDefinitionFactory>
    {
        #region Chunk Metadata

        public const uint cChunkType = 0x00040121;
        
        public override uint ChunkType => cChunkType;

        #endregion
        
        public SpawnerDefinitionChunk()
            : base("Spawner Definition")
        {
        }
    }
}
