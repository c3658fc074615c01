using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using IxriNo.UIToolkit;
using IxriNo.UIToolkit.IconMenu;
using IxriNo.Backend;
using IxriNo.Common.Applications;
using IxriNo.Common.News;
using IxriNo.Toolbox.News;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Launcher.Controls;
using IxriNo.Launcher.Dialogs;

using GameCommands;

namespace IxriNo.Launcher
{
	class TabGamesViewModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// The UI dispatcher of the owning control; changes to the bound collections are routed
		/// through it.
		/// </summary>
		internal readonly Dispatcher dispatcher;

		#region ObservableProperties

		#region Games
		private ObservableCollection<ApplicationTabViewModel> m_games;
		public ObservableCollection<ApplicationTabViewModel> Games
		{
			get => m_games;
			private set
			{
				m_games = value;
				NotifyPropertyChanged("Games");
			}
		}
		#endregion Games

		#region SelectedGame
		private ApplicationTabViewModel selectedGame;
		public ApplicationTabViewModel SelectedGame
		{
			get => selectedGame;
			private set
			{
				// The equality check stops a reselection of the same game from rebuilding
				// everything. On a real change, news, channels and then the default channel follow
				// in that order, because the channel choice reads the freshly rebuilt
				// GameChannels.
				if (selectedGame != value)
				{
					if (SelectedGame != null)
					{
						SelectedGame.IsSelected = false;
					}

					selectedGame = value;

					if (SelectedGame != null)
					{
						SelectedGame.IsSelected = true;
					}

					NotifyPropertyChanged("SelectedGame");

					UpdateNewsModel();
					UpdateGameChannels();
					SelectedGameVersion = GameChannels.FirstOrDefault();
				}
			}
		}
		#endregion SelectedGame

		#region GameChannels
		private ObservableCollection<GameChannelEntry> m_gameChannels;
		public ObservableCollection<GameChannelEntry> GameChannels
		{
			get => m_gameChannels;
			private set
			{
				m_gameChannels = value;
				NotifyPropertyChanged("GameChannels");
			}
		}
		#endregion GameChannels

		#region SelectedGameVersion
		private GameChannelEntry m_selectedGameVersion;
		public GameChannelEntry SelectedGameVersion
		{
			get => m_selectedGameVersion;
			set
			{
				// Moves the StateChangedEvent subscription from the old channel to the new one, so
				// only the selected channel's state changes trigger refreshes here.
				if (m_selectedGameVersion != value)
				{
					if (m_selectedGameVersion != null)
						m_selectedGameVersion.Channel.StateChangedEvent -= this.SelectedChannelStateChanged;

					m_selectedGameVersion = value;

					if (m_selectedGameVersion != null)
						m_selectedGameVersion.Channel.StateChangedEvent += this.SelectedChannelStateChanged;

					NotifyPropertyChanged("SelectedGameVersion");

					// Commands are rebuilt before RaiseCanExecuteChanged so that the new
					// GameCommand instances are the ones re-queried.
					UpdateGameCommands();
					RaiseCanExecuteChanged();
					UpdateShortcuts();
				}
			}
		}
		#endregion SelectedGameVersion

		#region GameShortcuts

		/// <summary>
		/// One entry in the shortcuts list: a title plus the command and the parameter it runs
		/// with.
		/// </summary>
		public class Shortcut
		{
			public string Title { get; set; }
			public DelegateCommand Command { get; set; }
			public object CommandParameter { get; set; }
		}

		public ObservableCollection<Shortcut> m_shortcuts;
		public ObservableCollection<Shortcut> Shortcuts
		{
			get => m_shortcuts;
			private set
			{
				m_shortcuts = value;
				NotifyPropertyChanged("Shortcuts");
			}
		}
		#endregion GameShortcuts
		#endregion ObservableProperties

		#region Accessors
		/// <summary>
		/// News source for the current selection; it is replaced and disposed on every selection
		/// change and is null only before the first UpdateNewsModel or after Dispose.
		/// </summary>
		private NewsModel selectedGameNews;
		public ObservableCollection<NewsArticleViewModel> GameNewsArticles { get; private set; }
		public ObservableCollection<IconMenuItem> GameMenuCommands { get; private set; }
		#endregion Accessors

		#region Commands
		public DelegateCommand SelectGameCommand { get; private set; }
		public DelegateCommand LaunchMultiplayerCommand { get; private set; }
		public DelegateCommand LaunchSinglePlayerCommand { get; private set; }
		public DelegateCommand ShowGamePropertiesCommand { get; private set; }
		public DelegateCommand InstallGameCommand { get; private set; }
		public DelegateCommand OpenUserDataFolderCommand { get; private set; }
		public DelegateCommand OpenWebLinkCommand { get; private set; }

