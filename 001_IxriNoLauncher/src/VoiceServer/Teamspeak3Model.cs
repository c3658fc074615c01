/*
 * Voice-server model for one desktop client. It finds the client executable through the Windows
 * uninstall registry entry. It connects by starting that executable with a server link built from
 * the address, port, nickname and channel. IsClientInstalled and Connect both re-read the registry
 * on every call, so nothing about the install is cached.
 */
using System;
using System.Diagnostics;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Registry;

namespace IxriNo.Launcher.VoiceServer
{
	public class Teamspeak3Model : VoiceServerModel
	{
		private const string cClientType = "Teamspeak 3";
		private const string cRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\TeamSpeak 3 Client";
		
		private readonly string mServerAddress;
		private readonly short mServerPort;
		private readonly string mServerChannel;

		private readonly IRegistry mRegistry;
		private readonly IDiagnostics mDiagnostics;


		private static readonly Uri cDownloadUri = new Uri("http://www.teamspeak.com/?page=downloads");


		public override string Type => cClientType;
		/// <summary>
		/// Example: address "host" and port 9987 give "host:9987".
		/// </summary>
		public override string Server => mServerAddress + ":" + mServerPort;
		public override Uri ClientDownloadUri => cDownloadUri;
		public override bool IsClientInstalled => GetClientInstallPath() != null;


		public Teamspeak3Model(string server, short port, string channel, IRegistry registry, IDiagnostics diagnostics)
		{
			mServerAddress = server;
			mServerPort = port;
			mServerChannel = channel;

			mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
			mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
		}


		public override bool Connect(string nickname)
		{
			var installPath = GetClientInstallPath();
			if(installPath == null)
				return false;

			try
			{
				// Nickname and channel are percent-escaped, with null becoming empty, while the
				// server address is inserted as is.
				var link = $"ts3server://{mServerAddress}?port={mServerPort}&nickname={Uri.EscapeDataString(nickname ?? string.Empty)}&channel={Uri.EscapeDataString(mServerChannel ?? string.Empty)}";
				// The returned process handle is closed at once, so the client is not tracked, and
				// a null return still counts as success.
				Process.Start(installPath, link)?.Close();
			}
			catch(Exception ex)
			{
				// Any launch failure is logged and reported as false instead of propagating.
				mDiagnostics.LogError("Failed to start Teamspeak 3 client", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks the 32-bit registry view first and pairs it with the 32-bit executable. Only on a
		/// 64-bit OS does it try the 64-bit view and executable. Null means neither view had
		/// InstallLocation.
		/// </summary>
		private string GetClientInstallPath()
		{
			var path = mRegistry.ReadString(cRegistryKey, "InstallLocation", view: RegistryView.Registry32);
			if(path != null)
				return path + @"\ts3client_win32.exe";

			if(Environment.Is64BitOperatingSystem)
			{
				path = mRegistry.ReadString(cRegistryKey, "InstallLocation", view: RegistryView.Registry64);
				if(path != null)
					return path + @"\ts3client_win64.exe";
			}

			return null;
		}
	}


	/// <summary>
	/// Base type used by JoinVoiceServerViewModel: Type and ClientDownloadUri feed its dialog, and
	/// Connect receives the nickname.
	/// </summary>
	public abstract class VoiceServerModel
	{
		public abstract string Type { get; }
		public abstract string Server { get; }

		public abstract Uri ClientDownloadUri { get; }
		public abstract bool IsClientInstalled { get; }

		public abstract bool Connect(string nickname);
	}
}
