/*
 * Drives the server browser page. It mirrors the game servers model's list as GameServerViewModel
 * instances, exposes them through a filtered and sorted collection view, and builds region and
 * per-game filter options from the servers present. List updates are queued to the dispatcher,
 * where UpdateServerList reconciles the collection under mServersLock and then posts a rebuild of
 * the filter options and a refresh of the view. Game filter toggles are persisted to user
 * settings, and per-player information is switched on for the selected server and off for the one
 * previously selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Application = System.Windows.Application;
using System.Windows.Data;
using System.Windows.Threading;
using Unity;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.Launcher.Configuration;
using IxriNo.UIToolkit;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Extensions;

namespace IxriNo.Launcher.Pages.ServerBrowser
{
	class ServerBrowserViewModel : ViewModelBase
	{
		/// <summary>
		/// The permanent first entry of FilterRegions; choosing it turns the region filter off.
		/// </summary>
		const string cFilterRegionAny = "Any";
		/// <summary>
		/// Settings key under which the ids of hidden applications are stored.
		/// </summary>
		const string cHiddenAppsSettingsPath = "serverBrowser:hiddenApps";

		/// <summary>
		/// Guards mServers while it is reconciled and while the filter options read it.
		/// </summary>
		readonly object mServersLock = new object();
		readonly Dispatcher mDispatcher;
		readonly IGameServersModel mGameServersModel;
		readonly IUserSettings mUserSettings;
		readonly IDiagnostics mDiagnostics;
		readonly ObservableCollection<GameServerViewModel> mServers = new ObservableCollection<GameServerViewModel>();
		readonly ObservableCollection<ServerBrowserGameFilterViewModel> mGameFilters;
		readonly CollectionViewSource mServersViewSource = new CollectionViewSource();
		
		public string Nickname => mUserSettings.Nickname ?? string.Empty;
		public ICollectionView Servers { get; }

		GameServerViewModel mSelectedServer;
		public GameServerViewModel SelectedServer
		{
			get => mSelectedServer;
			set
			{
				var previousSelection = mSelectedServer;
				// Only a real change moves the request: selecting B after A turns A off and then B
				// on, and selecting null only turns the old server off.
				if (SetProperty(ref mSelectedServer, value))
				{
					if (previousSelection != null)
					{
						mGameServersModel.RequestPerPlayerInformation(previousSelection.Model.Id, false);
					}

					if (value != null)
					{
						mGameServersModel.RequestPerPlayerInformation(value.Model.Id, true);
					}
				}
			}
		}

		public DelegateCommand ChangeNicknameCommand { get; }
		public ObservableCollection<string> FilterRegions { get; }

		/// <summary>
		/// Reads by index, so FilterRegions must exist before FilterRegionIdx is set, as the
		/// constructor does.
		/// </summary>
		public string FilterRegion => FilterRegions[FilterRegionIdx];
		
		int mFilterRegionIdx;
		public int FilterRegionIdx
		{
			get => mFilterRegionIdx;
			set
			{
				// A negative index such as -1 clamps to 0, which is "Any"; a real change refilters
				// and re-announces FilterRegion.
				if (SetProperty(ref mFilterRegionIdx, value < 0 ? 0 : value))
				{
					FilterOptionsChanged();
					NotifyPropertyChanged(nameof(FilterRegion));
				}
			}
		}

		public ReadOnlyObservableCollection<ServerBrowserGameFilterViewModel> GameFilters { get; }

		public ServerBrowserViewModel(IGameServersModel gameServersModel, IUserSettings userSettings, Dispatcher dispatcher, IDiagnostics diagnostics)
		{
			mDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
			mGameServersModel = gameServersModel ?? throw new ArgumentNullException(nameof(gameServersModel));
			mUserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

			mServersViewSource.Source = mServers;
			mServersViewSource.Filter += ServersViewSource_Filter;
			// Servers sort by current players, descending, with ties broken by the daily hashed
			// SortKey; only CurrentPlayers is live-sorted, since a view model's SortKey never
			// changes.
			mServersViewSource.SortDescriptions.Add(new SortDescription(nameof(GameServerViewModel.CurrentPlayers), ListSortDirection.Descending));
			mServersViewSource.SortDescriptions.Add(new SortDescription(nameof(GameServerViewModel.SortKey), ListSortDirection.Descending));
			mServersViewSource.IsLiveSortingRequested = true;
			mServersViewSource.LiveSortingProperties.Add(nameof(GameServerViewModel.CurrentPlayers));
			Servers = mServersViewSource.View;

			FilterRegions = new ObservableCollection<string> { cFilterRegionAny };
			FilterRegionIdx = 0;

			mGameFilters = new ObservableCollection<ServerBrowserGameFilterViewModel>();
			GameFilters = new ReadOnlyObservableCollection<ServerBrowserGameFilterViewModel>(mGameFilters);

			ChangeNicknameCommand = new DelegateCommand(ExecuteChangeNickname);

			mGameServersModel.ServerListUpdated += GameServersModel_ServerListUpdated;
			UpdateServerList();
		}

		void GameServersModel_ServerListUpdated(object sender, ServerListUpdatedEventArgs e)
		{
			// Reconciliation is queued onto the dispatcher rather than run inside the event
			// handler.
			mDispatcher.BeginInvoke(new Action(UpdateServerList));
		}

		void UpdateServerList()
		{
			var serverList = mGameServersModel.Servers;
			var toDispose = new List<GameServerViewModel>();

			lock (mServersLock)
			{
				// Matching is by reference: each model server ends up at index i, either by moving
				// its existing view model there or by inserting a new one. For model [A, C] and
				// view models [A, B, C], A stays at 0 and C moves from 2 to 1, giving [A, C, B],
				// which leaves B past the end.
				var i = 0;
				foreach (var server in serverList)
				{
					var exists = false;

					for (var j = 0; j < mServers.Count; j++)
					{
						if (ReferenceEquals(mServers[j].Model, server))
						{
							exists = true;

							if (j != i)
							{
								mServers.Move(j, i);
							}
						}
					}

					if (!exists)
					{
						mServers.Insert(i, new GameServerViewModel(server, mDispatcher));
					}

					i++;
				}

				// Surplus entries are captured before removal so they can be disposed after the
				// lock is released, which detaches their subscriptions.
				toDispose = mServers.Skip(serverList.Count).ToList();
				while (mServers.Count > serverList.Count)
				{
					// After the loop i equals serverList.Count, so each pass removes the first
					// surplus entry.
					mServers.RemoveAt(i);
				}
			}

			foreach(var disposable in toDispose)
			{
				disposable.Dispose();
			}

			// Post this because mServers is accessed off the UI thread.
			mDispatcher.BeginInvoke(new Action(() =>
			{
				UpdateFilterOptions();
				FilterOptionsChanged();
			}));
		}

		void UpdateFilterOptions()
		{
			IReadOnlyList<string> regions;
			IReadOnlyList<ApplicationViewModel> applications;

			lock(mServersLock)
			{
				// Regions keep first-seen order, skip nulls, and collapse case variants such as
				// "EU" and "eu" into whichever came first; applications are deduplicated and
				// sorted by name.
				regions = mServers.Select(s => s.Region).Where(r => r != null).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
				applications = mServers.Select(s => s.Application).Distinct().OrderBy(a => a.Name).ToList();
			}

			// Update the list of available regions.
			var chosenRegion = FilterRegion;
			// The selected name is captured first because FilterRegion reads by index and the
			// indexes are about to shift.
			for (var i = FilterRegions.Count - 1; i > 0; i--)
			{
				// Clear everything except "any"
				FilterRegions.RemoveAt(i);
			}

			foreach (var region in regions)
			{
				FilterRegions.Add(region);
			}

			// The chosen region stays selected while it is still offered; if it vanished, the
			// filter falls back to "Any".
			FilterRegionIdx = Math.Max(0, FilterRegions.IndexOf(chosenRegion));

			// Update apps shown in "game filter" toolbar
			var hiddenApps = mUserSettings.GetSetting<string[]>(cHiddenAppsSettingsPath, Array.Empty<string>());
			// Walks the name-sorted applications so the filter bar ends in the same order, keeping
			// a filter already at index i for the same application.
			for (var i = 0; i < applications.Count; i++)
			{
				var app = applications[i];

				if (mGameFilters.Count > i)
				{
					// Check if the next viewmodel was already matching this application.
					if (Equals(mGameFilters[i].Application, app))
					{
						continue;
					}

					// Check if the target viewmodel is later within the collection and just needs a move.
					for (var j = i + 1; j < mGameFilters.Count; j++)
					{
						if (Equals(mGameFilters[j].Application, app))
						{
							mGameFilters.Move(j, i);
							break;
						}
					}
				}

				// Fresh viewmodel.
				var gameFilter = new ServerBrowserGameFilterViewModel(app);
				// Hidden state is restored by matching the application id ordinally against the
				// stored list.
				gameFilter.ShouldBeShown = !hiddenApps.Contains(app.Application.Id, StringComparer.Ordinal);
				gameFilter.ShouldBeShownChanged += GameFilter_ShouldBeShownChanged;
				mGameFilters.Insert(i, gameFilter);
			}

			// If there are remaining games that are no longer shown, remove them from the list.
			while (mGameFilters.Count > applications.Count)
			{
				// Handlers are detached before removal so filters that are dropped stop writing
				// settings.
				mGameFilters[applications.Count].ShouldBeShownChanged -= GameFilter_ShouldBeShownChanged;
				mGameFilters.RemoveAt(applications.Count);
			}
		}

		void GameFilter_ShouldBeShownChanged(object sender, EventArgs e)
		{
			// The stored list is rebuilt from all current filters, and an empty result deletes the
			// key instead of saving an empty array; Save then persists the change immediately.
			var hiddenApps = GameFilters.Where(gf => !gf.ShouldBeShown).Select(gf => gf.Application.Application.Id).ToList();
			if (hiddenApps.Count > 0)
			{
				mUserSettings.SetSetting(cHiddenAppsSettingsPath, hiddenApps);
			}
			else
			{
				mUserSettings.DeleteSetting(cHiddenAppsSettingsPath);
			}
			mUserSettings.Save();

			FilterOptionsChanged();
		}

		void ServersViewSource_Filter(object sender, FilterEventArgs e)
		{
			e.Accepted = PassesFilterCriteria(e.Item as GameServerViewModel);
		}

		void FilterOptionsChanged()
		{
			// Removing and re-adding the same handler makes the CollectionViewSource re-run the
			// filter over every server, which is how region and game filter changes take effect.
			mServersViewSource.Filter -= ServersViewSource_Filter;
			mServersViewSource.Filter += ServersViewSource_Filter;
		}

		/// <summary>
		/// Determine if the given <paramref name="gameServer"/> passes our current
		/// filter critera.
		/// </summary>
		/// <param name="gameServer">The server to check</param>
		/// <returns>True if <paramref name="gameServer"/> passes our filter criteria, otherwise false.</returns>
		bool PassesFilterCriteria(GameServerViewModel gameServer)
		{
			// Filter on region
			if (!FilterRegion.Equals(cFilterRegionAny, System.StringComparison.Ordinal) && !gameServer.Region.EqualsOrdinalIgnoreCase(FilterRegion))
			{
				return false;
			}

			// A server whose application has no filter entry passes; only a game that is unchecked
			// hides it.
			var serverGameFilter = GameFilters.FirstOrDefault(gf => Equals(gf.Application, gameServer.Application));
			if (serverGameFilter != null && !serverGameFilter.ShouldBeShown)
			{
				return false;
			}

			return true;
		}

		void ExecuteChangeNickname(object obj)
		{
			// ShowDialog blocks until the dialog closes, so Nickname is then re-announced and
			// re-read from user settings.
			new Dialogs.ChangeNicknameDialog(Application.Current.MainWindow, mUserSettings, mDiagnostics).ShowDialog();
			NotifyPropertyChanged(nameof(Nickname));
		}
	}
}
