/*
 * Asks the user to opt in to or out of diagnostics; each button closes the window and reports the
 * choice through DialogResult, true for opt-in.
 */
using System.Windows;

namespace IxriNo.Launcher.Dialogs
{
	/// <summary>
	/// Interaction logic for DiagnosticsOptInDialog.xaml
	/// </summary>
	public partial class DiagnosticsOptInDialog : Window
	{
		public DiagnosticsOptInDialog()
		{
			InitializeComponent();
		}

		private void OptInButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void OptOutButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

	}
}
