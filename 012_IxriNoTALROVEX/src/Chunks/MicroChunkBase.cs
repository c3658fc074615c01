/*
 * Base for small chunks that keep a one-byte id and a one-byte size in a header object.
 * WriteHeader emits those two bytes in that order. AdjustSize lets subclasses change the stored
 * size so that later header writes match new content.
 */
using IxriNo.Utilities;
using System;
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class MicroChunkBase : IMicroChunk
    {
        private readonly MicroChunkHeader mHeader;

        public byte Id => mHeader.Id;
        public byte Size => mHeader.Size;
        public string DisplayName { get; }

        public abstract Type Type { get; }

        internal MicroChunkBase(MicroChunkHeader header, string name)
        {
            mHeader = header;
            DisplayName = name;
        }

        public abstract void Read(MicroChunkHeader header, Stream source);

        public abstract void Write(Stream destination);

        protected void WriteHeader(Stream destination)
        {
            StreamIO.WriteUInt8(destination, Id);
            StreamIO.WriteUInt8(destination, Size);
        }

        protected virtual void AdjustSize(byte newSize)
        {
            mHeader.Size = newSize;
        }
    }
}
