/*
 * A face exposes the vertices it is built from.
 */
using System.Collections.Generic;

namespace IxriNo.Model3D {
	public interface IFace {
		IEnumerable<Vertex> Verticies { get; }
	}
}
