/*
 * Micro chunks whose value is decoded and encoded by a pair of stream delegates supplied at
 * construction. The concrete bool, byte, int and uint kinds pick matching StreamIO methods and
 * build each header from the id and a constant, 1 for bool and byte and 4 for int and uint.
 */
using System;
using System.IO;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks;

public abstract class SimpleMicroChunk<TValueType>:FixedSizeMicroChunk<TValueType>
{
    /// <summary>
    /// Decodes one value from the stream; the result replaces Value during Read.
    /// </summary>
    private readonly Func<Stream, TValueType> mReadDelegate;
    /// <summary>
    /// Encodes Value into the stream after the header has been written.
    /// </summary>
    private readonly Action<Stream, TValueType> mWriteDelegate;

    protected SimpleMicroChunk(MicroChunkHeader header, string name, TValueType defaultValue, 
        Func<Stream, TValueType> readDelegate, Action<Stream, TValueType> writeDelegate) : 
        base(header, name, defaultValue)
    {
        mReadDelegate = readDelegate;
        mWriteDelegate = writeDelegate;
    }

    public override void Read(MicroChunkHeader header, Stream source)
    {
        // The size is checked before reading anything, so on a mismatch no bytes are taken from
        // the source and Value keeps its previous content.
        if (header.Size != Size)
        {
            throw new InvalidDataException("Micro chunk content size does not match expected size");
        }

        Value = mReadDelegate(source);
    }

    public override void Write(Stream destination)
    {
        // The header goes first, followed by the value bytes from the write delegate; Read expects
        // this same order.
        WriteHeader(destination);
        mWriteDelegate(destination, Value);
    }
    
    /// <summary>
    /// For example, a chunk with id 3 holding 7 prints "[MicroChunk #3]", then its display name,
    /// then "= 7".
    /// </summary>
    public override string ToString() => $"[MicroChunk #{Id}] {DisplayName} = {Value}";
}

public class BoolMicroChunk : SimpleMicroChunk<bool>
{
    public BoolMicroChunk(byte id, string name, bool defaultValue = false) : 
        base(new MicroChunkHeader(id, 1), name, defaultValue,  StreamIO.ReadBool, StreamIO.WriteBool)
    {
    }
}

public class ByteMicroChunk : SimpleMicroChunk<byte>
{
    public ByteMicroChunk(byte id, string name, byte defaultValue = 0) : 
        base(new MicroChunkHeader(id, 1), name, defaultValue, StreamIO.ReadUInt8, StreamIO.WriteUInt8)
    {
    }
}

public class IntMicroChunk : SimpleMicroChunk<int>
{
    public IntMicroChunk(byte id, string name, int defaultValue = 0) : 
        base(new MicroChunkHeader(id, 4), name, defaultValue, StreamIO.ReadInt32, StreamIO.WriteInt32)
    {
    }
}

public class UIntMicroChunk : SimpleMicroChunk<uint>
{
    public UIntMicroChunk(byte id, string name, uint defaultValue = 0) : 
        base(new MicroChunkHeader(id, 4), name, defaultValue, StreamIO.ReadUInt32,StreamIO.WriteUInt32)
    {
    }
}
