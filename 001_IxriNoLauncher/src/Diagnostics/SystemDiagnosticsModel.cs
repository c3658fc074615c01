/*
 * Writes a plain-text diagnostics report to diagnostics.log in the documents directory. The report
 * covers the application build, the operating system and runtime, DNS resolution of the default
 * primary backend host, each application's channels, and the company registry keys. GenerateReport
 * opens the file, which replaces any earlier report, writes a header, then calls the four section
 * writers in a fixed order on the same writer. An exception escaping any section ends the report
 * and is logged through the diagnostics service. The hostname test and the registry dump catch
 * their own failures, so those do not stop the report.
 */
using System;
using System.IO;
using System.Net;
using IxriNo.Common.Applications;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;

namespace IxriNo.Launcher.Diagnostics
{
    internal class SystemDiagnosticsModel
    {
        private readonly IApplicationsModel mApplicationsModel;
        private readonly IApplicationPaths mApplicationPaths;
        private readonly IApplicationInfo mApplicationInfo;
        private readonly IRegistry mRegistry;
        private readonly IDiagnostics mDiagnostics;

        public SystemDiagnosticsModel(IApplicationsModel applicationsModel, IApplicationPaths applicationPaths, IApplicationInfo applicationInfo, IRegistry registry, IDiagnostics diagnostics)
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
                string sDocDir = mApplicationPaths.DocumentsDirectory;
                // CreateDirectory does nothing when the directory already exists, so this is safe
                // to repeat before opening the file on a first run.
                Directory.CreateDirectory(sDocDir);
                // Use a stream writer to avoid many array copies as the strings will be long
                using (StreamWriter sr = new StreamWriter(Path.Combine(sDocDir, "diagnostics.log")))
                {
                    sr.WriteLine(mApplicationInfo.CompanyName + " " + mApplicationInfo.ApplicationName + " Diagnostics Report");
                    sr.WriteLine("  Generated {0:yyyy/MM/dd hh:mm}", DateTime.Now);

                    // Each section begins with a blank line; the application section writes one
                    // before every application and one before the registry dump heading.
                    PerformAppDiagnostics(sr);
                    PerformOSDiagnostics(sr);
                    PerformNetworkDiagnostics(sr);
                    PerformExtraDiagnostics(sr);
                }
            }
            catch (Exception ex)
            {
                mDiagnostics.LogError(ex);
            }
        }

        private void PerformAppDiagnostics(StreamWriter sw)
        {
            sw.WriteLine("");
            sw.WriteLine("Application Details");
            sw.WriteLine(string.Format("  Version: {0}", mApplicationInfo.Version));
            sw.WriteLine("  Filename: " + mApplicationInfo.FileName);
            sw.WriteLine("  Install Directory: " + mApplicationInfo.Directory);
            // Current directory and command line describe how this process was started, which can
            // differ from the install directory written above.
            sw.WriteLine("  Current Directory: " + Environment.CurrentDirectory);
            sw.WriteLine("  Command Line: " + Environment.CommandLine);
        }

        private static void PerformOSDiagnostics(StreamWriter sw)
        {
            sw.WriteLine("");
            sw.WriteLine("System Details");
            sw.WriteLine(string.Format("  Operating System: {0}", Environment.OSVersion));
            sw.WriteLine("  Bitness: " + (Environment.Is64BitOperatingSystem ? "64" : "32") + " bit");
            // Adds a note only for a 32-bit process on a 64-bit system; that case prints "64 bit"
            // followed by this indented line.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                sw.WriteLine("    (Current process is executing in 32 bit mode)");
            }
            sw.WriteLine(string.Format("  .NET Version: {0}", Environment.Version));
        }

        private static void PerformNetworkDiagnostics(StreamWriter sw)
        {
            sw.WriteLine("");
            sw.WriteLine("Network diagnostics;");
            // Only the host part of the default primary backend URI is tested; its scheme, port
            // and path play no part.
            TestHostnameResolution(sw, IxriNo.Backend.BackendConfiguration.cDefaultPrimaryBackend);
        }

        private void PerformExtraDiagnostics(StreamWriter sw)
        {
            foreach (Application app in mApplicationsModel.Applications)
            {
                sw.WriteLine(string.Empty);
                sw.WriteLine(app.Name);
                foreach (IApplicationChannel channel in app.Channels)
                {
                    sw.WriteLine("  Channel: " + channel.Name);
                    sw.WriteLine(string.Format("    Latest Version:    {0}", channel.CurrentVersion));
                    sw.WriteLine(string.Format("    State:             {0}", channel.CurrentState));
                    // Installed version and directory appear only for channels that have an
                    // installed version; other channels show just the latest version and state.
                    if (null != channel.InstalledVersion)
                    {
                        sw.WriteLine(string.Format("    Installed Version: {0}", channel.InstalledVersion));
                        sw.WriteLine("    Install Directory: " + channel.InstallDirectory);
                    }
                }
            }
            sw.WriteLine("");
            sw.WriteLine("Registry Dump");
            // Both company keys are dumped recursively; a key that is missing or cannot be read
            // yields false, which is ignored here, so the report simply has no lines for it.
            DumpRegistryKey(mApplicationPaths.CompanyLocalMachineRegistryKey, sw, true);
            DumpRegistryKey(mApplicationPaths.CompanyCurrentUserRegistryKey, sw, true);
        }

        private static void TestHostnameResolution(StreamWriter sw, Uri uri)
        {
            string host = uri.Host;
            sw.WriteLine("  Testing hostname resolution for " + host);
            try
            {
                IPHostEntry dns = Dns.GetHostEntry(host);
                // An empty address list is written as a failure and ends the test early instead of
                // leaving the section with no result line.
                if (dns.AddressList.Length == 0)
                {
                    sw.WriteLine("    Failed to resolve address (null or empty address list returned)");
                    return;
                }
                for (int d = 0; d < dns.AddressList.Length; d++)
                {
                    sw.WriteLine(string.Format("    [{0}] {1} ({2})", d, dns.AddressList[d], dns.AddressList[d].AddressFamily));
                }
            }
            catch (Exception ex)
            {
                // Resolution errors are written into the report rather than thrown, so a DNS
                // failure does not stop the remaining sections.
                sw.WriteLine(string.Format("    Failed to resolve address ({0}: {1})", ex.GetType(), ex.Message));
            }
        }

        /// <summary>
        /// Returns false when OpenKey yields null or any exception occurs; otherwise it dumps the
        /// key from depth zero, closes it, and returns the dump's result.
        /// </summary>
        private bool DumpRegistryKey(string path, StreamWriter sw, bool bRecurse = true)
        {
            try
            {
                IRegistryKey key = mRegistry.OpenKey(path, RegistryView.Default, false);
                if (null == key)
                {
                    return false;
                }
                bool rc = DumpRegistryKey(key, sw, bRecurse, 0);
                key.Close();
                return rc;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the key name indented four spaces per depth level, then each value two spaces
        /// further in as name(kind) = value; at depth 1 the key line has 4 spaces and its values 6.
        /// </summary>
        private bool DumpRegistryKey(IRegistryKey key, StreamWriter sw, bool bRecurse, int depth)
        {
            try
            {
                sw.WriteLine(string.Empty.PadLeft(depth * 4) + key.Name);
                foreach (string name in key.GetValueNames())
                {
                    object value = key.GetValue(name, null);
                    sw.WriteLine(string.Format("{0}{1}({2}) = {3}", string.Empty.PadLeft(depth * 4 + 2), name, key.GetValueKind(name), value));
                }

                if (bRecurse)
                {
                    // Each subkey is dumped one level deeper and closed afterwards; a write
                    // failure inside that nested dump is caught there, so the parent goes on to
                    // the next subkey.
                    foreach (string name in key.GetSubKeyNames())
                    {
                        IRegistryKey test = key.OpenSubKey(name);
                        DumpRegistryKey(test, sw, true, depth + 1);
                        test.Close();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception ends this key's dump with false, leaving the lines already written
                // in the report.
                return false;
            }
        }
    }
}
