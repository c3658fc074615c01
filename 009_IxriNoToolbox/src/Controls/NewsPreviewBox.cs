/*
 * A lookless WPF control for a news preview. It carries a title, text, an image with explicit
 * width and height, and a command for opening the article, all as dependency properties so
 * templates and bindings can set them. The static constructor registers every property and
 * overrides DefaultStyleKey, so the control's look comes from a theme style keyed on
 * NewsPreviewBox. The Loaded handler only detaches itself.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace IxriNo.Toolbox.Controls
{
    public class NewsPreviewBox : Control
    {
        /// <summary>
        /// These fields are assigned in the static constructor, so every property is registered
        /// before any instance exists.
        /// </summary>
        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty ContentProperty;
        public static readonly DependencyProperty ImageProperty;
        public static readonly DependencyProperty ImageWidthProperty;
        public static readonly DependencyProperty ImageHeightProperty;

        public static readonly DependencyProperty ViewArticleCommandProperty;

        static NewsPreviewBox()
        {
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(NewsPreviewBox));
            ContentProperty = DependencyProperty.Register("Content", typeof(string), typeof(NewsPreviewBox));
            ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(NewsPreviewBox));
            // ImageWidth and ImageHeight are registered without metadata, so unset values read as
            // 0. That default is why the double casts in their getters never meet null.
            ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(NewsPreviewBox));
            ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(NewsPreviewBox));

            ViewArticleCommandProperty = DependencyProperty.Register("ViewArticleCommand", typeof(ICommand), typeof(NewsPreviewBox));

            // WPF resolves this control's default template by this key, typically from the
            // Themes/Generic.xaml resource dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NewsPreviewBox), new FrameworkPropertyMetadata(typeof(NewsPreviewBox)));
        }

        public string Title
        {
            // Reference-typed getters use "as", so an unset property reads as null.
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }

        public string Content
        {
            get { return GetValue(ContentProperty) as string; }
            set { SetValue(ContentProperty, value); }
        }

        public ImageSource Image
        {
            get { return GetValue(ImageProperty) as ImageSource; }
            set { SetValue(ImageProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public ICommand ViewArticleCommand
        {
            get { return GetValue(ViewArticleCommandProperty) as ICommand; }
            set { SetValue(ViewArticleCommandProperty, value); }
        }

        public NewsPreviewBox()
        {
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The handler unsubscribes on the first load and does nothing else, so it runs at most
        /// once per instance.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
        }
    }
}
