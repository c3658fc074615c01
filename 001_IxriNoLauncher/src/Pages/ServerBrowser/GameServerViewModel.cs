/*
 * Presents one game server in the browser. Name, map, player counts and ping are read straight
 * from the server model, teams and players are mirrored into nested observable collections, and a
 * join, install or import-only action is chosen from the default channel's install state. The
 * constructor subscribes to channel state changes and to the server's status and ping events,
 * which re-raise notifications and rebuild the action or the team lists. Dispose removes those
 * subscriptions and disposes the resolved application view model, so an owner must call it when
 * dropping an instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using static IxriNo.Launcher.GameCommands;
using IxriNo.UIToolkit;
using IxriNo.UIToolkit.Mvvm;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Launcher.Pages.ServerBrowser
{
	class GameServerViewModel : ViewModelBase, IDisposable
	{
		public IGameServer Model { get; }
		public ApplicationViewModel Application { get; }
		public string GameName => Model.DefaultChannel.Application.Name;
		public string ChannelName => Model.DefaultChannel.Name;
		public string Name => Model.Name;
		public string Region => Model.Region;
		public string Map => Model.Map;
		public int CurrentPlayers => Model.CurrentPlayers;
		public int MaxPlayers => Model.MaxPlayers;
		public ReadOnlyObservableCollection<GameServerTeamViewModel> Teams { get; }
		public bool RequiresPassword => Model.RequiresPassword && !(Model is IEcwGameServer); // Ecw has its own Login
		public bool RequiresLogin => Model.Flags.HasFlag(GameServerFlags.RequiresIxriNoLogin);
		/// <summary>
		/// A ping of zero or less reads as a timeout; otherwise 42 becomes "42ms".
		/// </summary>
		public string Ping => Model.Ping > 0 ? $"{Model.Ping}ms" : "Timed Out";

		public ImageSource PingIconSource
		{
			get
			{
				// Lower pings get higher icon suffixes: 100 ms falls in the 140 band and loads
				// ping5.png, 600 ms gets '1', and a non-positive ping keeps 'x'.
				char iconIndex = 'x';
				if (Model.Ping > 0)
				{
					if (Model.Ping <= 60) iconIndex = '6';
					else if (Model.Ping <= 140) iconIndex = '5';
					else if (Model.Ping <= 250) iconIndex = '4';
					else if (Model.Ping <= 400) iconIndex = '3';
					else if (Model.Ping <= 550) iconIndex = '2';
					else
						iconIndex = '1';
				}

				return new BitmapImage(new Uri($"pack://application:,,,/TALROVEX Hub Launcher;component/resources/ping/ping{iconIndex}.png"));
			}
		}

		/// <summary>
		/// Fixed at construction; the server list uses it to break ties after current player count.
		/// </summary>
		public string SortKey { get; }

		/// <summary>
		/// Replaced as a whole by UpdateJoinServerAction and null while the channel is installing,
		/// so bindings must cope with no action.
		/// </summary>
		public ActionViewModel JoinServerAction { get; private set; }
		public bool IsServicingInProgress => Model.DefaultChannel.IsInstalling;

		readonly ObservableCollection<GameServerTeamViewModel> mTeams = new ObservableCollection<GameServerTeamViewModel>();
		readonly Dispatcher mDispatcher;

		internal GameServerViewModel(IGameServer gameServer, Dispatcher dispatcher)
		{
			Model = gameServer ?? throw new ArgumentNullException(nameof(gameServer));
			mDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

			// Each server gets its own application view model from the container, and Dispose
			// releases it.
			Application = App.RootContainer.Resolve<ApplicationViewModel>(new DependencyOverride<IApplication>(Model.DefaultChannel.Application));
			SortKey = GenerateSortKey(Model);

			Teams = new ReadOnlyObservableCollection<GameServerTeamViewModel>(mTeams);

			Model.DefaultChannel.StateChanged += ApplicationChannel_StateChanged;
			Model.StatusUpdated += GameServer_StatusUpdated;
			Model.PingUpdated += GameServer_PingUpdated;

			// The first team and player lists are built synchronously on the constructing thread,
			// before any status event.
			UpdateTeamsAndPlayers();
			UpdateJoinServerAction();
		}

		public void Dispose()
		{
			Application.Dispose();

			Model.PingUpdated -= GameServer_PingUpdated;
			Model.StatusUpdated -= GameServer_StatusUpdated;
			Model.DefaultChannel.StateChanged -= ApplicationChannel_StateChanged;
		}

		/// <summary>
		/// Create a "sort key" from the given server.
		/// The sort key generated is designed to group the same server together
		/// but also shuffle the results between games (refreshed daily). 
		/// </summary>
		/// <param name="server">The server to generate the key for.</param>
		/// <returns>A string key that can be used for comparison when sorting.</returns>
		static string GenerateSortKey(IGameServer server)
		{
			// Appending the UTC day of year keeps a server's key stable all day but reshuffles the
			// relative order of different servers from one day to the next.
			var serverGuid = $"{server.GetSortKey()}{DateTime.UtcNow.DayOfYear}";

			byte[] hash;
			using (var md5 = MD5.Create())
			{
				// The 16-byte hash only spreads keys for ordering; it becomes a 32-character
				// upper-case hex string below.
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(serverGuid));
			}

			var result = string.Empty;
			foreach (var b in hash)
			{
				result += $"{b:X2}";
			}

			return result;
		}

		/// <summary>
		/// Channel state drives both the servicing flag and the offered action, so the action is
		/// rebuilt before its change is announced.
		/// </summary>
		void ApplicationChannel_StateChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(IsServicingInProgress));
			UpdateJoinServerAction();
			NotifyPropertyChanged(nameof(JoinServerAction));
		}

		void UpdateJoinServerAction()
		{
			// Installing takes priority; a channel that is not installed then splits on whether it
			// can be serviced, and only an installed channel gets the join command.
			if (Model.DefaultChannel.IsInstalling)
			{
				JoinServerAction = null;
			}
			else if (!Model.DefaultChannel.IsInstalled && Model.DefaultChannel.IsServicable)
			{
				JoinServerAction = new ActionViewModel(Localisation.BUTTON_INSTALLGAME,
					new GameCommands.InstallGameCommand(Model.DefaultChannel), null, Localisation.BUTTON_INSTALLAPP_TOOLTIP);
			}
			else if (!Model.DefaultChannel.IsInstalled)
			{
				// In case where the application isn't servicable or installed we show a message that it can only be
				// imported into the launcher.
				JoinServerAction = new ActionViewModel(Localisation.BUTTON_INSTALLGAME,
					new DelegateCommand(_ => MessageBox.Show(Localisation.APPBROWSER_INFOBAR_APPIMPORTONLY)),
					null, Localisation.BUTTON_INSTALLAPP_TOOLTIP);
			}
			else
			{
				JoinServerAction = new ActionViewModel(Localisation.BUTTON_JOIN_SERVER,
					App.RootContainer.Resolve<JoinServerCommand>(
						new DependencyOverride<IApplicationChannel>(Model.DefaultChannel),
						new DependencyOverride<IGameServer>(Model)
					), null, Localisation.BUTTON_JOIN_SERVER_TOOLTIP);
			}
		}

		void GameServer_StatusUpdated(object sender, EventArgs e)
		{
			// The bound team collections are rebuilt on the dispatcher, while the null-name
			// notification marks every scalar property as changed.
			mDispatcher.InvokeAsync(UpdateTeamsAndPlayers);
			NotifyPropertyChanged(null);
		}

		void UpdateTeamsAndPlayers()
		{
			var teams = Model.Teams;

			// A null or empty team list drops every team view model.
			if (teams == null || teams.Count == 0)
			{
				mTeams.Clear();
				return;
			}

			// Players are grouped by matching their team's TeamNumber.
			for (byte i = 0; i < teams.Count; ++i)
			{
				var team = teams[i];

				GameServerTeamViewModel teamViewModel;

				// A team view model is reused only when the name and number at the same index are
				// unchanged; otherwise a new one is inserted and the old one is pushed down and later
				// trimmed.
				if (Teams.Count > i && string.Equals(Teams[i].Name, team.Name, System.StringComparison.Ordinal) && Teams[i].TeamNumber == team.TeamNumber)
				{
					teamViewModel = Teams[i];
				}
				else
				{
					teamViewModel = new GameServerTeamViewModel(team.TeamNumber, team.Name);
					mTeams.Insert(i, teamViewModel);
				}

				// Each team gets a fresh list of the players whose TeamNumber matches it, so a
				// player whose number matches no team is shown in no team.
				teamViewModel.UpdatePlayers(Model.Players.Where(p => p.TeamNumber == team.TeamNumber).ToList());
			}

			// Entries past teams.Count are leftovers from inserts or from a shorter list and are
			// trimmed from the end.
			while (Teams.Count > teams.Count)
			{
				mTeams.RemoveAt(Teams.Count - 1);
			}
		}

		void GameServer_PingUpdated(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(Ping));
			NotifyPropertyChanged(nameof(PingIconSource));
		}
	}
}
