/*
 * Turns a parsed chunk header into a chunk object. A type id with a registrant yields that
 * registrant's chunk class; any other id yields an unknown placeholder that keeps the raw content
 * so it can be written back.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class ChunkFactoryBase<F> : IChunkFactory<F> where F : IChunkFactory<F>, new()
    {
        /// <summary>
        /// Being static in a generic class, this is one table per factory type F, shared by every
        /// instance of that factory.
        /// </summary>
        protected static Dictionary<uint, IChunkFactoryRegistrant<F>> registrants =
            new Dictionary<uint, IChunkFactoryRegistrant<F>>();
#region "IChunkFactory"
        public Chunk<F> CreateChunk(ChunkHeader header, IContainerChunk parent)
        {
            // Generate a chunk from the registrants, if possible
            if (registrants.ContainsKey(header.Type))
                return registrants[header.Type].Create(parent);

            // Generate an "unknown" chunk type based on whether the header has children
            if (header.HasChildren)
                return new UnknownContainerChunk<F>(header.Type, parent);

            return new UnknownDataChunk<F>(header.Type, parent);
        }
        #endregion
    }

    #region "Registrant templates"

    /// <summary>
    /// Builds C with its parameterless constructor, then attaches the parent afterwards.
    /// </summary>
    internal class ChunkFactoryRegistrant<C, F> : IChunkFactoryRegistrant<F> where C : Chunk<F>, new() where F : IChunkFactory<F>, new()
    {
        public Chunk<F> Create(IContainerChunk parent)
        {
            C chunk = new C();
            chunk.Parent = parent;
            return chunk;
        }
    }
    #endregion
}
