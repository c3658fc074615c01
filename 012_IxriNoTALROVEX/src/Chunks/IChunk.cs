using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    /// <summary>
    /// A chunk in a TALROVEX file.
    /// </summary>
    public interface IChunk
    {
        /// <summary>
        /// Gets the chunk's type.
        /// </summary>
        uint ChunkType { get; }

        /// <summary>
        /// Gets the chunk's name.
        /// </summary>
        string ChunkName { get; }

        /// <summary>
        /// Gets the parent chunk.
        /// </summary>
        IContainerChunk Parent { get; }

        /// <summary>
        /// Gets the chunks size in bytes.
        /// </summary>
        uint Size { get; }

        /// <summary>
        /// Gets whether the chunk is a container with children.
        /// </summary>
        bool HasChildren { get; }

        /// <summary>
        /// Reads the chunk from the stream.
        /// </summary>
        void Read(Stream source, uint bytes);

        /// <summary>
        /// Writes the chunk to the stream.
        /// </summary>
        void Write(Stream dest);
    }
}
