/*
 * Container for unregistered types that are flagged as having children. It reuses the factory that
 * created it, so its children are resolved with the same registrations as its parent.
 */
namespace IxriNo.TALROVEX.Chunks
{
    internal class UnknownContainerChunk : ContainerChunkBase
    {
        private readonly IChunkFactory mChunkFactory;

        public override uint ChunkType { get; }

        internal UnknownContainerChunk(uint chunkType, IContainerChunk parent, IChunkFactory chunkFactory)
            : base("Unknown Container")
        {
            mChunkFactory = chunkFactory;
            ChunkType = chunkType;
            Parent = parent;
        }

        protected override IChunkFactory GetChunkFactory() => mChunkFactory;
    }
}
