/*
 * Code-behind for the login dialog that builds the XAML tree, then gives the view model the named
 * password box so the model can read the password directly.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using IxriNo.Backend.Authentication;
using IxriNo.UIToolkit;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.CommonUI.Dialogs
{
  /// <summary>
  /// Interaction logic for LoginPrompt.xaml
  /// </summary>
  public partial class LoginPrompt : IxriNoWindow
  {
    public LoginPrompt(IAuthenticationModel authModel, IDiagnostics diagnostics)
    {
      InitializeComponent();
      // FindName works only after InitializeComponent; if "uiPasswordBox" is missing, the cast
      // yields null and the view model constructor throws ArgumentNullException.
      DataContext = new LoginPromptViewModel(authModel, FindName("uiPasswordBox") as PasswordBox, diagnostics);
    }
  }
}
