/*
 * Declares the ring primitive, whose payload the base PrimitiveChunk keeps as raw bytes and writes
 * back unchanged; this class supplies only the type id and name.
 */
#region Using Directives


#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class PrimitiveRingChunk : PrimitiveChunk
  {
    #region Fields

    public const uint cChunkType = 0x00000742;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkType;

    #endregion

    #region Constructors

    public PrimitiveRingChunk() : base("Primitive Ring")
    {
    }

    #endregion
  }
}
