using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace IxriNo.UIToolkit.Media
{
	public static class IMediaProviderExtensions
	{
	    /// <summary>
	    /// Loads the image from resource asynchronous.
	    /// </summary>
	    /// <param name="self">The media provider implementation.</param>
	    /// <param name="assembly">The assembly.</param>
	    /// <param name="resourcePath">The resource path.</param>
	    /// <param name="asFrozen">if set to <c>true</c> [as frozen].</param>
	    /// <exception cref="ArgumentNullException"></exception>
	    public static Task<ImageSource> LoadImageFromResourceAsync(this IMediaProvider self, string assembly, string resourcePath, bool asFrozen = true)
		{
			// Extension methods can be called on a null reference, so reject it here instead of
			// failing with a NullReferenceException below.
			if (self == null)
			{
				throw new ArgumentNullException(nameof(self));
			}

			// The path must be relative: Uri throws for a null path, and throws UriFormatException
			// for an absolute one.
			return self.LoadImageFromResourceAsync(assembly, new Uri(resourcePath, UriKind.Relative), asFrozen);
		}
	}
}
