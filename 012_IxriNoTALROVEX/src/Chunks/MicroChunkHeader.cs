namespace IxriNo.TALROVEX.Chunks
{
    /// <summary>
    /// The two bytes before a micro chunk's payload: its id, then its size. A class, so a micro
    /// chunk can change its size through the header it keeps.
    /// </summary>
    public class MicroChunkHeader
    {
        public byte Id { get; set; }
        public byte Size { get; set; }

        public MicroChunkHeader()
        {
        }

        public MicroChunkHeader(byte id, byte size)
        {
            Id = id;
            Size = size;
        }
    }
}