		public GameCommand UpdateGameCommand { get; private set; }
		public GameCommand RepairGameCommand { get; private set; }
		public GameCommand UninstallGameCommand { get; private set; }
		#endregion Commands

		/// <summary>
		/// Update, repair, uninstall and multiplayer commands are not created here, because
		/// UpdateGameCommands builds them for each selected channel.
		/// </summary>
		public TabGamesViewModel(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;

			Games = new ObservableCollection<ApplicationTabViewModel>();
			GameChannels = new ObservableCollection<GameChannelEntry>();
			Shortcuts = new ObservableCollection<Shortcut>();
			GameNewsArticles = new ObservableCollection<NewsArticleViewModel>();
			GameMenuCommands = new ObservableCollection<IconMenuItem>();

			// Initialise Commands
			SelectGameCommand = new DelegateCommand(ExecuteSelectGame, CanExecuteSelectGame);
			LaunchSinglePlayerCommand = new DelegateCommand(ExecuteLaunchSinglePlayerGame, CanExecuteLaunchSinglePlayerGame);
			ShowGamePropertiesCommand = new DelegateCommand(ExecuteShowGameProperties, CanExecuteShowGameProperties);
			InstallGameCommand = new DelegateCommand(ExecuteInstallGame, CanExecuteInstallGame);
			OpenUserDataFolderCommand = new DelegateCommand(ExecuteOpenUserDataFolder, CanExecuteOpenUserDataFolder);
			OpenWebLinkCommand = new DelegateCommand(ExecuteOpenWebLink, CanExecuteOpenWebLink);

			// Add event listeners to keep models up to date
			AppCore.Instance.ApplicationsModel.ApplicationsUpdated += this.UpdateGames;
			AppCore.Instance.GameInstanceModel.GameInstanceLaunchedEvent += this.GameInstanceLaunched;
			AppCore.Instance.GameInstanceModel.GameInstanceTerminatedEvent += this.GameInstanceTerminated;

			// Populates the list directly instead of waiting for the first ApplicationsUpdated
			// event; the handler reads neither argument, so nulls are fine.
			UpdateGames(null, null);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposeManaged)
		{
			// Unsubscribes before disposing so a late NewsArticlesUpdatedEvent cannot reach this
			// view model, then clears the reference so a repeated Dispose does nothing.
			if (disposeManaged)
			{
				if (selectedGameNews != null)
				{
					selectedGameNews.NewsArticlesUpdatedEvent -= NewsUpdated;
					selectedGameNews.Dispose();
				}
				selectedGameNews = null;
			}
		}

		#region EventHandlers
		/// <summary>
		/// Launch and termination only change whether a game instance is running, which gates the
		/// launch commands, so only command availability is refreshed.
		/// </summary>
		void GameInstanceLaunched(GameInstanceModel sender, GameInstanceModel.GameInstanceLaunchedEventArgs e)
		{
			RaiseCanExecuteChanged();
		}

		void GameInstanceTerminated(GameInstanceModel sender, GameInstanceModel.GameInstanceTerminatedEventArgs e)
		{
			RaiseCanExecuteChanged();
		}
		#endregion EventHandlers

		#region ViewModel methods
		private void UpdateGames(object sender, ApplicationsUpdatedEventArgs e)
		{
			// Applications updates can be raised off the UI thread, so the call is re-run
			// synchronously on the dispatcher before the bound collection is touched.
			if (Thread.CurrentThread != dispatcher.Thread)
			{
				dispatcher.Invoke(() => { UpdateGames(sender, e); });
				return;
			}

			// Old tab view models are disposed before the list is cleared, because each update
			// builds fresh wrappers instead of reusing them.
			foreach (var game in Games)
			{
				game.Dispose();
			}
			Games.Clear();
			foreach (var game in AppCore.Instance.ApplicationsModel.Applications.Where(a => a.Category == "games"))
			{
				Games.Add(new ApplicationTabViewModel(game));
			}

			// On the first call nothing is selected and no news model exists, so the launcher-home
			// news is loaded here; later, clearing a non-null selection below reloads the news
			// through the SelectedGame setter.
			if (SelectedGame == null && selectedGameNews == null)
				UpdateNewsModel();
			// Any previous selection is dropped because it refers to a wrapper from the old, now
			// disposed list.
			SelectedGame = null;
		}

