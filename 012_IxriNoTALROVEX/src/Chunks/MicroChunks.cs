using System;
using System.IO;
using System.Text;
using IxriNo.Model3D.Types;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks;

public class FloatMicroChunk : SimpleMicroChunk<float>
{
    public FloatMicroChunk(byte id, string name, float defaultValue = 0) :
        base(new MicroChunkHeader(id, 4), name, defaultValue, StreamIO.ReadFloat, StreamIO.WriteFloat)
    {
    }
}

public class Vector2MicroChunk : SimpleMicroChunk<Vector2>
{
    public Vector2MicroChunk(byte id, string name, Vector2 defaultValue = null) :
        base(new MicroChunkHeader(id, 8), name, defaultValue ?? new Vector2(),
            s => new Vector2(s.ReadFloat(), s.ReadFloat()),
            (s, v) => { s.WriteFloat(v.X); s.WriteFloat(v.Y); })
    {
    }
}

public class Vector3MicroChunk : SimpleMicroChunk<Vector3>
{
    public Vector3MicroChunk(byte id, string name, Vector3 defaultValue = null) :
        base(new MicroChunkHeader(id, 12), name, defaultValue ?? new Vector3(),
            s => new Vector3(s.ReadFloat(), s.ReadFloat(), s.ReadFloat()),
            (s, v) => { s.WriteFloat(v.X); s.WriteFloat(v.Y); s.WriteFloat(v.Z); })
    {
    }
}

/// <summary>
/// Four floats, the rectangle's edges in the order the file stores them.
/// </summary>
public class RectMicroChunk : SimpleMicroChunk<float[]>
{
    public RectMicroChunk(byte id, string name) :
        base(new MicroChunkHeader(id, 16), name, new float[4],
            s => new[] { s.ReadFloat(), s.ReadFloat(), s.ReadFloat(), s.ReadFloat() },
            (s, v) => { foreach (float f in v) { s.WriteFloat(f); } })
    {
    }
}

/// <summary>
/// Code page 1252 text; the size follows Value, its bytes plus a terminating NUL. A value read
/// keeps the size the file gave it, so it is written back unchanged.
/// </summary>
public class StringMicroChunk : MicroChunk<string>
{
    static StringMicroChunk()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public StringMicroChunk(byte id, string name, string defaultValue = "") :
        base(new MicroChunkHeader(id, 0), name, defaultValue)
    {
    }

    public override string Value
    {
        get => base.Value;
        set
        {
            base.Value = value;
            AdjustSize((byte)(Encoding.GetEncoding(1252).GetByteCount(value) + 1));
        }
    }

    public override void Read(MicroChunkHeader header, Stream source)
    {
        Value = source.ReadString(header.Size, Encoding.GetEncoding(1252)).TrimEnd('\0');
        AdjustSize(header.Size);
    }

    public override void Write(Stream destination)
    {
        WriteHeader(destination);
        byte[] data = Encoding.GetEncoding(1252).GetBytes(Value);
        destination.Write(data, 0, data.Length);
        // Pads with NULs up to the size, the terminator included.
        destination.Write(new byte[Size - data.Length], 0, Size - data.Length);
    }

    public override string ToString() => $"[MicroChunk #{Id}] {DisplayName} = {Value}";
}

/// <summary>
/// A micro chunk whose id no variables chunk registers: its bytes are kept as they were read.
/// </summary>
public class UnknownMicroChunk : MicroChunk<byte[]>
{
    public UnknownMicroChunk(byte id) : base(new MicroChunkHeader(id, 0), "Unknown", Array.Empty<byte>())
    {
    }

    public override void Read(MicroChunkHeader header, Stream source)
    {
        Value = source.ReadBytes(header.Size);
        AdjustSize(header.Size);
    }

    public override void Write(Stream destination)
    {
        WriteHeader(destination);
        destination.Write(Value, 0, Value.Length);
    }
}
