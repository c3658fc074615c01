/*
 * Holds a U and a V float, both 0 until set.
 */
namespace IxriNo.TALROVEX.TALROVEXTypes
{
    public class TextureCoordinate
    {
        public float U { get; set; }
        public float V { get; set; }
    }
}
