/*
 * Converts a Version to its dotted text for WPF bindings, and parses bound text back into a
 * Version.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxriNo.Launcher.Converters
{
    [ValueConversion(typeof(Version), typeof(string))]
    public class VersionToStringConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-Version value becomes null through the cast, so ToString then throws.
            return (value as Version).ToString();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parse needs two to four numeric parts, such as "1.2.3"; null or malformed text
            // throws.
            return Version.Parse(value as string);
        }
    }
}
