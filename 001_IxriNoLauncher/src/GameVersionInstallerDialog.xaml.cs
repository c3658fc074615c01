/*
 * Code-behind for the installer dialog; it binds the window to a view model built from the given
 * installer and this window's Dispatcher.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher
{
    /// <summary>
    /// Interaction logic for GameVersionInstallerDialog.xaml
    /// </summary>
    public partial class GameVersionInstallerDialog : IxriNoWindow
    {
        public GameVersionInstallerDialog(GameVersionInstaller installer)
        {
            // In the designer no view model is created, so no installer events are subscribed.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DataContext = new GameVersionInstallerViewModel(installer, Dispatcher);
            }

            InitializeComponent();
        }
    }
}
