/*
 * Wraps one news article for display by passing its text through, formatting its post date, and
 * loading its image in the background. The image arrives after construction and is announced with
 * a property change. Opening the full article launches its link in a browser when one is present.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

using IxriNo.Common.News;
using IxriNo.UIToolkit;
using IxriNo.UIToolkit.Media;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Helpers;

namespace IxriNo.CommonUI.News
{
  public class NewsArticleViewModel : ViewModelBase
  {
    private readonly NewsArticle mNewsArticle;
    private readonly IMediaProvider mMediaProvider;
    private readonly IDiagnostics mDiagnostics;

    public string Title
    {
      get { return mNewsArticle.Title; }
    }

    public string Blurb
    {
      get { return mNewsArticle.Blurb; }
    }

    public string Author
    {
      get { return mNewsArticle.Author; }
    }

    public string DatePosted
    {
      // ToShortDateString follows the current culture, so the same date can look different on
      // different machines.
      get { return mNewsArticle.WhenPosted.ToShortDateString(); }
    }

    public ImageSource Image
    {
      // Stays null until the download finishes, and stays null for good if there is no image or
      // the download fails.
      get; private set;
    }

    public ICommand OpenFullArticleCommand
    {
      get;
    }

    public NewsArticleViewModel(NewsArticle newsArticle, IMediaProvider mediaProvider, IDiagnostics diagnostics)
    {
      mNewsArticle = newsArticle ?? throw new ArgumentNullException(nameof(newsArticle));
      mMediaProvider = mediaProvider ?? throw new ArgumentNullException(nameof(mediaProvider));
      mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
      OpenFullArticleCommand = new DelegateCommand(ExecuteOpenFullArticle);

      if (mNewsArticle.ImageUri != null)
      {
        // Download the image without blocking construction
        DownloadImageFromUri();
      }
    }

    private void DownloadImageFromUri()
    {
      // DownloadImageFromUriAsync is async, so even an exception thrown before its first await is
      // stored in the task and reaches this fault-only continuation, not the constructor.
      DownloadImageFromUriAsync().ContinueWith((Task t) =>
      {
        // Errors are fine, it just won't display the news image
        mDiagnostics.LogWarning($"Failed to download news image '{mNewsArticle.ImageUri}'", t.Exception?.InnerException ?? t.Exception);
      }, 
      System.Threading.CancellationToken.None,
      TaskContinuationOptions.OnlyOnFaulted,
      TaskScheduler.Default);
    }

    private async Task DownloadImageFromUriAsync()
    {
      // ConfigureAwait(false) means Image is set and the change is announced on whatever thread
      // the load completed on.
      Image = await mMediaProvider.LoadImageFromUriAsync(mNewsArticle.ImageUri, true).ConfigureAwait(false);
      NotifyPropertyChanged(nameof(Image));
    }

    private void ExecuteOpenFullArticle(object obj)
    {
      // An article without a link makes the command do nothing.
      if (mNewsArticle.Uri != null)
      {
        UriHelper.OpenInBrowser(mNewsArticle.Uri);
      }
    }
  }
}
