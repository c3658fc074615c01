/*
 * Writes a plain-text diagnostics report to diagnostics.log in the documents directory. The report
 * covers application details, the operating system, DNS resolution of the default primary backend,
 * each application channel's state, and a recursive dump of two company registry keys.
 * GenerateReport opens the file and calls the four section writers in a fixed order, each
 * appending to the same StreamWriter. Network and registry failures are written into the report or
 * caught locally, so later sections still run. Anything else that throws ends the report early and
 * goes to the injected IDiagnostics logger.
 */
using System;
using System.IO;
using System.Net;
using IxriNo.Backend;
using IxriNo.Common.Applications;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;

namespace IxriNo.Launcher
{
    class DiagnosticsModel
    {
        private readonly IApplicationsModel mApplicationsModel;
        private readonly IApplicationPaths mApplicationPaths;
        private readonly IApplicationInfo mApplicationInfo;
        private readonly IRegistry mRegistry;
        private readonly IDiagnostics mDiagnostics;

        /// <summary>
        /// All five dependencies are required; a null for any of them throws ArgumentNullException
        /// naming that parameter.
        /// </summary>
        public DiagnosticsModel(IApplicationsModel applicationsModel, IApplicationPaths applicationPaths,
            IApplicationInfo applicationInfo, IRegistry registry, IDiagnostics diagnostics)
        {
            mApplicationsModel = applicationsModel ?? throw new ArgumentNullException("applicationsModel");
            mApplicationPaths = applicationPaths ?? throw new ArgumentNullException("applicationPaths");
            mApplicationInfo = applicationInfo ?? throw new ArgumentNullException("applicationInfo");
            mRegistry = registry ?? throw new ArgumentNullException("registry");
            mDiagnostics = diagnostics ?? throw new ArgumentNullException("diagnostics");
        }

