/*
 * Gives the games tab a TabGamesViewModel on its dispatcher, with no data context in the designer.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxriNo.Launcher
{
	public partial class TabGames : UserControl
	{
		public TabGames()
		{
			DataContext = DesignerProperties.GetIsInDesignMode(this) ? null : new TabGamesViewModel(Dispatcher);
			InitializeComponent();
		}
	}
}
