/*
 * Holds a texture's name as a single string chunk, exposed through Name as an alias of the base
 * StringData.
 */
#region Using Directives

using System.IO;
using System.Text;
using IxriNo.Utilities;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  internal class MeshTextureNameChunk : StringDataChunk
  {
    #region Fields

    public const uint cChunkTypeId = 0x32;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    public string Name
    {
      get => StringData;
      set => StringData = value;
    }

    #endregion

    #region Constructors

    public MeshTextureNameChunk()
      : base("Texture Name", true)
    {
    }

    public MeshTextureNameChunk(string textureName, ContainerChunk<TALROVEXChunkFactory> parent)
      : base("Texture Name", true)
    {
      Name = textureName;
      Parent = parent;
    }

    #endregion

    #region Methods

    protected override void ReadData(Stream source, uint bytes)
    {
      // Decodes the whole payload with the Windows-1252 code page, one byte per character.
      Name = StreamIO.ReadString(source, bytes, Encoding.GetEncoding(1252));
    }

    protected override void WriteData(Stream dest)
    {
      // Writes the name in Windows-1252 and then one zero byte as a terminator, so the payload is
      // one byte longer than the name.
      StreamIO.WriteString(dest, Name, Encoding.GetEncoding(1252));
      StreamIO.WriteUInt8(dest, 0);
    }

    #endregion
  }
}
