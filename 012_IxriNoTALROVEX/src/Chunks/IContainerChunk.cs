/*
 * A chunk that also exposes its child chunks as a read-only list.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks
{
    public interface IContainerChunk : IChunk
    {
        IReadOnlyList<IChunk> Children { get; }
   }
}
