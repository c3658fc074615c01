/*
 * Shows a JoinVoiceServerViewModel as its data context and closes itself when the view model
 * raises CloseWindowEvent.
 */
using IxriNo.UIToolkit;
using IxriNo.VoiceServer;

namespace IxriNo.Launcher
{
    public partial class JoinVoiceServerDialog : IxriNoWindow
    {
        private readonly JoinVoiceServerViewModel viewModel;

        public JoinVoiceServerDialog(VoiceServerModel voiceServer, string nickname)
        {
            InitializeComponent();

            viewModel = new JoinVoiceServerViewModel(voiceServer, nickname);
            viewModel.CloseWindowEvent += vm_CloseWindowEvent;
            DataContext = viewModel;
        }

        private void vm_CloseWindowEvent()
        {
            // Unsubscribing first means the handler runs at most once, and the view model no
            // longer points at the closed window.
            viewModel.CloseWindowEvent -= vm_CloseWindowEvent;
            Close();
        }
    }
}
