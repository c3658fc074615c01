/*
 * Builds a Chunk from a parsed header and its parent container.
 */
namespace IxriNo.TALROVEX.Chunks
{
    public interface IChunkFactory
    {
        Chunk CreateChunk(ChunkHeader header, IContainerChunk parent);
    }
}
