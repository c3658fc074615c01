/*
 * Models a game's file manifest in three kinds: Full lists every file, Patch lists changes against
 * PatchBaseVersion, and Composite is a manifest after ApplyPatch has folded one or more patches
 * into it in memory. LoadFromXml parses and validates Full or Patch XML, and SaveToXml writes
 * those two kinds back. DiffManifests builds a Patch between two Full or Composite manifests. To
 * skip files known not to have changed, it relies on the UnchangedSince stamps that ApplyPatch
 * leaves on files. FindFile, a case-insensitive name lookup, serves both the merge and the diff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace IxriNo.Common.LegacyManifest
{
    public class GameManifest
    {
        /// <summary>
        /// Callback shape for file validation results: the files found invalid, any error raised,
        /// and the caller's state object.
        /// </summary>
        public delegate void ValidateFilesComplete(List<GameManifestFile> invalidFiles, Exception error, object userState);

        /// <summary>
        /// Starts as a Full manifest with no base version and empty lists. LoadFromXml and
        /// DiffManifests then overwrite the type and base through object initializers, which the
        /// private setters allow inside this class.
        /// </summary>
        public GameManifest(string gameId, Version gameVersion)
        {
            ManifestType = cManifestTypeFull;
            GameId = gameId;
            GameVersion = gameVersion;
            PatchBaseVersion = null;
            Dependencies = new List<string>();
            Files = new List<GameManifestFile>();
        }

        /// <summary>
        /// Always one of the three constants below; LoadFromXml normalises case so that the plain
        /// == comparisons used throughout match.
        /// </summary>
        public string ManifestType { get; private set; }

        public string GameId { get; }

        public Version GameVersion { get; private set; }

        /// <summary>
        /// Version a Patch manifest must be applied on top of; null unless the manifest was loaded
        /// or built as a Patch.
        /// </summary>
        public Version PatchBaseVersion { get; private set; }

        static public GameManifest LoadFromXml(string filename)
        {
            // With XmlResolver null on both the document and the reader, no external DTDs or
            // entities are fetched while parsing.
            var xmlManifestDocument = new XmlDocument {XmlResolver = null};
            using (var manifestStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var xmlReader = XmlReader.Create(manifestStream, new XmlReaderSettings {XmlResolver = null}))
                {
                    xmlManifestDocument.Load(xmlReader);
                }
            }

            // A missing root element, or a missing type, game or version attribute, surfaces as a
            // NullReferenceException; an unparsable version throws from Version.Parse.
            var rootNode = xmlManifestDocument.SelectSingleNode("/BHP_Game_Manifest");
            var manifestType = rootNode.Attributes["type"].Value;
            var gameId = rootNode.Attributes["game"].Value;
            var gameVersion = Version.Parse(rootNode.Attributes["version"].Value);
            Version patchBaseVersion = null;

            // Type is matched case-insensitively and then replaced by the constant, so "patch"
            // becomes "Patch". A file declaring Composite is rejected, because only in-memory
            // manifests have that type.
            if (string.Equals(cManifestTypeFull, manifestType, StringComparison.OrdinalIgnoreCase))
            {
                manifestType = cManifestTypeFull;
            }
            else if (string.Equals(cManifestTypePatch, manifestType, StringComparison.OrdinalIgnoreCase))
            {
                manifestType = cManifestTypePatch;
                // Patch manifests must carry baseVersion.
                patchBaseVersion = Version.Parse(rootNode.Attributes["baseVersion"].Value);
            }
            else
            {
                throw new ArgumentException("Unrecognised manifest type " + manifestType);
            }

            var manifest = new GameManifest (gameId, gameVersion) { ManifestType = manifestType, PatchBaseVersion = patchBaseVersion };

            // Both readers run after the manifest is built because file validation reads its
            // ManifestType and GameVersion.
            LoadFromXml_ReadDependecies(manifest, xmlManifestDocument);
            LoadFromXml_ReadFiles(manifest, xmlManifestDocument);
            return manifest;
        }

        public List<string> Dependencies { get; }

        public List<GameManifestFile> Files { get; }

        public void SaveToXml(string filename)
        {
            // Composite manifests exist only in memory and are refused, so only Full and Patch are
            // written.
            if (ManifestType == cManifestTypeComposite)
            {
                throw new InvalidOperationException();
            }

            var xmlManifestDocument = new XmlDocument {XmlResolver = null};

            var rootNode = xmlManifestDocument.AppendChild(xmlManifestDocument.CreateElement("BHP_Game_Manifest"));
            // The game id is written lower-cased, so reloading yields the lower-case id even if it
            // was loaded with capitals.
            rootNode.Attributes.Append(xmlManifestDocument.CreateAttribute("game")).Value = GameId.ToLowerInvariant();
            rootNode.Attributes.Append(xmlManifestDocument.CreateAttribute("version")).Value = GameVersion.ToString();
            rootNode.Attributes.Append(xmlManifestDocument.CreateAttribute("type")).Value = ManifestType;
            if (ManifestType == cManifestTypePatch)
            {
                rootNode.Attributes.Append(xmlManifestDocument.CreateAttribute("baseVersion")).Value = PatchBaseVersion.ToString();
            }

            foreach (var dependency in Dependencies)
            {
                var dependencyNode = rootNode.AppendChild(xmlManifestDocument.CreateElement("Dependency"));
                dependencyNode.Attributes.Append(xmlManifestDocument.CreateAttribute("name")).Value = dependency;
            }

            foreach (var file in Files)
            {
                var fileNode = rootNode.AppendChild(xmlManifestDocument.CreateElement("File"));
                fileNode.Attributes.Append(xmlManifestDocument.CreateAttribute("name")).Value = file.Filename;

                // A removed file is written with only its name and removedsince; checksum, package
                // and pre-patches are omitted.
                if (file.RemovedSince != null)
                {
                    fileNode.Attributes.Append(xmlManifestDocument.CreateAttribute("removedsince")).Value = file.RemovedSince.ToString();
                }
                else
                {
                    fileNode.Attributes.Append(xmlManifestDocument.CreateAttribute("checksum")).Value = file.Checksum;

                    if (file.BasePackage != null)
                    {
                        // For example, a file whose BasePackageVersion is 1.0, in a manifest now
                        // at 1.2, gets no package attribute; a null BasePackageVersion always
                        // keeps it. Version == compares by value.
                        if (file.BasePackageVersion == null || file.BasePackageVersion == GameVersion)  // only include package names for files packaged at this version
                        {
                            fileNode.Attributes.Append(xmlManifestDocument.CreateAttribute("package")).Value = file.BasePackage;
                        }
                    }

                    foreach (var prePatch in file.PrePatches)
                    {
                        // Pre-patch entries are child elements named by the Patch constant, the
                        // same name LoadFromXml_ReadFiles selects, each with from and package
                        // attributes.
                        var prePatchNode = fileNode.AppendChild(xmlManifestDocument.CreateElement(cManifestTypePatch));
                        if (prePatchNode?.Attributes != null)
                        {
                            prePatchNode.Attributes.Append(xmlManifestDocument.CreateAttribute("from")).Value = prePatch.Key.ToString();
                            prePatchNode.Attributes.Append(xmlManifestDocument.CreateAttribute("package")).Value = prePatch.Value;
                        }
                    }
                }
            }

            xmlManifestDocument.Save(filename);
        }

        /// <summary>
        /// Keeps only entries with a non-blank name and no non-blank removedsince; duplicates are
        /// not filtered.
        /// </summary>
        private static void LoadFromXml_ReadDependecies(GameManifest manifest, XmlDocument xmlManifest)
        {
            var dependencyNodes = xmlManifest.SelectNodes("/BHP_Game_Manifest/Dependency");
            if (dependencyNodes == null)
            {
                return;
            }
            
            foreach (XmlNode dependencyNode in dependencyNodes)
            {
                var removedSince = dependencyNode?.Attributes?["removedsince"]?.Value;
                var name = dependencyNode?.Attributes?["name"]?.Value;
                if (String.IsNullOrWhiteSpace(removedSince) && !String.IsNullOrWhiteSpace(name))
                {
                    manifest.Dependencies.Add(name);
                }
            }
        }

        /// <summary>
        /// Validates each File node: name is required, checksum may be absent only on a removed
        /// file, and package may be absent only in a Patch manifest or on a removed file. For
        /// example, in a Full manifest a File with name and checksum but no package or removedsince
        /// throws ArgumentException.
        /// </summary>
        private static void LoadFromXml_ReadFiles(GameManifest manifest, XmlDocument xmlManifest)
        {
            var fileNodes = xmlManifest.SelectNodes("/BHP_Game_Manifest/File");
            if (fileNodes == null)
            {
                return;
            }

            foreach (XmlNode fileNode in fileNodes)
            {
                if (fileNode?.Attributes == null)
                {
                    continue;
                }

                var checksum = fileNode.Attributes["checksum"]?.Value;
                var file = new GameManifestFile(fileNode.Attributes["name"].Value, checksum);
                if (fileNode.Attributes["unchangedsince"] != null)
                {
                    file.UnchangedSince = Version.Parse(fileNode.Attributes["unchangedsince"].Value);
                }

                if (fileNode.Attributes["removedsince"] != null)
                {
                    file.RemovedSince = Version.Parse(fileNode.Attributes["removedsince"].Value);
                }
                else if (file.Checksum == null)
                {
                    throw new InvalidOperationException("A file must have a checksum if it is not marked as removed");
                }

                if (fileNode.Attributes["package"] != null)
                {
                    file.BasePackage = fileNode.Attributes["package"].Value;
                    // A package read from XML is taken to belong to the manifest's own version,
                    // which SaveToXml uses to decide whether to write it back.
                    file.BasePackageVersion = manifest.GameVersion;
                }
                else if (manifest.ManifestType != cManifestTypePatch && file.RemovedSince == null)
                {
                    throw new ArgumentException("Non-patch manifests cannot contain files without a package name");
                }

                var prePatchFileNodes = fileNode.SelectNodes(cManifestTypePatch);
                if (prePatchFileNodes != null)
                {
                    foreach (XmlNode prePatchFileNode in prePatchFileNodes)
                    {
                        if (prePatchFileNode?.Attributes == null)
                        {
                            continue;
                        }

                        // Pre-patch children with a missing or unparsable from are skipped; a
                        // parsable one without a package attribute throws NullReferenceException.
                        if (Version.TryParse(prePatchFileNode.Attributes["from"]?.Value ?? string.Empty, out Version prePatchVersion))
                        {
                            file.PrePatches.Add(new KeyValuePair<Version, string>(prePatchVersion, prePatchFileNode.Attributes["package"].Value));
                        }
                    }
                }

                manifest.Files.Add(file);
            }
        }

        /// <summary>
        /// Merges a Patch into this Full or Composite manifest in place. The patch must be for the
        /// same game, matched by case-sensitive id, and its base version must equal this
        /// GameVersion.
        /// </summary>
        public void ApplyPatch(GameManifest patch)
        {
            if (patch == null)
            {
                throw new ArgumentNullException(nameof(patch));
            }

            if (ManifestType != cManifestTypeFull && ManifestType != cManifestTypeComposite)
            {
                throw new InvalidOperationException("Cannot apply a patch manifest to a manifest of type " + ManifestType);
            }

            if (patch.ManifestType != cManifestTypePatch)
            {
                throw new InvalidOperationException("Cannot apply a manifest of type " + patch.ManifestType + " as a patch");
            }

            if (patch.GameId != GameId)
            {
                throw new InvalidOperationException("Cannot apply a patch for game " + patch.GameId + " to a manifest for game " + GameId);
            }

            if (patch.PatchBaseVersion != GameVersion)
            {
                throw new InvalidOperationException("Cannot apply a patch for version " + patch.PatchBaseVersion + " to a manifest for version " + GameVersion);
            }

            foreach (var dependency in patch.Dependencies)
            {
                if (!Dependencies.Contains(dependency))
                {
                    Dependencies.Add(dependency);
                }
            }

            // Files without a stamp get the pre-patch version, and existing stamps are kept, so
            // UnchangedSince records the earliest version since which a file has stayed the same.
            // Files the patch updates in place have the stamp cleared below.
            foreach (var file in Files)
            {
                if (file.UnchangedSince == null)
                {
                    file.UnchangedSince = GameVersion;
                }
            }

            foreach (var file in patch.Files)
            {
                var existingFile = FindFile(file.Filename);
                if (existingFile != null)
                {
                    // A patch entry that carries its own package or a removal replaces the old
                    // entry outright, and the patch's file object itself goes into Files.
                    if (file.BasePackage != null || file.RemovedSince != null)
                    {
                        Files.Remove(existingFile);
                        existingFile = null;
                    }
                }

                if (existingFile == null)
                {
                    Files.Add(file);
                }
                else
                {
                    // An entry without a package is updated in place. RemovedSince is always null
                    // on this path, so this line clears any earlier removal.
                    existingFile.Checksum = file.Checksum;
                    existingFile.UnchangedSince = null;
                    existingFile.RemovedSince = file.RemovedSince;

                    foreach (var prePatch in file.PrePatches)
                    {
                        // Each pre-patch becomes a post-patch spanning its from version to the
                        // patch's version; for example, from 1.0 in a 1.1 patch gives (1.0, 1.1).
                        var patchFileSpan = new Tuple<Version, Version>(prePatch.Key, patch.GameVersion);
                        existingFile.PostPatches.Add(new KeyValuePair<Tuple<Version, Version>, string>(patchFileSpan, prePatch.Value));
                    }
                }
            }

            // Worked case: a Full manifest at 1.0 plus a Patch 1.1 on base 1.0 yields a Composite
            // at 1.1, with untouched files stamped UnchangedSince 1.0.
            GameVersion = patch.GameVersion;
            ManifestType = cManifestTypeComposite;
        }

        /// <summary>
        /// Linear scan with case-insensitive ordinal comparison; returns the first match, or null
        /// if none.
        /// </summary>
        public GameManifestFile FindFile(string name)
        {
            foreach (var file in Files)
            {
                if (file.Filename.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a Patch taking oldManifest's version to newManifest's. Both must be Full or
        /// Composite for the same game, and the old version may not exceed the new one; that check
        /// is skipped if either version is null.
        /// </summary>
        public static GameManifest DiffManifests(GameManifest oldManifest, GameManifest newManifest)
        {
            if (newManifest == null)
            {
                throw new ArgumentNullException(nameof(newManifest));
            }

            if (oldManifest == null)
            {
                throw new ArgumentNullException(nameof(oldManifest));
            }

            if (oldManifest.ManifestType != cManifestTypeFull && oldManifest.ManifestType != cManifestTypeComposite)
            {
                throw new InvalidOperationException("Cannot diff from an old manifest of type " + oldManifest.ManifestType);
            }

            if (newManifest.ManifestType != cManifestTypeFull && newManifest.ManifestType != cManifestTypeComposite)
            {
                throw new InvalidOperationException("Cannot diff from a new manifest of type " + newManifest.ManifestType);
            }

            if (oldManifest.GameId != newManifest.GameId)
            {
                throw new InvalidOperationException("Cannot diff a manifest for game " + oldManifest.GameId + " against a manifest for game " + newManifest.GameId);
            }

            if (oldManifest.GameVersion != null && newManifest.GameVersion != null && oldManifest.GameVersion > newManifest.GameVersion)
            {
                throw new InvalidOperationException("Cannot use a manifest for version " + oldManifest.GameVersion + " as the old manifest in a diff with a new manifest for version " + newManifest.GameVersion);
            }

            var patchManifest = new GameManifest(newManifest.GameId, newManifest.GameVersion) {ManifestType = cManifestTypePatch, PatchBaseVersion = oldManifest.GameVersion};

            // Only dependencies new in newManifest are listed; ones dropped since oldManifest are
            // not expressed.
            foreach (var dependency in newManifest.Dependencies)
            {
                if (!oldManifest.Dependencies.Contains(dependency))
                {
                    patchManifest.Dependencies.Add(dependency);
                }
            }

            foreach (var file in oldManifest.Files)
            {
                if (file.RemovedSince != null)
                {
                    // the file has already been removed, so no need to add it to the patch manifest
                    continue;
                }

                var newFile = newManifest.FindFile(file.Filename);
                if (newFile == null || newFile.RemovedSince != null)
                {
                    // if the file has been removed in the new manifest then add it to the patch manifest minus the checksum
                    var removedFile = new GameManifestFile(file.Filename, string.Empty);
                    // A file absent from newManifest is marked removed at the new version, while
                    // one flagged removed there keeps its recorded removal version.
                    removedFile.RemovedSince = newFile == null ? newManifest.GameVersion : newFile.RemovedSince;
                    patchManifest.Files.Add(removedFile);
                }
            }

            foreach (var file in newManifest.Files)
            {
                if (file.RemovedSince != null)
                {
                    // no need to download a deleted file, one of the patches that has been applied between oldManifest.GameVersion and newManifest.GameVersion will have removed
                    // the file already, or it will have been flagged as removed from a previous patch in which case the receiving client won't have the file and so won't be downloading
                    // the patch manifest from this version forwards.
                    continue;
                }

                // Example: old at 1.0 and new Composite at 1.2. A file stamped UnchangedSince 1.0
                // is skipped without reading checksums, while one stamped 1.1 goes on to the
                // checksum comparison.
                if (file.UnchangedSince != null && file.UnchangedSince <= oldManifest.GameVersion)
                {
                    // no need to download information about a file that existed and tha checksum as of the manifest used to patch from
                    continue;
                }

                var oldFile = oldManifest.FindFile(file.Filename);
                // New files and files whose checksum differs are added as the same object
                // newManifest holds, not a copy.
                if (oldFile == null || oldFile.Checksum != file.Checksum)
                {
                    patchManifest.Files.Add(file);
                }
            }

            return patchManifest;
        }

        /// <summary>
        /// These strings are also the type attribute values in the XML, and cManifestTypePatch
        /// doubles as the element name for pre-patch entries.
        /// </summary>
        public const string cManifestTypeFull = "Full";
        public const string cManifestTypePatch = "Patch";
        public const string cManifestTypeComposite = "Composite";
    }
}
