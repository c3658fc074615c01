/*
 * Gives an installed application a launch command and, after install, writes data\paths.ini so the
 * program finds its registry and file locations under a per-channel name. The constructor reads an
 * optional usesEngineCfg flag from the application's extended data. PostInstallEvent hands its
 * work to WritePathsINI, which reports failure as false rather than throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;

namespace IxriNo.Common.Applications {
    internal class TALROVEXApplicationChannel : ApplicationChannelBase {
        private readonly IDiagnostics mDiagnostics;
        public bool UsesEngineCfg { get; private set; }

        internal TALROVEXApplicationChannel(Application application, string id, string name, IRegistry registry, IApplicationPaths applicationPaths, IDiagnostics diagnostics)
        : base(application, id, name, registry, applicationPaths) {
            this.mDiagnostics = diagnostics ?? throw new ArgumentNullException("diagnostics");
            bool result;
            // A missing key or a value that is not a boolean leaves UsesEngineCfg at its default
            // of false.
            if (application.ExtendedData.ContainsKey("usesEngineCfg") && Boolean.TryParse(application.ExtendedData["usesEngineCfg"], out result)) {
                this.UsesEngineCfg = result;
            }
        }

        public override ProcessStartInfo CreateProcessStartInfo() {
            // The path is joined by plain concatenation, so InstallDirectory needs a trailing
            // separator: "C:\G\" gives "C:\G\game.exe".
            return new ProcessStartInfo {
                FileName = this.InstallDirectory + "game.exe",
                WorkingDirectory = this.InstallDirectory,
                Arguments = "-launcher"
            };
        }

        public override bool PostInstallEvent(string installDirectory) {
            return WritePathsINI(installDirectory, this);
        }

        public bool WritePathsINI(string installDirectory, TALROVEXApplicationChannel channel) {
            try {
                // File.Create replaces any existing paths.ini; a missing data folder throws and is
                // handled by the catch below.
                using (StreamWriter streamWriter = new StreamWriter(File.Create(Path.Combine(installDirectory, "data\\paths.ini")))) {
                    streamWriter.WriteLine("[paths]");
                    streamWriter.WriteLine("RegBase=IxriNo");
                    // With Category "Games", application ID "abc" and channel ID "beta", this
                    // writes "Games\abc-beta"; the FDS lines add "-server".
                    streamWriter.WriteLine($"RegClient={channel.Application.Category}\\{channel.Application.ID}-{channel.ID}");
                    streamWriter.WriteLine($"RegFDS={channel.Application.Category}\\{channel.Application.ID}-{channel.ID}-server");
                    streamWriter.WriteLine("FileBase=IxriNo");
                    streamWriter.WriteLine($"FileClient={channel.Application.Category}\\{channel.Application.ID}-{channel.ID}");
                    streamWriter.WriteLine($"FileFDS={channel.Application.Category}\\{channel.Application.ID}-{channel.ID}-server");
                    bool usesRenFolder = false;
                    // If the key is absent or its value does not parse, usesRenFolder stays false.
                    if (channel.Application.ExtendedData.TryGetValue("usesRenFolder", out string boolStr))
                        bool.TryParse(boolStr, out usesRenFolder);
                    streamWriter.WriteLine($"UseRenFolder={(usesRenFolder ? "true" : "false")}");
                }
            } catch (Exception ex) {
                this.mDiagnostics.LogError(ex);
                return false;
            }
            return true;
        }
    }
}
