using System.Windows;

namespace IxriNo.UIToolkit.Dialogs
{
    /// <summary>
    /// Asks the user for one line of text; ShowDialog returns true when it is confirmed with OK.
    /// </summary>
    public partial class StringInputPrompt : Window
    {
        /// <summary>
        /// The question shown above the text box.
        /// </summary>
        public string Prompt { get; }

        /// <summary>
        /// The text entered, starting as the initial text.
        /// </summary>
        public string Response { get; set; }

        /// <summary>
        /// A prompt asking <paramref name="prompt"/>, its text box holding <paramref name="initial"/>.
        /// </summary>
        public StringInputPrompt(string prompt, string initial)
        {
            Prompt = prompt;
            Response = initial;

            InitializeComponent();
            DataContext = this;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog; Cancel, Escape or the close box leave the result false.
            DialogResult = true;
        }
    }
}
