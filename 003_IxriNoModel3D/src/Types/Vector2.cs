/*
 * Immutable two-component float vector; the empty constructor leaves both components at zero.
 */
namespace IxriNo.Model3D.Types {
	public class Vector2 {
		public float X { get; }
		public float Y { get; }

		public Vector2() { }

		public Vector2(Vector2 vector) {
			X = vector.X;
			Y = vector.Y;
		}

		public Vector2(float x, float y) {
			X = x;
			Y = y;
		}

	}
}
