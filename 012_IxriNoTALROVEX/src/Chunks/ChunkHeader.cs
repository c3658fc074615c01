/*
 * Represents the eight-byte header in front of each chunk: a 32-bit type, then a 32-bit word whose
 * top bit marks a container and whose low 31 bits hold the data size.
 */
using System.IO;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks
{
    public class ChunkHeader
    {
        public uint Type { get; }
        public uint Size { get; }
        public bool HasChildren { get; }

        internal ChunkHeader(uint type, bool hasChildren, uint size = 0)
        {
            Type = type;
            Size = size;
            HasChildren = hasChildren;
        }

        internal ChunkHeader(Stream stream)
        {
            Type = StreamIO.ReadUInt32(stream);
            uint sizeWithFlags = StreamIO.ReadUInt32(stream);

            // Example: a stored word of 0x80000010 gives Size 16 and HasChildren true.
            Size = sizeWithFlags & 0x7FFFFFFF;
            HasChildren = (sizeWithFlags & 0x80000000) != 0;
        }

        internal void Write(Stream dest)
        {
            StreamIO.WriteUInt32(dest, Type);
            StreamIO.WriteUInt32(dest, Size | (uint)(HasChildren ? 0x80000000 : 0));
        }
    }
}
