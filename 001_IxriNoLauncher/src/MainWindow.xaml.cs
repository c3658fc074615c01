using System.Windows;

namespace IxriNo.Launcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Internal, so only App creates the window, and it sets the DataContext when it does.
        /// </summary>
        internal MainWindow()
        {
            InitializeComponent();
        }
    }
}
