/*
 * Holds a vertex material's name as a string chunk. MaterialName is an alias of StringData, and
 * all reading and writing is left to the base StringDataChunk.
 */
namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class MeshVertexMaterialNameChunk : StringDataChunk
  {
    #region Fields

    public const uint cChunkTypeId = 0x2C;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    public string MaterialName
    {
      get => StringData;
      set => StringData = value;
    }

    #endregion

    #region Constructors

    public MeshVertexMaterialNameChunk()
      : base("Material Name", true)
    {
    }

    /// <summary>
    /// Used when building a material in code; sets the name and links the chunk to its container.
    /// </summary>
    public MeshVertexMaterialNameChunk(string materialName, IContainerChunk parent)
      : base("Material Name", true)
    {
      MaterialName = materialName;
      Parent = parent;
    }

    #endregion
  }
}
