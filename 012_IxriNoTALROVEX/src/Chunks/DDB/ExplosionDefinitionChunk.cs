/*
 * Declares the explosion definition chunk. Type 262442 is its own chunk type, and type 54264662
 * marks the child DefinitionContainerChunk that holds its ID and name.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class ExplosionDefinitionChunk : PersistedDefinitionWithVariablesChunkBase<ExplosionDefinitionFactory, ExplosionVariablesChunk>
    {
        new public const uint cChunkType = 262442U;  // FS_EXPLOSION_DEF (262442)
        new public const uint cIdContainerChunkType = 54264662U;  // FS_EXPLOSION_DEF_ID (54264662)

        public override uint ChunkType => cChunkType;

        public ExplosionDefinitionChunk()
            : base("Explosion Definition", cIdContainerChunkType)
        {
        }
    }
}
