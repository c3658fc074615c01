/*
 * Holds an X and a Y float, both 0 until set.
 */
namespace IxriNo.TALROVEX.TALROVEXTypes
{
    public class Vector2
    {
        public float X { get; set; }
        public float Y { get; set; }
    }
}