        public void GenerateReport()
        {
            try
            {
                string docDir = mApplicationPaths.DocumentsDirectory;
                // CreateDirectory does nothing when the directory already exists; it makes sure
                // the file path below is valid on a first run.
                Directory.CreateDirectory(docDir);
                // A StreamWriter opened with a path overwrites any earlier diagnostics.log instead
                // of appending. The using block closes it even when a section throws, so a partial
                // report can remain on disk.
                using (StreamWriter sw = new StreamWriter(Path.Combine(docDir, "diagnostics.log")))
                {
                    sw.WriteLine(mApplicationInfo.CompanyName + " " + mApplicationInfo.ApplicationName + " Diagnostics Report");
                    sw.WriteLine("  Generated {0:yyyy/MM/dd hh:mm}", DateTime.Now);

                    // Sections appear in the file in this call order, and each one begins with its
                    // own blank line.
                    PerformAppDiagnostics(sw);
                    PerformOSDiagnostics(sw);
                    PerformNetworkDiagnostics(sw);
                    PerformExtraDiagnostics(sw);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from creating the directory, opening the file or any section writer
                // end up here and are logged, not rethrown, so callers of GenerateReport never see
                // a failure.
                mDiagnostics.LogError(ex);
            }
        }

        private void PerformAppDiagnostics(StreamWriter sw)
        {
            sw.WriteLine("");
            sw.WriteLine("Application Details");
            sw.WriteLine(String.Format("  Version: {0}", mApplicationInfo.Version));
            sw.WriteLine("  Filename: " + mApplicationInfo.FileName);
            sw.WriteLine("  Install Directory: " + mApplicationInfo.Directory);
            sw.WriteLine("  Current Directory: " + System.Environment.CurrentDirectory);
            sw.WriteLine("  Command Line: " + System.Environment.CommandLine);
        }

        private void PerformOSDiagnostics(StreamWriter sw)
        {
            sw.WriteLine("");
            sw.WriteLine("System Details");
            sw.WriteLine(String.Format("  Operating System: {0}", System.Environment.OSVersion));
            sw.WriteLine("  Bitness: " + (System.Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit"));
            // The extra note is written only for a 32-bit process on a 64-bit OS; on a 32-bit OS
            // the first check is false and the note is skipped.
            if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
            {
                sw.WriteLine("    (Current process is executing in 32 bit mode)");
            }
            sw.WriteLine(String.Format("  .NET Version: {0}", System.Environment.Version));
        }

        private void PerformNetworkDiagnostics(StreamWriter sw)
        {
            sw.WriteLine("");
            sw.WriteLine("Network diagnostics;");
            // Only the host part of the backend URI is resolved; no connection to the backend is
            // attempted.
            TestHostnameResolution(sw, BackendConfiguration.cDefaultPrimaryBackend);
        }

        private void PerformExtraDiagnostics(StreamWriter sw)
        {
            // Print application statuses.
            foreach (var app in mApplicationsModel.Applications)
            {
                sw.WriteLine(String.Empty);
                sw.WriteLine(app.Name);
                foreach (var chan in app.Channels)
                {
                    sw.WriteLine("  Channel: " + chan.Name);
                    sw.WriteLine(String.Format("    Latest Version:    {0}", chan.CurrentVersion));
                    sw.WriteLine(String.Format("    State:             {0}", chan.CurrentState));
                    // Channels with no installed version show only their latest version and state.
                    if (null != chan.InstalledVersion)
                    {
                        sw.WriteLine(String.Format("    Installed Version: {0}", chan.InstalledVersion));
                        sw.WriteLine("    Install Directory: " + chan.InstallDirectory);
                    }
                }
            }

            // Print registry details.
            sw.WriteLine("");
            sw.WriteLine("Registry Dump");
            // Both keys go through the path overload with recursion on. Its bool result is not
            // used here, so a key that cannot be opened leaves the heading with nothing under it.
            DumpRegistryKey(mApplicationPaths.CompanyLocalMachineRegistryKey, sw);
            DumpRegistryKey(mApplicationPaths.CompanyCurrentUserRegistryKey, sw);
        }

        private void TestHostnameResolution(StreamWriter sw, Uri uri)
        {
            sw.WriteLine("  Testing hostname resolution for " + uri.Host);
            try
            {
                // Dns.GetHostEntry blocks until resolution succeeds or fails, so report generation
                // waits on it.
                IPHostEntry dnsats = Dns.GetHostEntry(uri.Host);
                // An empty address list gets its own message, separate from the exception path
                // below.
                if (dnsats.AddressList.Length == 0)
                {
                    sw.WriteLine("    Failed to resolve address (null or empty address list returned)");
                    return;
                }
                for (var i = 0; i < dnsats.AddressList.Length; i++)
                {
                    sw.WriteLine(String.Format("    [{0}] {1} ({2})", i, dnsats.AddressList[i], dnsats.AddressList[i].AddressFamily));
                }
            }
            catch (Exception e)
            {
                // Resolution errors, such as a SocketException for an unknown host, are written
                // into the report instead of propagating, so the remaining sections still run.
                sw.WriteLine(String.Format("    Failed to resolve address ({0}: {1})", e.GetType(), e.Message));
            }
        }

        /// <summary>
        /// Opens the key at path, dumps it starting at depth 0 and closes it. Returns false if the
        /// key is missing or anything throws, and true if the dump completed.
        /// </summary>
        private bool DumpRegistryKey(string path, StreamWriter sw, bool bRecurse = true)
        {
            try
            {
                IRegistryKey key = mRegistry.OpenKey(path, RegistryView.Default, false);
                if (key == null)
                {
                    // A key that is not found writes nothing at all, not even its name.
                    return false;
                }

                bool ret = DumpRegistryKey(key, sw, bRecurse, 0);
                key.Close();
                return ret;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the key name indented by depth*4 spaces, then each value as "Name(Kind) = data"
        /// indented two more spaces, then recurses into subkeys at depth+1. For example, a subkey
        /// two levels down gets 8 spaces before its name and 10 before its values.
        /// </summary>
        private bool DumpRegistryKey(IRegistryKey key, StreamWriter sw, bool bRecurse, int depth)
        {
            try
            {
                sw.WriteLine(string.Empty.PadLeft(depth * 4) + key.Name);
                foreach (string name in key.GetValueNames())
                {
                    // With a null default, a value that cannot be found formats as empty text
                    // after "=".
                    object data = key.GetValue(name, null);
                    sw.WriteLine(string.Format("{0}{1}({2}) = {3}",
                        string.Empty.PadLeft(depth * 4 + 2),
                        name,
                        key.GetValueKind(name),
                        data));
                }

                if (bRecurse)
                {
                    foreach (string subkeyname in key.GetSubKeyNames())
                    {
                        IRegistryKey subkey = key.OpenSubKey(subkeyname);
                        // An exception inside the recursive call is caught there and surfaces only
                        // through its unused return value, so the loop moves on to the next
                        // sibling.
                        DumpRegistryKey(subkey, sw, true, depth + 1);
                        subkey.Close();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // An exception stops this key's dump partway, leaving the lines already written in
                // the file.
                return false;
            }
        }
    }
}
