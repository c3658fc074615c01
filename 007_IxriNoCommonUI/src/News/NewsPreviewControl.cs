/*
 * Lookless WPF control that shows a news preview through a themed template. Title, content,
 * author, post date, image, image size and a command are exposed as dependency properties the
 * template can bind to. The static constructor registers them all and points the default style key
 * at this type, so WPF looks up a style for NewsPreviewControl instead of the base Control's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxriNo.CommonUI.News
{
  public class NewsPreviewControl : Control
  {
    /// <summary>
    /// Assigned in the static constructor, which runs before any instance is created or any
    /// property wrapper is used.
    /// </summary>
    public static readonly DependencyProperty TitleProperty;
    public static readonly DependencyProperty ContentProperty;
    public static readonly DependencyProperty AuthorProperty;
    public static readonly DependencyProperty WhenPostedProperty;
    public static readonly DependencyProperty ImageProperty;
    public static readonly DependencyProperty ImageWidthProperty;
    public static readonly DependencyProperty ImageHeightProperty;
    public static readonly DependencyProperty ViewArticleCommandProperty;

    static NewsPreviewControl()
    {
      TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(NewsPreviewControl));
      ContentProperty = DependencyProperty.Register("Content", typeof(string), typeof(NewsPreviewControl));
      AuthorProperty = DependencyProperty.Register("Author", typeof(string), typeof(NewsPreviewControl));
      // Registered as a string, not a date, so the value must be formatted before it is set.
      WhenPostedProperty = DependencyProperty.Register("WhenPosted", typeof(string), typeof(NewsPreviewControl));
      ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(NewsPreviewControl));
      // Registered without metadata, so ImageWidth and ImageHeight default to 0.0 and the unboxing
      // casts in their getters never see null.
      ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(NewsPreviewControl));
      ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(NewsPreviewControl));
      ViewArticleCommandProperty = DependencyProperty.Register("ViewArticleCommand", typeof(System.Windows.Input.ICommand), typeof(NewsPreviewControl));

      // Without this override, the control would use the base Control's style and show none of its
      // own template.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(NewsPreviewControl), new FrameworkPropertyMetadata(typeof(NewsPreviewControl)));
    }

    public string Title
    {
      // The as-cast returns null when the property is unset, matching the string default.
      get { return GetValue(TitleProperty) as string; }
      set { SetValue(TitleProperty, value); }
    }

    public string Content
    {
      get { return GetValue(ContentProperty) as string; }
      set { SetValue(ContentProperty, value); }
    }

    public string Author
    {
      get { return GetValue(AuthorProperty) as string; }
      set { SetValue(AuthorProperty, value); }
    }

    public string WhenPosted
    {
      get { return GetValue(WhenPostedProperty) as string; }
      set { SetValue(WhenPostedProperty, value); }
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

    /// <summary>
    /// Declared nullable because no command is set by default, and the getter then returns null.
    /// </summary>
    public System.Windows.Input.ICommand? ViewArticleCommand
    {
      get { return GetValue(ViewArticleCommandProperty) as System.Windows.Input.ICommand; }
      set { SetValue(ViewArticleCommandProperty, value); }
    }

    public NewsPreviewControl()
    {
      // Loaded can fire each time the control is added to a visual tree; the handler detaches
      // itself so it runs only for the first load.
      Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // no loaded-time work to do
      Loaded -= OnLoaded;
    }
  }
}
