/*
 * Groups the texture chunks of a mesh in one container and lists them through Textures.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  internal class MeshTexturesChunk : ContainerChunk<TALROVEXChunkFactory>
  {
    #region Fields

    public const uint cChunkTypeId = 0x30;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    /// <summary>
    /// Filters the children by type, so any child that is not a texture chunk is skipped. The
    /// sequence is evaluated again on each enumeration.
    /// </summary>
    public IEnumerable<MeshTextureChunk> Textures => Children.OfType<MeshTextureChunk>();

    #endregion

    #region Constructors

    public MeshTexturesChunk()
      : base("Textures")
    {
    }

    #endregion
  }
}
