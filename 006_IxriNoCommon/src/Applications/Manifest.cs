/*
 * Holds the entries of one application version, grouped into packages keyed by name and version
 * together. AddEntry finds or creates the matching package, so entries with the same package name
 * but different versions land in separate packages. Files and FilePatches flatten all packages in
 * creation order each time they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxriNo.Common.Applications
{
	public class Manifest
	{
		public Application Application
		{
			get;
			private set;
		}

		public Version Version
		{
			get;
			private set;
		}

		private List<ManifestPackage> packages;
		public IEnumerable<ManifestPackage> Packages => packages;

		public IEnumerable<ManifestFile> Files => packages.SelectMany(p => p.Files);
		public IEnumerable<IManifestFilePatch> FilePatches => packages.SelectMany(p => p.FilePatches);

		public Manifest(Application application, Version version)
		{
			this.Application = application;
			this.Version = version;
			this.packages = new List<ManifestPackage>();
		}

		public void AddFile(ManifestFile file, string package, Version version)
		{
			AddEntry(file, package, version);
		}

		public void AddEntry(IManifestEntry entry, string packageName, Version version)
		{
			// Name is compared with ==, which is ordinal and case-sensitive, so "misc" and "Misc"
			// make two packages.
			var package = packages.FirstOrDefault(p => p.Name == packageName && p.Version.Equals(version));
			if (package == null)
			{
				package = new ManifestPackage(packageName, version);
				packages.Add(package);
			}

			package.AddEntry(entry);
		}

		public void Read(Stream s)
		{
		}

		public void Write(Stream s)
		{
		}
	}
}
