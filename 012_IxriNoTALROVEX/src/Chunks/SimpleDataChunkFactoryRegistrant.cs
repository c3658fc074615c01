/*
 * Registrant that stores a chunk type and name and creates a new raw-byte data chunk with them for
 * each requested parent.
 */
namespace IxriNo.TALROVEX.Chunks
{
    internal class SimpleDataChunkFactoryRegistrant : IChunkFactoryRegistrant
    {
        private readonly uint mChunkType;
        private readonly string mChunkName;

        public SimpleDataChunkFactoryRegistrant(uint chunkType, string chunkName)
        {
            mChunkType = chunkType;
            mChunkName = chunkName;
        }

        public Chunk Create(IContainerChunk parent)
        {
            return new SimpleDataChunk(mChunkType, mChunkName, parent);
        }
    }
}
