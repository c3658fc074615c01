/*
 * Code-behind for the community page: outside the designer it resolves its view model from the
 * application container, passing this control's dispatcher, and then loads the XAML.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;

namespace IxriNo.Launcher.Pages.Community
{
	/// <summary>
	/// Interaction logic for CommunityView.xaml
	/// </summary>
	public partial class CommunityView : UserControl
	{
		public CommunityView()
		{
			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				DataContext = App.RootContainer.Resolve<CommunityViewModel>(new DependencyOverride<Dispatcher>(Dispatcher));
			}

			InitializeComponent();
		}
	}
}
