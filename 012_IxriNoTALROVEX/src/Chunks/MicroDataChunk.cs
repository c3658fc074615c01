using System.Collections.Generic;
using System.Linq;
using System.IO;

using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks
{
    /// <summary>
    /// Payload is a run of micro chunks, each with a one-byte ID and a one-byte size, so a micro
    /// chunk holds at most 255 bytes.
    /// </summary>
    public abstract class MicroDataChunk<F> : DataChunk<F> where F : IChunkFactory<F>, new()
    {
        protected List<IMicroChunk> m_microChunks;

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
            return MicroChunks.
                    FirstOrDefault(mc => mc.ID == id);
        }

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
                // Each entry adds 2 header bytes; two entries of 4 and 6 bytes give 14.
                return (uint)MicroChunks.Sum(mc => mc.Size + sizeof(byte) + sizeof(byte));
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

            uint byteCount = 0;
            // Loops on declared sizes; any overrun past bytes is caught by the position check in
            // DataChunk.Read.
            while (byteCount < bytes)
            {
                MicroChunkHeader mcHeader = new MicroChunkHeader();
                mcHeader.ID = StreamIO.ReadUInt8(source);
                mcHeader.Size = StreamIO.ReadUInt8(source);
                IMicroChunk microChunk = FindMicroChunk(mcHeader.ID);
                // Unrecognised IDs are registered as they are met, so they are written back and
                // repeated IDs reuse the same entry.
                if (microChunk == null)
                {
                    microChunk = new UnknownMicroChunk(mcHeader.ID);
                    RegisterMicroChunk(microChunk);
                }
                microChunk.Read(mcHeader, source);
                byteCount += (2u + mcHeader.Size);
            }
        }
    }
}
