/*
 * Describes a vertex material as a container that must hold a name chunk and an info chunk, plus
 * up to two optional mapper argument string chunks. The required children are found by type
 * anywhere among the children. Read checks both required children after the base loads them, and
 * Write checks them before writing. The info chunk packs flags, four RGB colours and three floats
 * into a fixed 32-byte record, with one zero pad byte after each colour.
 */
#region Using Directives

using System.IO;
using System.Linq;
using IxriNo.Model3D.Types;
using IxriNo.Utilities;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class MeshVertexMaterialChunk : ContainerChunk<TALROVEXChunkFactory>
  {
    #region Fields

    public const uint cChunkTypeId = 0x2B;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    public string Name
    {
      // Reads and writes through the name chunk, so that child must be present.
      get => NameChunk.MaterialName;
      set => NameChunk.MaterialName = value;
    }

    public MeshVertexMaterialInfoChunk.MaterialInfo Info => InfoChunk.Info;

    public string MapperArgs0
    {
      get => MapperArgs0Chunk?.Args;
      set
      {
        // On the first assignment the mapper chunk does not exist yet, so a new child is added.
        // Later assignments update that child in place.
        if (MapperArgs0Chunk == null)
        {
          AddChild(new MeshVertexMaterialMapperArgs0Chunk(value, this));
        }
        else
        {
          MapperArgs0Chunk.Args = value;
        }
      }
    }
    public string MapperArgs1
    {
      get => MapperArgs1Chunk?.Args;
      set
      {
        // Same create-or-update rule as MapperArgs0, applied to the second argument chunk.
        if (MapperArgs1Chunk == null)
        {
          AddChild(new MeshVertexMaterialMapperArgs1Chunk(value, this));
        }
        else
        {
          MapperArgs1Chunk.Args = value;
        }
      }
    }

    /// <summary>
    /// Each lookup scans the children and takes the first match of its type, so any duplicates
    /// after the first are ignored.
    /// </summary>
    internal MeshVertexMaterialNameChunk NameChunk => Children.OfType<MeshVertexMaterialNameChunk>().FirstOrDefault();
    internal MeshVertexMaterialInfoChunk InfoChunk => Children.OfType<MeshVertexMaterialInfoChunk>().FirstOrDefault();
    internal MeshVertexMaterialMapperArgs0Chunk MapperArgs0Chunk => Children.OfType<MeshVertexMaterialMapperArgs0Chunk>().FirstOrDefault();
    internal MeshVertexMaterialMapperArgs1Chunk MapperArgs1Chunk => Children.OfType<MeshVertexMaterialMapperArgs1Chunk>().FirstOrDefault();

    #endregion

    #region Constructors

    public MeshVertexMaterialChunk()
      : base("Vertex Material")
    {
    }

    #endregion

    #region Methods

    public override void Read(Stream source, uint bytes)
    {
      base.Read(source, bytes);
      // Checked after the base read, because the children exist only once the base has parsed
      // them.
      if (NameChunk == null || InfoChunk == null)
      {
        throw new InvalidDataException("A vertex material chunk must contain name and info chunks");
      }
    }

    public override void Write(Stream dest)
    {
      if (NameChunk == null || InfoChunk == null)
      {
        throw new InvalidDataException("A vertex material chunk must contain name and info chunks");
      }
      base.Write(dest);
    }

    #endregion
  }

  public class MeshVertexMaterialInfoChunk : DataChunk
  {
    #region Nested Types

    public class MaterialInfo
    {
      #region Properties

      public uint Attributes { get; set; }
      public Rgb Ambient { get; set; }
      public Rgb Diffuse { get; set; }
      public Rgb Specular { get; set; }
      public Rgb Emissive { get; set; }
      public float Shininess { get; set; }
      public float Opacity { get; set; }
      public float Translucency { get; set; }

      #endregion

      #region Constructors

      /// <summary>
      /// Colours start as black rather than null, so a freshly created info chunk can be written
      /// without setting every colour.
      /// </summary>
      public MaterialInfo()
      {
        Ambient = new Rgb(0, 0, 0);
        Diffuse = new Rgb(0, 0, 0);
        Specular = new Rgb(0, 0, 0);
        Emissive = new Rgb(0, 0, 0);
      }

      #endregion
    }

    #endregion

    #region Fields

    public const uint cChunkType = 0x2D;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkType;

    /// <summary>
    /// 4 bytes of attributes, four colours of 3 channels plus 1 pad byte each (16), and three
    /// floats (12): 4 + 16 + 12 = 32.
    /// </summary>
    public override uint Size => 32;

    public MaterialInfo Info { get; internal set; }

    #endregion

    #region Constructors

    public MeshVertexMaterialInfoChunk()
      : base("Material Info")
    {
      Info = new MaterialInfo();
    }

    public MeshVertexMaterialInfoChunk(MaterialInfo info, ContainerChunk<TALROVEXChunkFactory> parent)
      : base("Material Info")
    {
      Info = info;
      Parent = parent;
    }

    #endregion

    #region Methods

    protected override void ReadData(Stream source, uint bytes)
    {
      Info.Attributes = StreamIO.ReadUInt32(source);
      // C# evaluates the three arguments left to right, so the bytes map to red, green and blue in
      // stream order.
      Info.Ambient = new Rgb(StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source));
      // The pad byte after each colour is read and discarded.
      StreamIO.ReadUInt8(source);
      Info.Diffuse = new Rgb(StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source));
      StreamIO.ReadUInt8(source);
      Info.Specular = new Rgb(StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source));
      StreamIO.ReadUInt8(source);
      Info.Emissive = new Rgb(StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source));
      StreamIO.ReadUInt8(source);
      Info.Shininess = StreamIO.ReadFloat(source);
      Info.Opacity = StreamIO.ReadFloat(source);
      Info.Translucency = StreamIO.ReadFloat(source);
    }

    protected override void WriteData(Stream dest)
    {
      StreamIO.WriteUInt32(dest, Info.Attributes);
      StreamIO.WriteUInt8(dest, Info.Ambient.Red);
      StreamIO.WriteUInt8(dest, Info.Ambient.Green);
      StreamIO.WriteUInt8(dest, Info.Ambient.Blue);
      // The zero pad byte keeps each colour 4 bytes wide, as ReadData expects.
      StreamIO.WriteUInt8(dest, 0);
      StreamIO.WriteUInt8(dest, Info.Diffuse.Red);
      StreamIO.WriteUInt8(dest, Info.Diffuse.Green);
      StreamIO.WriteUInt8(dest, Info.Diffuse.Blue);
      StreamIO.WriteUInt8(dest, 0);
      StreamIO.WriteUInt8(dest, Info.Specular.Red);
      StreamIO.WriteUInt8(dest, Info.Specular.Green);
      StreamIO.WriteUInt8(dest, Info.Specular.Blue);
      StreamIO.WriteUInt8(dest, 0);
      StreamIO.WriteUInt8(dest, Info.Emissive.Red);
      StreamIO.WriteUInt8(dest, Info.Emissive.Green);
      StreamIO.WriteUInt8(dest, Info.Emissive.Blue);
      StreamIO.WriteUInt8(dest, 0);
      StreamIO.WriteFloat(dest, Info.Shininess);
      StreamIO.WriteFloat(dest, Info.Opacity);
      StreamIO.WriteFloat(dest, Info.Translucency);
    }

    #endregion
  }
}
