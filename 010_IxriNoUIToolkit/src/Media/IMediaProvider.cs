using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace IxriNo.UIToolkit.Media
{
	/// <summary>
	/// Loads the images the views show.
	/// </summary>
	public interface IMediaProvider
	{
		/// <summary>
		/// Downloads the image at the uri.
		/// </summary>
		/// <param name="uri">The image's web address.</param>
		/// <param name="asFrozen">if set to <c>true</c> the image is frozen, so any thread may use it.</param>
		Task<ImageSource> LoadImageFromUriAsync(Uri uri, bool asFrozen = true);

		/// <summary>
		/// Loads an image from an assembly's resources.
		/// </summary>
		/// <param name="assembly">The assembly's name.</param>
		/// <param name="resourcePath">The resource's path in the assembly.</param>
		/// <param name="asFrozen">if set to <c>true</c> the image is frozen, so any thread may use it.</param>
		Task<ImageSource> LoadImageFromResourceAsync(string assembly, Uri resourcePath, bool asFrozen = true);
	}
}
