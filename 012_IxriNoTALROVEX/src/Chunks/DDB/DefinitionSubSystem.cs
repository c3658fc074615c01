/*
 * Represents the type-257 sub-system chunk, whose children are read with DefinitionFactoryFactory.
 * The definitions themselves are taken from a child that again has type 257, one level below. Each
 * typed list, such as Weapons, filters that child's children by class rather than by chunk type
 * number.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class DefinitionSubSystem : ContainerChunk<DefinitionFactoryFactory>
    {
        public const uint cChunkType = 257U;  // SubSystem::DEF_SUBSYSTEM (257)

        public override uint ChunkType => cChunkType;

        internal IContainerChunk Definitions => Children.FirstOrDefault(c=>c.ChunkType == cChunkType) as IContainerChunk;

        public IEnumerable<WeaponDefinitionChunk> Weapons => FindDefinitions<WeaponDefinitionChunk>();
        public IEnumerable<AmmoDefinitionChunk> AmmoDefinitions => FindDefinitions<AmmoDefinitionChunk>();
        public IEnumerable<ExplosionDefinitionChunk> ExplosionDefinitions => FindDefinitions<ExplosionDefinitionChunk>();
        public IEnumerable<AudibleSoundDefinitionChunk> AudibleSounds => FindDefinitions<AudibleSoundDefinitionChunk>();
        public IEnumerable<SoldierDefinitionChunk> SoldierDefinitions => FindDefinitions<SoldierDefinitionChunk>();

        public DefinitionSubSystem() : base("Definition Sub System")
        {
        }

        /// <summary>
        /// Returns a lazy OfType query, so the results reflect the nested container's children at
        /// the time of enumeration.
        /// </summary>
        public IEnumerable<TDefinitionChunk> FindDefinitions<TDefinitionChunk>() where TDefinitionChunk : class, IDefinitionChunk
        {
            return Definitions.Children.OfType<TDefinitionChunk>();
        }
    }
}
