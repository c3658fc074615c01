/*
 * Declares the ammo definition chunk. Type 262440 is its own chunk type, and type 1206091430 marks
 * the child that AmmoDefinitionFactory builds to carry the definition's ID and name.
 */
using IxriNo.TALROVEX.SurfaceEffects;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class AmmoDefinitionChunk : PersistedDefinitionWithVariablesChunkBase<AmmoDefinitionFactory, AmmoVariablesChunk>
    {
        new public const uint cChunkType = 262440U;  // FS_AMMO_DEF (262440)
        new public const uint cIdContainerChunkType = 1206091430U;  // FS_AMMO_DEF_ID (1206091430)

        public override uint ChunkType => cChunkType;

        public AmmoDefinitionChunk()
            : base("Ammo Definition", cIdContainerChunkType)
        {
        }
    }
}
