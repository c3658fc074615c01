/*
 * Holds the bindable state of one installer package: name, state, error text, download byte counts
 * and install percentage. Each of these raises change notifications through SetProperty.
 */
using System.Windows;
using System.Windows.Threading;
using IxriNo.Launcher.Servicing.Legacy;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Dialogs
{
	public class PackageViewModel : ViewModelBase
	{
		private GameVersionInstaller.PackageWrapper.PackageState mState;
		private string mErrorMessage;

		internal readonly GameVersionInstaller.PackageWrapper Package;

		internal PackageViewModel(GameVersionInstaller.PackageWrapper package)
		{
			Package = package;
		}


		string mName;
		public string Name
		{
			get => mName;
			set => SetProperty(ref mName, value);
		}

		public GameVersionInstaller.PackageWrapper.PackageState State
		{
			get => mState;
			set
			{
				// The derived properties are announced only when SetProperty reports a change.
				if (SetProperty(ref mState, value))
				{
					NotifyPropertyChanged(nameof(StateDescription));
					NotifyPropertyChanged(nameof(IsDownloading));
				}
			}
		}
		/// <summary>
		/// StateDescription is not re-announced when only ErrorMessage changes, so ErrorMessage
		/// must be set before State for the description to include it.
		/// </summary>
		public string StateDescription => GameVersionInstallerPackageStateDescriptions.GetDescription(mState, ErrorMessage);
		/// <summary>
		/// Pending, downloading and downloaded all count as downloading, so the flag stays true
		/// until the state becomes something else.
		/// </summary>
		public bool IsDownloading => (mState == GameVersionInstaller.PackageWrapper.PackageState.PackagePending) || (mState == GameVersionInstaller.PackageWrapper.PackageState.PackageDownloading) || (mState == GameVersionInstaller.PackageWrapper.PackageState.PackageDownloaded);

		public string ErrorMessage
		{
			get => mErrorMessage;
			set => SetProperty(ref mErrorMessage, value);
		}

		long mBytesTotal;
		public long DownloadBytesTotal
		{
			get => mBytesTotal;
			set => SetProperty(ref mBytesTotal, value);
		}

		long mBytesProgress;
		public long DownloadBytesComplete
		{
			get => mBytesProgress;
			set => SetProperty(ref mBytesProgress, value);
		}

		float mInstallProgress;
		public float InstallProgressPercent
		{
			get => mInstallProgress;
			set => SetProperty(ref mInstallProgress, value);
		}
	}
}
