/*
 * Registers the launcher's services in a Unity container in three calls that App.OnStartup makes
 * in order: BootstrapCore for settings, paths and file access; BootstrapDiagnostics, which also
 * initialises the error-reporting service; and Bootstrap for UI, backend, game-server hub, common
 * and launcher models. Several interfaces are mapped onto another registration rather than onto a
 * class, so they resolve to that registration's single instance. RegisterType mappings onto a
 * concrete class that has no singleton registration create a new object on each resolve, while
 * RegisterSingleton types are shared for the container's life.
 */
using Unity;
using Unity.Injection;
using IxriNo.Backend;
using IxriNo.Backend.Authentication;
using IxriNo.Backend.Client;
using IxriNo.Backend.Connectivity;
using IxriNo.Backend.Packages;
using IxriNo.Common.Applications;
using IxriNo.Common.GameServers;
using IxriNo.Common.News;
using IxriNo.GameServerHub;
using IxriNo.Launcher.Configuration;
using IxriNo.Launcher.Diagnostics;
using IxriNo.Launcher.Servicing;
using IxriNo.UIToolkit.Media;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Interfaces.Web;
using IxriNo.Utilities.Registry;

namespace IxriNo.Launcher
{
    public static class Bootstrapper
    {
        #region Methods
        public static void BootstrapCore(IUnityContainer container)
        {
            container.RegisterSingleton<IApplicationInfo, ApplicationInfo>();
            container.RegisterSingleton<IApplicationPaths, ApplicationPaths>();
            container.RegisterSingleton<IRegistry, RegistryAccess>();
            container.RegisterSingleton<IFileSystem, FileSystem>();
            container.RegisterSingleton<IFileIo, FileIo>();

            // Bind ILauncherSettings as IPackageCacheSettings
            container.RegisterType<IPackageCacheSettings, ILauncherSettings>();
            // Unity follows the mapping above at resolve time, so IPackageCacheSettings yields
            // this same LauncherSettings singleton even though it is registered afterwards.
            container.RegisterSingleton<ILauncherSettings, LauncherSettings>();

            // Token persistence is served by the single UserSettings instance registered next.
            container.RegisterType<ITokenPersistence, IUserSettings>();
            container.RegisterSingleton<IUserSettings, UserSettings>();
        }

        public static void BootstrapDiagnostics(IUnityContainer container)
        {
            container.RegisterSingleton<SentryDiagnostics>();
            // IDiagnostics maps to the concrete singleton above, so every consumer gets the
            // instance initialised on the next line.
            container.RegisterType<IDiagnostics, SentryDiagnostics>();
            container.Resolve<SentryDiagnostics>().Initialise();
        }

        public static void Bootstrap(IUnityContainer container)
        {
            // Registers the UI dispatcher instance; this needs a running WPF Application, so
            // Bootstrap must come after startup has begun.
            container.RegisterInstance(System.Windows.Application.Current.Dispatcher);

            // Register UIToolkit dependencies
            container.RegisterType<IImageLoader, ImageLoader>();
            container.RegisterSingleton<IMediaProvider, MediaProvider>();

            // Register backend dependencies
            container.RegisterSingleton<IBackendConfiguration, BackendConfiguration>();
            // IWebClient resolves to the WebClientImplementation singleton registered on the next
            // line, so both routes share one instance.
            container.RegisterType<IWebClient, WebClientImplementation>();
            container.RegisterSingleton<WebClientImplementation>(); // For legacy access
            container.RegisterSingleton<IConnectivityManager, ConnectivityManager>();
            container.RegisterSingleton<IPackageServerClient, PackageServerClient>();
            container.RegisterSingleton<ILauncherBackendClient, LauncherBackendClient>();
            // No singleton registration, so each resolve builds a new PackageCache.
            container.RegisterType<IPackageCache, PackageCache>();
            container.RegisterType<IPackageDownloader, PackageDownloader>();
            container.RegisterSingleton<PackageDownloader>(); // For legacy access

            // Register GameServerHub client
            container.RegisterSingleton<IGameServerHubClient, GameServerHubClient>(new InjectionConstructor());

            // Register common dependencies
            Common.Bootstrapper.Bootstrap(container);

            // Register launcher dependencies
            container.RegisterType<IAuthenticationModel, IxriNoAuthenticationModel>();
            // Both authentication interfaces map onto the IxriNoAuthenticationModel singleton
            // below, so they share one object.
            container.RegisterType<ITokenProvider, IxriNoAuthenticationModel>();
            container.RegisterSingleton<IxriNoAuthenticationModel>(); // For legacy access
            container.RegisterSingleton<IApplicationsModel, ApplicationsModel>();
            container.RegisterSingleton<IAppServicingManager, AppServicingManager>();
            container.RegisterSingleton<IGameServersModel, GameServersModel>();
            container.RegisterSingleton<GameInstancesModel>();
            // Transient: each resolve creates a new NewsModel.
            container.RegisterType<NewsModel>();
        }
        #endregion
    }
}
