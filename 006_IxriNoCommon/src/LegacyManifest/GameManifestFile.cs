/*
 * One file entry of a game manifest: its name, checksum and package, the versions since which it
 * is unchanged or removed, and lists of patch packages.
 */
using System;
using System.Collections.Generic;

namespace IxriNo.Common.LegacyManifest
{
    public class GameManifestFile
    {
        public GameManifestFile(string filename, string checksum = null)
        {
            Filename = filename;
            Checksum = checksum;
            PrePatches = new List<KeyValuePair<Version, string>>();
            PostPatches = new List<KeyValuePair<Tuple<Version, Version>, string>>();
        }

        public string Filename { get; }

        public string Checksum { get; set; }

        public string BasePackage { get; set; }

        public Version BasePackageVersion { get; set; }

        public Version UnchangedSince { get; set; }

        public Version RemovedSince { get; set; }

        /// <summary>
        /// Pairs of source version and patch package, read from Patch child elements of a File
        /// node.
        /// </summary>
        public readonly List<KeyValuePair<Version, string>> PrePatches;

        /// <summary>
        /// Pairs of a (from, to) version span and a patch package, filled by
        /// GameManifest.ApplyPatch when a patch updates this file in place.
        /// </summary>
        public readonly List<KeyValuePair<Tuple<Version, Version>, string>> PostPatches;
    }
}
