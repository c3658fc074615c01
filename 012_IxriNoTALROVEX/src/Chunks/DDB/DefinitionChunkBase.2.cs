/*
 * Base for definition chunks that read their identity and references from the persisted child
 * chunks each time they are asked. The id comes from the first container child whose chunk type
 * equals the one passed to the constructor, then from the first DefinitionIdChunk inside it.
 * References come from flattening the micro chunks of every MicroDataChunk child.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
  public abstract class DefinitionChunkBase<TSubChunkFactory> : PersistedChunkBase<TSubChunkFactory>, IDefinitionChunk where TSubChunkFactory : DefinitionFactoryBase<TSubChunkFactory>, new()
  {
    private readonly uint mIdContainerChunkType;

    /// <summary>
    /// Null when no container has the matching chunk type, or when that container holds no
    /// DefinitionIdChunk.
    /// </summary>
    internal DefinitionIdChunk IdChunk
    {
      get
      {
        var container = PersistedData.Children.OfType<IContainerChunk>()
          .FirstOrDefault(c => c.ChunkType == mIdContainerChunkType);
        if (container == null)
        {
          return null;
        }
        return container.Children.OfType<DefinitionIdChunk>().FirstOrDefault();
      }
    }

    /// <summary>
    /// Reports 0 when no id chunk is found, so 0 also stands for a missing id.
    /// </summary>
    public uint DefinitionId => IdChunk?.Id ?? 0;
    public string DefinitionName => IdChunk?.Name;

    public DefinitionChunkBase(string name, uint idContainerChunkType) : base(name)
    {
      mIdContainerChunkType = idContainerChunkType;
    }

    /// <summary>
    /// Evaluated lazily, so each enumeration reflects the children present at that time.
    /// </summary>
    public IEnumerable<IMicroChunk> MicroChunks
    {
      get
      {
        var chunk = PersistedData;
        if (chunk == null)
        {
          return null;
        }
        return chunk.Children.OfType<MicroDataChunk>().SelectMany(mc => mc.MicroChunks);
      }
    }

    public IEnumerable<DefinitionIdMicroChunk> DefinitionReferences => MicroChunks.OfType<DefinitionIdMicroChunk>();

    public IEnumerable<TranslationIdMicroChunk> TranslationReferences => MicroChunks.OfType<TranslationIdMicroChunk>();
  }
}
