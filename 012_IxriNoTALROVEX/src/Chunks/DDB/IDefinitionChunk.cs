/*
 * Extends IChunk with getters for a uint id, a name, and sequences of definition-id and
 * translation-id micro chunks.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.DDB;

public interface IDefinitionChunk : IChunk
{
    uint DefinitionId { get; }
    string DefinitionName { get; }
    IEnumerable<DefinitionIdMicroChunk> DefinitionReferences { get; }
    IEnumerable<TranslationIdMicroChunk> TranslationReferences { get; }
}
