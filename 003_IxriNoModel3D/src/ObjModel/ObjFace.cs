/*
 * Face of an ObjMesh that keeps its owning mesh and its own copy of the vertex list; the store is
 * reached through that mesh.
 */
using System.Collections.Generic;

namespace IxriNo.Model3D.ObjModel {
	internal class ObjFace : IFace {
		private List<ObjVertex> verticies;

		internal ObjMesh Mesh { get; private set; }

		internal ObjModelDataStore DataStore => Mesh.DataStore;

		internal IEnumerable<ObjVertex> ObjVerticies => verticies;

		public IEnumerable<Vertex> Verticies => verticies;

		public ObjFace(ObjMesh mesh, IEnumerable<ObjVertex> verticies) {
			Mesh = mesh;
			this.verticies = new List<ObjVertex>( verticies );
		}
	}
}
