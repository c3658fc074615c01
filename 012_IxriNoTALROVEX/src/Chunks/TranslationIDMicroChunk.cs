namespace IxriNo.TALROVEX.Chunks
{
    public class TranslationIDMicroChunk : IntMicroChunk
    {
        public TranslationIDMicroChunk(byte id, string name, int defaultValue = 0) : base(id, name, defaultValue)
        {
        }
    }
}
