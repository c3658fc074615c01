/*
 * Base for micro chunks whose content length cannot change: AdjustSize is sealed and always throws
 * InvalidOperationException, so subclasses cannot override it.
 */
using System;

namespace IxriNo.TALROVEX.Chunks;

public abstract class FixedSizeMicroChunk<TValueType> : MicroChunk<TValueType>
{
    protected FixedSizeMicroChunk(MicroChunkHeader header, string name, TValueType defaultValue) : base(header, name, defaultValue)
    {
    }

    protected sealed override void AdjustSize(byte newSize) => throw new InvalidOperationException("Cannot change the size of a fixed size micro chunk");
}
