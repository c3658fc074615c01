/*
 * Builds a new manifest for a version by checksumming each listed file and comparing it with the
 * same path in a base manifest. Unchanged files keep their base entry and its patches, while
 * changed or new files get a fresh entry. Package names come from the injected allocator, which
 * defaults to putting everything in "misc".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.Common.IO;
using IxriNo.Utilities.Extensions;

namespace IxriNo.Common.Applications
{
	public class ManifestGenerator
	{
		private readonly IChecksumGenerator checksumGenerator;
		private readonly IManifestPackageAllocator packageAllocator;

		public ManifestGenerator(IChecksumGenerator checksumGenerator, IManifestPackageAllocator packageAllocator)
		{
			this.checksumGenerator = checksumGenerator;
			this.packageAllocator = packageAllocator;
		}

		public ManifestGenerator(IChecksumGenerator checksumGenerator)
			: this(checksumGenerator, new DefaultManifestPackageAllocator())
		{
		}

		/// <summary>
		/// baseManifest is dereferenced for every file and must not be null; pass an empty Manifest
		/// when there is no base. Paths match case-insensitively, so "Game.exe" finds a base entry
		/// "game.exe".
		/// </summary>
		public Manifest CreateManifest(Application application, Version version, IEnumerable<string> files, Manifest baseManifest)
		{
			var manifest = new Manifest(application, version);

			foreach (var file in files)
			{
				var checksum = checksumGenerator.Checksum(file);

				var baseFile = baseManifest.Files.FirstOrDefault(f => f.Filename.EqualsOrdinalIgnoreCase(file));
				var baseFilePatches = baseFile == null
					? new List<IManifestFilePatch>()
					: baseManifest.FilePatches.Where(fp => fp.File == baseFile).ToList();

				// Example: a file whose checksum equals the base one reuses the same ManifestFile
				// object, which is then filed under the new version. A differing checksum replaces
				// it with a new entry, and earlier patches are still carried over under their own
				// ToVersion.
				if (baseFile == null
				 || !baseFile.Checksum.Equals(checksum))
				{
					if (baseFile != null)
					{
						// Generate a patch for this file
						var filePatch = GeneratePatch(baseFile, file);
						if (filePatch != null)
						{
							baseFilePatches.Add(filePatch);
						}
					}

					baseFile = new ManifestFile(file, checksum);
				}

				manifest.AddFile(baseFile, packageAllocator.GetPackage(baseFile), version);

				foreach (var filePatch in baseFilePatches)
				{
					manifest.AddEntry(filePatch, packageAllocator.GetPackage(filePatch), filePatch.ToVersion);
				}
			}

			return manifest;
		}

		private IManifestFilePatch GeneratePatch(ManifestFile manifestFile, string file)
		{
			return null;
		}
	}
}
