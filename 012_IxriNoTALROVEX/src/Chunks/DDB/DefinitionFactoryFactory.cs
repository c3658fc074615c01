/*
 * Maps the chunk types of the definition kinds (sound, spawner, weapon, ammo, explosion, soldier)
 * to the chunk classes built for them. Each entry is keyed by that class's own cChunkType
 * constant.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class DefinitionFactoryFactory : ChunkFactoryBase
    {
        public DefinitionFactoryFactory() : base(cRegistrations)
        {
        }

        /// <summary>
        /// Collection initialiser entries go through Dictionary.Add, so two classes sharing a
        /// cChunkType would make the type initialiser throw. The static field is set before any
        /// constructor runs, even though it is declared below the constructor.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations = new Dictionary<uint, IChunkFactoryRegistrant>()
        {
            { AudibleSoundDefinitionChunk.cChunkType,    new ChunkFactoryRegistrant<AudibleSoundDefinitionChunk>() },
            { SpawnerDefinitionChunk.cChunkType,        new ChunkFactoryRegistrant<SpawnerDefinitionChunk>() },
            { WeaponDefinitionChunk.cChunkType,        new ChunkFactoryRegistrant<WeaponDefinitionChunk>() },
            { AmmoDefinitionChunk.cChunkType,        new ChunkFactoryRegistrant<AmmoDefinitionChunk>() },
            { ExplosionDefinitionChunk.cChunkType,        new ChunkFactoryRegistrant<ExplosionDefinitionChunk>() },
            { SoldierDefinitionChunk.cChunkType,        new ChunkFactoryRegistrant<SoldierDefinitionChunk>() },
        };
    }
}
