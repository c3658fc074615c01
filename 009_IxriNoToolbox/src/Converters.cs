using System;
using IxriNo.Utilities;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;
using IxriNo.Backend;

namespace IxriNo.Toolbox
{
    public static class Converters
    {
        /// <summary>
        /// Retrieves a WPF ImageSource from an icon.
        /// </summary>
        /// <param name="icon">The System.Drawing.Icon resource.</param>
        /// <returns>An ImageSource that represents the Icon.</returns>
        public static ImageSource IconToImageSource(this System.Drawing.Icon icon)
        {
            // CreateBitmapSourceFromHIcon copies the icon's pixels at its native size;
            // Int32Rect.Empty means the whole icon, and BitmapSizeOptions.FromEmptyOptions keeps
            // the original dimensions.
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(
              icon.Handle, 
              Int32Rect.Empty, 
              BitmapSizeOptions.FromEmptyOptions());

            return imageSource;
        }

        /// <summary>
        /// Retrieves a WPF ImageSource from a known texture resource path in the project.
        /// </summary>
        /// <param name="resourcePath">The path to the relative object.</param>
        /// <param name="assembly">The assembly shortname, if you are not indicating an absolute.</param>
        /// <returns>An ImageSource that represents the Resource given.</returns>
        public static ImageSource ImageFromResource(string resourcePath, string assembly = null)
        {
            ImageSource imageSource;
            try
            {
                Uri uri;
                if(assembly != null)
                {
                    uri = new Uri("pack://application:,,,/" + assembly + ";component/" + resourcePath, UriKind.Absolute);
                }
                else
                {
                    uri = new Uri(resourcePath, UriKind.RelativeOrAbsolute);
                }


                imageSource = new BitmapImage(uri);
                return imageSource;
            }
            catch (Exception error)
            {
                // Failures are logged and swallowed, so callers must handle a null result.
                Utilities.Utilities.LogError(error);
            }
            return null;
        }

    }
}
