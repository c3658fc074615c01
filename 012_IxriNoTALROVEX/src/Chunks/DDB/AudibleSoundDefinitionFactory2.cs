/*
 * Chunk factory that adds no registrations of its own, so only the base definition registrations
 * apply.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
  internal class AudibleSoundDefinitionFactory2 : DefinitionFactoryBase<AudibleSoundDefinitionFactory>
  {
    public AudibleSoundDefinitionFactory2() : base(new Dictionary<uint, IChunkFactoryRegistrant>
    {
    }) { }
  }
}
