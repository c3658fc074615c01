/*
 * Turns a GDI icon or a resource path into a WPF ImageSource, logging resource loading failures
 * and returning null instead of throwing.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxriNo.Utilities;

namespace IxriNo.UIToolkit
{
    public static class ImageConverters
    {
        public static ImageSource IconToImageSource(this Icon icon)
        {
            // Int32Rect.Empty takes the whole icon, and the empty size options keep its native
            // size.
            return Imaging.CreateBitmapSourceFromHIcon(
                                                        icon.Handle,
                                                        Int32Rect.Empty,
                                                        BitmapSizeOptions.FromEmptyOptions());
        }

        public static ImageSource ImageFromResource(string resourcePath, string assembly = null)
        {
            try
            {
                var uri = assembly == null ?
                                new Uri(resourcePath, UriKind.RelativeOrAbsolute) :
                                new Uri("pack://application:,,,/" + assembly + ";component/" + resourcePath, UriKind.Absolute);
                return new BitmapImage(uri);
            }
            catch(Exception ex)
            {
                Utilities.Utilities.LogError(ex);
                return null;
            }            
        }            
    }
}
