/*
 * Contract for editable model data grouped into meshes; vertices and faces are added and removed
 * through a given mesh, and another store can be appended with an optional vertex offset.
 */
using System.Collections.Generic;
using IxriNo.Model3D.Types;

namespace IxriNo.Model3D {
	public interface I3DModelDataStore {
		IEnumerable<Vertex> Verticies { get; }
		IEnumerable<IFace> Faces { get; }
		IEnumerable<IMesh> Meshes { get; }

		Vertex AddVertex(IMesh mesh, Vertex v);
		IFace AddFace(IMesh mesh, IEnumerable<Vertex> verticies);
		IMesh AddMesh(string name);

		void RemoveVertex(IMesh mesh, Vertex v);
		void RemoveFace(IMesh mesh, IFace f);
		void RemoveMesh(IMesh m);

		void AppendModel(I3DModelDataStore model, Vector3 vertexOffset = null);
	}
}
