/*
 * Drives the dialog that asks whether to join a voice server. Each of the three commands acts on
 * the shared server model and then asks the window to close. When RememberAnswer is set, joining
 * or declining also records the choice in user settings. The nickname is passed unchecked to
 * Connect.
 */
using System;
using IxriNo.Launcher.Configuration;
using IxriNo.UIToolkit;
using IxriNo.Utilities.Helpers;

namespace IxriNo.Launcher.VoiceServer
{
	internal class JoinVoiceServerViewModel : WindowViewModelBase
	{
		private readonly VoiceServerModel mVoiceServer;
		private readonly string mNickname;
		private readonly IUserSettings mUserSettings;


		public string ServerType => mVoiceServer.Type;

		public bool ClientIsInstalled => mVoiceServer.IsClientInstalled;

		public bool RememberAnswer { get; set; }

		public DelegateCommand DownloadClientCommand { get; }
		public DelegateCommand JoinVoiceServerCommand { get; }
		public DelegateCommand DeclineCommand { get; }


		public JoinVoiceServerViewModel(VoiceServerModel voiceServer, string nickname, IUserSettings userSettings)
		{
			mVoiceServer = voiceServer ?? throw new ArgumentNullException(nameof(voiceServer));
			mNickname = nickname;
			mUserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));

			DownloadClientCommand = new DelegateCommand(ExecuteDownloadClient);
			JoinVoiceServerCommand = new DelegateCommand(ExecuteJoinVoiceServer);
			DeclineCommand = new DelegateCommand(ExecuteDecline);
		}


		private void ExecuteDownloadClient(object o)
		{
			UriHelper.OpenInBrowser(mVoiceServer.ClientDownloadUri);
			RequestCloseWindow();
		}

		private void ExecuteJoinVoiceServer(object o)
		{
			// The bool returned by Connect is not checked, so the following steps run whatever it
			// returns.
			mVoiceServer.Connect(mNickname);

			if(RememberAnswer)
			{
				mUserSettings.JoinVoiceServerMode = JoinVoiceServerMode.AlwaysJoin;
				mUserSettings.Save();
			}

			RequestCloseWindow();
		}

		private void ExecuteDecline(object o)
		{
			if(RememberAnswer)
			{
				// Example: declining with no client installed stores AskIfInstalled; declining
				// with the client installed stores NeverJoin.
				var answer = ClientIsInstalled ? JoinVoiceServerMode.NeverJoin : JoinVoiceServerMode.AskIfInstalled;
				// Settings are saved only when the stored mode actually changes.
				if(answer != mUserSettings.JoinVoiceServerMode)
				{
					mUserSettings.JoinVoiceServerMode = answer;
					mUserSettings.Save();
				}
			}

			RequestCloseWindow();
		}
	}
}
