/*
 * Holds OBJ model data as a list of meshes and checks that every mesh, face or vertex passed in
 * belongs here before forwarding edits to ObjMesh. The model-wide vertex and face lists are
 * flattened from the meshes on each read. Copying another store, including through the second
 * constructor, goes through AppendModel, which rebuilds each mesh with new vertices and faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.Model3D.Types;
using IxriNo.Utilities.Extensions;

namespace IxriNo.Model3D.ObjModel {
	internal class ObjModelDataStore : I3DModelDataStore {
		private List<ObjMesh> meshes = new List<ObjMesh>();

		public IEnumerable<Vertex> Verticies => Meshes.SelectMany( m => m.Verticies );
		public IEnumerable<IFace> Faces => Meshes.SelectMany( m => m.Faces );

		internal IEnumerable<ObjMesh> ObjMeshes => meshes;
		public IEnumerable<IMesh> Meshes => meshes;

		public ObjModelDataStore() { }

		/// <summary>
		/// Copies every mesh of data into this new store with no offset.
		/// </summary>
		public ObjModelDataStore(I3DModelDataStore data) {
			AppendModel( data );
		}

		public Vertex AddVertex(IMesh mesh, Vertex v) {
			var objMesh = mesh as ObjMesh;
			if( !IsOurMesh( objMesh ) ) throw new InvalidOperationException( "Cannot add a vertex to a mesh which does not belong to this model" );
			return objMesh.AddVertex( v );
		}

		public IFace AddFace(IMesh mesh, IEnumerable<Vertex> verticies) {
			var objMesh = mesh as ObjMesh;
			if( !IsOurMesh( objMesh ) ) throw new InvalidOperationException( "Cannot add a face to a mesh which does not belong to this model" );

			// Any vertex that is not an ObjVertex becomes null here and fails the check below, as
			// does a vertex from another mesh.
			var objVerticies = verticies.Select( v => v as ObjVertex );
			if( objVerticies.Count() != verticies.Count() || objVerticies.Any( v => v == null || !DoesVertexBelongToMesh( v, objMesh ) ) )
				throw new InvalidOperationException( "Cannot add a face using verticies that do not belong to the mesh" );
			return objMesh.AddFace( objVerticies );
		}

		public IMesh AddMesh(string name) {
			var mesh = new ObjMesh( this, name );
			meshes.Add( mesh );
			return mesh;
		}

		public void RemoveVertex(IMesh mesh, Vertex vertex) {
			var objMesh = mesh as ObjMesh;
			if( !IsOurMesh( objMesh ) ) throw new InvalidOperationException( "Cannot remove a vertex from a mesh which does not belong to this model" );

			var v = vertex as ObjVertex;
			if( !DoesVertexBelongToMesh( v, objMesh ) ) throw new InvalidOperationException( "Cannot remove a vertex from a mesh it doesn't belong to" );

			objMesh.RemoveVertex( v );
		}

		public void RemoveFace(IMesh mesh, IFace face) {
			var objMesh = mesh as ObjMesh;
			if( !IsOurMesh( objMesh ) ) throw new InvalidOperationException( "Cannot remove a face from a mesh which does not belong to this model" );

			var f = face as ObjFace;
			if( !DoesFaceBelongToMesh( f, objMesh ) ) throw new InvalidOperationException( "Cannot remove a face from a mesh it doesn't belong to" );

			objMesh.RemoveFace( f );
		}

		public void RemoveMesh(IMesh mesh) {
			var objMesh = mesh as ObjMesh;
			if( !IsOurMesh( objMesh ) ) throw new InvalidOperationException( "Cannot remove a face from a mesh which does not belong to this model" );

			meshes.Remove( objMesh );
		}

		/// <summary>
		/// Each source mesh is added as a new mesh; names may repeat, since AddMesh does not check
		/// them.
		/// </summary>
		public void AppendModel(I3DModelDataStore model, Vector3 vertexOffset = null) {
			foreach( var mesh in model.Meshes ) {
				var newMesh = AddMesh( mesh.Name ) as ObjMesh;
				foreach( var v in mesh.Verticies ) {
					// With an offset, v + vertexOffset builds a shifted vertex: (1,2,3) plus
					// (10,0,0) gives (11,2,3), with W and the normal kept.
					var newVertex = vertexOffset == null ? v : v + vertexOffset;

					AddVertex( newMesh, newVertex );
				}

				foreach( var f in mesh.Faces ) {
					// Each face vertex is matched by its position in the source mesh to the copy
					// at the same position in the new mesh; this holds because the vertices were
					// just added in source order.
					var newVerticies = f.Verticies.Select( fv => newMesh.ObjVerticies.ElementAt( mesh.Verticies.IndexOf( fv ) ) );
					AddFace( newMesh, newVerticies );
				}
			}
		}

		/// <summary>
		/// Membership is tested by list containment, so a mesh from another store, or null, is
		/// rejected.
		/// </summary>
		private bool IsOurMesh(ObjMesh mesh) => mesh != null && new List<ObjMesh>( ObjMeshes ).Contains( mesh );
		private bool DoesFaceBelongToMesh(ObjFace face, ObjMesh mesh) => mesh != null && face != null && new List<ObjFace>( mesh.ObjFaces ).Contains( face );
		private bool DoesVertexBelongToMesh(ObjVertex vertex, ObjMesh mesh) => mesh != null && vertex != null && new List<ObjVertex>( mesh.ObjVerticies ).Contains( vertex );
	}
}
