/*
 * Base for every chunk in the tree. It holds the display name and the parent link, while
 * subclasses supply the type id, the payload size and the Read/Write pair that moves the payload
 * through a stream.
 */
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class Chunk<F> : IChunk where F : IChunkFactory<F>, new()
    {
        public abstract uint ChunkType { get; }
        public string ChunkName { get; private set; }
        public IContainerChunk Parent { get; internal set; }

        #region "Sizes"
        public abstract uint Size { get; }
        #endregion

        #region "Children"
        public abstract bool HasChildren { get; }
        #endregion

        #region "Serialization"
        public abstract void Read(Stream source, uint bytes);

        public abstract void Write(Stream dest);
        #endregion

        protected Chunk(string name)
        {
            ChunkName = name;
        }


    }
}
