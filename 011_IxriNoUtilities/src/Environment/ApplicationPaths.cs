/*
 * Builds the user's per-company and per-product folder paths and registry key names once, from the
 * company and product names of the given application info, and keeps them as read-only strings.
 * Each product location is its company location with the product name appended, so the two always
 * agree. Nothing is created on disk or in the registry.
 */
using System;
using System.IO;

namespace IxriNo.Utilities.Environment
{
    /// <summary>
    /// The user's folders and registry keys, under the company's name and then the product's.
    /// Registry keys end with a backslash, so a subkey can be appended.
    /// </summary>
    public class ApplicationPaths : IApplicationPaths
    {
        public ApplicationPaths(IApplicationInfo applicationInfo)
        {
            if (applicationInfo == null) throw new ArgumentNullException(nameof(applicationInfo));

            string company = applicationInfo.CompanyName;
            string product = applicationInfo.ProductName;

            // Folders start from the running user's special folders; for company C and product P,
            // the app data folder becomes the roaming ApplicationData folder followed by C\P.
            CompanyAppDataDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), company);
            CompanyLocalAppDataDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), company);
            CompanyDocumentsDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), company);
            AppDataDirectory = Path.Combine(CompanyAppDataDirectory, product);
            LocalAppDataDirectory = Path.Combine(CompanyLocalAppDataDirectory, product);
            DocumentsDirectory = Path.Combine(CompanyDocumentsDirectory, product);

            // Only key names are built here; no key is opened. Each product key is its company key
            // plus the product name and a trailing separator, as in
            // HKEY_CURRENT_USER\Software\C\P\ for the example above.
            CompanyCurrentUserRegistryKey = $@"HKEY_CURRENT_USER\Software\{company}\";
            CompanyLocalMachineRegistryKey = $@"HKEY_LOCAL_MACHINE\Software\{company}\";
            CurrentUserRegistryKey = $@"{CompanyCurrentUserRegistryKey}{product}\";
            LocalMachineRegistryKey = $@"{CompanyLocalMachineRegistryKey}{product}\";
        }

        public string AppDataDirectory { get; }
        public string LocalAppDataDirectory { get; }
        public string CompanyAppDataDirectory { get; }
        public string CompanyLocalAppDataDirectory { get; }
        public string CurrentUserRegistryKey { get; }
        public string LocalMachineRegistryKey { get; }
        public string CompanyCurrentUserRegistryKey { get; }
        public string CompanyLocalMachineRegistryKey { get; }
        public string DocumentsDirectory { get; }
        public string CompanyDocumentsDirectory { get; }
    }
}
