/*
 * Defines the HLOD container chunk and its 40-byte header. The container requires an
 * HLODHeaderChunk as its first child: Read checks this after the base has parsed the children, and
 * Write checks it before writing. Name and HierarchyName are read through that header. The header
 * stores two uints and then two 16-byte name fields, each NUL-padded on write.
 */
using System.IO;
using System.Linq;
using System.Text;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
	public class HLODChunk : ContainerChunk<TALROVEXChunkFactory>
	{
		public const uint cChunkTypeId = 0x0700;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// Null when the first child is missing or is not a header, so Name and HierarchyName only
		/// work on a valid chunk.
		/// </summary>
		internal HLODHeaderChunk Header => this.Children.FirstOrDefault() as HLODHeaderChunk;
		public string Name => Header.Name;
		public string HierarchyName => Header.HierarchyName;

		public HLODChunk()
			: base("HLOD")
		{
		}

		public override void Read(Stream source, uint bytes)
		{
			base.Read(source, bytes);
			if (Header == null)
			{
				throw new InvalidDataException("The first chunk in a HLOD chunk must be a HLOD header chunk");
			}
		}

		public override void Write(Stream dest)
		{
			// Rejecting before base.Write means nothing is written for a chunk without a header.
			if (Header == null) { throw new InvalidDataException("The first chunk in a HLOD chunk must be a HLOD header chunk"); }
			base.Write(dest);
		}
	}

	class HLODHeaderChunk : DataChunk
	{
		public const uint ChunkTypeID = 0x0701;
		public const uint MaxNameLength = 16;

		string m_name;
		string m_hierarchyName;

		public override uint ChunkType { get => ChunkTypeID; }
		/// <summary>
		/// Two 4-byte uints plus two 16-byte name fields.
		/// </summary>
		public override uint Size => 40;

		public uint Version { get; internal set; }
		public uint NumLODs { get; internal set; }

		public string Name
		{
			get => m_name;
			set
			{
				// NULs are trimmed before the length check, so a 16-character name passes, 17
				// characters throw, and the padding is never stored.
				if (value.TrimEnd('\0').Length > MaxNameLength)
				{
					throw new InvalidDataException($"HLOD name cannot be longer than {MaxNameLength} characters");
				}
				m_name = value.TrimEnd('\0');
			}
		}
		public string HierarchyName
		{
			get => m_hierarchyName;
			set
			{
				if (value.TrimEnd('\0').Length > MaxNameLength)
				{
					throw new InvalidDataException($"HLOD hierarchy name cannot be longer than {MaxNameLength} characters");
				}
				m_hierarchyName = value.TrimEnd('\0');
			}
		}

		public HLODHeaderChunk()
			: base("HLOD Header")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			this.Version = StreamIO.ReadUInt32(source);
			this.NumLODs = StreamIO.ReadUInt32(source);
			// Both names are read as fixed 16-byte fields, in the same order that WriteData writes
			// them.
			this.Name = StreamIO.ReadString(source, MaxNameLength, Encoding.GetEncoding(1252));
			this.HierarchyName = StreamIO.ReadString(source, MaxNameLength, Encoding.GetEncoding(1252));
		}

		protected override void WriteData(Stream dest)
		{
			StreamIO.WriteUInt32(dest, this.Version);
			StreamIO.WriteUInt32(dest, this.NumLODs);
			StreamIO.WriteString(dest, this.Name, Encoding.GetEncoding(1252));
			// For example, a 6-character Name gets 10 zero bytes here, so HierarchyName always
			// starts at a fixed offset.
			for (int i = this.Name.Length; i < MaxNameLength; ++i)
			{
				StreamIO.WriteUInt8(dest, 0);
			}
			StreamIO.WriteString(dest, this.HierarchyName, Encoding.GetEncoding(1252));
			for (int i = this.HierarchyName.Length; i < MaxNameLength; ++i)
			{
				StreamIO.WriteUInt8(dest, 0);
			}
		}
	}
}
