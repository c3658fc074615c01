/*
 * Exposes a NewsArticle's text fields read-only for binding, together with an image loaded in the
 * background and a command that opens the article's Uri in a browser. The constructor captures the
 * current dispatcher. If the article has an ImageUri, it then starts downloading the image into a
 * memory stream. The completion callback decodes and freezes the bitmap, stores it in Image, and
 * posts the change notification to the captured dispatcher. A failed download or decode leaves
 * Image null with no message.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using IxriNo.Common.News;
using IxriNo.UIToolkit;
using IxriNo.Backend;

namespace IxriNo.Toolbox.News
{
    public class NewsArticleViewModel : ViewModelBase
    {
        private readonly NewsArticle _newsArticle = null;
        /// <summary>
        /// Holds the dispatcher of the thread that ran the constructor, which is where the Image
        /// notification is raised.
        /// </summary>
        private Dispatcher _dispatcher = null;

        public string Title { get { return _newsArticle.Title; } }

        public string Blurb { get { return _newsArticle.Blurb; } }

        public string Author { get { return _newsArticle.Author; } }

        public int AuthorID { get { return _newsArticle.AuthorID; } }

        public int TopicID { get { return _newsArticle.TopicID; } }

        /// <summary>
        /// The public setter raises no notification; only the download callback announces a change.
        /// </summary>
        public ImageSource Image { get; set; } = null;

        public ICommand OpenFullArticleCommand { get; private set; } = null;

        public NewsArticleViewModel(NewsArticle newsArticle, IBackendWebClient webClient)
        {
            _newsArticle = newsArticle;

            OpenFullArticleCommand = new DelegateCommand(ExecuteOpenFullArticle);

            _dispatcher = Dispatcher.CurrentDispatcher;

            if (_newsArticle.ImageUri != null)
            {
                // The stream belongs to the callback, which disposes it on every path once the
                // request completes.
                MemoryStream ms = new MemoryStream();
                webClient.RequestAsync(newsArticle.ImageUri, ms, (uri, error, userState) =>
                {
                    if (error == null)
                    {
                        try
                        {
                            // Rewinds the stream, since the download left its position at the end.
                            ms.Seek(0, SeekOrigin.Begin);
                            BitmapImage bmp = new BitmapImage();
                            bmp.BeginInit();
                            bmp.StreamSource = ms;
                            // OnLoad decodes the whole stream during EndInit, so disposing the
                            // stream afterwards leaves the bitmap intact.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            // Freezing lets bindings on the dispatcher's thread use the bitmap,
                            // even though it was built on whichever thread ran the callback.
                            bmp.Freeze();

                            Image = bmp;
                            // BeginInvoke queues the notification without waiting; Image is
                            // already set when it runs.
                            _dispatcher.BeginInvoke(new Action(() =>
                            {
                                NotifyPropertyChanged("Image");
                            }));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    ms.Dispose();
                }, null, null);
            }
        }

        private void ExecuteOpenFullArticle(object obj)
        {
            // An article without a Uri makes the command do nothing.
            if (_newsArticle.Uri != null)
            {
                Utilities.Utilities.OpenBrowserURL(_newsArticle.Uri);
            }
            return;
        }
    }
}
