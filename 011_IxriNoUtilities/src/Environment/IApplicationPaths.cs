/*
 * Exposes application locations as strings in matched pairs, each with a company-level variant:
 * app data, local app data and documents directories, and current-user and local-machine registry
 * keys.
 */
namespace IxriNo.Utilities.Environment
{
    public interface IApplicationPaths
    {
        string AppDataDirectory { get; }
        string LocalAppDataDirectory { get; }
        string CompanyAppDataDirectory { get; }
        string CompanyLocalAppDataDirectory { get; }
        string CurrentUserRegistryKey { get; }
        string LocalMachineRegistryKey { get; }
        string CompanyCurrentUserRegistryKey { get; }
        string CompanyLocalMachineRegistryKey { get; }
        string DocumentsDirectory { get; }
        string CompanyDocumentsDirectory { get; }
    }
}
