/*
 * Provides the startup splash window and its view model, which reports the self-updater's
 * progress. State changes from the updater set the status text. On DownloadingUpdate, the view
 * model starts sampling DownloadProgress every 200 ms. Each sample updates the size and
 * downloaded-byte properties and feeds a bytes-per-second rate into an exponential moving average.
 * Dispose detaches the state handler, ends the progress subscription and stops the stopwatch.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using IxriNo.Backend.Packages;
using IxriNo.Launcher.Servicing;
using IxriNo.UIToolkit;
using IxriNo.Utilities;
using IxriNo.Utilities.Environment;

namespace IxriNo.Launcher.Dialogs
{
	/// <summary>
	/// Interaction logic for Splash.xaml
	/// </summary>
	[ExcludeFromCodeCoverage]
	public partial class Splash : Window
	{
		public Splash()
		{
			InitializeComponent();
		}
	}

	internal class SplashViewModel : ViewModelBase, IDisposable
	{
		private readonly ISelfUpdater mSelfUpdater;
		private readonly IApplicationInfo mApplicationInfo;

		private string mStatusMessage;
		private bool mIsDownloadingPatch;
		private ulong mPatchSizeBytes;
		private ulong mPatchDownloadedBytes;
		private IDisposable mDownloadProgressObserver;
		/// <summary>
		/// This measures the time between progress samples and is restarted after each one.
		/// </summary>
		private Stopwatch mDownloadSpeedStopwatch;
		private ExponentialMovingAverage mDownloadSpeedAverage;
		/// <summary>
		/// This holds the downloaded-byte count from the previous sample, so each sample can
		/// compute the bytes received since then.
		/// </summary>
		private ulong mDownloadSpeedLastDownloadedBytes;

		public Version CurrentVersion => mApplicationInfo.Version;

		public string StatusMessage
		{
			get => mStatusMessage;
			set => SetProperty(ref mStatusMessage, value, nameof(StatusMessage));
		}

		public bool IsDownloadingPatch
		{
			get => mIsDownloadingPatch;
			set => SetProperty(ref mIsDownloadingPatch, value, nameof(IsDownloadingPatch));
		}

		public ulong PatchSizeBytes
		{
			get => mPatchSizeBytes;
			set => SetProperty(ref mPatchSizeBytes, value, nameof(PatchSizeBytes));
		}

		public ulong PatchDownloadedBytes
		{
			get => mPatchDownloadedBytes;
			set => SetProperty(ref mPatchDownloadedBytes, value, nameof(PatchDownloadedBytes));
		}

		/// <summary>
		/// This reads 0 until download tracking has created the average.
		/// </summary>
		public double PatchDownloadSpeedBytes => mDownloadSpeedAverage?.Value ?? 0.0;

		public ICommand CancelPatchCommand { get; }

		protected bool IsDisposed { get; private set; }

		public SplashViewModel(ISelfUpdater selfUpdater, IApplicationInfo applicationInfo)
		{
			mSelfUpdater = selfUpdater ?? throw new ArgumentNullException(nameof(selfUpdater));
			mApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));

			mSelfUpdater.StateChanged += SelfUpdater_StateChanged;

			StatusMessage = "Starting TALROVEX Hub Launcher...";
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// IsDisposed makes repeated calls harmless. Managed cleanup happens only when the call
		/// comes from Dispose rather than from a finaliser.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				IsDisposed = true;

				if (disposing)
				{
					mSelfUpdater.StateChanged -= SelfUpdater_StateChanged;

					mDownloadProgressObserver?.Dispose();
					mDownloadSpeedStopwatch?.Stop();
				}
			}
		}

		private void SelfUpdater_StateChanged(object sender, SelfUpdaterState e)
		{
			// States not listed here leave the status message unchanged.
			switch (e)
			{
				case SelfUpdaterState.CheckingForUpdate:
					StatusMessage = "Checking for updates...";
					break;

				case SelfUpdaterState.DownloadingUpdate:

					StatusMessage = "Downloading update...";
					SetupDownloadProgressTracking();
					break;

				case SelfUpdaterState.UpdateFailed:
					StatusMessage = "Update Failed: " + mSelfUpdater.ErrorMessage;
					// Clearing the flag lets a later DownloadingUpdate pass the guard in
					// SetupDownloadProgressTracking.
					IsDownloadingPatch = false;
					break;
			}
		}

		private void SetupDownloadProgressTracking()
		{
			// This guard stops repeated DownloadingUpdate notifications from creating extra
			// subscriptions and resetting the average.
			if (IsDownloadingPatch)
			{
				return;
			}

			IsDownloadingPatch = true;

			mDownloadSpeedAverage = new ExponentialMovingAverage(0.1f);
			mDownloadSpeedStopwatch = Stopwatch.StartNew();

			// FromEventPattern attaches to DownloadProgress only while subscribed and detaches
			// when the returned subscription is disposed. Sample passes on the latest event in
			// each 200 ms window.
			mDownloadProgressObserver = Observable
				.FromEventPattern<PackageDownloadProgress>(
					e => mSelfUpdater.DownloadProgress += e,
					e => mSelfUpdater.DownloadProgress -= e)
				.Sample(TimeSpan.FromMilliseconds(200))
				.Subscribe(x => UpdateDownloadProgress(x.EventArgs));
		}

		private void UpdateDownloadProgress(PackageDownloadProgress e)
		{
			PatchSizeBytes = e.BytesTotal;
			PatchDownloadedBytes = e.BytesDownloaded;

			UpdateDownloadSpeed();
		}

		private void UpdateDownloadSpeed()
		{
			// Update the download speed tracker based on the change in downloaded bytes from the last sample
			var deltaBytes = PatchDownloadedBytes - mDownloadSpeedLastDownloadedBytes;
			mDownloadSpeedLastDownloadedBytes = PatchDownloadedBytes;

			// This is the time since the last sample, because the stopwatch is restarted below. A
			// reading of 0 is raised to 1 so the division cannot be by zero.
			var elapsedMilliseconds = mDownloadSpeedStopwatch.ElapsedMilliseconds;

			if (elapsedMilliseconds == 0)
			{
				elapsedMilliseconds = 1;
			}

			// The rate is in bytes per second. For example, 400,000 new bytes after 200 ms gives
			// 400000 / 0.2 = 2,000,000 B/s.
			mDownloadSpeedAverage.Update(deltaBytes / (1e-3 * elapsedMilliseconds));
			mDownloadSpeedStopwatch.Restart();

			// PatchDownloadSpeedBytes is computed rather than stored, so its change has to be
			// announced by hand.
			NotifyPropertyChanged(nameof(PatchDownloadSpeedBytes));
		}
	}
}