		private void UpdateGameChannels()
		{
			GameChannels.Clear();
			if (SelectedGame != null)
			{
				foreach (var channel in SelectedGame.Application.Channels.Where(c => c.CurrentVersion > new Version(0, 0, 0, 0)))
				{
					GameChannels.Add(new GameChannelEntry() { Channel = channel });
				}
			}
		}

		/// <summary>
		/// Replaces the news model instead of retargeting it. The old model is unsubscribed and
		/// disposed first so its updates cannot overwrite the new selection's articles. UpdateNews
		/// then shows what the new model holds.
		/// </summary>
		private void UpdateNewsModel()
		{
			// Unbind from existing model
			if (selectedGameNews != null)
			{
				selectedGameNews.NewsArticlesUpdatedEvent -= NewsUpdated;
				selectedGameNews.Dispose();
			}

			selectedGameNews = new NewsModel(
				AppCore.Instance.BackendWebClient,
				new Diagnostics(),
				Configuration.PrimaryBackend,
				SelectedGame != null ? SelectedGame.Application.ID : "launcher-home");
			selectedGameNews.NewsArticlesUpdatedEvent += NewsUpdated;

			UpdateNews();
		}

		private void SelectedChannelStateChanged(object sender, EventArgs e)
		{
			// Need to make sure this is async to avoid overlapping events setting the same values and causing crashes...
			dispatcher.BeginInvoke(new Action(() =>
			{
				UpdateGameCommands();
				UpdateShortcuts();
				// A null property name tells bindings that every property may have changed, so
				// values read through the channel are fetched again.
				NotifyPropertyChanged(null);
				RaiseCanExecuteChanged();
			}));
		}

		private void RaiseCanExecuteChanged()
		{
			// These four are null-conditional because they exist only while an installed channel
			// is selected; the other four are created in the constructor.
			LaunchMultiplayerCommand?.RaiseCanExecuteChanged();
			RepairGameCommand?.RaiseCanExecuteChanged();
			UninstallGameCommand?.RaiseCanExecuteChanged();
			UpdateGameCommand?.RaiseCanExecuteChanged();

			LaunchSinglePlayerCommand.RaiseCanExecuteChanged();
			ShowGamePropertiesCommand.RaiseCanExecuteChanged();
			InstallGameCommand.RaiseCanExecuteChanged();
			OpenUserDataFolderCommand.RaiseCanExecuteChanged();
		}

		private void UpdateGameCommands()
		{
			// Rebuilds the channel menu from scratch; the previous GameCommand objects are
			// disposed and nulled first so none stays tied to the old channel.
			GameMenuCommands.Clear();
			if (UpdateGameCommand != null)
			{
				UpdateGameCommand.Dispose();
				UpdateGameCommand = null;
			}
			if (RepairGameCommand != null)
			{
				RepairGameCommand.Dispose();
				RepairGameCommand = null;
			}
			if (UninstallGameCommand != null)
			{
				UninstallGameCommand.Dispose();
				UninstallGameCommand = null;
			}
			// LaunchMultiplayerCommand is only cleared without disposal.
			if (LaunchMultiplayerCommand != null)
			{
				LaunchMultiplayerCommand = null;
				// Raised by hand because the auto-property's setter does not notify.
				NotifyPropertyChanged(nameof(LaunchMultiplayerCommand));
			}

			// An installed channel gets Update only when it is not up to date, then Repair,
			// Uninstall and Game Settings in that menu order, plus the multiplayer command.
			if (SelectedGameVersion != null && SelectedGameVersion.IsInstalled)
			{
				if (SelectedGameVersion.UpdateRequired)
				{
					UpdateGameCommand = new UpdateGameCommand(SelectedGameVersion.Channel);
					GameMenuCommands.Add(new IconMenuItem(UpdateGameCommand, "Update", Toolbox.Converters.ImageFromResource("icons/update.png", "IxriNo.UIToolkit"), "Update to version " + SelectedGameVersion.Channel.CurrentVersion.ToString()));
				}

				RepairGameCommand = new RepairGameCommand(SelectedGameVersion.Channel);
				GameMenuCommands.Add(new IconMenuItem(RepairGameCommand, "Repair", Toolbox.Converters.ImageFromResource("icons/repair.png", "IxriNo.UIToolkit"), "Repair your game files"));

				UninstallGameCommand = new UninstallGameCommand(SelectedGameVersion.Channel);
				GameMenuCommands.Add(new IconMenuItem(UninstallGameCommand, "Uninstall", Toolbox.Converters.ImageFromResource("icons/trash.png", "IxriNo.UIToolkit"), "Uninstall the game"));

				GameMenuCommands.Add(new IconMenuItem(new DelegateCommand(ExecuteOpenGameSettings, CanExecuteOpenGameSettings), "Game Settings", Toolbox.Converters.ImageFromResource("icons/options.png", "IxriNo.UIToolkit")));

				LaunchMultiplayerCommand = new JoinBestServerCommand(SelectedGameVersion.Channel);
				NotifyPropertyChanged(nameof(LaunchMultiplayerCommand));
			}
		}

