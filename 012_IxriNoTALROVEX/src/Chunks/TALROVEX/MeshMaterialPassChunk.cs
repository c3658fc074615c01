/*
 * Defines the chunks inside a mesh material pass. Two are containers that are navigated through
 * their children, and three are uint array chunks that differ only in type id and name and expose
 * UInt32Data under their own property. The texture coordinate chunk reads one U,V pair per vertex.
 * It takes the vertex count from the mesh header it finds three parent links up, so it depends on
 * being nested exactly at that depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxriNo.Utilities;
using IxriNo.TALROVEX.Types;

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
	public class MeshMaterialPassChunk : ContainerChunk<TALROVEXChunkFactory>
	{
		public const uint cChunkTypeId = 0x38;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// Filters Children by type, so texture stages can be mixed with other child chunks.
		/// </summary>
		public IEnumerable<MeshMaterialPassTextureStageChunk> TextureStages => this.Children.OfType<MeshMaterialPassTextureStageChunk>();

		public MeshMaterialPassChunk()
			: base("Material Pass")
		{
		}
	}

	public class MeshMaterialPassShaderIDsChunk : UInt32ArrayDataChunk
	{
		public const uint cChunkTypeId = 0x3A;

		public override uint ChunkType { get => cChunkTypeId; }
		public IEnumerable<uint> ShaderIds => this.UInt32Data;

		public MeshMaterialPassShaderIDsChunk()
			: base("Shader IDs")
		{
		}
	}

	public class MeshMaterialPassTextureStageChunk : ContainerChunk<TALROVEXChunkFactory>
	{
		public const uint cChunkTypeId = 0x48;

		public override uint ChunkType { get => cChunkTypeId; }

		public MeshMaterialPassTextureStageChunk()
			: base("Texture Stage")
		{
		}
	}

	class MeshMaterialPassTextureStageTextureCoordinatesChunk : DataChunk
	{
		public const uint cChunkTypeId = 0x4A;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// 8 bytes per coordinate: two floats.
		/// </summary>
		public override uint Size => (uint)(8 * mCoordinates.Count);
		public IEnumerable<TextureCoordinate> TextureCoordinates => mCoordinates;

		private readonly List<TextureCoordinate> mCoordinates = new List<TextureCoordinate>();

		public MeshMaterialPassTextureStageTextureCoordinatesChunk()
			: base("Texture Coordinates")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			// Goes three Parent links up and takes that ancestor's first child as the mesh header,
			// so this chunk must sit exactly three levels below the mesh. For example, 250
			// vertices need at least 2000 bytes.
			var header = this.Parent.Parent.Parent.Children.FirstOrDefault() as MeshHeaderChunk;
			if (header == null || bytes < header.NumVerticies * 8)
			{
				throw new InvalidDataException("Mesh header missing or num verticies exceeds the amount of data in this chunk");
			}

			for (int i = 0; i < header.NumVerticies; ++i)
			{
				{
					var data = new TextureCoordinate();
					data.U = source.ReadFloat();
					data.V = source.ReadFloat();
					mCoordinates.Add(data);
				}
			}
		}

		protected override void WriteData(Stream dest)
		{
			// Writes U then V for each entry, matching the read order.
			foreach (TextureCoordinate coord in mCoordinates)
			{
				dest.WriteFloat(coord.U);
				dest.WriteFloat(coord.V);
			}
		}
	}

	public class MeshMaterialPassTextureStageTextureIDsChunk : UInt32ArrayDataChunk
	{
		public const uint cChunkTypeId = 0x49;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// Exposes the base array data under its own name; the storage and parsing live in
		/// UInt32ArrayDataChunk.
		/// </summary>
		public IEnumerable<uint> TextureIds => this.UInt32Data;

		public MeshMaterialPassTextureStageTextureIDsChunk()
			: base("Texture IDs")
		{
		}
	}

	public class MeshMaterialPassVertexMaterialIDsChunk : UInt32ArrayDataChunk
	{
		public const uint cChunkTypeId = 0x39;

		public override uint ChunkType { get => cChunkTypeId; }
		public IEnumerable<uint> VertexMaterialIds => this.UInt32Data;

		public MeshMaterialPassVertexMaterialIDsChunk()
			: base("Vertex Material IDs")
		{
		}
	}
}
