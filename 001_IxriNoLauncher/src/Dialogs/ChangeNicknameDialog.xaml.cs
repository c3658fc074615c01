/*
 * Edits the user's nickname in a modal window that binds to itself. The constructor copies the
 * saved nickname. Each edit re-checks validity through the settings object and refreshes the Save
 * command. Save writes the value back, persists it and closes with a true result. A failed save
 * shows a message box, logs the exception and keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IxriNo.Launcher.Configuration;
using IxriNo.UIToolkit;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Launcher.Dialogs
{
	public partial class ChangeNicknameDialog : IxriNoWindow, INotifyPropertyChanged
	{
		readonly IUserSettings mUserSettings;
		readonly IDiagnostics mDiagnostics;
		string mNickname;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Nickname
		{
			get => mNickname;
			set
			{
				mNickname = value;
				// Validity depends on the new text, so both properties are announced and Save
				// re-evaluates CanExecuteSave.
				RaisePropertyChanged(nameof(Nickname));
				RaisePropertyChanged(nameof(IsNicknameValid));
				SaveCommand.NotifyCanExecuteChanged();
			}
		}
		public bool IsNicknameValid => mUserSettings.IsValidNickname(Nickname);

		public DelegateCommand SaveCommand { get; }
		public DelegateCommand CancelCommand { get; }


		public ChangeNicknameDialog(Window owner, IUserSettings settings, IDiagnostics diagnostics)
		{
			mUserSettings = settings ?? throw new ArgumentNullException(nameof(settings));
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

			InitializeComponent();

			Owner = owner;
			// Assigns the field, not the property, because the property setter calls SaveCommand,
			// which is still null at this point.
			mNickname = mUserSettings.Nickname;

			SaveCommand = new DelegateCommand(ExecuteSave, CanExecuteSave);
			CancelCommand = new DelegateCommand(ExecuteCancel);
			// Set once the commands exist: the bindings read them when the data context is set.
			DataContext = this;
		}

		bool CanExecuteSave(object sender)
		{
			return IsNicknameValid;
		}

		void ExecuteSave(object sender)
		{
			// Guards against the command running while the nickname is invalid; the dialog stays
			// open.
			if (!CanExecuteSave(sender))
			{
				return;
			}

			try
			{
				mUserSettings.Nickname = Nickname;
				mUserSettings.Save();

				DialogResult = true;
				Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Failed to save nickname. Check the error log for more details.");
				mDiagnostics.LogError("Failed to save nickname", ex);
			}
		}

		void ExecuteCancel(object sender)
		{
			DialogResult = false;
			Close();
		}

		void RaisePropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
