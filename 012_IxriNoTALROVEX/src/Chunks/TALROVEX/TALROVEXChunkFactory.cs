/*
 * Maps each chunk type number in a TALROVEX model file to the object built for it; TALROVEXFile,
 * as a ChunkedFile<TALROVEXChunkFactory>, reads its top-level chunks through this table. Types
 * with a dedicated class use ChunkFactoryRegistrant<T>. Types without one get generic chunks:
 * SimpleDataChunkFactoryRegistrant takes a type number and a display name.
 * SimpleContainerChunkFactoryRegistrant<TALROVEXChunkFactory> names this same factory for the
 * container's children, the way ChunkedFile<TALROVEXChunkFactory> does for the file's top level.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Chunks.TALROVEX
{
    /// <summary>
    /// Entries fall into ranges by their upper bits, going by the registered class and display
    /// names: 0x00xx mesh parts, 0x0090–0x0093 the AAB tree, 0x0Cxx secondary vertices and normals,
    /// 0x01xx hierarchy, 0x02xx animation, 0x05xx emitter, 0x06xx aggregate, 0x070x HLOD, 0x074x
    /// primitives and 0x0Axx sound render objects.
    /// </summary>
    public class TALROVEXChunkFactory : ChunkFactoryBase
    {
        /// <summary>
        /// The base class receives the shared static table, so every instance looks types up in the
        /// same dictionary. The field is declared further down, but static initialisers run before
        /// the first instance is built.
        /// </summary>
        public TALROVEXChunkFactory() : base(cRegistrations)
        {
        }

        /// <summary>
        /// A repeated key in this initialiser makes Dictionary.Add throw when the type is first
        /// used. For the simple registrants each number is written twice, once as the key and once
        /// as the argument. The two copies are independent, so changing one without the other makes
        /// the registrant's type differ from its key. Entry order has no effect on lookup, which is
        /// why 0x0740–0x0742 can follow 0x0A02.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, IChunkFactoryRegistrant> cRegistrations = new Dictionary<uint, IChunkFactoryRegistrant>()
        {
            { 0x0000,   new ChunkFactoryRegistrant<MeshChunk>()},
            { 0x001F,   new ChunkFactoryRegistrant<MeshHeaderChunk>()},
            { 0x000C,   new ChunkFactoryRegistrant<MeshUserTextChunk>()},
            { 0x0002,   new ChunkFactoryRegistrant<MeshVerticiesChunk>()},
            { 0x0C00,   new ChunkFactoryRegistrant<MeshSecondaryVerticiesChunk>()},
            { 0x0003,   new ChunkFactoryRegistrant<MeshVertexNormalsChunk>()},
            { 0x0C01,   new ChunkFactoryRegistrant<MeshSecondaryVertexNormalsChunk>()},
            { 0x0020,   new ChunkFactoryRegistrant<MeshTrianglesChunk>()},
            { 0x0022,   new ChunkFactoryRegistrant<MeshVertexShadeIndiciesChunk>()},
            { 0x0028,   new ChunkFactoryRegistrant<MeshMaterialInfoChunk>()},
            { 0x0029,   new ChunkFactoryRegistrant<MeshShadersChunk>()},
            { 0x002A,   new ChunkFactoryRegistrant<MeshVertexMaterialsChunk>()},
            { 0x002B,   new ChunkFactoryRegistrant<MeshVertexMaterialChunk>()},
            { 0x002C,   new ChunkFactoryRegistrant<MeshVertexMaterialNameChunk>()},
            { 0x002D,   new ChunkFactoryRegistrant<MeshVertexMaterialInfoChunk>()},
            { 0x002E,   new ChunkFactoryRegistrant<MeshVertexMaterialMapperArgs0Chunk>()},
            { 0x002F,   new ChunkFactoryRegistrant<MeshVertexMaterialMapperArgs1Chunk>()},
            { 0x0030,   new ChunkFactoryRegistrant<MeshTexturesChunk>()},
            { 0x0031,   new ChunkFactoryRegistrant<MeshTextureChunk>()},
            { 0x0032,   new ChunkFactoryRegistrant<MeshTextureNameChunk>()},
            { 0x0033,   new ChunkFactoryRegistrant<MeshTextureInfoChunk>()},
            { 0x0038,   new ChunkFactoryRegistrant<MeshMaterialPassChunk>()},
            { 0x0039,   new ChunkFactoryRegistrant<MeshMaterialPassVertexMaterialIDsChunk>()},
            { 0x003A,   new ChunkFactoryRegistrant<MeshMaterialPassShaderIDsChunk>()},
            { 0x0048,   new ChunkFactoryRegistrant<MeshMaterialPassTextureStageChunk>()},
            { 0x0049,   new ChunkFactoryRegistrant<MeshMaterialPassTextureStageTextureIDsChunk>()},
            { 0x004A,   new ChunkFactoryRegistrant<MeshMaterialPassTextureStageTextureCoordinatesChunk>()},
            { 0x0090,   new SimpleContainerChunkFactoryRegistrant<TALROVEXChunkFactory>(0x0090, "AAB Tree") },
            { 0x0091,   new SimpleDataChunkFactoryRegistrant(0x0091, "AAB Tree Header") },
            { 0x0092,   new SimpleDataChunkFactoryRegistrant(0x0092, "AAB Tree Polygon Indicies") },
            { 0x0093,   new SimpleDataChunkFactoryRegistrant(0x0093, "AAB Tree Nodes") },
            { 0x0100,   new ChunkFactoryRegistrant<HierarchyChunk>()},
            { 0x0101,   new ChunkFactoryRegistrant<HierarchyHeaderChunk>()},
            { 0x0102,   new ChunkFactoryRegistrant<HierarchyPivotChunk>()},
            { 0x0103,   new ChunkFactoryRegistrant<HierarchyPivotFixupChunk>()},
            { 0x0200,   new SimpleContainerChunkFactoryRegistrant<TALROVEXChunkFactory>(0x0200, "Animation") },
            { 0x0201,   new SimpleDataChunkFactoryRegistrant(0x0201, "Animation Header") },
            { 0x0202,   new SimpleDataChunkFactoryRegistrant(0x0202, "Animation Channel") },
            { 0x0203,   new SimpleDataChunkFactoryRegistrant(0x0203, "Animation Bit Channel") },
            { 0x0500,   new SimpleContainerChunkFactoryRegistrant<TALROVEXChunkFactory>(0x0500, "Emitter") },
            { 0x0501,   new ChunkFactoryRegistrant<EmitterHeaderChunk>()},
            { 0x0502,   new ChunkFactoryRegistrant<EmitterUserInfoChunk>()},
            { 0x0503,   new ChunkFactoryRegistrant<EmitterInfoChunk>()},
            { 0x0504,   new ChunkFactoryRegistrant<EmitterInfoV2Chunk>()},
            { 0x0505,   new SimpleDataChunkFactoryRegistrant(0x0505, "Emitter Properties")},
            { 0x0509,   new SimpleDataChunkFactoryRegistrant(0x0509, "Emitter Line Properties")},
            { 0x050A,   new SimpleDataChunkFactoryRegistrant(0x050A, "Emitter Rotation Key Frames")},
            { 0x050B,   new SimpleDataChunkFactoryRegistrant(0x050B, "Emitter Frame Key Frames")},
            { 0x050C,   new SimpleDataChunkFactoryRegistrant(0x050C, "Emitter Blur Time Key Frames")},
            { 0x0600,   new SimpleContainerChunkFactoryRegistrant<TALROVEXChunkFactory>(0x0600, "Aggregate") },
            { 0x0601,   new SimpleDataChunkFactoryRegistrant(0x0601, "Aggregate Header") },
            { 0x0602,   new SimpleDataChunkFactoryRegistrant(0x0602, "Aggregate Info") },
            { 0x0700,   new ChunkFactoryRegistrant<HLODChunk>() },
            { 0x0701,   new ChunkFactoryRegistrant<HLODHeaderChunk>() },
            { 0x0702,   new ChunkFactoryRegistrant<HLODArrayChunk>() },
            { 0x0703,   new ChunkFactoryRegistrant<HLODArrayHeaderChunk>() },
            { 0x0704,   new ChunkFactoryRegistrant<HLODArrayObjectChunk>() },
            { 0x0705,   new ChunkFactoryRegistrant<HLODAggregateArrayChunk>() },
            { 0x0706,   new ChunkFactoryRegistrant<HLODProxyArrayChunk>() },
            { 0x0A00,   new ChunkFactoryRegistrant<SoundRenderObjChunk>() },
            { 0x0A01,   new ChunkFactoryRegistrant<SoundRenderObjHeaderChunk>() },
            { 0x0A02,   new ChunkFactoryRegistrant<SoundRenderObjDefinitionChunk>() },
            { 0x0740,   new ChunkFactoryRegistrant<PrimitiveBoxChunk>() },
            { 0x0741,   new ChunkFactoryRegistrant<PrimitiveSphereChunk>() },
            { 0x0742,   new ChunkFactoryRegistrant<PrimitiveRingChunk>() },
        };
    }
}
