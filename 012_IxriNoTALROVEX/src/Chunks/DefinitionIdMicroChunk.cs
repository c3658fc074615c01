/*
 * Adds no behaviour of its own: passes the byte id, name and default (zero if omitted) to
 * IntMicroChunk.
 */
namespace IxriNo.TALROVEX.Chunks
{
    public class DefinitionIdMicroChunk : IntMicroChunk
    {
        public DefinitionIdMicroChunk(byte id, string name, int defaultValue = 0) : base(id, name, defaultValue)
        {
        }
    }
}
