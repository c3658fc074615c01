/*
 * Registrant that remembers a chunk type and name. On each call it creates a new generic container
 * with them under the given parent, and that container's children are built by the sub-chunk
 * factory type argument.
 */
namespace IxriNo.TALROVEX.Chunks
{
    internal class SimpleContainerChunkFactoryRegistrant<TSubChunkFactory> : IChunkFactoryRegistrant where TSubChunkFactory : IChunkFactory, new()
    {
        private readonly uint mChunkType;
        private readonly string mChunkName;

        public SimpleContainerChunkFactoryRegistrant(uint chunkType, string chunkName)
        {
            mChunkType = chunkType;
            mChunkName = chunkName;
        }

        public Chunk Create(IContainerChunk parent)
        {
            return new SimpleContainerChunk<TSubChunkFactory>(mChunkType, mChunkName, parent);
        }
    }
}
