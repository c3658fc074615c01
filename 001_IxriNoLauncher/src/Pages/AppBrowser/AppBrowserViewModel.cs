/*
 * Drives the game browser page. It lists the applications from the applications model whose
 * category is "games" and tracks one selected application and one selected channel. As those
 * selections change, it rebuilds the channel list, the action buttons and the news feed. Model
 * events arrive through weak or direct handlers and are queued on the dispatcher before they touch
 * the observable collections. Selecting an application moves its channel-list subscription, swaps
 * the news model and rebuilds the channels, which selects a channel; selecting a channel moves its
 * state subscription and rebuilds the actions.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;
using IxriNo.Common.Applications;
using IxriNo.Common.News;
using IxriNo.CommonUI.News;
using IxriNo.Launcher.Configuration;
using IxriNo.Launcher.Dialogs;
using IxriNo.UIToolkit;
using IxriNo.UIToolkit.Media;
using IxriNo.UIToolkit.Mvvm;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Helpers;

namespace IxriNo.Launcher.Pages.AppBrowser
{
	/// <summary>
	/// Dispose releases the current news model and detaches its handler.
	/// </summary>
	public class AppBrowserViewModel : ViewModelBase, IDisposable
	{
		private readonly IApplicationsModel mApplicationsModel;
		private readonly GameInstancesModel mGameInstanceModel;
		private readonly IMediaProvider mMediaProvider;
		private readonly IUserSettings mUserSettings;
		private readonly IDiagnostics mDiagnostics;
		private readonly IUnityContainer mContainer;
		private readonly Dispatcher mDispatcher;
		/// <summary>
		/// These private mutable collections back the read-only ones exposed to the view, and only
		/// this class adds or clears their items.
		/// </summary>
		private readonly ObservableCollection<AppBrowserApplicationViewModel> mApplications;
		private readonly ObservableCollection<AppBrowserChannelViewModel> mApplicationChannels;
		private readonly ObservableCollection<ActionViewModel> mPrimaryActions;
		private readonly ObservableCollection<ActionViewModel> mSecondaryActions;
		private AppBrowserApplicationViewModel mSelectedApplication;
		private AppBrowserChannelViewModel mSelectedApplicationChannel;
		private readonly ObservableCollection<NewsArticleViewModel> mNewsArticles;
		/// <summary>
		/// Null until an application selection change first occurs; replaced whenever the news
		/// channel changes and released in Dispose.
		/// </summary>
		private NewsModel mNewsModel;
		/// <summary>
		/// Kept as fields because RaiseCanExecuteChanged notifies them directly and the folder
		/// actions reuse these same instances; the user-data command also serves the screenshots
		/// action with a sub-folder parameter.
		/// </summary>
		private readonly DelegateCommand mOpenUserDataFolderCommand;
		private readonly DelegateCommand mOpenInstallFolderCommand;

		public ReadOnlyObservableCollection<AppBrowserApplicationViewModel> Applications { get; }

		public AppBrowserApplicationViewModel SelectedApplication
		{
			get => mSelectedApplication;
			set
			{
				// Holds the previous application, so its selection flag and channel-list handler
				// can be released after the change.
				var oldSelectedApplication = mSelectedApplication;
				// The follow-up runs only when SetProperty reports a change, so assigning the
				// current row again does nothing.
				if (SetProperty(ref mSelectedApplication, value, nameof(SelectedApplication)))
				{
					OnSelectedApplicationChanged(oldSelectedApplication);
				}
			}
		}

		public DelegateCommand SelectApplicationCommand { get; }

		public ReadOnlyObservableCollection<AppBrowserChannelViewModel> ApplicationChannels { get; }

		public AppBrowserChannelViewModel SelectedApplicationChannel
		{
			get => mSelectedApplicationChannel;
			set
			{
				var oldSelectedChannel = mSelectedApplicationChannel;
				if (SetProperty(ref mSelectedApplicationChannel, value))
				{
					OnSelectedApplicationChannelChanged(oldSelectedChannel);
				}
			}
		}

		public ReadOnlyObservableCollection<ActionViewModel> PrimaryActions { get; }

		public ReadOnlyObservableCollection<ActionViewModel> SecondaryActions { get; }

		/// <summary>
		/// Every dependency is required; the collections and commands are built first so that the
		/// closing UpdateApplications call can fill them and select the first matching application
		/// and channel.
		/// </summary>
		public AppBrowserViewModel(
			Dispatcher dispatcher,
			IApplicationsModel applicationsModel,
			GameInstancesModel gameInstanceModel,
			IMediaProvider mediaProvider,
			IUserSettings userSettings,
			IDiagnostics diagnostics,
			IUnityContainer container
			)
		{
			mDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
			mApplicationsModel = applicationsModel ?? throw new ArgumentNullException(nameof(applicationsModel));
			mGameInstanceModel = gameInstanceModel ?? throw new ArgumentNullException(nameof(gameInstanceModel));
			mMediaProvider = mediaProvider ?? throw new ArgumentNullException(nameof(mediaProvider));
			mUserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
			mContainer = container ?? throw new ArgumentNullException(nameof(container));

			mApplications = new ObservableCollection<AppBrowserApplicationViewModel>();
			Applications = new ReadOnlyObservableCollection<AppBrowserApplicationViewModel>(mApplications);

			mApplicationChannels = new ObservableCollection<AppBrowserChannelViewModel>();
			ApplicationChannels = new ReadOnlyObservableCollection<AppBrowserChannelViewModel>(mApplicationChannels);

			mPrimaryActions = new ObservableCollection<ActionViewModel>();
			PrimaryActions = new ReadOnlyObservableCollection<ActionViewModel>(mPrimaryActions);

			mSecondaryActions = new ObservableCollection<ActionViewModel>();
			SecondaryActions = new ReadOnlyObservableCollection<ActionViewModel>(mSecondaryActions);

			mNewsArticles = new ObservableCollection<NewsArticleViewModel>();
			NewsArticles = new ReadOnlyObservableCollection<NewsArticleViewModel>(mNewsArticles);

			SelectApplicationCommand = new DelegateCommand(ExecuteSelectApplication);
			mOpenUserDataFolderCommand = new DelegateCommand(ExecuteOpenUserDataFolder, CanExecuteOpenUserDataFolder);
			mOpenInstallFolderCommand = new DelegateCommand(ExecuteOpenInstallFolder, CanExecuteOpenInstallFolder);
			OpenWebLinkCommand = new DelegateCommand(ExecuteOpenWebLink, CanExecuteOpenWebLink);

			// The weak event manager lets the applications model hold this handler without keeping
			// the view model alive; the two game instance events below are ordinary subscriptions.
			WeakEventManager<IApplicationsModel, ApplicationsUpdatedEventArgs>.AddHandler(mApplicationsModel, nameof(IApplicationsModel.ApplicationsUpdated), ApplicationsModel_ApplicationsUpdated);
			mGameInstanceModel.GameInstanceLaunched += GameInstanceLaunched;
			mGameInstanceModel.GameInstanceExited += GameInstanceExited;

			UpdateApplications();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The field is nulled after release, so a second call skips the detach and dispose.
		/// </summary>
		protected virtual void Dispose(bool disposeManaged)
		{
			if(disposeManaged)
			{
				if(mNewsModel != null)
				{
					mNewsModel.NewsArticlesUpdated -= NewsUpdated;
					mNewsModel.Dispose();
				}
				mNewsModel = null;
			}
		}

		/// <summary>
		/// Rebuilds the application rows and restores the earlier application and channel by id.
		/// For example, with "alpha" selected on channel "beta" and both still present after a
		/// refresh, alpha is reselected, which picks its first channel, and then beta is chosen
		/// again. If alpha is gone, the first listed application is selected instead.
		/// </summary>
		private void UpdateApplications()
		{
			var selectedApplicationId = SelectedApplication?.Application.Id;
			// The channel's id is kept too, since clearing the application below clears the channel.
			var selectedChannelId = SelectedApplicationChannel?.Channel.Id;
			mApplications.Clear();

			foreach (var application in mApplicationsModel.Applications.Where(DoesApplicationMatchFilter))
			{
				// Each row is resolved from the container with the model's application injected as
				// its IApplication dependency.
				mApplications.Add(mContainer.Resolve<AppBrowserApplicationViewModel>(new DependencyOverride<IApplication>(application)));
			}

			// Clear the view until the new application selection has been applied to prevent unnecessary updates of the view.
			SelectedApplication = null;

			if(selectedApplicationId != null && mApplications.Any())
			{
				// Ids are compared ordinally, so ids differing only in case count as different
				// applications.
				SelectedApplication = mApplications.FirstOrDefault(c => c.Application.Id.Equals(selectedApplicationId, StringComparison.Ordinal));
				// Selecting it again chose its first channel; the one chosen before is restored while
				// the application still offers it.
				SelectedApplicationChannel = mApplicationChannels.FirstOrDefault(c => c.Channel.Id.Equals(selectedChannelId, StringComparison.Ordinal)) ?? SelectedApplicationChannel;
			}

			// If the previously selected application is no longer available, just select the first application in the list to prevent
			// having nothing selected in our view.
			if(SelectedApplication == null)
			{
				SelectedApplication = mApplications.FirstOrDefault();
			}

			// Rebuilds the channel rows once more for the final selection; the current channel is
			// carried over by id because it belongs to the selected application.
			UpdateApplicationChannels();
		}

		/// <summary>
		/// Rebuilds the channel rows for the selected application. It keeps the current channel by
		/// id only when that channel belongs to the same application; otherwise, as after switching
		/// applications, the first channel is chosen.
		/// </summary>
		private void UpdateApplicationChannels()
		{
			string selectedChannelId = null;
			if(SelectedApplicationChannel != null)
			{
				// Reference comparison of applications: a channel left over from a different
				// application is not carried over.
				if(SelectedApplicationChannel.Channel.Application == SelectedApplication?.Application)
				{
					selectedChannelId = SelectedApplicationChannel.Channel.Id;
				}
			}

			mApplicationChannels.Clear();
			// With no application, the list stays empty and the channel selection is cleared; if a
			// channel was selected, its change handler then clears the actions.
			if(SelectedApplication?.Application == null)
			{
				SelectedApplicationChannel = null;
				return;
			}

			foreach (var applicationChannel in SelectedApplication.Application.Channels)
			{
				// Channel rows are resolved the same way, with the model channel injected as the
				// IApplicationChannel dependency.
				mApplicationChannels.Add(mContainer.Resolve<AppBrowserChannelViewModel>(new DependencyOverride<IApplicationChannel>(applicationChannel)));
			}

			// Clear the view until the new channel selection has been applied to prevent unnecessary updates of the view.
			SelectedApplicationChannel = null;

			// Try to re-select the previously selected channel, if available.
			if(selectedChannelId != null && mApplicationChannels.Any())
			{
				SelectedApplicationChannel = mApplicationChannels.FirstOrDefault(c => c.Channel.Id.Equals(selectedChannelId, StringComparison.Ordinal));
			}

			// If the previously selected channel is no longer available, just select the first channel in the list to prevent
			// having nothing selected in our view.
			if(SelectedApplicationChannel == null)
			{
				SelectedApplicationChannel = mApplicationChannels.FirstOrDefault();
			}
		}

		/// <summary>
		/// Only the "games" category is listed, ignoring case, so "Games" and "GAMES" both match.
		/// </summary>
		private bool DoesApplicationMatchFilter(IxriNo.Common.Applications.Application application)
		{
			return application.Category.Equals("games", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Called from another thread, it queues itself on the dispatcher; on the UI thread it runs
		/// at once. UpdateApplications depends on that, because it reads the rebuilt channel rows
		/// straight after setting the selection.
		/// </summary>
		private void OnSelectedApplicationChanged(AppBrowserApplicationViewModel oldValue)
		{
			if (!mDispatcher.CheckAccess())
			{
				mDispatcher.BeginInvoke(new Action(() => OnSelectedApplicationChanged(oldValue)));
				return;
			}

			if (oldValue != null)
			{
				oldValue.IsSelected = false;
				// The channel-list subscription moves with the selection, so only the selected
				// application's channel changes trigger a rebuild.
				WeakEventManager<IApplication, EventArgs>.RemoveHandler(oldValue.Application, nameof(IApplication.ChannelListChanged), SelectedApplication_ChannelListChanged);
			}

			if (SelectedApplication != null)
			{
				SelectedApplication.IsSelected = true;
				WeakEventManager<IApplication, EventArgs>.AddHandler(SelectedApplication.Application, nameof(IApplication.ChannelListChanged), SelectedApplication_ChannelListChanged);
			}

			// Both steps follow the application: the news feed is keyed by application id, and
			// rebuilding the channels selects a channel, which in turn rebuilds the actions.
			UpdateNewsModel();
			UpdateApplicationChannels();
		}

		/// <summary>
		/// Unlike the application handler, this one blocks on the dispatcher with Invoke for the
		/// flag and subscription swap, then refreshes command states and rebuilds the actions on
		/// the calling thread.
		/// </summary>
		private void OnSelectedApplicationChannelChanged(AppBrowserChannelViewModel oldValue)
		{
			mDispatcher.Invoke(() =>
			{
				if (oldValue != null)
				{
					oldValue.IsSelected = false;
					WeakEventManager<IApplicationChannel, EventArgs>.RemoveHandler(oldValue.Channel, nameof(IApplicationChannel.StateChanged), SelectedApplicationChannel_StateChanged);
				}

				if (SelectedApplicationChannel != null)
				{
					SelectedApplicationChannel.IsSelected = true;
					WeakEventManager<IApplicationChannel, EventArgs>.AddHandler(SelectedApplicationChannel.Channel, nameof(IApplicationChannel.StateChanged), SelectedApplicationChannel_StateChanged);
				}
			});

			// This runs before the rebuild, so it notifies the action commands built for the
			// previous channel; the folder commands are fields whose checks already read the new
			// channel.
			RaiseCanExecuteChanged();
			UpdateAvailableActions();
		}

		/// <summary>
		/// Chooses buttons from the channel flags. An installed, servicable channel with updates
		/// gets Install updates and Play offline as primary actions, then settings, repair,
		/// uninstall, the three folder links and its web links as secondary ones. A channel that is
		/// neither installed nor servicable gets only Import, plus its web links.
		/// </summary>
		private void UpdateAvailableActions()
		{
			mPrimaryActions.Clear();
			mSecondaryActions.Clear();

			// Read once into a local, so every check below applies to the same channel.
			var selectedChannel = SelectedApplicationChannel;
			if (selectedChannel == null)
			{
				return;
			}

			if (!selectedChannel.IsInstalled)
			{
				if (selectedChannel.IsServicable)
				{
					mPrimaryActions.Add(new ActionViewModel(Localisation.BUTTON_INSTALLGAME, new GameCommands.InstallGameCommand(selectedChannel.Channel), null, Localisation.BUTTON_INSTALLAPP_TOOLTIP));
				}
				mPrimaryActions.Add(new ActionViewModel(Localisation.BUTTON_IMPORTAPP, new DelegateCommand(ExecuteImportGame), null, Localisation.BUTTON_IMPORTAPP_TOOLTIP));
			}
			else
			{
				if (selectedChannel.IsServicable && selectedChannel.HasUpdatesAvailable)
				{
					// The update tooltip is formatted with the channel's current version.
					mPrimaryActions.Add(new ActionViewModel(Localisation.BUTTON_INSTALLUPDATES, mMediaProvider.LoadImageFromResourceAsync("IxriNo.UIToolkit", "icons/update.png"), new GameCommands.UpdateGameCommand(selectedChannel.Channel), null,
						string.Format(Localisation.BUTTON_INSTALLUPDATES_TOOLTIP, selectedChannel.Channel.CurrentVersion)));
				}
				else
				{
					// Play online appears for installed channels without servicable updates; its
					// command is resolved from the container with the channel injected, whereas
					// the other game commands are constructed directly.
					mPrimaryActions.Add(new ActionViewModel(Localisation.BUTTON_PLAYONLINE, mContainer.Resolve<GameCommands.JoinBestServerCommand>(new DependencyOverride<IApplicationChannel>(selectedChannel.Channel)), null, Localisation.BUTTON_PLAYONLINE_TOOLTIP));
				}
				mPrimaryActions.Add(new ActionViewModel(Localisation.BUTTON_PLAYOFFLINE, new DelegateCommand(ExecuteLaunchSinglePlayerGame, CanExecuteLaunchSinglePlayerGame), null, Localisation.BUTTON_PLAYOFFLINE_TOOLTIP));
			}

			if (selectedChannel.IsInstalled)
			{
				mSecondaryActions.Add(new ActionViewModel(Localisation.BUTTON_GAMESETTINGS, mMediaProvider.LoadImageFromResourceAsync("IxriNo.UIToolkit", "icons/options.png"), new DelegateCommand(ExecuteOpenGameSettings, CanExecuteOpenGameSettings)));

				if(selectedChannel.IsServicable)
				{
					mSecondaryActions.Add(new ActionViewModel(Localisation.BUTTON_REPAIRAPP, mMediaProvider.LoadImageFromResourceAsync("IxriNo.UIToolkit", "icons/repair.png"), new GameCommands.RepairGameCommand(selectedChannel.Channel), null, Localisation.BUTTON_REPAIRAPP_TOOLTIP));
					mSecondaryActions.Add(new ActionViewModel(Localisation.BUTTON_UNINSTALLAPP, mMediaProvider.LoadImageFromResourceAsync("IxriNo.UIToolkit", "icons/trash.png"), new GameCommands.UninstallGameCommand(selectedChannel.Channel), null, Localisation.BUTTON_UNINSTALLAPP_TOOLTIP));
				}
			}

			if (selectedChannel.IsInstalled)
			{
				mSecondaryActions.Add(new ActionViewModel(Localisation.APPBROWSER_INSTALLFOLDER, mOpenInstallFolderCommand, null, Localisation.APPBROWSER_INSTALLFOLDER_TOOLTIP));
				mSecondaryActions.Add(new ActionViewModel(Localisation.APPBROWSER_USERDATAFOLDER, mOpenUserDataFolderCommand, null, Localisation.APPBROWSER_USERDATAFOLDER_TOOLTIP));
				// Reuses the user-data command with "Screenshots" as its parameter, which
				// ExecuteOpenUserDataFolder appends when that sub-folder exists.
				mSecondaryActions.Add(new ActionViewModel(Localisation.APPBROWSER_SCREENSHOTS, mOpenUserDataFolderCommand, "Screenshots", Localisation.APPBROWSER_SCREENSHOTS_TOOLTIP));
			}

			// Web links come from the application rather than the channel: each key becomes the
			// label, and each value becomes the parameter passed to OpenWebLinkCommand.
			foreach (var link in selectedChannel.Channel.Application.WebLinks)
			{
				mSecondaryActions.Add(new ActionViewModel(link.Key, OpenWebLinkCommand, link.Value));
			}
		}

		/// <summary>
		/// A parameter that isn't an application row, including null, leaves the selection
		/// unchanged.
		/// </summary>
		private void ExecuteSelectApplication(object obj)
		{
			if (obj is AppBrowserApplicationViewModel applicationViewModel)
			{
				SelectedApplication = applicationViewModel;
			}
		}

		private void ApplicationsModel_ApplicationsUpdated(object sender, ApplicationsUpdatedEventArgs e)
		{
			// The rebuild is queued on the dispatcher instead of running on the thread that raised
			// the event.
			mDispatcher.BeginInvoke(new Action(UpdateApplications));
		}

		private void SelectedApplication_ChannelListChanged(object sender, EventArgs e)
		{
			mDispatcher.BeginInvoke(new Action(UpdateApplicationChannels));
		}

		private void SelectedApplicationChannel_StateChanged(object sender, EventArgs e)
		{
			mDispatcher.BeginInvoke(new Action(() =>
			{
				// A null property name tells bindings that every property may have changed, so
				// row-derived values are read again.
				NotifyPropertyChanged(null);
				RaiseCanExecuteChanged();
				UpdateAvailableActions();
			}));
		}

		public ReadOnlyObservableCollection<NewsArticleViewModel> NewsArticles { get; }

		public DelegateCommand OpenWebLinkCommand { get; }

		private void GameInstanceLaunched(object sender, GameInstanceEventArgs e)
		{
			// Launching or exiting a game only changes whether commands can run; for example, Play
			// offline is unavailable while CurrentGameInstance is set.
			mDispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
		}

		private void GameInstanceExited(object sender, GameInstanceEventArgs e)
		{
			mDispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
		}

		/// <summary>
		/// Keeps the existing news model when its category already equals the target channel.
		/// Otherwise it detaches and disposes the old model, resolves a new one for the channel and
		/// loads its articles. For example, clearing the selection switches the channel to
		/// "launcher-home" and replaces the model.
		/// </summary>
		private void UpdateNewsModel()
		{
			var newsChannel = GetCurrentNewsChannel();

			if (mNewsModel != null)
			{
				if (mNewsModel.Category.Equals(newsChannel, StringComparison.Ordinal))
				{
					return;
				}

				mNewsModel.NewsArticlesUpdated -= NewsUpdated;
				mNewsModel.Dispose();
			}

			// The channel string is injected as the news model's string dependency.
			mNewsModel = mContainer.Resolve<NewsModel>(new DependencyOverride<string>(newsChannel));
			mNewsModel.NewsArticlesUpdated += NewsUpdated;
			UpdateNews();
		}

		private string GetCurrentNewsChannel()
		{
			// With no application selected, the feed uses the "launcher-home" channel.
			return SelectedApplication?.Application.Id ?? "launcher-home";
		}

		/// <summary>
		/// Notifies the two folder commands and every DelegateCommand among the current actions;
		/// commands of other types are skipped.
		/// </summary>
		private void RaiseCanExecuteChanged()
		{
			mOpenUserDataFolderCommand.NotifyCanExecuteChanged();
			mOpenInstallFolderCommand.NotifyCanExecuteChanged();

			foreach (ActionViewModel action in PrimaryActions)
			{
				if(action.Command is DelegateCommand command)
				{
					command.NotifyCanExecuteChanged();
				}
			}

			foreach (ActionViewModel action in SecondaryActions)
			{
				if(action.Command is DelegateCommand command)
				{
					command.NotifyCanExecuteChanged();
				}
			}
		}

		private bool CanExecuteOpenGameSettings(object obj)
		{
			// Settings need an installed channel, and the answer is false when none is selected.
			return SelectedApplicationChannel?.IsInstalled ?? false;
		}

		private void ExecuteOpenGameSettings(object obj)
		{
			var selectedApplicationChannel = SelectedApplicationChannel;
			if (selectedApplicationChannel != null)
			{
				try
				{
					// Resolving the view model and showing the dialog share one guard, and any
					// failure is logged rather than thrown from the command.
					var vm = mContainer.Resolve<GameSettingsViewModel>(new DependencyOverride<IApplicationChannel>(selectedApplicationChannel.Channel));
					var window = new GameSettingsDialog()
					{
						DataContext = vm
					};
					window.ShowDialog();
				}
				catch(Exception ex)
				{
					mDiagnostics.LogError(ex);
				}
			}
		}

		private void ExecuteLaunchSinglePlayerGame(object obj)
		{
			// The guard is repeated here, so a call while a game runs or while the channel is
			// installing does nothing.
			if (!CanExecuteLaunchSinglePlayerGame(obj))
			{
				return;
			}

			var selectedApplicationChannel = SelectedApplicationChannel;
			if (selectedApplicationChannel != null)
			{
				// The user settings are passed along with the channel to the launch.
				mGameInstanceModel.LaunchGameInstance(selectedApplicationChannel.Channel, mUserSettings);
			}
		}

		/// <summary>
		/// True only when no game instance exists and the selected channel is installed and not
		/// currently installing.
		/// </summary>
		private bool CanExecuteLaunchSinglePlayerGame(object obj)
		{
			if(mGameInstanceModel.CurrentGameInstance == null)
			{
				var selectedApplicationChannel = SelectedApplicationChannel;
				if(selectedApplicationChannel != null)
				{
					return selectedApplicationChannel.IsInstalled && !selectedApplicationChannel.Channel.IsInstalling;
				}
			}
			return false;
		}

		private void ExecuteImportGame(object obj)
		{
			var vm = new ImportApplicationChannelViewModel(mSelectedApplicationChannel.Channel);
			var window = new ImportApplicationChannelDialog(vm);
			window.ShowDialog();
		}

		/// <summary>
		/// Starts at the channel's user data folder and moves into the parameter's sub-folder only
		/// when it exists; for example, "Screenshots" opens that sub-folder if present, otherwise
		/// the user data folder itself.
		/// </summary>
		private void ExecuteOpenUserDataFolder(object parameter)
		{
			if (!CanExecuteOpenUserDataFolder(parameter))
			{
				return;
			}

			var channel = SelectedApplicationChannel;
			if (channel != null)
			{
				string directory = channel.Channel.UserDataFolder;

				if (parameter is string relativePath && relativePath.Length > 0)
				{
					var combined = Path.Combine(directory, relativePath);
					if (Directory.Exists(combined))
					{
						directory = combined;
					}
				}

				// A missing folder produces a message box instead of a shell launch.
				if (!Directory.Exists(directory))
				{
					MessageBox.Show("The user data directory '" + directory + "' does not exist. It will usually be created automatically the next time you run this game", "Directory does not exist");
					return;
				}

				// With shell execute on, the folder path is opened by the system's default handler
				// for folders.
				Process.Start(new ProcessStartInfo()
				{
					FileName = directory,
					UseShellExecute = true
				});
			}
		}

		private bool CanExecuteOpenUserDataFolder(object parameter)
		{
			// Reads IsInstalled on the channel model itself, whereas the game-settings check reads
			// the row's flag.
			return SelectedApplicationChannel?.Channel.IsInstalled ?? false;
		}

		/// <summary>
		/// Same lookup and fallback as the user-data command, rooted at the install directory.
		/// </summary>
		private void ExecuteOpenInstallFolder(object parameter)
		{
			if (!CanExecuteOpenInstallFolder(parameter))
			{
				return;
			}

			var channel = SelectedApplicationChannel;
			if (channel != null)
			{
				string directory = channel.Channel.InstallDirectory;

				if (parameter is string relativePath && relativePath.Length > 0)
				{
					var combined = Path.Combine(directory, relativePath);
					if (Directory.Exists(combined))
					{
						directory = combined;
					}
				}

				if (!Directory.Exists(directory))
				{
					MessageBox.Show("The game install directory '" + directory + "' does not exist.", "Directory does not exist");
					return;
				}

				Process.Start(new ProcessStartInfo()
				{
					FileName = directory,
					UseShellExecute = true
				});
			}
		}

		private bool CanExecuteOpenInstallFolder(object parameter)
		{
			return SelectedApplicationChannel?.Channel.IsInstalled ?? false;
		}

		private void ExecuteOpenWebLink(object obj)
		{
			if (!CanExecuteOpenWebLink(obj))
			{
				return;
			}

			// Parameters that are not a Uri are ignored, and a failure to open the browser is
			// logged together with the link.
			if (obj is Uri uri)
			{
				try
				{
					UriHelper.OpenInBrowser(uri);
				}
				catch (Exception ex)
				{
					mDiagnostics.LogError($"Failed to open application web link URI '{uri}'", ex);
				}
			}
		}

		private bool CanExecuteOpenWebLink(object obj)
		{
			return true;
		}

		private void NewsUpdated(object sender, EventArgs e)
		{
			// Article refreshes are queued on the dispatcher like the other model events.
			mDispatcher.BeginInvoke(new Action(UpdateNews));
		}

		/// <summary>
		/// Rebuilds every article row from the current model; articles are resolved through the
		/// application's root container, not the container held by this view model.
		/// </summary>
		private void UpdateNews()
		{
			mNewsArticles.Clear();
			if(mNewsModel != null)
			{
				foreach (var article in mNewsModel.NewsArticles)
				{
					mNewsArticles.Add(App.RootContainer.Resolve<NewsArticleViewModel>(new DependencyOverride<NewsArticle>(article)));
				}
			}
		}
	}
}
