/*
 * Keeps a category's news articles current. NewsModel is built with RefreshAsync and a 30-minute
 * interval for its recurring action and requests a run straight away at construction. Each refresh
 * fetches article records from the backend for Category and converts them into NewsArticle
 * objects. It then swaps in the new list and raises NewsArticlesUpdated. Failures are logged and
 * leave the previous list in place, and Dispose disposes the recurring action.
 */
using IxriNo.Backend.Client;
using static IxriNo.Backend.DataContracts.ixrino.GetNews;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Threading;

namespace IxriNo.Common.News
{
    public class NewsArticle
    {
        public string Title { get; set; }

        public string Blurb { get; set; }

        public string Author { get; set; }

        public int AuthorId { get; set; }

        public int TopicId { get; set; }

        public Uri Uri { get; set; }

        public Uri ImageUri { get; set; }

        /// <summary>
        /// Local time converted from the backend's Unix timestamp in UpdateNewsArticles.
        /// </summary>
        public DateTime WhenPosted { get; set; }
    }

    public sealed class NewsModel : IDisposable
    {
        public string Category { get; }

        /// <summary>
        /// Starts as an empty array, not null, so readers before the first refresh see zero
        /// articles. Each refresh replaces it with a new list rather than changing it in place.
        /// </summary>
        public IReadOnlyList<NewsArticle> NewsArticles { get; private set; } = Array.Empty<NewsArticle>();

        public event EventHandler NewsArticlesUpdated;

        public NewsModel(string category, ILauncherBackendClient backendClient, IDiagnostics diagnostics)
        {
            Category = category ?? throw new ArgumentNullException(nameof(category));
            mBackendClient = backendClient ?? throw new ArgumentNullException(nameof(backendClient));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

            mRefreshAction = new RecurringAction(RefreshAsync, cDefaultRefreshInterval);
            // A refresh is requested before any handler can subscribe, so subscribers can miss the
            // first NewsArticlesUpdated; reading NewsArticles right after subscribing covers that.
            mRefreshAction.InvokeNow();
        }

        public void Dispose()
        {
            mRefreshAction?.Dispose();
        }

        /// <summary>
        /// Cancellation is ignored, web failures are warnings and anything else is logged as an
        /// error, so no exception propagates out of a refresh.
        /// </summary>
        private async Task RefreshAsync(CancellationToken ct = default)
        {
            try
            {
                var newsArticleDtos = await mBackendClient.GetNewsArticlesAsync(Category, ct).ConfigureAwait(false);
                UpdateNewsArticles(newsArticleDtos);
            }
            catch (OperationCanceledException)
            {
                // do nothing, news refresh gets cancelled when the action is disposed - not an error condition
            }
            catch (WebException e)
            {
                mDiagnostics.LogWarning("Failed to download news articles", e);
            }
            catch (Exception e)
            {
                mDiagnostics.LogError("An unexpected error occurred whilst downloading news articles", e);
            }
        }

        private void UpdateNewsArticles(IReadOnlyList<Backend.DataContracts.ixrino.GetNews.NewsArticle> newsArticleDtos)
        {
            lock (mLock)
            {
                var newsArticles = new List<NewsArticle>();
                foreach (var dto in newsArticleDtos)
                {
                    var article = new NewsArticle
                    {
                        TopicId = dto.TopicID,
                        Title = dto.Title,
                        Blurb = dto.Blurb,
                        Author = dto.Author,
                        AuthorId = dto.AuthorID,
                        Uri = dto.Uri,
                        ImageUri = dto.ImageUri,
                        WhenPosted = DateTimeOffset.FromUnixTimeSeconds(dto.Timestamp).LocalDateTime
                    };

                    newsArticles.Add(article);
                }

                NewsArticles = newsArticles;
            }
            // Raised after the lock is released, on whatever thread ran the refresh, which is not
            // necessarily the one that created the model.
            NotifyNewsArticlesUpdated();
        }

        private void NotifyNewsArticlesUpdated()
        {
            NewsArticlesUpdated?.Invoke(this, new EventArgs());
        }

        private readonly object mLock = new object();
        private readonly RecurringAction mRefreshAction;
        private readonly ILauncherBackendClient mBackendClient;
        private readonly IDiagnostics mDiagnostics;
        /// <summary>
        /// Interval passed to the recurring action that runs RefreshAsync.
        /// </summary>
        private static readonly TimeSpan cDefaultRefreshInterval = TimeSpan.FromMinutes(30.0);
    }
}
