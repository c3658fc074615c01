/*
 * Leaf chunk holding one string in code page 1252, optionally followed by a single zero byte on
 * write.
 */
using System;
using System.IO;
using IxriNo.Utilities;
using System.Text;

namespace IxriNo.TALROVEX.Chunks
{
    public abstract class StringDataChunk<F> : DataChunk<F> where F : IChunkFactory<F>, new()
    {
        private bool IsNullTerminated { get; set; }
        private string m_string;
        protected string StringData
        {
            get
            {
                return m_string;
            }
            set
            {
                // Trailing NULs are stripped, so a read "AB\0" holds "AB", and Size then adds the
                // terminator back to give 3.
                m_string = value.TrimEnd(new char[] { '\0' });
            }
        }

        public override uint Size
        {
            get
            {
                // Counts characters as bytes, which holds because code page 1252 uses one byte per
                // character.
                return (uint)(StringData.Length + (IsNullTerminated ? 1 : 0));
            }
        }

        public StringDataChunk(string name, bool isNullTerminated) : base(name)
        {
            StringData = "";
            IsNullTerminated = isNullTerminated;
        }

        protected override void ReadData(System.IO.Stream source, uint bytes)
        {
            // bytes decides how much is read, so any terminator in the file arrives inside the
            // string and the setter trims it.
            StringData = StreamIO.ReadString(source, bytes, Encoding.GetEncoding(1252));
        }

        protected override void WriteData(System.IO.Stream dest)
        {
            StreamIO.WriteString(dest, StringData, Encoding.GetEncoding(1252));
            if (IsNullTerminated)
                StreamIO.WriteUInt8(dest, 0);
        }
    }
}