		private bool CanExecuteOpenGameSettings(object obj)
		{
			return SelectedGameVersion != null && SelectedGameVersion.IsInstalled;
		}

		private void ExecuteOpenGameSettings(object obj)
		{
			// Shows the settings dialog modally for the selected channel; any exception is logged
			// instead of propagating.
			try
			{
				var gameSettings = new GameSettingsViewModel(SelectedGameVersion.Channel);
				var dialog = new GameSettingsDialog();
				dialog.DataContext = gameSettings;
				dialog.ShowDialog();
			}
			catch (Exception e)
			{
				Utilities.Utilities.LogError(e);
			}
		}

		private void UpdateShortcuts()
		{
			Shortcuts.Clear();
			// Folder shortcuts need an installed channel, and Screenshots reuses the same command
			// with a subfolder parameter. Web links depend only on the selected game, so they
			// appear even without an installed channel.
			if (SelectedGameVersion != null && SelectedGameVersion.IsInstalled)
			{
				Shortcuts.Add(new Shortcut() { Title = "User Data Folder", Command = OpenUserDataFolderCommand });
				Shortcuts.Add(new Shortcut() { Title = "Screenshots", Command = OpenUserDataFolderCommand, CommandParameter = "Screenshots" });
			}
			if (SelectedGame != null)
			{
				foreach (var link in SelectedGame.Application.WebLinks)
				{
					Shortcuts.Add(new Shortcut() { Title = link.Key, Command = OpenWebLinkCommand, CommandParameter = link.Value });
				}
			}
		}
		#endregion ViewModel methods

		#region Command implementations

		#region SelectGame Command
		private void ExecuteSelectGame(object obj)
		{
			if (!CanExecuteSelectGame(obj))
				return;

			var application = obj as ApplicationTabViewModel;
			if (obj != null)
			{
				SelectedGame = application;
			}
		}

		private bool CanExecuteSelectGame(object obj)
		{
			return true;
		}
		#endregion SelectGame Command

		#region Launch Game Commands

		/// <summary>
		/// Adds the requirement of online mode to the single-player requirements.
		/// </summary>
		private bool CanExecuteLaunchMultiplayerGame(object obj)
		{
			return CanExecuteLaunchSinglePlayerGame(obj) && !AppCore.Instance.InOfflineMode;
		}

		private void ExecuteLaunchSinglePlayerGame(object obj)
		{
			if (!CanExecuteLaunchSinglePlayerGame(obj))
				return;

			AppCore.Instance.GameInstanceModel.LaunchGameInstance(SelectedGameVersion.Channel, null, null);
		}

		/// <summary>
		/// Launching is blocked while any game instance is running, or while the selected channel
		/// is not installed or is mid-install.
		/// </summary>
		private bool CanExecuteLaunchSinglePlayerGame(object obj)
		{
			return AppCore.Instance.GameInstanceModel.CurrentGameInstance == null &&
				SelectedGameVersion != null &&
				SelectedGameVersion.Channel.IsInstalled &&
				!SelectedGameVersion.Channel.IsInstalling;
		}
		#endregion Launch Game Commands

		#region ShowGameProperties Command
		private void ExecuteShowGameProperties(object obj)
		{
			CanExecuteShowGameProperties(obj);
		}

		private bool CanExecuteShowGameProperties(object obj)
		{
			return SelectedGameVersion != null && (SelectedGameVersion.Channel.IsInstalled || SelectedGameVersion.Channel.IsInstalling);
		}
		#endregion ShowGameProperties Command

		#region InstallGame Command

