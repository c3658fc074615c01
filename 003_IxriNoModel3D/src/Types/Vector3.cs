/*
 * Immutable three-component float vector, also used as a vertex normal and an append offset; the
 * empty constructor gives zeros.
 */
namespace IxriNo.Model3D.Types {
	public class Vector3 {
		public float X { get; }
		public float Y { get; }
		public float Z { get; }

		public Vector3() { }

		public Vector3(Vector3 vector) {
			X = vector.X;
			Y = vector.Y;
			Z = vector.Z;
		}

		public Vector3(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}
	}
}
