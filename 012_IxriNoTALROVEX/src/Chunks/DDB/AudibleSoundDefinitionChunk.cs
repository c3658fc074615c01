/*
 * Declares the sound definition chunk. 3U << 16 is its own chunk type, and type 512 marks the
 * child DefinitionContainerChunk that carries its ID and name.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class AudibleSoundDefinitionChunk : PersistedDefinitionWithVariablesChunkBase<AudibleSoundDefinitionFactory, AudibleSoundVariablesChunk>
    {
        new public const uint cChunkType = (3U << 16);  // FS_SOUND_DEF (196608)
        new public const uint cIdContainerChunkType = 512U;  // FS_SOUND_DEF_ID (512)

        public override uint ChunkType => cChunkType;

        public AudibleSoundDefinitionChunk()
            : base("Audible Sound Definition", cIdContainerChunkType)
        {
        }
    }
}
