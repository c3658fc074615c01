/*
 * A container whose type and name are fixed at construction; its children are read with a fresh
 * instance of the factory type argument.
 */
namespace IxriNo.TALROVEX.Chunks
{
    internal class SimpleContainerChunk<TChunkFactory> : ContainerChunk<TChunkFactory> where TChunkFactory : IChunkFactory, new()
    {
        public override uint ChunkType { get; }

        internal SimpleContainerChunk(uint chunkType, string name, IContainerChunk parent)
            : base(name)
        {
            ChunkType = chunkType;
            Parent = parent;
        }
    }
}
