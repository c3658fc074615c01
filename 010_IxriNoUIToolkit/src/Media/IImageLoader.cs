using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Media;

namespace IxriNo.UIToolkit.Media
{
	/// <summary>
	/// Turns images of other kinds into ones the views can show.
	/// </summary>
	public interface IImageLoader
	{
		/// <summary>
		/// Converts an icon at its native size.
		/// </summary>
		/// <param name="icon">The icon.</param>
		/// <param name="asFrozen">if set to <c>true</c> the image is frozen, so any thread may use it.</param>
		Task<ImageSource> FromIconAsync(Icon icon, bool asFrozen);
	}
}
