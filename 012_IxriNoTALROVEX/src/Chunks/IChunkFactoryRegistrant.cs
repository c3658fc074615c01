/*
 * Creates a Chunk under a given parent without needing a header.
 */
namespace IxriNo.TALROVEX.Chunks
{
    public interface IChunkFactoryRegistrant
    {
        Chunk Create(IContainerChunk parent);
    }
}
