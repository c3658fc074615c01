/*
 * Holds the launcher's single shared set of backend subsystems: web client, package downloader,
 * applications catalogue, authentication, game instance tracking and game servers. All of them are
 * wired to the same web client and the primary backend configuration. Initialise starts a first
 * applications update and runs the caller's callback on the UI dispatcher when that update
 * succeeds or fails, and a failure puts the launcher into offline mode. Toggling offline mode logs
 * out or revalidates the login. Each login or logout refreshes the applications and the server
 * list.
 */
using System;
using System.ComponentModel;
using System.Windows;

using IxriNo.Launcher.Dialogs;
using IxriNo.Utilities;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.Launcher.Controls;

namespace IxriNo.Launcher
{
	class AppCore : INotifyPropertyChanged
	{
		#region Singleton
		static AppCore ms_instance;
		/// <summary>
		/// Created lazily on first access, so the first caller pays for building every subsystem in
		/// the private constructor.
		/// </summary>
		public static AppCore Instance
		{
			get
			{
				if (ms_instance == null)
				{
					ms_instance = new AppCore();
				}
				return ms_instance;
			}
		}
		#endregion Singleton

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
		#endregion Events

		#region Offline mode
		private bool m_bInOfflineMode;
		public bool InOfflineMode
		{
			get => m_bInOfflineMode;
			set
			{
				m_bInOfflineMode = value;
				NotifyPropertyChanged("InOfflineMode");
				// The null check matters during construction: the constructor sets this property
				// before AuthenticationModel exists, so that first assignment only stores the
				// value and notifies.
				if (AuthenticationModel != null)
				{
					// Going offline forces a logout, passing true; going back online asks the
					// authentication model to validate the login again.
					if (value)
						AuthenticationModel.Logout(true);
					else
						AuthenticationModel.ValidateLogin();
				}
			}
		}
		#endregion Offline mode

		#region Subsystems

		public BackendWebClient BackendWebClient { get; private set; }

		internal PackageDownloader BackendPackageDownloader { get; private set; }

		public IAuthenticationModel AuthenticationModel { get; private set; }

		public GameInstanceModel GameInstanceModel { get; private set; }

		public ApplicationsModel ApplicationsModel { get; set; }
		public GameServersModel TALROVEXServersModel { get; set; }
		#endregion Subsystems

		private bool m_initialised;

		/// <summary>
		/// Order matters here: ApplicationsModel must exist before GameServersModel, which takes it
		/// as a dependency.
		/// </summary>
		private AppCore()
		{
			this.InOfflineMode = false;

			this.BackendWebClient = new BackendWebClient();
			this.BackendPackageDownloader = new PackageDownloader(this.BackendWebClient, Configuration.PrimaryBackend);
			this.ApplicationsModel = new ApplicationsModel(this.BackendWebClient, new Diagnostics(), Configuration.PrimaryBackend, updateInterval: 600);
			this.AuthenticationModel = new IxriNoAuthenticationModel(this.BackendWebClient, Configuration.PrimaryBackend, 1);
			this.GameInstanceModel = new GameInstanceModel();
			TALROVEXServersModel = new GameServersModel(this.ApplicationsModel, this.BackendWebClient, Configuration.PrimaryBackend);
		}

		public delegate void InitialiseComplete();
		public void Initialise(InitialiseComplete callback)
		{
			// The lock makes the check-and-set of m_initialised atomic, so only one caller
			// proceeds; later calls log an error and return without subscribing again.
			lock (this)
			{
				if (m_initialised)
				{
					Utilities.Utilities.LogError(new Exception("AppCore.Initialise() called multiple times..."));
					return;
				}
				else
				{
					m_initialised = true;
				}
			}

			// Taken from the application so the handlers below, which may run on another thread,
			// can run the callback on the UI thread.
			var dispatcher = Application.Current.Dispatcher;
			if (InOfflineMode)
			{
				// Invoke callback completion
				dispatcher.Invoke(() => { callback(); });
			}

			// Note, these are self-reclaiming
			EventHandler<ApplicationsUpdateFailedEventArgs> appsFailed = null;
			EventHandler<ApplicationsUpdatedEventArgs> appsSuccess = null;

			// Each handler removes both subscriptions before acting, so whichever outcome arrives
			// first is the only one that runs the callback, and later update events do not call it
			// again.
			appsFailed = (object sender, ApplicationsUpdateFailedEventArgs args) =>
			{
				ApplicationsModel.UpdateFailed -= appsFailed;
				ApplicationsModel.ApplicationsUpdated -= appsSuccess;
				// A failed first update is treated as being offline, and the setter then also logs
				// out.
				this.InOfflineMode = true;

				// Invoke callback completion
				dispatcher.Invoke(() => { callback(); });
			};
			appsSuccess = (object sender, ApplicationsUpdatedEventArgs args) =>
			{
				ApplicationsModel.UpdateFailed -= appsFailed;
				ApplicationsModel.ApplicationsUpdated -= appsSuccess;

				// Invoke callback completion
				dispatcher.Invoke(() => { callback(); });
			};

			// Initial updates
			ApplicationsModel.UpdateFailed += appsFailed;
			ApplicationsModel.ApplicationsUpdated += appsSuccess;
			ApplicationsModel.Update();

			// From here on, authentication changes trigger the refreshes in
			// AuthenticationModel_AuthenticationStateChanged.
			AuthenticationModel.AuthenticationStateChangedEvent += this.AuthenticationModel_AuthenticationStateChanged;
		}

		public void Shutdown()
		{
			this.BackendWebClient.Shutdown();
			// After shutdown, BackendWebClient reads as null through this instance.
			this.BackendWebClient = null;
		}

		public void AuthenticationModel_AuthenticationStateChanged(object sender, EventArgs e)
		{
			AuthenticationStateChangedEventArgs args = e as AuthenticationStateChangedEventArgs;
			if (args == null)
			{
				Utilities.Utilities.LogError(new Exception("Event args were not of expected type AuthenticationStateChangedEventArgs"));
				return;
			}

			// Only a successful login or a logout refreshes the applications and the server list;
			// other state changes are ignored.
			if (args.StateChange == AuthenticationStateChangedEventArgs.AuthenticationStateChange.AUTHENTICATED_SUCCESSFULLY ||
				args.StateChange == AuthenticationStateChangedEventArgs.AuthenticationStateChange.DEAUTHENTICATED)
			{
				ApplicationsModel.Update();
				TALROVEXServersModel.UpdateServersList(null);
			}
		}
	}
}
