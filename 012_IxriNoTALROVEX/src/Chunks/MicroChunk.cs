/*
 * Generic micro chunk that holds a typed Value, set to the given default at construction, and
 * reports TValueType as its Type.
 */
using System;

namespace IxriNo.TALROVEX.Chunks;

public abstract class MicroChunk<TValueType>:MicroChunkBase
{
    public override Type Type => typeof(TValueType);

    public virtual TValueType Value { get; set; }

    internal MicroChunk(MicroChunkHeader header, string name, TValueType defaultValue):base(header, name)
    {
        Value = defaultValue;
    }
}
