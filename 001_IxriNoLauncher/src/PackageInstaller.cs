/*
 * Installs a package from a directory by reading its packageinfo.json into PackageInfo, running
 * the listed command with its arguments, and checking the exit code against the success codes.
 * Every failure is thrown as an exception, then logged through diagnostics and returned as false.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using IxriNo.Utilities;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Launcher
{
	[DataContract]
	class PackageInfo
	{
		[DataMember(Name = "type")]
		public string Type { get; set; }

		[DataMember(Name = "install-method")]
		public string InstallMethod { get; set; }

		[DataMember(Name = "command")]
		public string Command { get; set; }

		[DataMember(Name = "arguments")]
		public string Arguments { get; set; }

		[DataMember(Name = "success-codes")]
		public int[] SuccessCodes { get; set; }
	}

	internal class PackageInstaller
	{
		public static bool InstallPackage(string packageDirectory, IDiagnostics diagnostics)
		{
			try
			{
				PackageInfo packageIfo;
				// The stream is closed before the installer runs, so the JSON file is not held
				// open during installation.
				using (var stream = System.IO.File.OpenRead(System.IO.Path.Combine(packageDirectory, "packageinfo.json")))
				{
					packageIfo = JsonSerialization.ToDataContract<PackageInfo>(stream);
					if (packageIfo == null)
						throw new Exception("Failed to parse package info");
				}

				// Only "installer" is handled. A null or any other value throws, which the catch
				// below turns into a logged false.
				if (packageIfo.InstallMethod == null)
					throw new Exception("Install method was not specified in the package info");
				else if (packageIfo.InstallMethod == "installer")
				{
					ExecuteInstaller(packageDirectory, packageIfo);
					return true;
				}
				else
					throw new Exception("Unknown install method " + packageIfo.InstallMethod);
			}
			catch (Exception ex)
			{
				diagnostics.LogError("Failed to install package from '" + packageDirectory + "'", ex);
				return false;
			}
		}

		private static void ExecuteInstaller(string packageDirectory, PackageInfo packageInfo)
		{
			if (packageInfo.Command == null)
				throw new Exception("Command is null");
			if (!packageInfo.SuccessCodes.Any())
				throw new Exception("No success codes were defined");

			// Command is relative to the package directory, so a command of setup.exe in C:\pkg
			// runs C:\pkg\setup.exe.
			var installerProc = Process.Start(System.IO.Path.Combine(packageDirectory, packageInfo.Command), packageInfo.Arguments);
			installerProc?.WaitForExit();
			// A null process also counts as failure, with int.MinValue reported as the exit code.
			// With success codes [0, 3010], exit code 3010 passes and 1 throws.
			if (installerProc == null || !packageInfo.SuccessCodes.Contains(installerProc.ExitCode))
				throw new Exception($"Failed to install package, exit code {installerProc?.ExitCode ?? int.MinValue} was not in the list of success cases");
		}
	}
}
