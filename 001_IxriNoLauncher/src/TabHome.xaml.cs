/*
 * Code-behind for the home tab. Outside design mode it resolves its view model from the root
 * container, passing this control's Dispatcher in. The designer gets a null DataContext.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Unity;
using Unity.Resolution;
using IxriNo.BackendClient;

namespace IxriNo.Launcher
{
	/// <summary>
	/// Interaction logic for TabHome.xaml
	/// </summary>
	public partial class TabHome : UserControl
	{
		public TabHome()
		{
			DataContext = DesignerProperties.GetIsInDesignMode(this) ? null : App.RootContainer.Resolve<TabHomeViewModel>(new DependencyOverride<System.Windows.Threading.Dispatcher>(Dispatcher));

			InitializeComponent();
		}
	}
}
