/*
 * Provides string chunks for a vertex material's two mapper argument strings. The abstract base
 * exposes Args as an alias of StringData. The two subclasses differ only in their type id and
 * display name, which lets the container tell argument 0 from argument 1.
 */
#region Using Directives


#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public abstract class MeshVertexMaterialMapperArgsBaseChunk : StringDataChunk
  {
    #region Properties

    public string Args
    {
      get => StringData;
      set => StringData = value;
    }

    #endregion

    #region Constructors

    public MeshVertexMaterialMapperArgsBaseChunk(string name)
      : base(name, true)
    {
    }

    /// <summary>
    /// Used when building a material in code: stores the arguments and links the chunk to the given
    /// container.
    /// </summary>
    public MeshVertexMaterialMapperArgsBaseChunk(string name, string args, IContainerChunk parent)
      : base(name, true)
    {
      Args = args;
      Parent = parent;
    }

    #endregion
  }

  public class MeshVertexMaterialMapperArgs0Chunk : MeshVertexMaterialMapperArgsBaseChunk
  {
    #region Fields

    /// <summary>
    /// Type id for the first argument string; MeshVertexMaterialChunk.MapperArgs0 finds this class
    /// by its type.
    /// </summary>
    public const uint cChunkTypeId = 0x2E;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    #endregion

    #region Constructors

    public MeshVertexMaterialMapperArgs0Chunk()
      : base("Material Mapper Args 0")
    {
    }

    public MeshVertexMaterialMapperArgs0Chunk(string args, IContainerChunk parent)
      : base("Material Mapper Args 0", args, parent)
    {
    }

    #endregion
  }

  public class MeshVertexMaterialMapperArgs1Chunk : MeshVertexMaterialMapperArgsBaseChunk
  {
    #region Fields

    /// <summary>
    /// Type id for the second argument string.
    /// </summary>
    public const uint cChunkTypeId = 0x2F;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    #endregion

    #region Constructors

    public MeshVertexMaterialMapperArgs1Chunk()
      : base("Material Mapper Args 1")
    {
    }

    public MeshVertexMaterialMapperArgs1Chunk(string args, IContainerChunk parent)
      : base("Material Mapper Args 1", args, parent)
    {
    }

    #endregion
  }
}
