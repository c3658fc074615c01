/*
 * View model for the login dialog that decides when a login may be attempted and follows the
 * authentication model's progress. Username changes and password box edits both refresh the
 * validity flags and the command's enabled state. A login goes to the model, and the result comes
 * back only through its state-changed event. That event updates the message, the in-progress flag
 * and the command, and closes the window after a successful login. The subscription made in the
 * constructor is removed when the window closes.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;

using IxriNo.Backend.Authentication;
using IxriNo.UIToolkit;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.CommonUI.Dialogs
{
  public class LoginPromptViewModel : WindowViewModelBase
  {
    private readonly IAuthenticationModel mAuthModel;
    private readonly IDiagnostics mDiagnostics;
    /// <summary>
    /// Held directly rather than bound; PasswordValid reads its SecurePassword length and
    /// ExecuteLogin reads its plain Password text.
    /// </summary>
    private readonly PasswordBox mPasswordField;
    private string mUsername;
    private string mLoginMessage;
    private bool mIsLoginInProgress;

    public string Username
    {
      get { return mUsername; }
      set 
      { 
        // SetProperty returns true only when the value actually changed, so dependent
        // notifications fire once per real edit.
        if (SetProperty(ref mUsername, value))
        {
          NotifyPropertyChanged(nameof(UsernameValid));
          LoginCommand.NotifyCanExecuteChanged();
        }
      }
    }

    public string LoginMessage
    {
      get { return mLoginMessage; }
      set { SetProperty(ref mLoginMessage, value); }
    }

    public bool UsernameValid
    {
      get { return !String.IsNullOrEmpty(Username); }
    }

    public bool PasswordValid
    {
      get { return 0 < mPasswordField.SecurePassword.Length; }
    }

    public DelegateCommand LoginCommand { get; }

    public LoginPromptViewModel(IAuthenticationModel authModel, PasswordBox passwordField, IDiagnostics diagnostics)
    {
      mAuthModel = authModel ?? throw new ArgumentNullException(nameof(authModel));
      mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
      mPasswordField = passwordField ?? throw new ArgumentNullException(nameof(passwordField));
      // Hooks password edits so the password check and the login command's enabled state are
      // re-evaluated on each change.
      mPasswordField.PasswordChanged += PaswordBox_PasswordChanged;

      LoginCommand = new DelegateCommand(ExecuteLogin, CanExecuteLogin);

      mAuthModel.AuthenticationStateChangedEvent += AuthenticationStateChangedEvent;
    }

    public override void OnWindowClosed(IxriNoWindow window)
    {
      base.OnWindowClosed(window);
      // Pairs with the subscription in the constructor, so a closed dialog stops reacting to later
      // state changes.
      mAuthModel.AuthenticationStateChangedEvent -= AuthenticationStateChangedEvent;
    }

    private void AuthenticationStateChangedEvent(object sender, EventArgs e)
    {
      // Any other argument type is logged and ignored, leaving message and command state
      // unchanged.
      if (e is not AuthenticationStateChangedEventArgs eventArgs)
      {
        mDiagnostics.LogError("Event args were not of expected type AuthenticationStateChangedEventArgs", null);
        return;
      }

      // The model raises its events on whichever thread finishes the logon; the window and the
      // command are only touched on the UI thread.
      var dispatcher = Application.Current?.Dispatcher;
      if (dispatcher != null && !dispatcher.CheckAccess())
      {
        // Re-runs this same handler on the UI thread with the original arguments; the background
        // call returns without doing anything else.
        dispatcher.BeginInvoke((Action)(() => AuthenticationStateChangedEvent(sender, e)));
        return;
      }

      // The model's message is shown first. When a logon is starting, "Authenticating" below
      // replaces it.
      LoginMessage = eventArgs.Message;

      if (eventArgs.StateChange == AuthenticationStateChange.LoggedIn)
      {
        // A LoggedIn change closes the dialog with a true result; the remaining steps still run.
        RequestCloseWindow(true);
      }

      // In progress only while the latest state is StartingLogon. For example, StartingLogon
      // disables the command, and any later state re-enables it if the other checks pass.
      mIsLoginInProgress = eventArgs.StateChange == AuthenticationStateChange.StartingLogon;
      LoginCommand.NotifyCanExecuteChanged();

      if (mIsLoginInProgress)
      {
        LoginMessage = "Authenticating";
      }
    }

    private void PaswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
      NotifyPropertyChanged(nameof(PasswordValid));
      LoginCommand.NotifyCanExecuteChanged();
    }

    private bool CanExecuteLogin(object o)
    {
      // Also requires that no user is already logged in, so the command stays disabled after a
      // successful login.
      return !mIsLoginInProgress
        && mAuthModel.User == null
        && UsernameValid
        && PasswordValid;
    }

    private void ExecuteLogin(object o)
    {
      // Checked again because the command can be executed without first asking CanExecute.
      if (CanExecuteLogin(o))
      {
        mAuthModel.TryLogonAsync(Username, mPasswordField.Password);
      }
    }
  }
}
