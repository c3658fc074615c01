/*
 * A separate IntMicroChunk subtype whose constructor forwards the id, name and default value
 * unchanged.
 */
namespace IxriNo.TALROVEX.Chunks
{
    public class TranslationIdMicroChunk : IntMicroChunk
    {
        public TranslationIdMicroChunk(byte id, string name, int defaultValue = 0) : base(id, name, defaultValue)
        {
        }
    }
}
