/*
 * Defines the mesh container chunk, its 116-byte header, material info, shaders and triangle
 * chunks. The mesh container requires a MeshHeaderChunk as its first child. Its vertex, normal,
 * triangle and texture accessors each take the first child of the matching chunk type. The data
 * chunks that hold lists size themselves from counts stored in sibling chunks: triangles use the
 * header's NumTriangles and shaders use the material info's ShaderCount. Those siblings must
 * therefore be read earlier within the same parent. Each chunk writes its fields in the same order
 * it reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxriNo.Model3D.Types;
using IxriNo.Utilities;
using IxriNo.TALROVEX.Types;

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
	public class MeshChunk : ContainerChunk<TALROVEXChunkFactory>
	{
		public const uint cChunkTypeId = 0x00000000;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// Null when the first child is missing or is not a header. Name and ContainerName depend
		/// on a valid header.
		/// </summary>
		internal MeshHeaderChunk Header => this.Children.FirstOrDefault() as MeshHeaderChunk;
		public string Name => Header.MeshName;
		public string ContainerName => Header.ContainerName;
		/// <summary>
		/// Takes the first vertex chunk among the children, whatever its position.
		/// </summary>
		public IEnumerable<Vector3> Verticies => this.VerticiesChunk.Verticies;
		public IEnumerable<Vector3> VertexNormals => this.VertexNormalsChunk.Verticies;
		public IEnumerable<TALROVEXTriangle> Triangles => this.TrianglesChunk.Triangles;
		internal IEnumerable<MeshTextureChunk> Textures
		{
			get
			{
				// When there is no textures chunk, this gives an empty list, so TextureNames
				// enumerates nothing instead of touching a null chunk.
				return TexturesChunk != null ? TexturesChunk.Textures : new List<MeshTextureChunk>();
			}
		}
		public IEnumerable<string> TextureNames => Textures.Select(t => t.Name);
		internal MeshVerticiesChunk VerticiesChunk=> this.Children.OfType<MeshVerticiesChunk>().FirstOrDefault();
		internal MeshVertexNormalsChunk VertexNormalsChunk => this.Children.OfType<MeshVertexNormalsChunk>().FirstOrDefault();
		internal MeshTrianglesChunk TrianglesChunk => this.Children.OfType<MeshTrianglesChunk>().FirstOrDefault();
		internal MeshTexturesChunk TexturesChunk => this.Children.OfType<MeshTexturesChunk>().FirstOrDefault();

		public MeshChunk()
			: base("Mesh")
		{
		}

		/// <summary>
		/// Adds the header first so that the Header check in Write passes. Vertices and triangles
		/// follow. An empty ContainerName gets 16 padding bytes on write.
		/// </summary>
		internal MeshChunk(string name, ContainerChunk<TALROVEXChunkFactory> parent)
			: base("Mesh")
		{
			AddChild(new MeshHeaderChunk() { MeshName = name, ContainerName = string.Empty });
			AddChild(new MeshVerticiesChunk());
			AddChild(new MeshTrianglesChunk());
			Parent = parent;
		}

		public override void Read(Stream source, uint bytes)
		{
			base.Read(source, bytes);
			if (Header == null)
			{
				throw new InvalidDataException("The first chunk in a mesh chunk must be a mesh header chunk");
			}
		}

		public override void Write(Stream dest)
		{
			if (Header == null) { throw new InvalidDataException("The first chunk in a mesh chunk must be a mesh header chunk"); }
			base.Write(dest);
		}
	}

	public class MeshHeaderChunk : DataChunk
	{
		public const uint cChunkTypeId = 0x0000001F;
		public const uint cMaxNameLength = 16;

		private string mMeshName;
		private string mContainerName;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// 116 bytes: 8 for version and attributes, 32 for two names, 36 for nine 4-byte counts, 36
		/// for three vectors and 4 for the radius.
		/// </summary>
		public override uint Size => 0x74;

		public uint Version { get; internal set; }
		public uint Attributes { get; set; }
		public string MeshName
		{
			get => mMeshName;
			set
			{
				// NULs are trimmed before the check, so a name of up to 16 characters passes and
				// the stored value has no padding.
				if (value.TrimEnd('\0').Length > cMaxNameLength)
				{
					throw new InvalidDataException($"Mesh name cannot be longer than {cMaxNameLength} characters");
				}
				mMeshName = value.TrimEnd('\0');
			}
		}
		public string ContainerName
		{
			get => mContainerName;
			set
			{
				if (value.TrimEnd('\0').Length > cMaxNameLength)
				{
					throw new InvalidDataException($"Mesh container name cannot be longer than {cMaxNameLength} characters");
				}
				mContainerName = value.TrimEnd('\0');
			}
		}
		public uint NumTriangles { get; set; }
		public uint NumVerticies { get; set; }
		public uint NumMaterials { get; set; }
		public uint NumDamageStages { get; set; }
		public int SortLevel { get; set; }
		public uint PrelitVersion { get; set; }
		public uint FutureCount { get; set; }
		public uint VertexChannels { get; set; }
		public uint FaceChannels { get; set; }
		public Vector3 Min { get; set; }
		public Vector3 Max { get; set; }
		public Vector3 SphCenter { get; set; }
		public float SphRadius { get; set; }

		public MeshHeaderChunk()
			: base("Mesh Header")
		{
			Min = new Vector3();
			Max = new Vector3();
			SphCenter = new Vector3();
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			// This field order must stay identical to WriteData, because each value is located
			// only by its position in the stream.
			this.Version = StreamIO.ReadUInt32(source);
			this.Attributes = StreamIO.ReadUInt32(source);
			this.MeshName = StreamIO.ReadString(source, cMaxNameLength, Encoding.GetEncoding(1252));
			this.ContainerName = StreamIO.ReadString(source, cMaxNameLength, Encoding.GetEncoding(1252));
			this.NumTriangles = StreamIO.ReadUInt32(source);
			this.NumVerticies = StreamIO.ReadUInt32(source);
			this.NumMaterials = StreamIO.ReadUInt32(source);
			this.NumDamageStages = StreamIO.ReadUInt32(source);
			this.SortLevel = StreamIO.ReadInt32(source);
			this.PrelitVersion = StreamIO.ReadUInt32(source);
			this.FutureCount = StreamIO.ReadUInt32(source);
			this.VertexChannels = StreamIO.ReadUInt32(source);
			this.FaceChannels = StreamIO.ReadUInt32(source);
			this.Min = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
			this.Max = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
			this.SphCenter = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
			this.SphRadius = StreamIO.ReadFloat(source);
		}

		protected override void WriteData(Stream dest)
		{
			StreamIO.WriteUInt32(dest, this.Version);
			StreamIO.WriteUInt32(dest, this.Attributes);
			StreamIO.WriteString(dest, this.MeshName, Encoding.GetEncoding(1252));
			// Pads each name to 16 bytes; for example, a 3-character name gets 13 zero bytes. Code
			// page 1252 keeps one byte per character.
			for (int i = this.MeshName.Length; i < cMaxNameLength; ++i)
			{
				StreamIO.WriteUInt8(dest, 0);
			}
			StreamIO.WriteString(dest, this.ContainerName, Encoding.GetEncoding(1252));
			for (int i = this.ContainerName.Length; i < cMaxNameLength; ++i)
			{
				StreamIO.WriteUInt8(dest, 0);
			}
			StreamIO.WriteUInt32(dest, this.NumTriangles);
			StreamIO.WriteUInt32(dest, this.NumVerticies);
			StreamIO.WriteUInt32(dest, this.NumMaterials);
			StreamIO.WriteUInt32(dest, this.NumDamageStages);
			StreamIO.WriteInt32(dest, this.SortLevel);
			StreamIO.WriteUInt32(dest, this.PrelitVersion);
			StreamIO.WriteUInt32(dest, this.FutureCount);
			StreamIO.WriteUInt32(dest, this.VertexChannels);
			StreamIO.WriteUInt32(dest, this.FaceChannels);
			// Each vector is written X, Y, Z, the same order in which ReadData builds it.
			StreamIO.WriteFloat(dest, this.Min.X);
			StreamIO.WriteFloat(dest, this.Min.Y);
			StreamIO.WriteFloat(dest, this.Min.Z);
			StreamIO.WriteFloat(dest, this.Max.X);
			StreamIO.WriteFloat(dest, this.Max.Y);
			StreamIO.WriteFloat(dest, this.Max.Z);
			StreamIO.WriteFloat(dest, this.SphCenter.X);
			StreamIO.WriteFloat(dest, this.SphCenter.Y);
			StreamIO.WriteFloat(dest, this.SphCenter.Z);
			StreamIO.WriteFloat(dest, this.SphRadius);
		}
	}

	public class MeshMaterialInfoChunk : DataChunk
	{
		public const uint cChunkTypeId = 0x00000028;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// Four 4-byte uint counts.
		/// </summary>
		public override uint Size => 16;

		public uint PassCount { get; internal set; }
		public uint VertexMaterialCount { get; set; }
		public uint ShaderCount { get; set; }
		public uint TextureCount { get; set; }

		public MeshMaterialInfoChunk()
			: base("Material Info")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			this.PassCount = StreamIO.ReadUInt32(source);
			this.VertexMaterialCount = StreamIO.ReadUInt32(source);
			this.ShaderCount = StreamIO.ReadUInt32(source);
			this.TextureCount = StreamIO.ReadUInt32(source);
		}

		protected override void WriteData(Stream dest)
		{
			StreamIO.WriteUInt32(dest, this.PassCount);
			StreamIO.WriteUInt32(dest, this.VertexMaterialCount);
			StreamIO.WriteUInt32(dest, this.ShaderCount);
			StreamIO.WriteUInt32(dest, this.TextureCount);
		}
	}

	class MeshShadersChunk : DataChunk
	{
		public const uint cChunkTypeId = 0x00000029;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// Sixteen bytes are counted per shader entry.
		/// </summary>
		public override uint Size => (uint)(16 * mShaders.Count);
		public IEnumerable<Shader> Shaders => mShaders;

		private readonly List<Shader> mShaders = new List<Shader>();

		public MeshShadersChunk()
			: base("Shaders")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			// Finds the material info by type among the parent's children, so it must be read
			// before this chunk. For example, a ShaderCount of 4 requires at least 64 bytes.
			var materialInfo = this.Parent.Children.OfType<MeshMaterialInfoChunk>().FirstOrDefault();
			if (materialInfo == null || bytes < materialInfo.ShaderCount * 16)
			{
				throw new InvalidDataException("Mesh material info missing or num shaders exceeds the amount of data in this chunk");
			}

			for (int i = 0; i < materialInfo.ShaderCount; ++i)
			{
				{
					var data = new Shader();
					data.Read(source);
					mShaders.Add(data);
				}
			}
		}

		protected override void WriteData(Stream dest)
		{
			foreach (Shader shader in mShaders)
			{
				shader.Write(dest);
			}
		}
	}

	class MeshTrianglesChunk : DataChunk
	{
		public const uint cChunkTypeId = 0x00000020;

		public override uint ChunkType { get => cChunkTypeId; }
		/// <summary>
		/// 32 bytes per triangle: three vertex indices and attributes as uints, then a three-float
		/// normal and a distance.
		/// </summary>
		public override uint Size => (uint)(32 * mTriangles.Count);
		public IEnumerable<TALROVEXTriangle> Triangles => mTriangles;
		private readonly List<TALROVEXTriangle> mTriangles = new List<TALROVEXTriangle>();

		public MeshTrianglesChunk()
			: base("Mesh Triangles")
		{
		}

		protected override void ReadData(Stream source, uint bytes)
		{
			// The header must be the parent's first child. For example, 100 triangles need at
			// least 3200 bytes.
			var header = this.Parent.Children.FirstOrDefault() as MeshHeaderChunk;
			if (header == null || bytes < header.NumTriangles * 32)
			{
				throw new InvalidDataException("Mesh header missing or num triangles exceeds the amount of data in this chunk");
			}

			for (int i = 0; i < header.NumTriangles; ++i)
			{
				var tri = new TALROVEXTriangle();
				tri.V0 = StreamIO.ReadUInt32(source);
				tri.V1 = StreamIO.ReadUInt32(source);
				tri.V2 = StreamIO.ReadUInt32(source);
				tri.Attributes = StreamIO.ReadUInt32(source);
				tri.Normal = new Vector3(source.ReadFloat(), source.ReadFloat(), source.ReadFloat());
				tri.Dist = source.ReadFloat();
				mTriangles.Add(tri);
			}
		}

		protected override void WriteData(Stream dest)
		{
			// Same field order as ReadData, so records round-trip byte for byte.
			foreach (TALROVEXTriangle tri in mTriangles)
			{
				dest.WriteUInt32(tri.V0);
				dest.WriteUInt32(tri.V1);
				dest.WriteUInt32(tri.V2);
				dest.WriteUInt32(tri.Attributes);
				dest.WriteFloat(tri.Normal.X);
				dest.WriteFloat(tri.Normal.Y);
				dest.WriteFloat(tri.Normal.Z);
				dest.WriteFloat(tri.Dist);
			}
		}
	}
}
