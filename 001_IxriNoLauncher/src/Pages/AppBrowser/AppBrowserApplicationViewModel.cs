/*
 * Adds selection state to an application for the app browser page; setting IsSelected goes through
 * SetProperty so bindings hear the change.
 */
using IxriNo.Common.Applications;
using IxriNo.UIToolkit.Media;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Launcher.Pages.AppBrowser
{
	public class AppBrowserApplicationViewModel : ApplicationViewModel
	{
		private bool mIsSelected;

		/// <summary>
		/// An application counts as released once it has at least one available channel.
		/// </summary>
		public bool IsApplicationReleased => NumberOfAvailableChannels > 0;

		public bool IsSelected
		{
			get => mIsSelected;
			set => SetProperty(ref mIsSelected, value);
		}

		public AppBrowserApplicationViewModel(IApplication application, IImageLoader imageLoader, IDiagnostics diagnostics) : base(application, imageLoader, diagnostics)
		{
		}
	}
}
