/*
 * Turns a GameVersionInstaller's events into bindable properties for the install dialog. Installer
 * state and per-package events are queued onto the supplied Dispatcher. Overall progress events go
 * through an Rx Subject that is sampled every 150 ms. Each sample updates the byte counts and
 * feeds a DownloadSpeedTracker, whose AverageUpdated event sets DownloadSpeed. The package rows
 * are rebuilt from RequiredPackages when the installer leaves the manifest or prevalidation stage.
 * Once the state becomes Failed or Finished, the view model detaches from the installer and stops
 * sampling.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;
using IxriNo.Common;
using IxriNo.Launcher.Servicing.Legacy;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Dialogs
{
	public sealed class GameVersionInstallerViewModel : ViewModelBase, IDisposable
	{
		private readonly DownloadSpeedTracker mDownloadSpeedTracker;
		private IDisposable mProgressUpdatedSubscription;

		private readonly GameVersionInstaller mInstaller;
		private readonly Dispatcher mDispatcher;
		private GameVersionInstaller.InstallState mInstallationState;
		private string mErrorMessage;
		private long mBytesTotal;
		private long mBytesProgress;
		private float mInstallProgress;
		private bool mShowDetails;
		private double mDownloadSpeed;

		public string ApplicationName => mInstaller.Application.Name;

		public string ChannelName => mInstaller.ApplicationChannel.Name;

		public string ApplicationVersion => mInstaller.TargetGameVersion.ToString();

		public ObservableCollection<PackageViewModel> Packages { get; private set; }

		public bool ShowDetails
		{
			get => mShowDetails; set => SetProperty(ref mShowDetails, value, nameof(ShowDetails));
		}

		public DelegateCommand ToggleShowDetailsCommand { get; internal set; }

		public GameVersionInstaller.InstallState InstallationState
		{
			get => mInstallationState;
			set
			{
				// SetProperty reports whether the value changed. The computed state properties are
				// re-announced only on a real change, because their values are derived from this
				// field.
				if (SetProperty(ref mInstallationState, value, nameof(InstallationState)))
				{
					NotifyPropertyChanged(nameof(InstallationStateDescription));
					NotifyPropertyChanged(nameof(IsInstallationComplete));
					NotifyPropertyChanged(nameof(HasInstallationFailed));
					NotifyPropertyChanged(nameof(HasInstallationSucceeded));
					NotifyPropertyChanged(nameof(IsDownloading));
				}
			}
		}

		public string InstallationStateDescription
			=> GameVersionInstallerStateDescriptions.GetDescription(mInstallationState, ErrorMessage);

		public string ErrorMessage
		{
			get => mErrorMessage; set => SetProperty(ref mErrorMessage, value, nameof(ErrorMessage));
		}

		/// <summary>
		/// This is true for both terminal states, whether the install succeeded or failed.
		/// </summary>
		public bool IsInstallationComplete
			=> InstallationState == GameVersionInstaller.InstallState.Failed ||
			   InstallationState == GameVersionInstaller.InstallState.Finished;

		public bool HasInstallationFailed => InstallationState == GameVersionInstaller.InstallState.Failed;
		public bool HasInstallationSucceeded => InstallationState == GameVersionInstaller.InstallState.Finished;
		public bool IsDownloading => InstallationState == GameVersionInstaller.InstallState.Downloading;

		public long DownloadBytesTotal
		{
			get => mBytesTotal; set => SetProperty(ref mBytesTotal, value, nameof(DownloadBytesTotal));
		}

		public long DownloadBytesComplete
		{
			get => mBytesProgress; set => SetProperty(ref mBytesProgress, value, nameof(DownloadBytesComplete));
		}

		public double DownloadSpeed
		{
			get => mDownloadSpeed; set => SetProperty(ref mDownloadSpeed, value, nameof(DownloadSpeed));
		}

		public float InstallProgressPercent
		{
			get => mInstallProgress; set => SetProperty(ref mInstallProgress, value, nameof(InstallProgressPercent));
		}

		/// <summary>
		/// The Subject receives every raw progress event. The Sample in the constructor reduces
		/// these to at most one event per window.
		/// </summary>
		private readonly Subject<GameVersionInstaller.ProgressEventArgs> mProgressUpdatedSubject =
			new Subject<GameVersionInstaller.ProgressEventArgs>();

		public GameVersionInstallerViewModel(GameVersionInstaller installer, Dispatcher dispatcher)
		{
			mInstaller = installer;
			mDispatcher = dispatcher;

			Packages = new ObservableCollection<PackageViewModel>();

			ShowDetails = false;
			ToggleShowDetailsCommand = new DelegateCommand(ExecuteToggleShowDetails);

			mInstaller.StateChangedEvent += Installer_StateChanged;
			mInstaller.ProgressEvent += Installer_Progress;
			mInstaller.PackageStateChangedEvent += Installer_PackageStateChanged;
			mInstaller.PackageProgressEvent += Installer_PackageProgress;

			mDownloadSpeedTracker = new DownloadSpeedTracker();
			mDownloadSpeedTracker.AverageUpdated += DownloadSpeedTracker_AverageUpdated;

			// Sample emits the latest event in each 150 ms window, and only if a new event
			// arrived. For example, 30 events inside one window produce a single
			// ProgressUpdatedSample call with the last of them.
			mProgressUpdatedSubscription = mProgressUpdatedSubject
				.Sample(TimeSpan.FromMilliseconds(150.0f))
				.Subscribe(ProgressUpdatedSample);
		}

		public void Dispose()
		{
			// The subscription may already be null if the installation reached a terminal state.
			mProgressUpdatedSubscription?.Dispose();
			mProgressUpdatedSubject.Dispose();
		}

		private void DownloadSpeedTracker_AverageUpdated(object sender, EventArgs e)
		{
			DownloadSpeed = mDownloadSpeedTracker.AverageSpeed;
		}

		private void ExecuteToggleShowDetails(object obj) => ShowDetails = !ShowDetails;

		private void Installer_StateChanged(object sender, GameVersionInstaller.StateChangedEventArgs args)
		{
			// The states are copied out before queuing, so the dispatched closure sees the
			// transition as it was when the event was raised.
			var oldState = args.OldState;
			var newState = args.NewState;

			mDispatcher.BeginInvoke((Action)(() =>
			{
				// RequiredPackages is read once the installer has moved past these stages.
				// Clearing first keeps rows from being duplicated if both transitions occur.
				if (oldState == GameVersionInstaller.InstallState.GetManifests ||
				    oldState == GameVersionInstaller.InstallState.Prevalidation)
				{
					Packages.Clear();

					foreach (var package in mInstaller.RequiredPackages)
					{
						Packages.Add(new PackageViewModel(package)
						{
							Name = package.Package.Name,
							DownloadBytesTotal = package.DownloadTotalBytes,
							DownloadBytesComplete = package.DownloadProgressBytes,
						});
					}
				}

				// The state is set before the error check. Its setter raises the derived
				// properties, and IsInstallationComplete below reads the new value.
				InstallationState = newState;

				if (InstallationState == GameVersionInstaller.InstallState.Failed)
				{
					ErrorMessage = mInstaller.InstallationError;
				}

				// In a terminal state, all four installer handlers and the speed-tracker handler
				// are removed, and sampling stops. Later installer events no longer reach this
				// view model.
				if (IsInstallationComplete)
				{
					mInstaller.StateChangedEvent -= Installer_StateChanged;
					mInstaller.ProgressEvent -= Installer_Progress;
					mInstaller.PackageStateChangedEvent -= Installer_PackageStateChanged;
					mInstaller.PackageProgressEvent -= Installer_PackageProgress;

					mProgressUpdatedSubscription?.Dispose();
					mProgressUpdatedSubscription = null;

					mDownloadSpeedTracker.AverageUpdated -= DownloadSpeedTracker_AverageUpdated;
				}
			}));
		}

		private void Installer_Progress(object sender, GameVersionInstaller.ProgressEventArgs args)
		{
			mProgressUpdatedSubject.OnNext(args);
		}

		/// <summary>
		/// This runs on whatever thread the sampled stream delivers on, not through the dispatcher.
		/// </summary>
		private void ProgressUpdatedSample(GameVersionInstaller.ProgressEventArgs args)
		{
			DownloadBytesComplete = args.DownloadBytesComplete;
			DownloadBytesTotal = args.DownloadBytesTotal;
			InstallProgressPercent = args.InstallProgressPercent;

			// The tracker receives the cumulative byte count, not a delta.
			mDownloadSpeedTracker.UpdateProgress((ulong)args.DownloadBytesComplete);
		}

		private void Installer_PackageStateChanged(object sender, GameVersionInstaller.PackageStateChangedEventArgs args)
		{
			var package = args.Package;
			var newState = args.NewState;

			mDispatcher.BeginInvoke((Action)(() =>
			{
				// Rows are matched by package reference. Events for a package with no row yet,
				// such as before the list is built, are dropped.
				var packageVM = Packages.FirstOrDefault(p => p.Package == package);

				if (packageVM != null)
				{
					packageVM.State = newState;
					packageVM.ErrorMessage = packageVM.Package.ErrorMessage;
				}
			}));
		}

		private void Installer_PackageProgress(object sender, GameVersionInstaller.PackageProgressEventArgs args)
		{
			var package = args.Package;

			mDispatcher.BeginInvoke((Action)(() =>
			{
				var packageVM = Packages.FirstOrDefault(p => p.Package == package);

				if (packageVM != null)
				{
					packageVM.DownloadBytesComplete = args.DownloadBytesComplete;
					packageVM.DownloadBytesTotal = args.DownloadBytesTotal;
					// The installer's progress value is narrowed to float for the row.
					packageVM.InstallProgressPercent = (float)args.InstallProgressPercent;
				}
			}));
		}
	}
}
