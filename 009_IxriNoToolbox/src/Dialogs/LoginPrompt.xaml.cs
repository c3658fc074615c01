/*
 * Code-behind for the login window: it builds the XAML, then makes a LoginPromptViewModel the data
 * context, handing it the authentication model, this window and the password box.
 */
using System.Windows;
using System.Windows.Controls;

using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.UIToolkit;

namespace IxriNo.Toolbox.Dialogs
{
    /// <summary>
    /// Interaction logic for LoginPrompt.xaml
    /// </summary>
    public partial class LoginPrompt : IxriNoWindow
    {
        public LoginPrompt(IAuthenticationModel authModel)
        {
            InitializeComponent();

            // FindName works only after InitializeComponent has created UI_PasswordBox. If that
            // name is missing, the cast yields null and the view model throws
            // ArgumentNullException.
            DataContext = new LoginPromptViewModel(authModel, this, FindName("UI_PasswordBox") as PasswordBox);
        }

    }
}
