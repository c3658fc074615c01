/*
 * Presents the lobby to the UI. Initialise resolves the shared lobby model from the container and
 * subscribes to it once. Each model event is queued onto the dispatcher before it touches Messages
 * or Users. Users holds one view model per IRC user: it is found by reference or created when that
 * user speaks or joins, and removed when they leave. Sending posts the text to the lobby channel,
 * echoes it locally as from LocalUser and clears the input.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;
using IxriNo.Common.IRC;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Lobby
{
	public class ServerLobbyViewModel : ViewModelBase
	{
		readonly object mLock = new object();
		readonly Dispatcher mDispatcher;
		ServerLobbyModel mLobbyModel;
		string sendMessageText;

		public ObservableCollection<LobbyEventViewModel> Messages { get; }
		public ObservableCollection<LobbyUserViewModel> Users { get; }
		public DelegateCommand SendMessageCommand { get; }

		public string SendMessageText
		{
			get => sendMessageText;
			set
			{
				// A change in the typed text can flip whether sending is allowed, so the command
				// re-evaluates.
				if (SetProperty(ref sendMessageText, value))
				{
					SendMessageCommand.NotifyCanExecuteChanged();
				}
			}
		}

		public bool IsConnected => mLobbyModel?.IsConnected ?? false;
		public bool IsInLobbyChannel => mLobbyModel?.IsInLobbyChannel ?? false;

		public LobbyUserViewModel LocalUser { get; private set; }

		public bool IsInitialised { get; private set; }

		public ServerLobbyViewModel(Dispatcher dispatcher)
		{
			mDispatcher = dispatcher;

			Messages = new ObservableCollection<LobbyEventViewModel>();
			Users = new ObservableCollection<LobbyUserViewModel>();

			SendMessageCommand = new DelegateCommand(ExecuteSendMessage, CanExecuteSendMessage);
		}

		public void Initialise()
		{
			// Checked once outside the lock and again inside, so concurrent callers resolve and
			// subscribe only once.
			if (IsInitialised)
			{
				return;
			}

			lock (mLock)
			{
				if (!IsInitialised)
				{
					IsInitialised = true;

					// Resolving here rather than in the constructor defers the model, whose
					// constructor connects at once if a user is signed in.
					mLobbyModel = App.RootContainer.Resolve<ServerLobbyModel>();

					mLobbyModel.ConnectionStateChangedEvent += LobbyModel_ConnectionStateChangedEvent;
					mLobbyModel.IsInLobbyChannelChanged += LobbyModel_IsInLobbyChannelChanged;
					mLobbyModel.MessageReceivedEvent += LobbyModel_MessageReceivedEvent;
					mLobbyModel.UserJoined += LobbyModel_UserJoined;
					mLobbyModel.UserLeft += LobbyModel_UserLeft;
				}
			}
		}

		void LobbyModel_ConnectionStateChangedEvent(object sender, ConnectionStateChangedEventArgs e)
		{
			// The collections are bound to the UI, so updates are queued on the dispatcher rather
			// than run on the raising thread.
			mDispatcher.BeginInvoke(new Action(() =>
			{
				if (e.StateChange == ConnectionStateChangedEventArgs.StateChangeType.Connected)
				{
					// Each connection makes new user objects, so the members of an earlier one go.
					Users.Clear();
					// CreateUserVm also adds the local user to Users, so they appear in the list.
					LocalUser = CreateUserVm(mLobbyModel.LocalUser);
				}
				else if (e.StateChange == ConnectionStateChangedEventArgs.StateChangeType.ConnectionFailed)
				{
					LocalUser = null;
					Users.Clear();
				}

				NotifyPropertyChanged(nameof(LocalUser));
				NotifyPropertyChanged(nameof(IsConnected));
				SendMessageCommand.NotifyCanExecuteChanged();
			}));
		}

		void LobbyModel_IsInLobbyChannelChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(IsInLobbyChannel));
			mDispatcher.BeginInvoke(new Action(() => SendMessageCommand.NotifyCanExecuteChanged()));
		}

		void LobbyModel_MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
		{
			mDispatcher.BeginInvoke(new Action(() =>
			{
				// A message from a user not yet listed adds that user to Users as a side effect.
				Messages.Add(new LobbyMessageViewModel()
				{
					Sender = FindOrCreateUserVm(e.Sender),
					Message = e.Message
				});
			}));
		}

		void LobbyModel_UserJoined(object sender, UserJoinedChannelEventArgs e)
		{
			mDispatcher.BeginInvoke(new Action(() =>
			{
				// A joining user is added to Users if not already there and then announced;
				// whether they came from the launcher or IRC comes from the user view model.
				var vm = FindOrCreateUserVm(e.User.User);
				if (vm != null)
				{
					Messages.Add(new LobbyEventViewModel()
					{
						Message = $"{vm.Nickname} joined the lobby from {(vm.IsLauncherUser ? "the launcher" : "IRC")}"
					});
				}
			}));
		}

		void LobbyModel_UserLeft(object sender, UserLeftChannelEventArgs e)
		{
			mDispatcher.BeginInvoke(new Action(() =>
			{
				// Only a user already in Users is removed and announced; a leave from an unknown
				// user is ignored.
				var vm = FindUserVm(e.User.User);
				if (vm != null)
				{
					Users.Remove(vm);

					Messages.Add(new LobbyEventViewModel()
					{
						Message = $"{vm.Nickname} left the lobby"
					});
				}
			}));
		}



		void ExecuteSendMessage(object obj)
		{
			if (mLobbyModel == null)
			{
				return;
			}

			// Echoed locally, because IRC servers do not send a client's own channel messages back
			// to it.
			mLobbyModel.LobbyChannel.SendMessage(SendMessageText);
			Messages.Add(new LobbyMessageViewModel()
			{
				Sender = LocalUser,
				Message = SendMessageText
			});

			// Clearing through the property also disables the command until new text is typed.
			SendMessageText = string.Empty;
		}
		bool CanExecuteSendMessage(object obj)
		{
			return mLobbyModel != null
				&& mLobbyModel.IsInLobbyChannel
				&& !string.IsNullOrWhiteSpace(SendMessageText);
		}




		LobbyUserViewModel FindUserVm(IUser ircUser)
		{
			// == on an interface compares references, so a new user object after a reconnect gets
			// a new view model.
			return Users.FirstOrDefault(u => u.User == ircUser);
		}

		LobbyUserViewModel FindOrCreateUserVm(IUser ircUser)
		{
			return FindUserVm(ircUser) ?? CreateUserVm(ircUser);
		}

		LobbyUserViewModel CreateUserVm(IUser ircUser)
		{
			// The container builds the view model with this IRC user supplied for its IUser
			// dependency, and the entry joins Users before being returned.
			var vm = App.RootContainer.Resolve<LobbyUserViewModel>(new DependencyOverride<IUser>(ircUser));
			Users.Add(vm);
			return vm;
		}
	}
}
