/*
 * Stores free-form text attached to a mesh as a zero-terminated Windows-1252 string.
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

  internal class MeshUserTextChunk : DataChunk
  {
    #region Fields

    public const uint cChunkTypeId = 0x0C;

    private string mText;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkTypeId;

    /// <summary>
    /// One byte per character plus the terminator that WriteData adds; for example, "abc" gives 4.
    /// </summary>
    public override uint Size => (uint)mText.Length + 1;

    public string Text
    {
      get => mText;
      // Trailing zero bytes read from the payload are trimmed, so they neither show up in Text nor
      // inflate Size.
      set => mText = value.TrimEnd('\0');
    }

    #endregion

    #region Constructors

    public MeshUserTextChunk()
      : base("Mesh User Text")
    {
    }

    #endregion

    #region Methods

    protected override void ReadData(Stream source, uint bytes)
    {
      Text = StreamIO.ReadString(source, bytes, Encoding.GetEncoding(1252));
    }

    protected override void WriteData(Stream dest)
    {
      StreamIO.WriteString(dest, Text, Encoding.GetEncoding(1252));
      // The zero terminator written here is the extra byte counted in Size.
      StreamIO.WriteUInt8(dest, 0);
    }

    #endregion
  }
}
