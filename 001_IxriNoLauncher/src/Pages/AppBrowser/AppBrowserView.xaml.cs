/*
 * Code-behind that, outside the designer, resolves the page's view model from the root Unity
 * container, overriding its Dispatcher dependency with this control's dispatcher.
 */
using System.ComponentModel;
using System.Windows.Controls;

using Unity;

namespace IxriNo.Launcher.Pages.AppBrowser
{
	/// <summary>
	/// Interaction logic for AppBrowserView.xaml
	/// </summary>
	public partial class AppBrowserView : UserControl
	{
		public AppBrowserView()
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				DataContext = App.RootContainer.Resolve<AppBrowserViewModel>(new Unity.Resolution.DependencyOverride<System.Windows.Threading.Dispatcher>(Dispatcher));
			}

			InitializeComponent();
		}
	}
}
