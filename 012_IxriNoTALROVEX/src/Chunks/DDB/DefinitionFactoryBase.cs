/*
 * Builds one registration table from three fixed chunk type ids plus those of the derived factory.
 * Derived entries are copied in last, so a derived key equal to 0x100100, 0x100101 or 0x100
 * replaces the base registrant.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB
{
  public class DefinitionFactoryBase<TDefinitionFactory> : ChunkFactoryBase where TDefinitionFactory : DefinitionFactoryBase<TDefinitionFactory>, new()
  {
    protected DefinitionFactoryBase(IReadOnlyDictionary<uint, IChunkFactoryRegistrant> derivedRegistrations) : base(AppendBaseClassRegistrations(derivedRegistrations)) { }

    private static IReadOnlyDictionary<uint, IChunkFactoryRegistrant> AppendBaseClassRegistrations(IReadOnlyDictionary<uint, IChunkFactoryRegistrant> derivedRegistrations)
    {
      var registrations = new Dictionary<uint, IChunkFactoryRegistrant>
      {
        { 0x100100u, new ChunkFactoryRegistrant<PointerRemapChunk>()},
        { 0x100101u, new ChunkFactoryRegistrant<PersistChunk<TDefinitionFactory>>()},
        { 0x100u, new ChunkFactoryRegistrant<DefinitionIdChunk>()},
      };

      foreach (var kvp in derivedRegistrations)
      {
        // The indexer overwrites, where Add would throw on a key the base already registered.
        registrations[kvp.Key] = kvp.Value;
      }

      return registrations;
    }
  }
}
