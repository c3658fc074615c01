using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxriNo.UIToolkit.Media
{
	/// <summary>
	/// Loads images from the web and from assembly resources.
	/// </summary>
	public class MediaProvider : IMediaProvider
	{
		private readonly HttpClient mHttpClient = new HttpClient();

		/// <inheritdoc />
		public async Task<ImageSource> LoadImageFromUriAsync(Uri uri, bool asFrozen = true)
		{
			var data = await mHttpClient.GetByteArrayAsync(uri);

			// Decoded at once from the downloaded bytes, so the image can be frozen.
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = new MemoryStream(data);
			image.EndInit();

			if (asFrozen)
			{
				image.Freeze();
			}
			return image;
		}

		/// <inheritdoc />
		public Task<ImageSource> LoadImageFromResourceAsync(string assembly, Uri resourcePath, bool asFrozen = true)
		{
			// A missing resource is logged by ImageConverters and gives null.
			var image = ImageConverters.ImageFromResource(resourcePath.OriginalString, assembly);

			if (asFrozen)
			{
				image?.Freeze();
			}
			return Task.FromResult(image);
		}
	}
}
