/*
 * Plain data holders for texture coordinates, triangles and quaternions, with no validation or
 * behaviour beyond storing values.
 */
using IxriNo.Model3D.Types;

namespace IxriNo.TALROVEX.Types
{
    public class TextureCoordinate
    {
        public float U { get; set; }
        public float V { get; set; }
    }

    public class TALROVEXTriangle
    {
        /// <summary>
        /// Indices into the owning mesh's vertex list; TALROVEXFace casts them to int to look the
        /// vertices up.
        /// </summary>
        public uint V0 { get; set; }
        public uint V1 { get; set; }
        public uint V2 { get; set; }
        public uint Attributes { get; set; }
        public Vector3 Normal { get; set; }
        public float Dist { get; set; }

        public TALROVEXTriangle()
        {
            // Normal is set even by the parameterless constructor, so it is not null after
            // construction.
            Normal = new Vector3();
        }

        /// <summary>
        /// Chains to this() so the normal exists before the indices are set; Attributes and Dist
        /// stay 0.
        /// </summary>
        public TALROVEXTriangle(uint v0, uint v1, uint v2) : this()
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }
    }


    public class Quaternion
    {
        /// <summary>
        /// Q0 to Q3 read and write slots 0 to 3 of this fixed four-element array.
        /// </summary>
        readonly float[] mData = new float[4];

        public float Q0
        {
            get { return mData[0]; }
            set { mData[0] = value; }
        }

        public float Q1
        {
            get { return mData[1]; }
            set { mData[1] = value; }
        }

        public float Q2
        {
            get { return mData[2]; }
            set { mData[2] = value; }
        }

        public float Q3
        {
            get { return mData[3]; }
            set { mData[3] = value; }
        }
    }
}
