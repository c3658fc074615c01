/*
 * View model for the home tab. It exposes commands that the view binds to and owns a community
 * news model resolved for "launcher-home". Disposing the view model disposes that news model.
 */
using System;
using System.Linq.Expressions;
using Unity;
using Unity.Resolution;
using IxriNo.BackendClient;
using IxriNo.Common.News;
using IxriNo.Toolbox.Banners;
using IxriNo.UIToolkit;
using IxriNo.Utilities;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Helpers;

namespace IxriNo.Launcher
{
	class TabHomeViewModel : ViewModelBase, IDisposable
	{
		// members
		private NewsModel mCommunityNews;
		private readonly IDiagnostics mDiagnostics;

		// commands
		public DelegateCommand DonateCommand { get; private set; }

		public DelegateCommand OpenHyperlinkCommand { get; private set; }

		public TabHomeViewModel(IDiagnostics diagnostics)
		{
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

			DonateCommand = new DelegateCommand(ExecuteDonate);
			OpenHyperlinkCommand = new DelegateCommand(ExecuteOpenHyperlink);

			// The override supplies "launcher-home" to every string dependency that NewsModel is
			// built with.
			mCommunityNews = App.RootContainer.Resolve<NewsModel>(new DependencyOverride(typeof(string), "launcher-home"));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The field is set to null after disposal, so a second Dispose call does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposeManaged)
		{
			if (disposeManaged)
			{
				mCommunityNews?.Dispose();
				mCommunityNews = null;
			}
		}

		private void ExecuteDonate(object obj)
		{

		}

		/// <summary>
		/// Arguments that are not a Uri, including null, are ignored. Failures to open the browser
		/// are logged rather than propagated to the UI.
		/// </summary>
		private void ExecuteOpenHyperlink(object obj)
		{
			var url = obj as Uri;
			if (url != null)
			{
				try
				{
					UriHelper.OpenInBrowser(url);
				}
				catch (Exception ex)
				{
					mDiagnostics.LogError($"Failed to open hyperlink URI '{url}'", ex);
				}
			}
		}
	}
}