		private void ExecuteInstallGame(object obj)
		{
			if (!CanExecuteInstallGame(obj))
				return;

			// The installer dialog is not modal, so execution continues to attach the state
			// handler and start the install.
			var gvi = GameVersionInstaller.CreateInstaller(SelectedGameVersion.Channel, false);
			var gvid = new GameVersionInstallerDialog(gvi);
			gvid.Show();

			// Close the installer once finished
			var dispatcher = App.Current.Dispatcher;
			GameVersionInstaller.StateChangedEventHandler stateChangedHandler = null;
			// The handler detaches itself on either final state, but only FINISHED closes the
			// dialog, so after FAILED the dialog stays open. It closes the dialog through the
			// dispatcher, and the IsLoaded check skips a dialog that has already been closed.
			stateChangedHandler = (sender, args) =>
			{
				if (args.NewState == GameVersionInstaller.InstallState.FAILED ||
					args.NewState == GameVersionInstaller.InstallState.FINISHED)
				{
					gvi.StateChangedEvent -= stateChangedHandler;
					if (args.NewState == GameVersionInstaller.InstallState.FINISHED)
					{
						dispatcher.Invoke(() =>
						{
							if (gvid.IsLoaded)
								gvid.Close();
						});
					}
				}
			};
			gvi.StateChangedEvent += stateChangedHandler;
			gvi.StartInstallation();

			// Re-evaluates the install command against the channel's install state now that
			// installation has started.
			InstallGameCommand.RaiseCanExecuteChanged();
		}

		private bool CanExecuteInstallGame(object obj)
		{
			return SelectedGameVersion != null && !SelectedGameVersion.IsInstalled && !SelectedGameVersion.Channel.IsInstalling;
		}

		#endregion InstallGame Command

		#region OpenUserDataFolder Command

		private void ExecuteOpenUserDataFolder(object obj)
		{
			if (!CanExecuteOpenUserDataFolder(obj))
				return;

			string directory = SelectedGameVersion.Channel.UserDataFolder;
			// An empty or non-string parameter opens the user data folder itself; for example,
			// "Screenshots" opens UserDataFolder\Screenshots.
			if (obj is string subDirectory && subDirectory.Length > 0)
			{
				directory = Path.Combine(directory, subDirectory);
			}

			if (!Directory.Exists(directory))
			{
				System.Windows.Forms.MessageBox.Show("Directory does not exist");
			}
			else
			{
				// UseShellExecute lets the shell open the directory in the file browser instead of
				// trying to run it as a program.
				ProcessStartInfo psi = new ProcessStartInfo()
				{
					FileName = directory,
					UseShellExecute = true
				};
				Process.Start(psi);
			}
		}

		private bool CanExecuteOpenUserDataFolder(object obj)
		{
			return SelectedGameVersion != null && SelectedGameVersion.Channel.IsInstalled;
		}

		#endregion OpenUserDataFolder Command

		#region OpenWebLink Command

		private void ExecuteOpenWebLink(object obj)
		{
			if (!CanExecuteOpenWebLink(obj))
				return;

			Utilities.Utilities.OpenBrowserURL(obj as Uri);
		}

		private bool CanExecuteOpenWebLink(object obj)
		{
			return true;
		}
		#endregion OpenWebLink Command
		#endregion Command implementations

		/// <summary>
		/// Wraps an application for the tab strip and adds the selection flag that the SelectedGame
		/// setter toggles.
		/// </summary>
		public class ApplicationTabViewModel : ApplicationViewModel
		{
			#region IsSelected

			private bool isSelected;
			public bool IsSelected
			{
				get => isSelected;
				set
				{
					isSelected = value;
					NotifyPropertyChanged("IsSelected");
				}
			}
			#endregion IsSelected
			public bool HasChannelsAvailable => NumberOfAvailableChannels > 0;

			public ApplicationTabViewModel(IxriNo.Common.Applications.Application application) : base(application) { }
		}

		/// <summary>
		/// Read-through wrapper over one channel for binding: DisplayName, IsInstalled and
		/// UpdateRequired query the channel on every get, and IsSelected is the only stored value.
		/// </summary>
		public class GameChannelEntry
		{
			public IApplicationChannel Channel { get; set; }

			public string DisplayName { get => Channel.Name; }
			public bool IsInstalled { get => Channel.IsInstalled; }
			public bool UpdateRequired
			{
				// The inverse of IsUpToDate; UpdateGameCommands uses it to decide whether an
				// Update menu item appears.
				get => !Channel.IsUpToDate;
			}
			public bool IsSelected { get; set; }
		}

		private void NewsUpdated(object sender, EventArgs e)
		{
			// The rebuild is queued on the dispatcher without blocking the sender, since news
			// updates may arrive from another thread.
			dispatcher.BeginInvoke(new Action(UpdateNews));
		}

		/// <summary>
		/// Rebuilds the article list from scratch instead of merging, so removed articles disappear
		/// as well.
		/// </summary>
		void UpdateNews()
		{
			if (selectedGameNews != null)
			{
				GameNewsArticles.Clear();
				foreach (var news in selectedGameNews.NewsArticles)
				{
					GameNewsArticles.Add(new NewsArticleViewModel(news, AppCore.Instance.BackendWebClient));
				}
			}
		}
	}
}
