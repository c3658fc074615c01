/*
 * Turns a byte count into a short size label for WPF bindings, picking the largest unit the value
 * nearly fills and formatting the number for the current culture. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxriNo.Launcher.Converters
{
    /// <summary>
    /// Converts an int of bytes into a string description of how many megabytes/kilobytes/etc.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class BytesToSizeStringConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // Each unit is chosen from 90% of its size, so 1,000,000 bytes (above 943,718.4) shows
            // as "1.0 MB" rather than "976.6 KB".
            if (size > (1024 * 1024 * 1024 * 0.9))
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:0.0} GB", (float)size / (1024 * 1024 * 1024));
            }

            if (size > (1024 * 1024 * 0.9))
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:0.0} MB", (float)size / (1024 * 1024));
            }

            if (size > (1024 * 0.9))
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:0.0} KB", (float)size / (1024));
            }

            // Values up to 921.6 bytes are shown as whole bytes with no decimal.
            return string.Format(CultureInfo.CurrentCulture, "{0:0} B", size);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
