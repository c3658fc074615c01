/*
 * Backs the voice server prompt with three commands (download client, join, decline), each ending
 * by raising CloseWindowEvent. When RememberAnswer is set, join and decline store the choice in
 * AppSettings.JoinVoiceServerChoice; downloading stores nothing.
 */
using System;
using IxriNo.UIToolkit;
using IxriNo.Utilities.Helpers;
using IxriNo.VoiceServer;

namespace IxriNo.Launcher
{
    internal class JoinVoiceServerViewModel
    {
        public event Action CloseWindowEvent;

        private readonly VoiceServerModel voiceServer;
        private readonly string nickname;

        public string ServerType { get => voiceServer.Type; }
        public bool ClientIsInstalled { get => voiceServer.IsClientInstalled; }
        public bool RememberAnswer { get; set; }

        public DelegateCommand DownloadClientCommand { get; set; }
        public DelegateCommand JoinVoiceServerCommand { get; set; }
        public DelegateCommand DeclineCommand { get; set; }

        public JoinVoiceServerViewModel(VoiceServerModel voiceServer, string nickname)
        {
            this.voiceServer = voiceServer;
            this.nickname = nickname;

            DownloadClientCommand = new DelegateCommand(ExecuteDownloadClient);
            JoinVoiceServerCommand = new DelegateCommand(ExecuteJoinVoiceServer);
            DeclineCommand = new DelegateCommand(ExecuteDecline);
        }

        public void ExecuteDownloadClient(object o)
        {
            UriHelper.OpenInBrowser(voiceServer.ClientDownloadUri);
            CloseWindowEvent?.Invoke();
        }

        public void ExecuteJoinVoiceServer(object o)
        {
            // The result of Connect is not checked, so the window closes and ALWAYS_JOIN is
            // remembered whatever Connect returns.
            voiceServer.Connect(nickname);

            if (RememberAnswer)
                AppSettings.Instance.JoinVoiceServerChoice = AppSettings.JoinVoiceServerChoiceValue.ALWAYS_JOIN;

            CloseWindowEvent?.Invoke();
        }

        public void ExecuteDecline(object o)
        {
            if (RememberAnswer)
                AppSettings.Instance.JoinVoiceServerChoice = (ClientIsInstalled ? AppSettings.JoinVoiceServerChoiceValue.NEVER_JOIN : AppSettings.JoinVoiceServerChoiceValue.NO_INSTALL_PROMPT);

            CloseWindowEvent?.Invoke();
        }
    }
}
