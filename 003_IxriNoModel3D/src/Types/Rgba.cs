/*
 * Rgb colour with an alpha byte that defaults to 255.
 */
namespace IxriNo.Model3D.Types {
	public class Rgba : Rgb {
		public Rgba(byte red, byte green, byte blue, byte alpha = 255) : base( red, green, blue )
			=> Alpha = alpha;

		public byte Alpha { get; }
	}

}
