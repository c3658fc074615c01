/*
 * Maps the chunk types allowed inside an explosion definition's persisted data to constructors: a
 * definition container and the explosion variables block, merged with the base factory's
 * pointer-remap and persist entries.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class ExplosionDefinitionFactory : PersistedChunkFactoryBase<ExplosionDefinitionFactory>
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        public ExplosionDefinitionFactory()
            : base(cRegistrations)
        {
        }

        /// <summary>
        /// The container lambda passes its own key into the new chunk, so that chunk reports the
        /// same type it was registered under.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {ExplosionDefinitionChunk.cIdContainerChunkType, new DelegateChunkFactoryRegistrant(() => new DefinitionContainerChunk(ExplosionDefinitionChunk.cIdContainerChunkType))},
                {ExplosionVariablesChunk.cChunkType, new ChunkFactoryRegistrant<ExplosionVariablesChunk>()}
            };

        #endregion
    }
}
