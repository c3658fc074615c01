/*
 * Builds chunks by calling a supplied delegate on each creation and setting the returned chunk's
 * parent to the container that asked for it.
 */
using System;

namespace IxriNo.TALROVEX.Chunks
{
    internal class DelegateChunkFactoryRegistrant : IChunkFactoryRegistrant
    {
        private readonly Func<Chunk> mCreateChunkDelegate;

        public DelegateChunkFactoryRegistrant(Func<Chunk> createChunkDelegate)
        {
            mCreateChunkDelegate = createChunkDelegate;
        }

        public Chunk Create(IContainerChunk parent)
        {
            var chunk = mCreateChunkDelegate();

            chunk.Parent = parent;

            return chunk;
        }
    }
}
