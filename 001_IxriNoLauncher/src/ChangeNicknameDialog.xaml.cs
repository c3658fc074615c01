/*
 * A dialog that edits a working copy of the saved nickname. Each edit re-raises IsNicknameValid
 * and refreshes whether Save is enabled. Save hands the value to AppSettings.Instance, which
 * validates and persists it, then closes with DialogResult true. Cancel closes with false and
 * leaves the setting untouched.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IxriNo.Launcher;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher
{
    public partial class ChangeNicknameDialog : IxriNoWindow, INotifyPropertyChanged
    {
        private readonly Utilities.Diagnostics.IDiagnostics mDiagnostics;

        public event PropertyChangedEventHandler PropertyChanged;

        private string mNickname;
        /// <summary>
        /// IsNicknameValid is derived from Nickname, so it is re-raised here, and Save is told to
        /// re-query CanExecuteSave.
        /// </summary>
        public string Nickname { get => mNickname; set { mNickname = value; RaisePropertyChanged(nameof(Nickname)); RaisePropertyChanged(nameof(IsNicknameValid)); SaveCommand.NotifyCanExecuteChanged(); } }
        public bool IsNicknameValid { get => AppSettings.Validate_Nickname(Nickname); }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public ChangeNicknameDialog(Window owner, Utilities.Diagnostics.IDiagnostics diagnostics)
        {
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

            InitializeComponent();
            Owner = owner;

            // The field is set directly because the property setter calls SaveCommand, which is
            // still null at this point.
            mNickname = AppSettings.Instance.Nickname;

            SaveCommand = new DelegateCommand(ExecuteSave, CanExecuteSave);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            // Set once the commands exist: the bindings read them when the data context is set.
            DataContext = this;
        }

        private bool CanExecuteSave(object sender)
        {
            return IsNicknameValid;
        }

        private void ExecuteSave(object sender)
        {
            // The guard is repeated because Execute can be invoked without the binding checking
            // CanExecute first.
            if (!CanExecuteSave(sender))
                return;

            // If the AppSettings setter throws, for example FormatException or a failed registry
            // write, the dialog stays open so the user can retry or cancel.
            try
            {
                AppSettings.Instance.Nickname = Nickname;
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save nickname. Check the error log for more details.");
                mDiagnostics.LogError("Failed to save nickname", ex);
            }
        }

        private void ExecuteCancel(object sender)
        {
            DialogResult = false;
            Close();
        }

        private void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
