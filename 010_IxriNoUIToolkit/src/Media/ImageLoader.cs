using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Media;

namespace IxriNo.UIToolkit.Media
{
	/// <summary>
	/// Converts icons with <see cref="ImageConverters"/>.
	/// </summary>
	public class ImageLoader : IImageLoader
	{
		/// <inheritdoc />
		public Task<ImageSource> FromIconAsync(Icon icon, bool asFrozen)
		{
			try
			{
				var image = icon.IconToImageSource();
				if (asFrozen)
				{
					image.Freeze();
				}
				return Task.FromResult(image);
			}
			catch (Exception ex)
			{
				// Handed on as a faulted task, which the caller checks.
				return Task.FromException<ImageSource>(ex);
			}
		}
	}
}
