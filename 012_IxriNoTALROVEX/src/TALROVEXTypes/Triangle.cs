/*
 * Stores a triangle as three unsigned vertex indices, plus an Attributes value, a Normal vector
 * and a Dist float.
 */
using IxriNo.Model3D;

namespace IxriNo.TALROVEX.TALROVEXTypes
{
    public class Triangle
    {
        /// <summary>
        /// V0, V1 and V2 read and write slots 0, 1 and 2 of this fixed three-element array, which
        /// starts all zero.
        /// </summary>
        private uint[] vertexIndicies = new uint[3];

        public uint V0
        {
            get
            {
                return vertexIndicies[0];
            }
            set
            {
                vertexIndicies[0] = value;
            }
        }
        public uint V1
        {
            get
            {
                return vertexIndicies[1];
            }
            set
            {
                vertexIndicies[1] = value;
            }
        }
        public uint V2
        {
            get
            {
                return vertexIndicies[2];
            }
            set
            {
                vertexIndicies[2] = value;
            }
        }
        public uint Attributes { get; set; }
        public Vector3 Normal { get; set; }
        public float Dist { get; set; }

        /// <summary>
        /// Creating Normal here means a new Triangle never starts with a null Normal.
        /// </summary>
        public Triangle()
        {
            Normal = new Vector3();
        }
    }
}
