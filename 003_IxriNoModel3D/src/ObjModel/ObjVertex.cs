/*
 * Vertex that records its owning mesh; copying copies the coordinates, W and a new normal.
 */
namespace IxriNo.Model3D.ObjModel {
	internal class ObjVertex : Vertex {
		internal ObjMesh Mesh { get; private set; }

		internal ObjModelDataStore DataStore => Mesh.DataStore;

		public ObjVertex(ObjMesh mesh) {
			Mesh = mesh;
		}

		public ObjVertex(ObjMesh mesh, Vertex v)
			: base( v ) {
			Mesh = mesh;
		}
	}
}
