using System.Windows;

namespace IxriNo.Launcher.Converters
{
    /// <summary>
    /// Converts a boolean into its inverse.
    /// </summary>
    public sealed class InverseBooleanConverter : BooleanConverter<bool>
    {
        public InverseBooleanConverter() : base(false, true) { }
    }
}
