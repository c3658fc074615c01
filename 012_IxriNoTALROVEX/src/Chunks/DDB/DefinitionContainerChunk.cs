using System;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    // This is used when instantiating other definition type chunks. These have a _ID chunk parent (which, oddly, has them a child in computer science lingo).
    // Not all definition types have a parent so they use this as a container.
    class DefinitionContainerChunk : DefinitionChunkBase, IChunkFactory
    {
        /// <summary>
        /// The type comes from the constructor, so one class can stand in for the ID container of
        /// any definition kind.
        /// </summary>
        public override uint ChunkType { get; }

        public DefinitionContainerChunk(uint chunkType)
            : base("Definition Container", DefinitionIdChunk.cChunkType)
        {
            ChunkType = chunkType;
        }

        /// <summary>
        /// Acts as its own factory, so only the checks in CreateChunk decide what may be read
        /// inside.
        /// </summary>
        protected override IChunkFactory GetChunkFactory()
        {
            return this;
        }

        public Chunk CreateChunk(ChunkHeader header, IContainerChunk parent)
        {
            // A second child is refused; only one ID chunk may be present.
            if(Children.Count == 1)
            {
                throw new InvalidOperationException("Definition containers may only contain one child");
            }
            if (parent != this)
            {
                throw new InvalidOperationException("Definition containers can only act as a factory for themelves");
            }
            // Only the definition ID chunk type is accepted; any other type throws.
            if(header.Type == DefinitionIdChunk.cChunkType)
            {
                return new DefinitionIdChunk { Parent = this };
            }
            throw new InvalidOperationException("Definition containers can contain definition ID chunks");
        }
    }
}
