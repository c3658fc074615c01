/*
 * Describes a weapon definition record whose persist chunk may hold two weapon variables blocks
 * and a definition container under 0x47D43D47. That container is read as the parent definition for
 * the record's id and name. Unlike the soldier record, this one exposes no typed Variables
 * property.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class WeaponDefinitionChunk : PersistedDefinitionChunkBase<WeaponDefinitionFactory>
    {
        #region Chunk Metadata

        public const uint cChunkType = 0x00040127;

        public override uint ChunkType => cChunkType;

        #endregion

        #region Child Types

        public const uint cIdContainerChunkType = 0x47D43D47;

        #endregion

        public WeaponDefinitionChunk()
            : base("Weapon Definition", cIdContainerChunkType)
        {
        }
    }



    public class WeaponDefinitionFactory : PersistedChunkFactoryBase<WeaponDefinitionFactory>
    {
        #region Construction

        // ReSharper disable once UnusedMember.Local - used by framework
        public WeaponDefinitionFactory()
            : base(cRegistrations) { }

        /// <summary>
        /// Must stay above Instance: static initialisers run in textual order, and the Instance
        /// constructor reads this table.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations =
            new Dictionary<uint, IChunkFactoryRegistrant>
            {
                {
                    WeaponDefinitionChunk.cIdContainerChunkType,
                    new DelegateChunkFactoryRegistrant(() => new DefinitionContainerChunk(WeaponDefinitionChunk.cIdContainerChunkType))
                },
                {
                    WeaponVariablesChunk.cChunkType,
                    new ChunkFactoryRegistrant<WeaponVariablesChunk>()
                },
                {
                    WeaponVariables2Chunk.cChunkType,
                    new ChunkFactoryRegistrant<WeaponVariables2Chunk>()
                }
            };

        #endregion

        #region Singleton

        /// <summary>
        /// A shared instance alongside the public constructor, which the generic new() constraint
        /// on PersistedChunkFactoryBase requires.
        /// </summary>
        public static WeaponDefinitionFactory Instance { get; } = new WeaponDefinitionFactory();

        #endregion
    }
}
