/*
 * Abstract archive entry with a name, a name CRC and a size; Read copies its contents into a given
 * stream.
 */
using System.IO;

namespace IxriNo.TALROVEX.Mix
{
	public abstract class IArchiveFile
	{
		public abstract void Read(Stream s);
        public abstract Stream Open();

		public string Name { get; internal set; }
		public uint NameCRC { get; internal set; }
		public virtual int Size { get; internal set; }
	}
}
