/*
 * Keeps primitive shapes as opaque byte payloads. The abstract base reads the payload into Data
 * without parsing it and writes it back unchanged. The box subclass only supplies its type id and
 * name.
 */
#region Using Directives

using System.IO;

#endregion

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
  // ***************************************************************************
  // ***************************************************************************

  public abstract class PrimitiveChunk : DataChunk
  {
    #region Properties

    /// <summary>
    /// The length of the stored payload, so a chunk is written back at the size it was read.
    /// </summary>
    public override uint Size => (uint)Data.Length;

    public byte[] Data { get; private set; }

    #endregion

    #region Constructors

    public PrimitiveChunk(string name) : base(name)
    {
    }

    #endregion

    #region Methods

    protected override void ReadData(Stream source, uint bytes)
    {
      Data = new byte[bytes];
      // Throws if the stream ends before the full payload has been read.
      source.ReadExactly(Data, 0, (int)bytes);
    }

    protected override void WriteData(Stream dest)
    {
      dest.Write(Data, 0, (int)Size);
    }

    #endregion
  }

  public class PrimitiveBoxChunk : PrimitiveChunk
  {
    #region Fields

    public const uint cChunkType = 0x00000740;

    #endregion

    #region Properties

    public override uint ChunkType => cChunkType;

    #endregion

    #region Constructors

    public PrimitiveBoxChunk() : base("Primitive Box")
    {
    }

    #endregion
  }
}
