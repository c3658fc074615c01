/*
 * Models a texture entry as a container whose first child must be a texture name chunk, optionally
 * followed by an info chunk carrying animation settings. Read lets the base class load every child
 * and then checks the name chunk. Write checks first, so an invalid texture fails before any bytes
 * go out. The info chunk stores its four fields in a fixed 12-byte record.
 */
#region Using Directives

using System.IO;
using System.Linq;
using IxriNo.Utilities;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  internal class MeshTextureChunk : ContainerChunk<TALROVEXChunkFactory>
  {
    #region Fields

    public const uint cChunkTypeId = 0x31;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    /// <summary>
    /// Only the first child counts here. A name chunk that appears later in the list leaves this
    /// null, and Read and Write reject that.
    /// </summary>
    internal MeshTextureNameChunk NameChunk => Children.FirstOrDefault() as MeshTextureNameChunk;

    public string Name => NameChunk.Name;

    public MeshTextureInfoChunk InfoChunk => Children.OfType<MeshTextureInfoChunk>().FirstOrDefault();
    /// <summary>
    /// Null when the texture has no info chunk, since that child is optional.
    /// </summary>
    public MeshTextureInfoChunk.TextureInfo Info => InfoChunk?.Info;

    #endregion

    #region Constructors

    public MeshTextureChunk()
      : base("Texture")
    {
    }

    /// <summary>
    /// The name chunk is added as the first child, so NameChunk finds it and the check in Write
    /// passes.
    /// </summary>
    public MeshTextureChunk(string textureName, ContainerChunk<TALROVEXChunkFactory> parent)
      : base("Texture")
    {
      Parent = parent;
      AddChild(new MeshTextureNameChunk(textureName, this));
    }

    #endregion

    #region Methods

    public override void Read(Stream source, uint bytes)
    {
      base.Read(source, bytes);
      if (NameChunk == null)
      {
        throw new InvalidDataException("The first chunk in a texture chunk must be a texture name chunk");
      }
    }

    public override void Write(Stream dest)
    {
      if (NameChunk == null)
      {
        throw new InvalidDataException("The first chunk in a texture chunk must be a texture name chunk");
      }
      base.Write(dest);
    }

    #endregion
  }

  internal class MeshTextureInfoChunk : DataChunk
  {
    #region Nested Types

    public class TextureInfo
    {
      #region Properties

      public ushort Attributes { get; set; }
      public ushort AnimType { get; set; }
      public uint FrameCount { get; set; }
      public float FrameRate { get; set; }

      #endregion
    }

    #endregion

    #region Fields

    public const uint cChunkTypeId = 0x33;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    /// <summary>
    /// Fixed at 12 bytes: two 16-bit fields, a 32-bit count and a 32-bit float, 2 + 2 + 4 + 4.
    /// </summary>
    public override uint Size => 12;

    public TextureInfo Info { get; internal set; }

    #endregion

    #region Constructors

    public MeshTextureInfoChunk()
      : base("Texture Info")
    {
      Info = new TextureInfo();
    }

    public MeshTextureInfoChunk(TextureInfo info, ContainerChunk<TALROVEXChunkFactory> parent)
      : base("Texture Info")
    {
      Info = info;
      Parent = parent;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads the fields in the same order WriteData writes them. It fills the existing Info object
    /// rather than replacing it.
    /// </summary>
    protected override void ReadData(Stream source, uint bytes)
    {
      Info        .Attributes = StreamIO.ReadUInt16(source);
      Info        .AnimType   = StreamIO.ReadUInt16(source);
      Info        .FrameCount = StreamIO.ReadUInt32(source);
      Info        .FrameRate  = StreamIO.ReadFloat (source);
    }

    protected override void WriteData(Stream dest)
    {
      StreamIO.WriteUInt16(dest, Info.Attributes);
      StreamIO.WriteUInt16(dest, Info.AnimType);
      StreamIO.WriteUInt32(dest, Info.FrameCount);
      StreamIO.WriteFloat (dest, Info.FrameRate);
    }

    #endregion
  }
}
