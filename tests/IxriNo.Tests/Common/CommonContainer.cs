/*
 * Builds the Unity container the Common tests resolve from. It registers file, registry, cache,
 * token and backend services, then runs the shared Bootstrapper, then registers the models.
 * Singleton registrations mean that every resolve from one container shares one web client,
 * connectivity manager, authentication model, applications model and game servers model. Package
 * caches, downloaders and news models are new on each resolve. The file also provides a polling
 * wait and a backend address where nothing listens.
 */
using System;
using System.Threading.Tasks;
using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.Backend.Client;
using IxriNo.Backend.Connectivity;
using IxriNo.Backend.Packages;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.Common.News;
using IxriNo.GameServerHub;
using IxriNo.Stubs.Registry;
using IxriNo.Tests.Backend;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.Registry;
using Unity;
using Unity.Injection;

namespace IxriNo.Tests.Common
{
    /// <summary>
    /// A container joined as 001's Bootstrapper joins it (BootstrapCore, then Bootstrap with 006's
    /// Bootstrapper), less the WPF parts, with the in-memory registry for RegistryAccess, the
    /// stand-in's settings and memory in place of the launcher's settings files.
    /// </summary>
    public static class CommonContainer
    {
        /// <summary>
        /// cacheDirectory becomes the package cache path. A null backendConfiguration falls back to
        /// the default BackendConfiguration, while passing UnreachableBackend points every client
        /// at a dead port.
        /// </summary>
        public static IUnityContainer Create(InMemoryRegistry registry, IDiagnostics diagnostics, string cacheDirectory, IBackendConfiguration backendConfiguration = null)
        {
            var container = new UnityContainer();
            container.RegisterSingleton<IApplicationInfo, ApplicationInfo>();
            container.RegisterSingleton<IApplicationPaths, ApplicationPaths>();
            // The caller's registry instance is registered itself, so tests can seed and read the
            // same values the channels use.
            container.RegisterInstance<IRegistry>(registry);
            container.RegisterSingleton<IFileSystem, FileSystem>();
            container.RegisterSingleton<IFileIo, FileIo>();
            container.RegisterInstance<IPackageCacheSettings>(new CacheSettings { PackageCacheDirectoryPath = cacheDirectory });
            // Token persistence lives in memory, so a logon does not outlast the container.
            container.RegisterInstance<ITokenPersistence>(new MemoryTokenPersistence());
            container.RegisterInstance(diagnostics);

            container.RegisterInstance(backendConfiguration ?? new BackendConfiguration());
            // The interface is mapped to the concrete type, and the next line makes that type a
            // singleton, so IWebClient and WebClientImplementation resolve to one shared instance.
            container.RegisterType<IWebClient, WebClientImplementation>();
            container.RegisterSingleton<WebClientImplementation>();
            container.RegisterSingleton<IConnectivityManager, ConnectivityManager>();
            container.RegisterSingleton<IPackageServerClient, PackageServerClient>();
            container.RegisterSingleton<ILauncherBackendClient, LauncherBackendClient>();
            container.RegisterType<IPackageCache, PackageCache>();
            container.RegisterType<IPackageDownloader, PackageDownloader>();
            // An empty InjectionConstructor makes Unity use the parameterless constructor.
            container.RegisterSingleton<IGameServerHubClient, GameServerHubClient>(new InjectionConstructor());

            // Runs after the backend services are registered. Any registration made below for a
            // type that Bootstrap also registered replaces Bootstrap's one.
            IxriNo.Common.Bootstrapper.Bootstrap(container);

            // Both interfaces map to IxriNoAuthenticationModel, which is made a singleton two
            // lines down, so the authentication model and the token provider are the same object.
            container.RegisterType<IAuthenticationModel, IxriNoAuthenticationModel>();
            container.RegisterType<ITokenProvider, IxriNoAuthenticationModel>();
            container.RegisterSingleton<IxriNoAuthenticationModel>();
            container.RegisterSingleton<IApplicationsModel, ApplicationsModel>();
            container.RegisterSingleton<IGameServersModel, GameServersModel>();
            container.RegisterType<NewsModel>();
            return container;
        }

        /// <summary>
        /// Waits for a condition that a background refresh or a server makes true.
        /// </summary>
        public static async Task WaitUntil(Func<bool> condition, string what)
        {
            // Polls up to 100 times, 100 ms apart. A condition gets about 10 seconds before the
            // final check fails with the given description.
            for (var wait = 0; wait < 100 && !condition(); wait++)
            {
                await Task.Delay(100);
            }
            Xunit.Assert.True(condition(), "Timed out waiting until " + what);
        }
    }

    /// <summary>
    /// A backend address where nothing listens.
    /// </summary>
    public sealed class UnreachableBackend : IBackendConfiguration
    {
        /// <summary>
        /// The port is chosen once, when the instance is created.
        /// </summary>
        public Uri BackendUri { get; } = new Uri($"http://127.0.0.1:{FreePort.Tcp()}/");
    }

    public static class FreePort
    {
        public static int Tcp()
        {
            // Port 0 lets the OS pick a free loopback port, and the listener is stopped at once so
            // the port is handed back unused.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
