/*
 * Reads a sound render object as a container with a header child and a definition child. The
 * header carries a version, a name of at most 15 characters and flags, while the definition child
 * is built by a separate audible sound factory. Name comes from the header, and Filename comes
 * from the variables chunk inside the definition. The header is a fixed 56-byte record: version, a
 * zero-padded 16-byte name, flags, then 32 zero bytes.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using IxriNo.Utilities;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public class SoundRenderObjChunk : ContainerChunk<TALROVEXChunkFactory>
  {
    #region Fields

    public const uint cChunkType = 0x00000A00;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkType;

    internal SoundRenderObjHeaderChunk Header => Children.OfType<SoundRenderObjHeaderChunk>().FirstOrDefault();

    public string Name => Header.Name;

    internal DDB.AudibleSoundVariablesChunk Variables
    {
      get
      {
        // Returns null when there is no definition child, so Filename reads as null instead of
        // throwing.
        var definition = Children.OfType<SoundRenderObjDefinitionChunk>().FirstOrDefault();
        if (definition == null)
        {
          return null;
        }
        return definition.Children.OfType<DDB.AudibleSoundVariablesChunk>().FirstOrDefault();
      }
    }

    public string Filename => Variables?.Filename;

    #endregion

    #region Constructors

    public SoundRenderObjChunk()
      : base("Sound Render Object")
    {
    }

    #endregion
  }

  internal class SoundRenderObjDefinitionChunk : ContainerChunk<DDB.AudibleSoundDefinitionFactory>
  {
    #region Fields

    public const uint cChunkType = 0x00000A02;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkType;

    #endregion

    #region Constructors

    public SoundRenderObjDefinitionChunk()
      : base("Sound Render Object Definition")
    {
    }

    #endregion
  }

  public class SoundRenderObjHeaderChunk : DataChunk
  {
    #region Fields

    public const uint cChunkType = 0x00000A01;

    private const uint cNameBytes = 16;
    /// <summary>
    /// A 15-character limit leaves room for at least one zero byte in the 16-byte name field.
    /// </summary>
    public const uint cMaxNameLength = 15;

    private const int cPaddingLength = 32;

    private string mName;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkType;

    /// <summary>
    /// Version (4), name field (16), flags (4) and padding (32) make 56 bytes.
    /// </summary>
    public override uint Size => 56;

    public uint Version { get; internal set; }
    public string Name
    {
      get => mName;
      set
      {
        // Trailing zero bytes are trimmed before the length check, so a zero-padded 16-byte field
        // read from the stream passes.
        if (value.TrimEnd('\0').Length > cMaxNameLength)
        {
          throw new InvalidDataException(string.Format("Sound render object name cannot be longer than {0} characters", cMaxNameLength));
        }
        mName = value.TrimEnd('\0');
      }
    }
    public uint Flags { get; set; }

    #endregion

    #region Constructors

    public SoundRenderObjHeaderChunk() : base("Sound Render Object Header")
    {
    }

    #endregion

    #region Methods

    protected override void ReadData(Stream source, uint bytes)
    {
      Version = StreamIO.ReadUInt32(source);
      Name = StreamIO.ReadString(source, cNameBytes, System.Text.Encoding.GetEncoding(1252));
      Flags = StreamIO.ReadUInt32(source);
      // Skips whatever follows the 24 bytes already read. For a 56-byte payload this seeks forward
      // 56 - 8 - 16 = 32 bytes, so the stream must support seeking.
      source.Seek(bytes - 8 - cNameBytes, SeekOrigin.Current);
    }

    protected override void WriteData(Stream dest)
    {
      StreamIO.WriteUInt32(dest, Version);
      StreamIO.WriteString(dest, Name, System.Text.Encoding.GetEncoding(1252));
      // Pads the name with zeros to 16 bytes. Windows-1252 uses one byte per character, so a
      // 5-character name gets 11 zero bytes.
      for (var i = Name.Length; i < cNameBytes; ++i)
      {
        StreamIO.WriteUInt8(dest, 0);
      }
      StreamIO.WriteUInt32(dest, Flags);
      for (var i = 0; i < cPaddingLength; ++i)
      {
        StreamIO.WriteUInt8(dest, 0);
      }
    }

    #endregion
  }
}
