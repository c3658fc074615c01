/*
 * Adds typed access to a definition's variables. Variables is the first child of type
 * TVariablesChunk, or null when there is none, and it is found afresh on each access.
 */
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public abstract class DefinitionWithVariablesChunkBase<TVariablesChunk> : DefinitionChunkBase where TVariablesChunk : MicroDataChunk
    {
        public TVariablesChunk Variables => Children.OfType<TVariablesChunk>().FirstOrDefault();

        public DefinitionWithVariablesChunkBase(string name, uint idContainerChunkType)
            : base(name, idContainerChunkType)
        {
        }
    }
}
