/*
 * Creates a chunk of a fixed type through its parameterless constructor and attaches it to the
 * given parent container.
 */
namespace IxriNo.TALROVEX.Chunks
{
    internal class ChunkFactoryRegistrant<TChunk> : IChunkFactoryRegistrant where TChunk : Chunk, new()
    {
        public Chunk Create(IContainerChunk parent)
        {
            var chunk = new TChunk();

            chunk.Parent = parent;

            return chunk;
        }
    }
}
