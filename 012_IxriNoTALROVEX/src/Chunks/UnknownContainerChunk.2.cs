/*
 * Container for an unregistered type id that has children. It keeps the header's type for writing
 * back and parses its children with the same factory F.
 */
namespace IxriNo.TALROVEX.Chunks
{
    internal class UnknownContainerChunk<F> : ContainerChunk<F, F> where F : IChunkFactory<F>, new()
    {
        uint m_chunkType;

        public override uint ChunkType
        {
            get
            {
                return m_chunkType;
            }
        }

        internal UnknownContainerChunk(uint chunkType, IContainerChunk parent) : base("Unknown Container")
        {
            m_chunkType = chunkType;
            Parent = parent;
        }
    }
}
