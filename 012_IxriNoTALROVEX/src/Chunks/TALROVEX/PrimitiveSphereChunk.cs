/*
 * Declares the sphere primitive as a container rather than a raw payload. Its children are built
 * by PrimitiveSphereChunkFactory, so each one is kept as unknown data.
 */
#region Using Directives


#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class PrimitiveSphereChunk : ContainerChunk<PrimitiveSphereChunkFactory>
  {
    #region Fields

    public const uint cChunkType = 0x00000741;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkType;

    #endregion

    #region Constructors

    public PrimitiveSphereChunk() : base("Primitive Sphere")
    {
    }

    #endregion
  }
}
