/*
 * Groups the vertex material chunks of a mesh in one container and lists them through Materials.
 */
#region Using Directives

using System.Linq;
using System.Collections.Generic;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class MeshVertexMaterialsChunk : ContainerChunk<TALROVEXChunkFactory>
  {
    #region Fields

    public const uint cChunkTypeId = 0x2A;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    /// <summary>
    /// Returns only children of type MeshVertexMaterialChunk, in child order, and skips the other
    /// children.
    /// </summary>
    public IEnumerable<MeshVertexMaterialChunk> Materials => Children.OfType<MeshVertexMaterialChunk>();

    #endregion

    #region Constructors

    public MeshVertexMaterialsChunk()
      : base("Vertex Materials")
    {
    }

    #endregion
  }
}
