/*
 * Backs the community page by resolving a news model for the launcher-home feed from the root
 * container. It exposes that model's articles to bindings and opens article links in the browser.
 * The news model belongs to this view model and is disposed with it.
 */
using System;
using System.Collections.Generic;

using IxriNo.UIToolkit;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Helpers;
using IxriNo.Common.News;
using Unity;
using Unity.Resolution;

namespace IxriNo.Launcher.Pages.Community
{
	class CommunityViewModel : ViewModelBase, IDisposable
	{
		private readonly IDiagnostics mDiagnostics;
		private readonly NewsModel mCommunityNews;

		public DelegateCommand OpenHyperlinkCommand { get; }

		public IReadOnlyList<NewsArticle> NewsArticles => mCommunityNews.NewsArticles;

		public CommunityViewModel(IDiagnostics diagnostics)
		{
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
			OpenHyperlinkCommand = new DelegateCommand(ExecuteOpenHyperlink);

			// The string override fills the news model's string dependency with the feed key.
			mCommunityNews = App.RootContainer.Resolve<NewsModel>(new DependencyOverride<string>("launcher-home"));
			// The model replaces its list on each refresh, so the page re-reads it then.
			mCommunityNews.NewsArticlesUpdated += (sender, e) => NotifyPropertyChanged(nameof(NewsArticles));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the news model is released; the handler attached to its update event is not
		/// removed.
		/// </summary>
		protected virtual void Dispose(bool disposeManaged)
		{
			if (disposeManaged)
			{
				mCommunityNews.Dispose();
			}
		}

		private void ExecuteOpenHyperlink(object obj)
		{
			Uri uri = obj as Uri;

			if (uri is null)
			{
				string str = obj as string;

				// A Uri is used as is, and a string only if it parses as an absolute URI; anything
				// else, including null, is logged and ignored.
				if (str is null || !Uri.TryCreate(str, UriKind.Absolute, out uri))
				{
					mDiagnostics.LogWarning("Could not interpret command parameter as a URI - got'" + (obj?.ToString() ?? "null") + "' (type: " + obj?.GetType().Name + ")", null);
					return;
				}
			}

			// Browser launch failures are logged instead of thrown, so a bad link does not escape
			// the command.
			try
			{
				UriHelper.OpenInBrowser(uri);
			}
			catch (Exception exe)
			{
				mDiagnostics.LogError($"Failed to open hyperlink URI '{uri}'", exe);
			}
		}
	}
}
