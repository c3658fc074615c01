/*
 * Code-behind for the settings dialog window, which only builds its XAML-defined content.
 */
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Configuration
{
    public partial class SettingsDialog : IxriNoWindow
    {
        public SettingsDialog()
        {
            InitializeComponent();
        }
    }
}
