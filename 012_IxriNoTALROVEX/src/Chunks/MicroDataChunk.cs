/*
 * Leaf chunk whose payload is a sequence of micro chunks, each made of a one-byte id, a one-byte
 * size and its data. Subclasses register the micro chunks they know. Reading fills them by id and
 * records the order it saw them in, and writing replays that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class MicroDataChunk : DataChunk
    {
        /// <summary>
        /// Registered micro chunks first, followed by any unknown ids met while reading.
        /// </summary>
        protected List<IMicroChunk> m_microChunks;
        // The micro chunks in the order they were read, so they are written back as the file gave
        // them; a chunk that was never read writes every registered one.
        private List<IMicroChunk> mReadMicroChunks;

        private IEnumerable<IMicroChunk> WrittenMicroChunks => mReadMicroChunks ?? m_microChunks;

        protected MicroDataChunk(string name) : base(name)
        {
            m_microChunks = new List<IMicroChunk>();
        }

        public void RegisterMicroChunk(IMicroChunk chunk)
        {
            m_microChunks.Add(chunk);
        }

        public IMicroChunk FindMicroChunk(byte id)
        {
            // Takes the first chunk with that id, or null when none matches.
            return MicroChunks.
                    FirstOrDefault(mc => mc.Id == id);
        }

        public T FindMicroChunk<T>(byte id) where T : class, IMicroChunk => FindMicroChunk(id) as T;

        public override bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public override uint Size
        {
            get
            {
                // Each micro chunk adds two header bytes, so one 4-byte value and one 5-byte
                // string give (4+2) + (5+2) = 13.
                return (uint)WrittenMicroChunks.Sum(mc => mc.Size + sizeof(byte) + sizeof(byte));
            }
        }

        public IEnumerable<IMicroChunk> MicroChunks
        {
            get
            {
                return m_microChunks;
            }

        }

        protected override void ReadData(Stream source, uint bytes)
        {
            long startPosition = source.Position;

            mReadMicroChunks = new List<IMicroChunk>();
            uint byteCount = 0;
            while (byteCount < bytes)
            {
                MicroChunkHeader mcHeader = new MicroChunkHeader();
                mcHeader.Id = StreamIO.ReadUInt8(source);
                mcHeader.Size = StreamIO.ReadUInt8(source);
                // An id seen twice reuses the same instance, so it is read twice, listed twice and
                // written twice with the second set of values.
                IMicroChunk microChunk = FindMicroChunk(mcHeader.Id);
                if (microChunk == null)
                {
                    microChunk = new UnknownMicroChunk(mcHeader.Id);
                    RegisterMicroChunk(microChunk);
                }
                microChunk.Read(mcHeader, source);
                mReadMicroChunks.Add(microChunk);
                // The size byte caps each micro chunk's data at 255 bytes, and the loop ends once
                // the counted sizes reach or pass bytes.
                byteCount += (2u + mcHeader.Size);
            }
        }

        protected override void WriteData(Stream dest)
        {
            foreach (IMicroChunk microChunk in WrittenMicroChunks)
            {
                microChunk.Write(dest);
            }
        }
    }
}
