/*
 * Reads and writes arrays of 3D vectors, each stored as three 32-bit floats, for a mesh. The
 * shared base takes the vector count from the mesh header, which must be the parent's first child
 * and already read, and keeps the vectors in a list. Four subclasses reuse this layout and differ
 * only in type id and name, covering primary and secondary positions and normals.
 */
#region Using Directives

using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxriNo.Model3D.Types;
using IxriNo.Utilities;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public abstract class MeshVerticiesChunkBaseClass : DataChunk
  {
    #region Fields

    private readonly List<Vector3> mVerticies = new List<Vector3>();

    #endregion

    #region Properties

    /// <summary>
    /// Derived from the stored list, not from the header: 10 vectors give 120 bytes.
    /// </summary>
    public override uint Size => (uint)(12 * mVerticies.Count);

    public IEnumerable<Vector3> Verticies => mVerticies;

    #endregion

    #region Constructors

    internal MeshVerticiesChunkBaseClass(string chunkName)
      : base(chunkName)
    {
    }

    #endregion

    #region Methods

    protected override void ReadData(Stream source, uint bytes)
    {
      // Parent must be set and its header child loaded before this chunk is read, since the count
      // comes from there.
      var header = Parent.Children.FirstOrDefault() as MeshHeaderChunk;
      // Rejects a payload shorter than 12 bytes per header vertex; for example, 10 vertices need
      // at least 120 bytes.
      if (header == null || bytes < (header.NumVerticies * 12))
      {
        throw new InvalidDataException("Mesh header missing or num verticies exceeds the amount of data in this chunk");
      }
      // Reads exactly NumVerticies vectors and appends each one to the list.
      for (var i = 0; i < header.NumVerticies; ++i)
      {
        // Arguments are evaluated left to right, so the stream order X, Y, Z fills the vector in
        // that order.
        var vertex = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
        mVerticies.Add(vertex);
      }
    }

    protected override void WriteData(Stream dest)
    {
      foreach (var vertex in mVerticies)
      {
        StreamIO.WriteFloat(dest, vertex.X);
        StreamIO.WriteFloat(dest, vertex.Y);
        StreamIO.WriteFloat(dest, vertex.Z);
      }
    }

    #endregion
  }

  public class MeshVerticiesChunk : MeshVerticiesChunkBaseClass
  {
    #region Fields

    public const uint cChunkTypeId = 0x02;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    #endregion

    #region Constructors

    public MeshVerticiesChunk()
      : base("Mesh Verticies")
    {
    }

    #endregion
  }

  internal class MeshSecondaryVerticiesChunk : MeshVerticiesChunkBaseClass
  {
    #region Fields

    public const uint cChunkTypeId = 0xC00;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    #endregion

    #region Constructors

    public MeshSecondaryVerticiesChunk()
      : base("Mesh Secondary Verticies")
    {
    }

    #endregion
  }

  /// <summary>
  /// Normals share the 12-byte vector layout, so they are also stored as Vector3 values.
  /// </summary>
  internal class MeshVertexNormalsChunk : MeshVerticiesChunkBaseClass
  {
    #region Fields

    public const uint cChunkTypeId = 0x03;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    #endregion

    #region Constructors

    public MeshVertexNormalsChunk()
      : base("Mesh Vertex Normals")
    {
    }

    #endregion
  }

  internal class MeshSecondaryVertexNormalsChunk : MeshVerticiesChunkBaseClass
  {
    #region Fields

    public const uint cChunkTypeId = 0xC01;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    #endregion

    #region Constructors

    public MeshSecondaryVertexNormalsChunk()
      : base("Mesh Secondary Vertex Normals")
    {
    }

    #endregion
  }
}
