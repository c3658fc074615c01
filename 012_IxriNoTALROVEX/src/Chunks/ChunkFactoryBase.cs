/*
 * Turns a chunk header into a new chunk instance using a table of registrants keyed by chunk type.
 * Types missing from the table fall back to generic unknown chunks, so they still load and can be
 * written back.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class ChunkFactoryBase : IChunkFactory
    {
        private readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> mRegistrants;

        protected ChunkFactoryBase(IReadOnlyDictionary<uint, IChunkFactoryRegistrant> registrations)
        {
            mRegistrants = registrations ?? throw new ArgumentNullException(nameof(registrations));
        }

        public Chunk CreateChunk(ChunkHeader header, IContainerChunk parent)
        {
            if (mRegistrants.ContainsKey(header.Type))
            {
                return mRegistrants[header.Type].Create(parent);
            }

            // The header's children flag picks the fallback. An unknown container is given this
            // same factory, so its children are resolved with the same registrations.
            if (header.HasChildren)
            {
                return new UnknownContainerChunk(header.Type, parent, this);
            }

            return new UnknownDataChunk(header.Type, parent);
        }
    }
}
