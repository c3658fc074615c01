/*
 * Abstract base for every node in a chunk tree. Subclasses supply the chunk type, size, children
 * flag and the Read and Write logic, while the base holds the display name and a link to the
 * parent container.
 */
using System.IO;
using System.Text;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class Chunk : IChunk
    {
        public abstract uint ChunkType { get; }
        public abstract uint Size { get; }
        public string ChunkName { get; }

        public abstract bool HasChildren { get; }

        public abstract void Read(Stream source, uint bytes);
        public abstract void Write(Stream dest);

        public IContainerChunk Parent { get; internal set; }

        static Chunk()
        {
            // Names and strings in these formats use code page 1252.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        protected Chunk(string name)
        {
            ChunkName = name;
        }
    }
}
