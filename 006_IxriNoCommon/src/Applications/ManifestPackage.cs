/*
 * Groups manifest entries under one name and version in insertion order, exposing files and
 * patches as filtered views of the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.Common.Applications
{
	public class ManifestPackage
	{
		public string Name
		{
			get;
			private set;
		}

		public Version Version
		{
			get;
			private set;
		}

		private List<IManifestEntry> entries;
		public IEnumerable<IManifestEntry> Entries => entries;

		public IEnumerable<ManifestFile> Files => entries.OfType<ManifestFile>();
		public IEnumerable<IManifestFilePatch> FilePatches => entries.OfType<IManifestFilePatch>();

		public ManifestPackage(string name, Version version)
		{
			this.Name = name;
			this.Version = version;
			this.entries = new List<IManifestEntry>();
		}

		/// <summary>
		/// Adds without checking for duplicates; only code in this assembly can add.
		/// </summary>
		internal void AddEntry(IManifestEntry entry)
		{
			this.entries.Add(entry);
		}
	}
}
