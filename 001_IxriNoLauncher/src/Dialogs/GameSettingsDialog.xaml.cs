/*
 * Hosts game settings in a window whose only work is loading its markup.
 */
using System.Windows.Controls;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Dialogs
{
	public partial class GameSettingsDialog : IxriNoWindow
	{
		public GameSettingsDialog()
		{
			InitializeComponent();
		}

	}
}
