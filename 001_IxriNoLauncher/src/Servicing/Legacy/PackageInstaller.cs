/*
 * Installs a legacy package by reading packageinfo.json from the package directory, accepting only
 * the "installer" install method, and running the named command from that directory with its
 * arguments. The process is awaited, and its exit code must appear among the package's success
 * codes. Each parse, validation or exit-code failure is thrown inside InstallPackage, logged
 * through diagnostics and reported as false.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Serialization;

namespace IxriNo.Launcher.Servicing.Legacy
{
	/// <summary>
	/// Maps the hyphenated JSON keys of packageinfo.json onto properties.
	/// </summary>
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

	class PackageInstaller
	{
		public static bool InstallPackage(string packageDirectory, IDiagnostics diagnostics)
		{
			try
			{
				PackageInfo packageInfo;

				using (var file = File.OpenRead(Path.Combine(packageDirectory, "packageinfo.json")))
				{
					packageInfo = JsonSerialization.ToDataContract<PackageInfo>(file) ??
						throw new Exception("Failed to parse package info");
				}

				if (packageInfo.InstallMethod == null)
				{
					throw new Exception("Install method was not specified in the package info");
				}

				// The method is matched case-sensitively, so "Installer" falls through to the
				// unknown-method error.
				if (packageInfo.InstallMethod == "installer")
				{
					ExecuteInstaller(packageDirectory, packageInfo);
					return true;
				}

				throw new Exception($"Unknown install method {packageInfo.InstallMethod}");
			}
			catch (Exception ex)
			{
				diagnostics.LogError($"Failed to install package from '{packageDirectory}'", ex);
				return false;
			}
		}

		static void ExecuteInstaller(string packageDirectory, PackageInfo packageInfo)
		{
			if (packageInfo.Command == null)
			{
				throw new Exception("Command is null");
			}

			if (!packageInfo.SuccessCodes.Any())
			{
				throw new Exception($"No success codes were defined");
			}

			// The command path is resolved against the package directory; with success codes [0,
			// 1], an exit code of 1 counts as installed.
			var process = System.Diagnostics.Process.Start(Path.Combine(packageDirectory, packageInfo.Command), packageInfo.Arguments);
			process?.WaitForExit();

			if (process == null || !packageInfo.SuccessCodes.Contains(process.ExitCode))
			{
				// When Process.Start returned null, the message reports int.MinValue as the exit
				// code.
				throw new Exception($"Failed to install package, exit code {process?.ExitCode ?? int.MinValue} was not in the list of success cases");
			}
		}
	}
}
