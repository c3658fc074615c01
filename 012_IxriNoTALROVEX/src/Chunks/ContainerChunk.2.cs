/*
 * Holds a list of child chunks, and its payload is nothing but their serialized forms. Read builds
 * each child through a fresh CF factory and lets the child read its own payload. Write emits this
 * chunk's header followed by each child's own header and payload, so the same Size figure governs
 * both directions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class ContainerChunk<F, CF> : Chunk<F>, IContainerChunk where F : IChunkFactory<F>, new() where CF : IChunkFactory<CF>, new()
    {
        #region "Chunks"
        List<Chunk<CF>> m_children = new List<Chunk<CF>>();
     
        public override bool HasChildren
        {
            get
            {
                return true;
            }
        }

        public uint NumChildren
        {
            get
            {
                return (uint)m_children.Count;
            }
        }

        public IEnumerable<IChunk> Children
        {
            get
            {
                return m_children;
            }
        }
        #endregion

        #region "Size"
        public override uint Size
        {
            get
            {
                // Each child counts its payload plus its 8-byte header, so two children of 4 and
                // 10 bytes give 12 + 18 = 30.
                return (uint)m_children.Sum(c => c.Size + 8);
            }
        }
        #endregion
        #region "Serialization"
        protected ContainerChunk(string name) : base(name) { }

        public override void Read(Stream source, uint bytes)
        {
            long startPosition = source.Position;
            CF factory = new CF();
            m_children = new List<Chunk<CF>>();
            uint bytesRead = 0;

            // bytes is this chunk's payload length. With 24 and two 4-byte children, bytesRead
            // goes to 12, then 24, and the loop stops.
            while (bytesRead < bytes)
            {
                ChunkHeader header = new ChunkHeader(source);
                Chunk<CF> chunk = factory.CreateChunk(header, this);
                long posBeforeChunkRead = source.Position;

                // A child that fails to read is dropped rather than aborting the parent, and the
                // seek skips its declared payload so that the next header is found.
                try
                {
                    chunk.Read(source, header.Size);
                    AddChild(chunk);
                }
                catch (Exception)
                {
                    // Reposition the stream to where it was before chunk.Read
                    source.Seek(posBeforeChunkRead + header.Size, SeekOrigin.Begin);
                }

                bytesRead += (header.Size + 8);
            }

            // Catches children whose declared sizes overrun this chunk's payload, since bytesRead
            // can pass bytes without matching it exactly.
            if (source.Position != startPosition + bytes)
                throw new IOException("Chunked file appears to be corrupted");
        }

        public override void Write(Stream dest)
        {
            ChunkHeader header = new ChunkHeader(ChunkType, true, Size);
            header.Write(dest);
            long startPosition = dest.Position;

            foreach (var chunk in m_children)
                chunk.Write(dest);

            if (dest.Position != startPosition + header.Size)
                throw new IOException("Wrote less data than the size written to the chunk header!");
        }
        #endregion

        protected virtual void AddChild(Chunk<CF> child)
        {
            m_children.Add(child);
        }
    }
}
