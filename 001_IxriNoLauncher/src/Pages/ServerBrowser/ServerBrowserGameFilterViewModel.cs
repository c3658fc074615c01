/*
 * Holds one game's visibility toggle for the server browser's filter bar; ShouldBeShown is set
 * through SetProperty with a callback that raises ShouldBeShownChanged so the owner can persist
 * and reapply filters.
 */
using System;

namespace IxriNo.Launcher.Pages.ServerBrowser
{
	public class ServerBrowserGameFilterViewModel : UIToolkit.ViewModelBase
	{
		public event EventHandler ShouldBeShownChanged;

		public ApplicationViewModel Application { get; }
		public bool ShouldBeShown
		{
			get => mShouldBeShown;
			set => SetProperty(ref mShouldBeShown, value, NotifyShouldBeShownChanged);
		}

		/// <summary>
		/// New filters start visible.
		/// </summary>
		bool mShouldBeShown = true;

		public ServerBrowserGameFilterViewModel(ApplicationViewModel application)
		{
			Application = application ?? throw new ArgumentNullException(nameof(application));
		}

		void NotifyShouldBeShownChanged()
		{
			ShouldBeShownChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
