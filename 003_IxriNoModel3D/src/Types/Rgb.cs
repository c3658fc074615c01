/*
 * Immutable colour with red, green and blue byte channels, each 0 to 255.
 */
namespace IxriNo.Model3D.Types {
	public class Rgb {
		public byte Red { get; }
		public byte Green { get; }
		public byte Blue { get; }

		public Rgb(byte red, byte green, byte blue) {
			Red = red;
			Green = green;
			Blue = blue;
		}
	}
}
