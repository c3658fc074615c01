/*
 * Polls the ixrino get-service-status method to track whether the backend is reachable and which
 * named services are up. TestConnectivityAsync sets a reachability flag and raises
 * ConnectivityChanged only when that flag changes. UpdateServiceStatuses keeps a dictionary of
 * service flags that IsServiceAvailable and the two convenience properties read. The base model is
 * built with no token provider, so these calls go out without one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxriNo.Backend.DataContracts.ixrino;
using IxriNo.Backend.Models;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Interfaces.Web;

namespace IxriNo.Backend.Connectivity
{
    public class ConnectivityManager : BackendApiModel, IConnectivityManager
    {
        #region Constants

        private const int cApiVersion = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Holds only states reported at least once; services missing from a later response keep
        /// their last value, and unknown names read as unavailable.
        /// </summary>
        private readonly Dictionary<string, bool> mServiceStates = new Dictionary<string, bool>();

        private bool mHasConnectivity;

        #endregion

        #region Events

        public event EventHandler ConnectivityChanged;
        public event EventHandler<string> ServiceAvailabilityChanged;

        #endregion

        #region Properties

        /// <summary>
        /// What the last TestConnectivityAsync found.
        /// </summary>
        public bool HasConnectionToBackend => mHasConnectivity;

        public bool IsAuthenticationServiceAvailable => IsServiceAvailable("authentication");

        public bool IsPackageDownloadServiceAvailable => IsServiceAvailable("packageDownload");

        #endregion

        #region IServiceStatusManager implementation

        public bool IsServiceAvailable(string serviceName) {
            return mServiceStates.TryGetValue(serviceName, out bool availability) && availability;
        }

        #endregion

        public ConnectivityManager(IWebClient webClient, IBackendConfiguration backendConfiguration, IDiagnostics diagnostics) 
            : base(webClient, backendConfiguration, null, diagnostics, "ixrino", cApiVersion) { }

        /// <summary>
        /// Tests the connection to the backend by invoking the 'get-service-status' util API method
        /// </summary>
        /// <returns>True if successfully connected, otherwise Fase</returns>
        public async Task<bool> TestConnectivityAsync() {
            bool connectivityChanged;

            // Any exception inside the try, including a malformed response or a throw from a
            // ServiceAvailabilityChanged handler, is logged and counts as lost connectivity.
            try {
                GetServiceStatus.Response result = await InvokeApiAsync<GetServiceStatus.Response>(GetServiceStatus.ApiMethodName, new Dictionary<string, string>()).ConfigureAwait(false);

                UpdateServiceStatuses(result);

                // True only if the backend was previously unreachable.
                connectivityChanged = !mHasConnectivity;
                mHasConnectivity = true;
            } catch (Exception ex) {
                Diagnostics.LogError("Error occured whilst testing connectivity", ex);

                // True only if the previous test succeeded; since the flag starts false, the first
                // failure raises no event but the first success does.
                connectivityChanged = mHasConnectivity;
                mHasConnectivity = false;
            }

            // Fire 'ConnectivityChanged' event if appropriate
            if (connectivityChanged) {
                ConnectivityChanged?.Invoke(this, EventArgs.Empty);
            }

            return mHasConnectivity;
        }

        /// <summary>
        /// Ensures our IServiceStatusManager implementation is kept up to date with latest changes on backend
        /// </summary>
        /// <param name="result">Response instance from get-service-status</param>
        private void UpdateServiceStatuses(GetServiceStatus.Response result) {
            foreach (KeyValuePair<string, bool> kvp in result.Services) {
                bool wasAvailable = IsServiceAvailable(kvp.Key);

                // A service first reported as false is not stored, because an absent key already
                // reads as false; only real changes raise ServiceAvailabilityChanged, with the
                // service name as the argument.
                if (kvp.Value != wasAvailable) {
                    mServiceStates[kvp.Key] = kvp.Value;
                    ServiceAvailabilityChanged?.Invoke(this, kvp.Key);
                }
            }
        }
    }
}
