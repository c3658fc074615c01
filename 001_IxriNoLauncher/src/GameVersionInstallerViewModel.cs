/*
 * Turns GameVersionInstaller events into bindable properties for the installer dialog. Overall
 * progress events are pushed into an Rx subject and sampled every 150 ms before they update totals
 * and the download speed tracker. State and per-package events are marshalled onto the UI
 * Dispatcher. When the state reaches FAILED or FINISHED, every installer and tracker handler is
 * removed and the sampling subscription is disposed, so later updates no longer reach the view
 * model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;
using IxriNo.Common;
using IxriNo.UIToolkit;
using static IxriNo.Launcher.GameVersionInstaller;

namespace IxriNo.Launcher
{
    /// <summary>
    /// One row in the package list. GameVersionInstallerViewModel copies the state, error text and
    /// byte counts into it from installer events.
    /// </summary>
    public class PackageViewModel : ViewModelBase
    {
        private PackageWrapper.PackageState mState;
        private string mErrorMessage;

        /// <summary>
        /// Used as an identity key to match incoming package events to this row; it is set once in
        /// the constructor.
        /// </summary>
        internal readonly PackageWrapper Package;

        internal PackageViewModel(PackageWrapper package)
        {
            Package = package;
        }

        private string mName;
        public string Name
        {
            get { return mName; }
            set { SetProperty(ref mName, value); }
        }

        public PackageWrapper.PackageState State
        {
            get { return mState; }
            set { SetProperty(ref mState, value); }
        }

        public string ErrorMessage
        {
            get { return mErrorMessage; }
            set { SetProperty(ref mErrorMessage, value); }
        }

        private long mBytesTotal;
        public long DownloadBytesTotal
        {
            get { return mBytesTotal; }
            set { SetProperty(ref mBytesTotal, value); }
        }

        private long mBytesProgress;
        public long DownloadBytesComplete
        {
            get { return mBytesProgress; }
            set { SetProperty(ref mBytesProgress, value); }
        }

        private float mInstallProgress = 0;
        public float InstallProgressPercent
        {
            get { return mInstallProgress; }
            set { SetProperty(ref mInstallProgress, value); }
        }
    }

    public class GameVersionInstallerViewModel : ViewModelBase
    {
        private readonly DownloadSpeedTracker mDownloadSpeedTracker;
        /// <summary>
        /// Receives every overall progress event, so that Sample can forward only the latest one
        /// per 150 ms window to the UI properties.
        /// </summary>
        private readonly Subject<ProgressEventArgs> mProgressUpdatedSubject = new Subject<ProgressEventArgs>();
        /// <summary>
        /// Set to null once installation completes; the ?. on Dispose tolerates it already being
        /// null.
        /// </summary>
        private IDisposable mProgressUpdatedSubscription;

        private readonly GameVersionInstaller mInstaller;
        private readonly Dispatcher mDispatcher;

        private InstallState mInstallationState;
        private string mErrorMessage;

        private long mBytesTotal;
        private long mBytesProgress;
        private float mInstallProgress = 0;

        private bool mShowDetails;
        public ObservableCollection<PackageViewModel> Packages { get; private set; }

        private double mDownloadSpeed;

        public string ApplicationName
        {
            get { return mInstaller.Application.Name; }
        }

        public string ChannelName
        {
            get { return mInstaller.ApplicationChannel.Name; }
        }

        public string ApplicationVersion
        {
            get { return mInstaller.TargetGameVersion.ToString(); }
        }

        public bool ShowDetails
        {
            get { return mShowDetails; }
            set { SetProperty(ref mShowDetails, value); }
        }

        public DelegateCommand ToggleShowDetailsCommand { get; internal set; }

        public InstallState InstallationState
        {
            get { return mInstallationState; }
            set { SetProperty(ref mInstallationState, value); }
        }

        public string ErrorMessage
        {
            get { return mErrorMessage; }
            set { SetProperty(ref mErrorMessage, value); }
        }

        public bool IsInstallationComplete
        {
            // True for both terminal states; Installer_StateChanged uses it to decide when to
            // detach every handler.
            get { return InstallationState == InstallState.FAILED || InstallationState == InstallState.FINISHED; }
        }

        public bool HasInstallationFailed
        {
            get { return InstallationState == InstallState.FAILED; }
        }

        public long DownloadBytesTotal
        {
            get { return mBytesTotal; }
            set { SetProperty(ref mBytesTotal, value); }
        }

        public long DownloadBytesComplete
        {
            get { return mBytesProgress; }
            set { SetProperty(ref mBytesProgress, value); }
        }

        public double DownloadSpeed
        {
            get { return mDownloadSpeed; }
            set { SetProperty(ref mDownloadSpeed, value); }
        }

        public float InstallProgressPercent
        {
            get { return mInstallProgress; }
            set { SetProperty(ref mInstallProgress, value); }
        }

        public GameVersionInstallerViewModel(GameVersionInstaller installer, Dispatcher dispatcher)
        {
            mInstaller = installer;
            mDispatcher = dispatcher;
            Packages = new ObservableCollection<PackageViewModel>();
            ShowDetails = false;
            ToggleShowDetailsCommand = new DelegateCommand(ExecuteToggleShowDetails);

            // All four installer events are subscribed before Packages has any rows, so package
            // events that arrive before the list is built find no row and are dropped.
            mInstaller.StateChangedEvent += Installer_StateChanged;
            mInstaller.ProgressEvent += Installer_Progress;
            mInstaller.PackageStateChangedEvent += Installer_PackageStateChanged;
            mInstaller.PackageProgressEvent += Installer_PackageProgress;

            mDownloadSpeedTracker = new DownloadSpeedTracker();
            mDownloadSpeedTracker.AverageUpdated += DownloadSpeedTracker_AverageUpdated;

            // Sample emits the most recent event from each 150 ms interval and nothing for
            // intervals without one, so a burst of progress events becomes at most about seven
            // updates per second.
            mProgressUpdatedSubscription = mProgressUpdatedSubject.Sample(TimeSpan.FromMilliseconds(150
                ))
                .Subscribe(ProgressUpdatedSample);
        }

        private void DownloadSpeedTracker_AverageUpdated(object sender, EventArgs e)
        {
            DownloadSpeed = mDownloadSpeedTracker.AverageSpeed;
        }

        private void ExecuteToggleShowDetails(object obj)
        {
            ShowDetails = !ShowDetails;
        }

        private void Installer_StateChanged(object sender, StateChangedEventArgs args)
        {
            // The work is queued on the Dispatcher because it changes Packages, an
            // ObservableCollection bound to the view.
            mDispatcher.BeginInvoke(new Action(() =>
            {
                // Packages is rebuilt from mInstaller.RequiredPackages only when leaving one of
                // these two states. Each row starts from the wrapper's current name and byte
                // counts, and later transitions keep the existing rows.
                if (args.OldState == InstallState.GET_MANIFESTS ||
                    args.OldState == InstallState.PREVALIDATION)
                {
                    Packages.Clear();
                    foreach (PackageWrapper package in mInstaller.RequiredPackages)
                    {
                        Packages.Add(new PackageViewModel(package)
                        {
                            Name = package.Package.Name,
                            DownloadBytesTotal = package.DownloadTotalBytes,
                            DownloadBytesComplete = package.DownloadProgressBytes
                        });
                    }
                }

                InstallationState = args.NewState;
                // The error text is read from the installer only on FAILED; in any other state
                // ErrorMessage keeps its previous value.
                if (InstallationState == InstallState.FAILED)
                {
                    ErrorMessage = mInstaller.InstallationError;
                }

                // Detaching happens inside the queued action, so package actions already queued on
                // the Dispatcher before this point still run.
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

        private void Installer_Progress(object sender, ProgressEventArgs args)
        {
            // Only feeds the subject, whatever thread raised the event; the sampled handler does
            // the property updates.
            mProgressUpdatedSubject.OnNext(args);
        }

        /// <summary>
        /// Called by Sample rather than through mDispatcher. It sets the totals and percent and
        /// passes the cumulative byte count to the speed tracker, whose AverageUpdated event then
        /// sets DownloadSpeed.
        /// </summary>
        private void ProgressUpdatedSample(ProgressEventArgs args)
        {
            DownloadBytesComplete = args.DownloadBytesComplete;
            DownloadBytesTotal = args.DownloadBytesTotal;
            InstallProgressPercent = args.InstallProgressPercent;
            mDownloadSpeedTracker.UpdateProgress((ulong)args.DownloadBytesComplete);
        }

        private void Installer_PackageStateChanged(object sender, PackageStateChangedEventArgs args)
        {
            mDispatcher.BeginInvoke(new Action(() =>
            {
                // Rows are matched by reference to the installer's PackageWrapper; an event for a
                // package without a row is ignored.
                var package = Packages.FirstOrDefault(p => p.Package == args.Package);
                if (package != null)
                {
                    package.State = args.NewState;
                    package.ErrorMessage = package.Package.ErrorMessage;
                }
            }));
        }

        private void Installer_PackageProgress(object sender, PackageProgressEventArgs args)
        {
            mDispatcher.BeginInvoke(new Action(() =>
            {
                // Only byte counts are copied here; a package's State changes arrive through
                // Installer_PackageStateChanged.
                var package = Packages.FirstOrDefault(p => p.Package == args.Package);
                if (package != null)
                {
                    package.DownloadBytesComplete = args.DownloadBytesComplete;
                    package.DownloadBytesTotal = args.DownloadBytesTotal;
                }
            }));
        }
    }
}
