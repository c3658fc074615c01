/*
 * Code-behind that builds the join-voice-server window and binds it to a view model made from the
 * server, nickname and user settings.
 */
using IxriNo.Launcher.Configuration;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.VoiceServer
{
    /// <summary>
    /// Interaction logic for JoinVoiceServerDialog.xaml
    /// </summary>
    public partial class JoinVoiceServerDialog : IxriNoWindow
    {
        #region Public Constructors
        public JoinVoiceServerDialog(VoiceServerModel voiceServer, string nickname, IUserSettings userSettings)
        {
            InitializeComponent();
            // The view model receives all three constructor arguments, and the XAML bindings
            // resolve against it.
            DataContext = new JoinVoiceServerViewModel(voiceServer, nickname, userSettings);
        }

        #endregion
    }
}
