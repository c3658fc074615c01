/*
 * Declares backend reachability queries: overall connection, per-service availability with change
 * events, and an on-demand connectivity test.
 */
using System.Threading.Tasks;
using IxriNo.Utilities;

namespace IxriNo.Backend.Connectivity
{
    public interface IConnectivityManager
    {
        event System.EventHandler? ConnectivityChanged;
        event System.EventHandler<string> ServiceAvailabilityChanged;

        bool HasConnectionToBackend { get;  }

        bool IsAuthenticationServiceAvailable { get; }

        bool IsPackageDownloadServiceAvailable { get; }

        bool IsServiceAvailable(string serviceName);

        Task<bool> TestConnectivityAsync();
    }
}
