/*
 * Provides the dialog for pointing a channel that is not yet installed at an existing executable.
 * The view model takes the path either by typing or from a file picker. Every path change
 * re-evaluates whether the import command can run. Importing calls TryImportInstallation, closes
 * the window on success and shows a message box on failure. A separate command opens absolute URIs
 * in the browser.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using IxriNo.Common.Applications;
using IxriNo.UIToolkit;
using IxriNo.Utilities.Helpers;

namespace IxriNo.Launcher.Dialogs
{
	/// <summary>
	/// Interaction logic for ImportApplicationChannelDialog.xaml.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public partial class ImportApplicationChannelDialog : IxriNoWindow
	{
		public ImportApplicationChannelDialog(ImportApplicationChannelViewModel viewModel)
		{
			// A null view model is rejected. DataContext is set before InitializeComponent so
			// bindings resolve against it as the XAML loads.
			DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

			InitializeComponent();
		}
	}

	public class ImportApplicationChannelViewModel : WindowViewModelBase
	{
		internal IApplicationChannel Channel { get; }

		public string ApplicationName => Channel.Application.Name;
		public string ChannelName => Channel.Name;
		public bool IsChannelServicable => Channel.IsServicable;

		private string mImportFromPath;

		public string ImportFromPath
		{
			get => mImportFromPath;
			// NotifyCanExecuteChanged is passed along, so controls bound to the import command
			// refresh their enabled state as the path changes.
			set => SetProperty(ref mImportFromPath, value, mImportApplicationCommand.NotifyCanExecuteChanged);
		}

		private readonly DelegateCommand mImportApplicationCommand;
		public ICommand ImportApplicationCommand => mImportApplicationCommand;
		public ICommand BrowseToApplicationCommand { get; }
		public ICommand OpenUriCommand { get; }

		public ImportApplicationChannelViewModel(IApplicationChannel channel)
		{
			Channel = channel ?? throw new ArgumentNullException(nameof(channel));

			// Construction is refused for installed channels. The import command also re-checks
			// this, in case the channel is installed later.
			if (channel.IsInstalled)
			{
				throw new InvalidOperationException("Cannot import an application channel which is already installed");
			}

			mImportApplicationCommand =
				new DelegateCommand(ExecuteImportApplication, CanExecuteImportApplication);

			BrowseToApplicationCommand = new DelegateCommand(ExecuteBrowserToApplication);
			OpenUriCommand = new DelegateCommand(ExecuteOpenUri);
		}

		private void ExecuteBrowserToApplication(object parameter)
		{
			var dialog = new OpenFileDialog
			{
				Filter = "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*",
				DefaultExt = "*.exe",
				CheckFileExists = true
			};

			var result = dialog.ShowDialog();

			// ShowDialog returns a nullable bool. Cancelling gives false, and the current path is
			// left as it was.
			if (result == true)
			{
				ImportFromPath = dialog.FileName;
			}
		}

		private bool CanExecuteImportApplication(object parameter) =>
			!Channel.IsInstalled && !string.IsNullOrWhiteSpace(ImportFromPath);

		private void ExecuteImportApplication(object parameter)
		{
			// The guard is re-checked here because a command can be invoked without its CanExecute
			// being consulted first.
			if (!CanExecuteImportApplication(parameter))
			{
				return;
			}

			if (!Channel.TryImportInstallation(ImportFromPath))
			{
				MessageBox.Show("Failed to import");
				return;
			}

			RequestCloseWindow();
		}

		private void ExecuteOpenUri(object parameter)
		{
			var uriString = parameter as string;

			// Non-string parameters, and relative or malformed URIs, are ignored without error.
			if (uriString != null && Uri.TryCreate(uriString, UriKind.Absolute, out var uri))
			{
				UriHelper.OpenInBrowser(uri);
			}
		}
	}
}
