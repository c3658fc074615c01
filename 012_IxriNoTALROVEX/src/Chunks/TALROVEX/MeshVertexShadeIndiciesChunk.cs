/*
 * Holds one 32-bit shade index per vertex. The base array chunk reads and writes the data after a
 * size check against the mesh header.
 */
#region Using Directives

using System.Collections.Generic;
using System.IO;
using System.Linq;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class MeshVertexShadeIndiciesChunk : UInt32ArrayDataChunk
  {
    #region Fields

    public const uint cChunkTypeId = 0x22;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    public IEnumerable<uint> VertexShadeIndicies => UInt32Data;

    #endregion

    #region Constructors

    public MeshVertexShadeIndiciesChunk()
      : base("Vertex Shade Indicies")
    {
    }

    #endregion

    #region Methods

    protected override void ReadData(Stream source, uint bytes)
    {
      // The mesh header must be the parent's first child and already loaded, and the payload must
      // cover 4 bytes per vertex; for example, 100 vertices need at least 400 bytes.
      var header = Parent.Children.FirstOrDefault() as MeshHeaderChunk;
      if (header == null || bytes < (header.NumVerticies * 4))
      {
        throw new InvalidDataException("Mesh header missing or num verticies exceeds the amount of data in this chunk");
      }
      base.ReadData(source, bytes);
    }

    #endregion
  }
}
