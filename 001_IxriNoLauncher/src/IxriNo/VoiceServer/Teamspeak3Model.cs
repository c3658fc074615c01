/*
 * Implements VoiceServerModel for a TeamSpeak 3 server. It finds the client executable from the
 * install location in the machine uninstall key, checking the 32-bit registry view first and then,
 * on 64-bit Windows, the 64-bit view. Connect starts that executable with a ts3server link
 * carrying the address, port, nickname and channel. IsClientInstalled and Connect each repeat the
 * registry lookup.
 */
using System;

namespace IxriNo.VoiceServer
{
    public class Teamspeak3Model : VoiceServerModel
    {
        private const string clientType = "Teamspeak 3";
        private const string registryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\TeamSpeak 3 Client";
        private static Uri clientDownloadUri = new Uri("http://www.teamspeak.com/?page=downloads");
        private string serverAddress;
        private short serverPort;
        private string serverChannel;

        private readonly Utilities.Registry.IRegistry mRegistry;
        private readonly Utilities.Diagnostics.IDiagnostics mDiagnostics;

        public Teamspeak3Model(string server, short port, string channel, Utilities.Registry.IRegistry registry, Utilities.Diagnostics.IDiagnostics diagnostics)
        {
            serverAddress = server;
            serverPort = port;
            serverChannel = channel;

            mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        public override string Type => clientType;
        /// <summary>
        /// For example, server "host" and port 9987 give "host:9987".
        /// </summary>
        public override string Server => serverAddress + ":" + serverPort;

        public override Uri ClientDownloadUri => clientDownloadUri;

        public override bool IsClientInstalled => GetClientInstallPath() != null;

        public override bool Connect(string nickname)
        {
            var clientInstallPath = GetClientInstallPath();

            if (clientInstallPath == null)
                return false;

            try
            {
                string clientCommandLine = $"ts3server://{serverAddress}?{serverPort}&nickname={nickname}&channel={serverChannel}";
                // Close only releases this Process object's handle; the started client keeps
                // running.
                System.Diagnostics.Process.Start(clientInstallPath, clientCommandLine).Close();
            }
            catch (Exception ex)
            {
                mDiagnostics.LogError("Failed to start Teamspeak 3 client", ex);
                return false;
            }

            return true;
        }

        private string GetClientInstallPath()
        {
            // A 32-bit install found here wins and maps to ts3client_win32.exe. The 64-bit view is
            // read only when that fails on a 64-bit OS, and then maps to ts3client_win64.exe.
            var path = mRegistry.ReadString(registryKey, "InstallLocation", null, Utilities.Registry.RegistryView.Registry32);

            if (path != null)
                return path + @"\ts3client_win32.exe";

            if (Environment.Is64BitOperatingSystem)
            {
                path = mRegistry.ReadString(registryKey, "InstallLocation", null, Utilities.Registry.RegistryView.Registry64);

                if (path != null)
                    return path + @"\ts3client_win64.exe";
            }

            return null;
        }
    }
}
