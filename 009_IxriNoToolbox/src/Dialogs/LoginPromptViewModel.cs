/*
 * Drives the login dialog. The username is bound, while the password is read straight from the
 * PasswordBox. LoginCommand is enabled only when nothing is in progress, the model has no user,
 * and both fields are non-empty. The constructor starts a ValidateLogin attempt at once. Its
 * results, like those of later logins, arrive through AuthenticationStateChangedEvent, which sets
 * the message, tracks progress and closes the dialog with DialogResult true on Valid. Closing the
 * window removes the authentication and Closing subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using IxriNo.Backend.Authentication;
using IxriNo.UIToolkit;
using System.ComponentModel;

namespace IxriNo.Toolbox.Dialogs
{
    public class LoginPromptViewModel : ViewModelBase
    {
        private readonly IAuthenticationModel authModel;
        private readonly Window dialog;
        /// <summary>
        /// The PasswordBox control is held itself because its Password property cannot be
        /// data-bound.
        /// </summary>
        private readonly PasswordBox passwordField;

        public string Username
        {
            get { return username; }
            // UsernameValid and the command's enabled state both depend on username, so the setter
            // notifies them as well.
            set
            {
                username = value;
                NotifyPropertyChanged("Username");
                NotifyPropertyChanged("UsernameValid");
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
        private string username = null;

        public string LoginMessage
        {
            get { return loginMessage; }
            set
            {
                loginMessage = value;
                NotifyPropertyChanged("LoginMessage");
            }
        }
        private string loginMessage = null;


        public bool UsernameValid { get { return Username != null && 0 < Username.Length; } }
        /// <summary>
        /// Checks SecurePassword's length, so validity is known without reading the plain-text
        /// password.
        /// </summary>
        public bool PasswordValid { get { return 0 < passwordField.SecurePassword.Length; } }
        private bool loginInProgress = false;

        public DelegateCommand LoginCommand { get; set; } = null;

        /// <summary>
        /// Stays true until the first Invalid result after construction. While true, progress
        /// messages read as a cookie check.
        /// </summary>
        bool isPerformingInitialValidationAttempt = true;

        public LoginPromptViewModel(IAuthenticationModel authModel, Window dialog, PasswordBox passwordField)
        {
            // All three arguments are required; the message-less exception does not say which one
            // was null.
            if (authModel == null || dialog == null || passwordField == null)
            {
                throw new ArgumentNullException();
            }

            this.authModel = authModel;
            this.dialog = dialog;
            this.passwordField = passwordField;

            this.passwordField.PasswordChanged += PasswordChanged;
            LoginCommand = new DelegateCommand(ExecuteLogin, CanExecuteLogin);

            this.authModel.AuthenticationStateChangedEvent += AuthenticationStateChangedEvent;
            this.dialog.Closing += DialogClosing;

            // Handlers are attached before ValidateLogin, so a state change raised during that
            // call is still handled.
            this.isPerformingInitialValidationAttempt = true;
            this.authModel.ValidateLogin();
        }

        /// <summary>
        /// Detaches from the model so that a closed dialog stops receiving authentication events.
        /// </summary>
        void DialogClosing(object sender, CancelEventArgs e)
        {
            this.dialog.Closing -= DialogClosing;
            authModel.AuthenticationStateChangedEvent -= AuthenticationStateChangedEvent;
        }

        protected void AuthenticationStateChangedEvent(object sender, EventArgs e)
        {
            AuthenticationStateChangedEventArgs args = e as AuthenticationStateChangedEventArgs;
            // Arguments of any other type are logged, and the event is otherwise ignored.
            if(args == null)
            {
                Utilities.Utilities.LogError(new Exception("Event args were not of expected type AuthenticationStateChangedEventArgs"));
                return;
            }

            // Handle message
            LoginMessage = args.Message;

            // A Valid state closes the dialog with a positive result, yet the rest of the handler
            // still runs on the closing window.
            if (args.StateChange == AuthenticationStateChangedEventArgs.AuthenticationStateChange.Valid)
            {
                this.dialog.DialogResult = true;
                this.dialog.Close();
            }

            // Handle login process state
            if (args.StateChange == AuthenticationStateChangedEventArgs.AuthenticationStateChange.Progress)
            {
                // Any state other than Progress clears the in-progress flag and re-enables the
                // command if the fields are valid.
                loginInProgress = true;
            }
            else
            {
                loginInProgress = false;
            }

            // This line is here just for the UX
            LoginCommand.RaiseCanExecuteChanged();

            // The model's own message is applied first, so a default appears only when none was
            // sent. For example, the initial check reports Progress with no message, which shows
            // "Authenticating with cookie...". A later Invalid clears even a message sent with it
            // and ends the initial phase, so a manual login then shows "Authenticating".
            if (LoginMessage == null && loginInProgress)
            {
                LoginMessage = isPerformingInitialValidationAttempt ? "Authenticating with cookie..." : "Authenticating";
            }
            else if (isPerformingInitialValidationAttempt && args.StateChange == AuthenticationStateChangedEventArgs.AuthenticationStateChange.Invaild)
            {
                LoginMessage = string.Empty;
                isPerformingInitialValidationAttempt = false;
            }
        }

        public void PasswordChanged(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("PasswordValid");
            LoginCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The user check blocks a new login once the model already holds a user.
        /// </summary>
        protected bool CanExecuteLogin(object o)
        {
            return !loginInProgress && authModel.User == null && UsernameValid && PasswordValid;
        }
        /// <summary>
        /// The guard is checked again here because a command can be executed without its CanExecute
        /// being consulted first.
        /// </summary>
        protected void ExecuteLogin(object o)
        {
            if (CanExecuteLogin(o))
            {
                // The password is passed to the model as a plain string taken from the box.
                authModel.Authenticate(Username, passwordField.Password);
            }
        }
    }
}
