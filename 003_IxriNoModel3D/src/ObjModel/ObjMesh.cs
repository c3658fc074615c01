/*
 * Mesh for the OBJ model that owns a vertex list and a face list. Removing a vertex or face also
 * drops any vertices that no remaining face uses. ObjModelDataStore checks ownership before it
 * calls these methods.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.Model3D.ObjModel {
	internal class ObjMesh : IMesh {
		private List<ObjVertex> verticies = new List<ObjVertex>();
		private List<ObjFace> faces = new List<ObjFace>();

		public string Name { get; set; }

		internal ObjModelDataStore DataStore { get; private set; }

		internal IEnumerable<ObjVertex> ObjVerticies => verticies;
		public IEnumerable<Vertex> Verticies => verticies;

		internal IEnumerable<ObjFace> ObjFaces => faces;
		public IEnumerable<IFace> Faces => faces;

		public ObjMesh(ObjModelDataStore dataStore, string name) {
			DataStore = dataStore;
			Name = name;
		}

		public ObjVertex AddVertex(Vertex v) {
			var vertex = new ObjVertex( this, v );
			verticies.Add( vertex );
			return vertex;
		}

		public ObjFace AddFace(IEnumerable<ObjVertex> verticies) {
			var face = new ObjFace( this, verticies );
			faces.Add( face );
			return face;
		}

		internal void RemoveVertex(ObjVertex vertex) {
			verticies.Remove( vertex );

			// Remove all faces containing this vertex
			var list = ObjFaces.Where( f => f.Verticies.Contains( vertex ) ).ToList();
			list.ForEach( f => faces.Remove( f ) );
			// This deferred query runs at ToList below, after the faces are gone: with faces
			// A(v1,v2,v3) and B(v3,v4), removing v1 drops A and v2 but keeps v3, because B still
			// uses it.
			var removeIds = list.SelectMany( f => f.ObjVerticies ).Except( new List<ObjVertex>() { vertex } ).Except( ObjFaces.SelectMany( f => f.ObjVerticies ) );
			removeIds.ToList().ForEach( v => verticies.Remove( v ) );
		}

		internal void RemoveOrphanedVerticies() {
			ObjVerticies.Except( ObjFaces.SelectMany( f => f.ObjVerticies ) ).ToList().ForEach( v => verticies.Remove( v ) );
		}

		internal void RemoveFace(ObjFace face) {
			faces.Remove( face );
			face.ObjVerticies.Except( ObjFaces.SelectMany( f => f.ObjVerticies ) ).ToList().ForEach( v => verticies.Remove( v ) );
		}
	}
}
