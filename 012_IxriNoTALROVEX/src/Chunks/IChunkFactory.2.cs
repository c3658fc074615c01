/*
 * Contracts for building a chunk from a header, either per type id or across a whole factory.
 */
namespace IxriNo.TALROVEX.Chunks
{
    public interface IChunkFactoryRegistrant<F> where F : IChunkFactory<F>, new()
    {
        Chunk<F> Create(IContainerChunk parent);
    }

    public interface IChunkFactory<F> where F : IChunkFactory<F>, new()
    {
        Chunk<F> CreateChunk(ChunkHeader header, IContainerChunk parent);
    }
}
