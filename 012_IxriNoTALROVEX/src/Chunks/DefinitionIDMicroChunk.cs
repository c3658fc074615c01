namespace IxriNo.TALROVEX.Chunks
{
    public class DefinitionIDMicroChunk : IntMicroChunk
    {
        public DefinitionIDMicroChunk(byte id, string name, int defaultValue = 0) : base(id, name, defaultValue)
        {
        }
    }
}
