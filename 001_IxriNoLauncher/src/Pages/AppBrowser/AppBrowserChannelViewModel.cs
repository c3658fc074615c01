/*
 * Wraps one application channel for the app browser, exposing its name, update, install and
 * service state. It re-raises change notifications for bindings when the channel reports a state
 * change.
 */
using System;
using System.Windows;

using IxriNo.Common.Applications;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Pages.AppBrowser
{
	public class AppBrowserChannelViewModel : ViewModelBase
	{
		private bool mIsSelected;

		public string ChannelName => Channel.Name;

		public bool HasUpdatesAvailable => !Channel.IsUpToDate;

		public bool IsInstalled => Channel.IsInstalled;

		public bool IsServicable => Channel.IsServicable;

		public bool IsSelected
		{
			get => mIsSelected;
			set => SetProperty(ref mIsSelected, value);
		}

		internal IApplicationChannel Channel { get; }

		public AppBrowserChannelViewModel(IApplicationChannel channel)
		{
			Channel = channel ?? throw new ArgumentNullException(nameof(channel));

			// A weak subscription lets this view model be collected even while the channel lives
			// on.
			WeakEventManager<IApplicationChannel, EventArgs>.AddHandler(channel, "StateChanged", Channel_StateChanged);
		}

		/// <summary>
		/// Only the update and install flags are re-announced here, not the name or service state.
		/// </summary>
		private void Channel_StateChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(HasUpdatesAvailable));
			NotifyPropertyChanged(nameof(IsInstalled));
		}
	}
}
