/*
 * Sets an installer view model, built with this window's dispatcher, before the markup loads; in
 * the designer no view model is created.
 */
using System.ComponentModel;
using System.Windows;
using IxriNo.Launcher.Servicing.Legacy;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Dialogs
{
	public partial class GameVersionInstallerDialog : IxriNoWindow
	{
		public GameVersionInstallerDialog(GameVersionInstaller installer)
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				DataContext = new GameVersionInstallerViewModel(installer, base.Dispatcher);
			}

			InitializeComponent();
		}

	}
}
