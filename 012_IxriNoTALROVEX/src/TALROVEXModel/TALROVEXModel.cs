/*
 * Adapts a parsed TALROVEX file to the generic I3DModelDataStore interface. TALROVEXModelDataStore
 * wraps each mesh chunk in a TALROVEXMesh. Each TALROVEXMesh builds indexed TALROVEXVertex objects
 * from paired positions and normals, plus one TALROVEXFace per triangle, when it is constructed. A
 * face keeps only its mesh and index and finds its three corner vertices from the chunk's triangle
 * on demand. The public geometry accessors and all edit methods throw NotSupportedException, so
 * the wrapped data is reachable only through the internal members.
 */
using IxriNo.TALROVEX.Chunks.TALROVEX;
using IxriNo.TALROVEX.Types;
using IxriNo.Model3D;
using IxriNo.Model3D.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.TALROVEX.TALROVEXModel
{
    class TALROVEXMesh : IMesh
    {
        public string Name => Chunk.Name;

        /// <summary>
        /// Public geometry is unavailable here; the wrapped vertices are exposed through
        /// TALROVEXVerticies instead.
        /// </summary>
        public IEnumerable<Vertex> Verticies => throw new NotSupportedException();

        public IEnumerable<IFace> Faces => throw new NotSupportedException();

        internal MeshChunk Chunk { get; private set; }

        List<TALROVEXVertex> talrovexVerticies = new List<TALROVEXVertex>();
        internal IEnumerable<TALROVEXVertex> TALROVEXVerticies => talrovexVerticies;

        List<TALROVEXFace> talrovexFaces = new List<TALROVEXFace>();
        internal IEnumerable<TALROVEXFace> TALROVEXFaces => talrovexFaces;

        internal TALROVEXMesh(MeshChunk chunk)
        {
            Chunk = chunk;

            int i = 0;
            // Zip pairs each position with the normal at the same index and stops at the shorter
            // list, so 10 positions with 8 normals give 8 vertices. The captured counter i numbers
            // them 0, 1, 2 in order because AddRange enumerates the query at once.
            talrovexVerticies.AddRange(Chunk.Verticies.Zip(Chunk.VertexNormals, (v, n) => new TALROVEXVertex(this, v, n, i++)));

            // Reset so face indices start at 0 regardless of how many vertices were numbered.
            i = 0;
            talrovexFaces.AddRange(Chunk.Triangles.Select(t => new TALROVEXFace(this, t, i++)));
        }
    }

    class TALROVEXVertex : Vertex
    {
        internal TALROVEXMesh Mesh { get; }
        internal int Index { get; }

        internal TALROVEXVertex(TALROVEXMesh mesh, Vector3 vertex, Vector3 normal, int index) : base(vertex, normal)
        {
            Mesh = mesh;
            Index = index;
        }
    }

    class TALROVEXFace : IFace
    {
        internal TALROVEXMesh Mesh { get; private set; }
        internal int Index { get; set; }

        /// <summary>
        /// The triangle argument is not stored; the face finds its triangle again through Index.
        /// </summary>
        internal TALROVEXFace(TALROVEXMesh mesh, TALROVEXTriangle triangle, int index)
        {
            Mesh = mesh;
            Index = index;
        }

        public IEnumerable<Vertex> Verticies
        {
            get
            {
                // ElementAt walks the chunk's triangles on every call. Each corner index then
                // picks the vertex at that position, so triangle (4, 5, 6) returns vertices 4, 5
                // and 6.
                var tri = Mesh.Chunk.Triangles.ElementAt(Index);
                return new List<TALROVEXVertex>() { Mesh.TALROVEXVerticies.ElementAt((int)tri.V0), 
                    Mesh.TALROVEXVerticies.ElementAt((int)tri.V1), 
                    Mesh.TALROVEXVerticies.ElementAt((int)tri.V2) };
            }
        }
    }

    public class TALROVEXModelDataStore : I3DModelDataStore
    {
        private TALROVEXFile talrovexFile;
        List<TALROVEXMesh> meshes = new List<TALROVEXMesh>();

        public TALROVEXModelDataStore()
        {
            // Starts from a new file named "unnamed" with no wrapped meshes.
            talrovexFile = TALROVEXFile.Create("unnamed");
        }

        public TALROVEXModelDataStore(TALROVEXFile talrovexFile)
        {
            this.talrovexFile = talrovexFile;

            // One wrapper per mesh chunk, kept in file order.
            foreach (var m in talrovexFile.Meshes)
            {
                meshes.Add(new TALROVEXMesh(m));
            }

        }

        public IEnumerable<Vertex> Verticies => Meshes.SelectMany(m => m.Verticies);

        public IEnumerable<IFace> Faces => Meshes.SelectMany(m => m.Faces);

        /// <summary>
        /// Verticies, Faces, AddVertex and AddFace all go through this getter first, so they throw
        /// NotSupportedException as well.
        /// </summary>
        public IEnumerable<IMesh> Meshes => throw new NotSupportedException();

        public Vertex AddVertex(IMesh mesh, Vertex v)
        {
            if (!Meshes.Contains(mesh))
                throw new InvalidOperationException("Cannot add a vertex to a mesh which does not belong to this model");

            throw new NotSupportedException();
        }

        public IFace AddFace(IMesh mesh, IEnumerable<Vertex> verticies)
        {
            if (!Meshes.Contains(mesh))
                throw new InvalidOperationException("Cannot add a face to a mesh which does not belong to this model");

            if (verticies.Count() != 3)
                throw new NotSupportedException("Non triangular faces are not supported");

            throw new NotSupportedException();
        }

        public IMesh AddMesh(string name)
        {
            throw new NotSupportedException();
        }

        public void RemoveVertex(IMesh mesh, Vertex v)
        {
            throw new NotSupportedException();
        }

        public void RemoveFace(IMesh mesh, IFace f)
        {
            throw new NotSupportedException();
        }

        public void RemoveMesh(IMesh m)
        {
            throw new NotSupportedException();
        }

        public void AppendModel(I3DModelDataStore model, Vector3 vertexOffset = null)
        {
            throw new NotSupportedException();
        }
    }
}
