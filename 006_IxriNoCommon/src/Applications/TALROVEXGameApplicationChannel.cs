/*
 * Standard game channel. After installation it writes data\paths.ini into the install folder,
 * telling the game its registry and file locations. Any failure while writing is logged through
 * diagnostics and reported as false, not thrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using IxriNo.Utilities;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;
using IRegistry = IxriNo.Utilities.Registry.IRegistry;

namespace IxriNo.Common.Applications
{
    internal class TALROVEXGameApplicationChannel : TALROVEXGameApplicationChannelBase
    {
        private readonly Utilities.Diagnostics.IDiagnostics mDiagnostics;

        internal TALROVEXGameApplicationChannel(Application application, string id, string name, IFileIo fileIo, IRegistry registry, IApplicationPaths applicationPaths, Utilities.Diagnostics.IDiagnostics diagnostics)
            : base(application, id, name, fileIo, registry, applicationPaths)
        {
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        public override bool PostInstallEvent(string installDirectory)
        {
            return WritePathsIni(installDirectory);
        }

        public bool WritePathsIni(string installDirectory)
        {
            // File.Create does not create folders, so the data folder must already exist.
            // Otherwise the resulting exception is caught below.
            var pathsIni = Path.Combine(installDirectory, @"data\paths.ini");

            try
            {
                // File.Create replaces any existing paths.ini.
                using (StreamWriter writer = new StreamWriter(File.Create(pathsIni)))
                {
                    writer.WriteLine("[paths]");
                    writer.WriteLine("RegBase=IxriNo");
                    // With category "games", application "abc" and channel "beta", this writes
                    // RegClient=games\abc-beta and RegFDS=games\abc-beta-server. These use the
                    // same Category\ApplicationId-ChannelId shape as the base registry keys and
                    // data folder.
                    writer.WriteLine($"RegClient={Application.Category}\\{Application.Id}-{Id}");
                    writer.WriteLine($"RegFDS={Application.Category}\\{Application.Id}-{Id}-server");
                    writer.WriteLine("FileBase=IxriNo");
                    writer.WriteLine($"FileClient={Application.Category}\\{Application.Id}-{Id}");
                    writer.WriteLine($"FileFDS={Application.Category}\\{Application.Id}-{Id}-server");
                    // Is the inverse of IsUserDataInDocumentsFolder, so it reflects the
                    // "usesRenFolder" value read in the base constructor.
                    writer.WriteLine("UseRenFolder=" + (IsUserDataInDocumentsFolder ? "false" : "true"));
                }
            }

            catch (Exception ex)
            {
                // Catches every exception, including a missing folder or denied access.
                mDiagnostics.LogError($"An error occurred whilst updating paths.ini at '{pathsIni}'", ex);
                return false;
            }

            return true;
        }
    }

}
