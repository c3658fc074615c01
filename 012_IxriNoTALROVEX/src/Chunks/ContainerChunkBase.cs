/*
 * Holds a list of child chunks and reads them one after another until the declared byte count is
 * used up, using the factory from GetChunkFactory to pick each child's class. Writing emits a
 * header carrying the computed size, then each child in list order, and then checks that the byte
 * count matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class ContainerChunkBase : Chunk, IContainerChunk
    {
        private List<Chunk> mChildren = new List<Chunk>();

        protected abstract IChunkFactory GetChunkFactory();

        public override bool HasChildren => true;
        public IReadOnlyList<IChunk> Children => mChildren;
        /// <summary>
        /// Each child adds its data size plus its eight-byte header, so children of 4 and 10 bytes
        /// give 30.
        /// </summary>
        public override uint Size => (uint)mChildren.Sum(c => c.Size + 8);

        protected ContainerChunkBase(string name) : base(name) { }

        public override void Read(Stream source, uint bytes)
        {
            // A zero size returns early and leaves any existing children in place.
            if (bytes == 0) { return; }

            long initialPosition = source.Position;

            var factory = GetChunkFactory();

            if (factory is null)
            {
                throw new InvalidOperationException("No chunk factory is available for this container chunk");
            }

            // A non-empty read replaces any children held before.
            mChildren = new List<Chunk>();

            uint bytesRead = 0;
            while (bytesRead < bytes)
            {
                var chunkHeader = new ChunkHeader(source);

                var chunk = factory.CreateChunk(chunkHeader, this);
                long dataStart = source.Position;

                // If a child fails to read or is refused by CanAddChild, it is dropped. The stream
                // is then moved to the end of that child's declared data, so the next header is
                // read from the right place.
                try
                {
                    chunk.Read(source, chunkHeader.Size);
                    AddChild(chunk);
                }
                catch (Exception)
                {
                    source.Seek(dataStart + chunkHeader.Size, SeekOrigin.Begin);
                }

                bytesRead += chunkHeader.Size + 8;
            }

            // Every child's declared size plus its header is counted, so the position must land
            // exactly at the end of this container; any mismatch raises IOException.
            if (source.Position != (initialPosition + bytes))
            {
                throw new IOException("Chunked file appears to be corrupted");
            }
        }

        public override void Write(Stream dest)
        {
            var header = new ChunkHeader(ChunkType, true, Size);

            header.Write(dest);

            long dataStart = dest.Position;

            foreach (Chunk c in mChildren)
            {
                c.Write(dest);
            }

            if (dest.Position != (dataStart + header.Size))
            {
                throw new IOException("Wrote less data than the size written to the chunk header!");
            }
        }

        protected void AddChild(Chunk child)
        {
            if (!CanAddChild(child))
            {
                throw new InvalidOperationException($"Cannot add a child chunk of type {child.ChunkType} to this conainer chunk (type {ChunkType}) at this time");
            }

            mChildren.Add(child);
        }

        protected virtual bool CanAddChild(Chunk child) => true;

        public override string ToString() => $"[{ChunkType:X4}] {ChunkName}";
    }
}
