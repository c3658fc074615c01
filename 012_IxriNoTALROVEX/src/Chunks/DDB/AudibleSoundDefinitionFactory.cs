/*
 * Builds the children of a sound definition. Type 512 becomes a DefinitionContainerChunk created
 * with that same type, so the definition can find it. Type 256 becomes an
 * AudibleSoundVariablesChunk.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class AudibleSoundDefinitionFactory : PersistedChunkFactoryBase<AudibleSoundDefinitionFactory>
    {
        public AudibleSoundDefinitionFactory() : base(cRegistrations)
        {
        }

        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations = new Dictionary<uint, IChunkFactoryRegistrant>()
        {
            { AudibleSoundDefinitionChunk.cIdContainerChunkType, new DelegateChunkFactoryRegistrant(()=> new DefinitionContainerChunk(AudibleSoundDefinitionChunk.cIdContainerChunkType))},
            { AudibleSoundVariablesChunk.cChunkType, new ChunkFactoryRegistrant<AudibleSoundVariablesChunk>() },
        };
    }
}
