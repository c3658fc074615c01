/*
 * Defines the chunk classes for HLOD arrays: three container variants that differ only in chunk
 * type id and display name, a fixed 8-byte header, and a fixed 36-byte object record. Each
 * container must have an HLODArrayHeaderChunk as its first child. Read checks this after the base
 * container has parsed the children, and Write checks it before anything is emitted. ModelCount is
 * read through that header. The data chunks serialise their properties in the same field order in
 * ReadData and WriteData. Names are padded with zero bytes to a fixed width.
 */
using System.IO;
using System.Linq;
using System;
using System.Text;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
	public abstract class HLODArrayChunkBaseClass : ContainerChunk<TALROVEXChunkFactory>
	{
		/// <summary>
		/// The 'as' cast yields null when there are no children or when the first child is some
		/// other chunk type. Read and Write both reject a null header.
		/// </summary>
		internal HLODArrayHeaderChunk Header => this.Children.FirstOrDefault() as HLODArrayHeaderChunk;
		/// <summary>
		/// Forwards to the header, so this property only works once a header chunk sits first among
		/// the children.
		/// </summary>
		public uint ModelCount => Header.ModelCount;

		internal HLODArrayChunkBaseClass(string chunkName)
			: base(chunkName)
		{
		}

		public override void Read(Stream source, uint bytes)
		{
			// The header check can only run after the base has built Children, so a wrong layout
			// is reported only once base.Read returns.
			base.Read(source, bytes);
			if (Header == null)
			{
				throw new InvalidDataException("The first chunk in a HLOD array chunk must be a HLOD array header chunk");
			}
		}

		public override void Write(Stream dest)
		{
			// Checked before base.Write, so an invalid layout throws before any byte reaches dest.
			if (Header == null) 
			{ 
				throw new InvalidDataException("The first chunk in a HLOD array chunk must be a HLOD array " +
				                               " header chunk"); 
			}
			base.Write(dest);
		}
	}

	public class HLODArrayChunk : HLODArrayChunkBaseClass
	{
		public const uint cChunkTypeId = 0x0702;

		public override uint ChunkType { get => cChunkTypeId; }


		public HLODArrayChunk()
			: base("HLOD LOD Array")
		{
		}
	}

	class HLODAggregateArrayChunk : HLODArrayChunkBaseClass
	{
		public const uint cChunkTypeId = 0x0705;

		public override uint ChunkType { get => cChunkTypeId; }


		public HLODAggregateArrayChunk()
			: base("HLOD Aggregate Array")
		{
		}
	}

	class HLODProxyArrayChunk : HLODArrayChunkBaseClass
	{
		public const uint cChunkTypeId = 0x0706;

		public override uint ChunkType { get => cChunkTypeId; }


		public HLODProxyArrayChunk()
			: base("HLOD proxy Array")
		{
		}
	}

	class HLODArrayHeaderChunk : DataChunk
	{
		public const uint ChunkTypeID = 1795;

		public override uint ChunkType { get => ChunkTypeID; }
		/// <summary>
		/// A 4-byte uint count followed by a 4-byte float, matching ReadData and WriteData.
		/// </summary>
		public override uint Size { get => 8; }

		public uint ModelCount { get; internal set; }
		public float MaxScreenSize { get; internal set; }

		public HLODArrayHeaderChunk()
			: base("HLOD Array Header")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			ModelCount = StreamIO.ReadUInt32(source);
			MaxScreenSize = StreamIO.ReadFloat(source);
		}

		protected override void WriteData(Stream dest)
		{
			StreamIO.WriteUInt32(dest, ModelCount);
			StreamIO.WriteFloat(dest, MaxScreenSize);
		}
	}

	public class HLODArrayObjectChunk : DataChunk
	{
		public const uint cChunkTypeId = 0x0704;
		public const uint cMaxNameLength = 32;

		private string mName;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// A 4-byte bone index plus the 32-byte name field.
		/// </summary>
		public override uint Size => 36;

		public uint BoneIndex { get; internal set; }
		public string Name
		{
			get => mName;
			set
			{
				// Trailing NULs from the fixed-width field are stripped before the length check. A
				// full 32-character name passes and a 33-character one throws, and the stored
				// value keeps no padding.
				if (value.TrimEnd('\0').Length > cMaxNameLength)
				{
					throw new InvalidDataException($"HLOD array object name cannot be longer than {cMaxNameLength} characters");
				}
				mName = value.TrimEnd('\0');
			}
		}


		public HLODArrayObjectChunk()
			: base("HLOD Array Object")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			this.BoneIndex = StreamIO.ReadUInt32(source);
			this.Name = StreamIO.ReadString(source, cMaxNameLength, Encoding.GetEncoding(1252));
		}

		protected override void WriteData(Stream dest)
		{
			StreamIO.WriteUInt32(dest, this.BoneIndex);
			StreamIO.WriteString(dest, this.Name, Encoding.GetEncoding(1252));
			// Pads the name field out to cMaxNameLength bytes; for example, a 5-character name is
			// followed by 27 zero bytes. Code page 1252 uses one byte per character, which keeps
			// this count in step with Name.Length.
			for (int i = this.Name.Length; i < cMaxNameLength; ++i)
			{
				StreamIO.WriteUInt8(dest, 0);
			}
		}
	}
}
