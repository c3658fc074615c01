/*
 * Creates every child of a sphere primitive as an unknown data chunk carrying the header's type id
 * and the given parent, whatever that type is.
 */
#region Using Directives

using System;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class PrimitiveSphereChunkFactory : IChunkFactory
  {
    #region Methods

    public Chunk CreateChunk(ChunkHeader header, IContainerChunk parent)
    {
      return new UnknownDataChunk(header.Type, parent);
    }

    #endregion
  }
}
