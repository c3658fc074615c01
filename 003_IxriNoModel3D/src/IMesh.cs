/*
 * A named mesh exposing its own vertices and faces.
 */
using System.Collections.Generic;

namespace IxriNo.Model3D {
	public interface IMesh {
		string Name { get; }
		IEnumerable<Vertex> Verticies { get; }
		IEnumerable<IFace> Faces { get; }
	}
}
