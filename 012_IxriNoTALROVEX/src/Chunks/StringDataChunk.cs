/*
 * Leaf chunk holding text that is decoded and encoded with code page 1252, optionally followed by
 * one zero byte on write.
 */
using IxriNo.Utilities;
using System.IO;
using System.Text;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class StringDataChunk : DataChunk
    {
        private string mString;

        /// <summary>
        /// Code page 1252 uses one byte per character, so the text length plus the optional
        /// terminator equals the number of bytes written.
        /// </summary>
        public override uint Size => (uint)(StringData.Length + (IsNullTerminated ? 1 : 0));
        protected string StringData
        {
            get => mString;
            // Trailing zero bytes are trimmed. Reading the five letters hello plus one zero byte
            // stores hello, and a terminated chunk then reports Size 6 again.
            set => mString = value.TrimEnd('\0');
        }
        private bool IsNullTerminated { get; }

        public StringDataChunk(string name, bool isNullTerminated) : base(name)
        {
            StringData = string.Empty;
            IsNullTerminated = isNullTerminated;
        }

        protected override void ReadData(Stream source, uint bytes)
        {
            StringData = StreamIO.ReadString(source, bytes, Encoding.GetEncoding(1252));
        }

        protected override void WriteData(Stream dest)
        {
            StreamIO.WriteString(dest, StringData, Encoding.GetEncoding(1252));

            if (IsNullTerminated)
            {
                StreamIO.WriteUInt8(dest, 0x00);
            }
        }
    }
}
