/*
 * Holds four float components in one backing array, with Q0 to Q3 reading and writing indices 0 to
 * 3.
 */
namespace IxriNo.TALROVEX.TALROVEXTypes
{
    public class Quaternion
    {
        /// <summary>
        /// The array is allocated when the object is created, so every component starts at 0 and no
        /// accessor can go out of range.
        /// </summary>
        private float[] q = new float[4];

        public float Q0
        {
            get
            {
                return q[0];
            }
            set
            {
                q[0] = value;
            }
        }
        public float Q1
        {
            get
            {
                return q[1];
            }
            set
            {
                q[1] = value;
            }
        }
        public float Q2
        {
            get
            {
                return q[2];
            }
            set
            {
                q[2] = value;
            }
        }
        public float Q3
        {
            get
            {
                return q[3];
            }
            set
            {
                q[3] = value;
            }
        }
    }
}
