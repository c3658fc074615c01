using System.IO;
using System.Linq;
using IxriNo.Launcher;
using IxriNo.Stubs.Registry;
using IxriNo.Tests.Common;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;
using Unity;

namespace IxriNo.Tests.Launcher
{
    /// <summary>
    /// The launcher's container as App makes it: Bootstrapper.BootstrapCore, whose settings keep the
    /// package cache's folder and the refresh token, and the registrations of Bootstrapper.Bootstrap
    /// that need no Dispatcher (006's test container holds them), with the in-memory registry for
    /// RegistryAccess and the test's diagnostics for SentryDiagnostics.
    /// </summary>
    public static class LauncherContainer
    {
        public static IUnityContainer Create(InMemoryRegistry registry, IDiagnostics diagnostics)
        {
            var container = CommonContainer.Create(registry, diagnostics, null);
            Bootstrapper.BootstrapCore(container);
            container.RegisterInstance<IRegistry>(registry);
            container.RegisterSingleton<GameInstancesModel>();
            return container;
        }

        /// <summary>
        /// Removes what the settings and the self-updater write under the user's profile (the test
        /// host's folders there), and those folders when nothing else is left in them.
        /// </summary>
        public static void RemoveProfileFiles()
        {
            var paths = new ApplicationPaths(new ApplicationInfo());
            foreach (var folder in new[] { Path.Combine(paths.CompanyAppDataDirectory, "Launcher"), Path.Combine(paths.CompanyLocalAppDataDirectory, "Launcher"), Path.Combine(paths.AppDataDirectory, "temp") })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            foreach (var folder in new[] { paths.AppDataDirectory, paths.CompanyAppDataDirectory, paths.CompanyLocalAppDataDirectory })
            {
                if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                }
            }
        }
    }
}
