using IxriNo.Model3D.Types;

namespace IxriNo.Model3D {
	public class Vertex {
		#region Properties
		/// <summary>
		/// X-Axis Coordinate
		/// </summary>
		public float X { get; }

		/// <summary>
		/// Y-Axis Coordinate
		/// </summary>
		public float Y { get; }

		/// <summary>
		/// Z-Axis Coordinate
		/// </summary>
		public float Z { get; }

		/// <summary>
		/// Patch the Vertex sits on
		/// </summary>
		public float W { get; } = 1.0f;

		/// <summary>
		/// Normal of the Vertex
		/// </summary>
		public Vector3 Normal { get; } = new Vector3();

		#endregion

		#region Constructors

		/// <summary>
		/// Origin vertex with the default W of 1.0 and a zero normal.
		/// </summary>
		public Vertex()
			: this( 0f, 0f, 0f ) { }

		/// <summary>
		/// Creates a copy of a vertex
		/// </summary>
		/// <param name="v">Vertex to copy</param>
		public Vertex(Vertex v) {
			X = v.X;
			Y = v.Y;
			Z = v.Z;
			W = v.W;
			// Deep-copies the normal so the copy never shares a Vector3 with the source; a plain W
			// default of 1.0 is overwritten here by the source's W.
			Normal = new Vector3( v.Normal );
		}

		/// <summary>
		/// Construct a vertex
		/// </summary>
		/// <param name="x">X-Axis Coordinate</param>
		/// <param name="y">Y-Axis Coordinate</param>
		/// <param name="z">Z-Axis Coordinate</param>
		public Vertex(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Construct a vertex
		/// </summary>
		/// <param name="x">X-Axis Coordinate</param>
		/// <param name="y">Y-Axis Coordinate</param>
		/// <param name="z">Z-Axis Coordinate</param>
		/// <param name="w">Patch the Vertex sits on</param>
		public Vertex(float x, float y, float z, float w)
			: this( x, y, z ) {
			W = w;
		}

		/// <summary>
		/// Construct a vertex
		/// </summary>
		/// <param name="x">X-Axis Coordinate</param>
		/// <param name="y">Y-Axis Coordinate</param>
		/// <param name="z">Z-Axis Coordinate</param>
		/// <param name="normal">Normal of the vertex</param>
		public Vertex(float x, float y, float z, Vector3 normal)
			: this( x, y, z ) {
			// Stores the given normal by reference, not a copy.
			Normal = normal;
		}

		/// <summary>
		/// Construct a vertex
		/// </summary>
		/// <param name="x">X-Axis Coordinate</param>
		/// <param name="y">Y-Axis Coordinate</param>
		/// <param name="z">Z-Axis Coordinate</param>
		/// <param name="w">Patch the Vertex sits on</param>
		/// <param name="normal">Normal of the vertex</param>
		public Vertex(float x, float y, float z, float w, Vector3 normal)
			: this( x, y, z, w ) {
			Normal = normal;
		}

		/// <summary>
		/// Construct a vertex
		/// </summary>
		/// <param name="vertex">The Vector of the vertex</param>
		/// <param name="normal">The Normal of the vertex</param>
		public Vertex(Vector3 vertex, Vector3 normal)
			: this( vertex.X, vertex.Y, vertex.Z, normal ) { }


		#endregion

		#region Static Methods
		/// <summary>
		/// Arithmetic uses only X, Y and Z; W and Normal are taken from the left operand unchanged.
		/// Example: (1,2,3,w=2) - (1,1,1) gives (0,1,2,w=2).
		/// </summary>
		public static Vertex Subtract(Vertex left, Vertex right) {
			return new Vertex( left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W, left.Normal );
		}

		/// <summary>
		/// Result keeps left's W and the same Normal instance as left, so the two vertices share
		/// one normal object.
		/// </summary>
		public static Vertex Add(Vertex left, Vertex right) {
			return new Vertex( left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W, left.Normal );
		}

		/// <summary>
		/// Lets a vertex be shifted by a plain vector, as AppendModel does with its offset.
		/// </summary>
		public static Vertex Subtract(Vertex left, Vector3 right) {
			return new Vertex( left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W, left.Normal );
		}

		public static Vertex Add(Vertex left, Vector3 right) {
			return new Vertex( left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W, left.Normal );
		}

		#endregion

		#region Overloaded Operators
		/// <summary>
		/// Not commutative in W and Normal: a + b keeps a's, b + a keeps b's.
		/// </summary>
		public static Vertex operator +(Vertex first, Vertex second) {
			return Add( first, second );
		}

		public static Vertex operator -(Vertex first, Vertex second) {
			return Subtract( first, second );
		}

		public static Vertex operator +(Vertex first, Vector3 second) {
			return Add( first, second );
		}

		public static Vertex operator -(Vertex first, Vector3 second) {
			return Subtract( first, second );
		}
		#endregion
	}
}
