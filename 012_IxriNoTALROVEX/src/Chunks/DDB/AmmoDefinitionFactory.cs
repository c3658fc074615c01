/*
 * Builds the children of an ammo definition. Type 1206091430 becomes a DefinitionContainerChunk
 * created with that same type, so DefinitionChunkBase can find it by ChunkType. Type 1206091429
 * becomes an AmmoVariablesChunk.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class AmmoDefinitionFactory : PersistedChunkFactoryBase<AmmoDefinitionFactory>
    {
        public AmmoDefinitionFactory() : base(cRegistrations)
        {
        }

        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations = new Dictionary<uint, IChunkFactoryRegistrant>()
        {
            { AmmoDefinitionChunk.cIdContainerChunkType, new DelegateChunkFactoryRegistrant(()=> new DefinitionContainerChunk(AmmoDefinitionChunk.cIdContainerChunkType))},
            { AmmoVariablesChunk.cChunkType,            new ChunkFactoryRegistrant<AmmoVariablesChunk>() },
        };
    }
}
