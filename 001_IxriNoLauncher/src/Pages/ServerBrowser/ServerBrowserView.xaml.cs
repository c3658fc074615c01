/*
 * Code-behind for the server browser page: outside the designer it resolves its view model from
 * the application container, passing this control's dispatcher, and then loads the XAML.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;

namespace IxriNo.Launcher.Pages.ServerBrowser
{
	/// <summary>
	/// Interaction logic for ServerBrowserView.xaml
	/// </summary>
	public partial class ServerBrowserView : UserControl
	{
		public ServerBrowserView()
		{
			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				DataContext = App.RootContainer.Resolve<ServerBrowserViewModel>(new DependencyOverride<Dispatcher>(Dispatcher));
			}

			InitializeComponent();
		}
	}
}
