/*
 * Micro chunk contract: byte id and size, display name, value type, and stream read and write.
 */
using System;
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public interface IMicroChunk
    {
        byte Id { get; }

        byte Size { get; }

        string DisplayName { get; }

        Type Type { get; }

        void Read(MicroChunkHeader header, Stream source);

        void Write(Stream destination);
    }
}
