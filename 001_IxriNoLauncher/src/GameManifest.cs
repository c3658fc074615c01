/*
 * Models a game's file manifest at one version and moves it between XML, in-memory merging and
 * on-disk checking. LoadFromXml builds a Full or Patch manifest, and SaveToXml writes those two
 * kinds back out. ApplyPatch folds Patch manifests onto a Full base in version order, turning it
 * into a Composite that stamps untouched files with UnchangedSince. DiffManifests compares two
 * Full or Composite manifests and produces the Patch manifest from the old one to the new one,
 * using those stamps to skip files. ValidateFilesAsync hashes files on a worker thread and reports
 * mismatches through a callback posted to the caller's synchronization context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;
using IxriNo.Utilities;


namespace IxriNo.Launcher
{
    public class GameManifest
    {
        /// <summary>
        /// The three manifest kinds. Only Full and Patch are read from or written to XML; Composite
        /// is produced solely by ApplyPatch.
        /// </summary>
        public const string cManifestTypeFull       = "Full";
        public const string cManifestTypePatch      = "Patch";
        public const string cManifestTypeComposite  = "Composite";

        public string ManifestType                  { get; private set; }

        public string GameId                        { get; }
        public Version GameVersion                  { get; private set; }
        /// <summary>
        /// Set only for Patch manifests, as the GameVersion the patch must be applied on top of; it
        /// stays null for Full and Composite manifests.
        /// </summary>
        public Version PatchBaseVersion             { get; private set; }
        public List< string > Dependencies          { get; }
        public List< GameManifestFile > Files       { get; }

        /// <summary>
        /// Starts as an empty Full manifest; LoadFromXml and DiffManifests then overwrite
        /// ManifestType and PatchBaseVersion through the private setters.
        /// </summary>
        public GameManifest( string gameId, Version gameVersion )
        {
            ManifestType = cManifestTypeFull;

            GameId = gameId;
            GameVersion = gameVersion;
            PatchBaseVersion = null;
            Dependencies = new List<string>();
            Files = new List<GameManifestFile>();
        }
        
        public static GameManifest LoadFromXml(string filename)
        {
            // Clearing XmlResolver stops DTDs and external entities referenced by the file from
            // being fetched while it loads.
            var xmlManifest = new XmlDocument { XmlResolver = null };

            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                xmlManifest.Load(fileStream);
            }

            // The root must be BHP_Game_Manifest with type, game and version attributes; if the
            // root or any of these is absent, the chained access throws NullReferenceException.
            var gameManifestXmlNode = xmlManifest.SelectSingleNode(@"/BHP_Game_Manifest");

            string manifestType = gameManifestXmlNode.Attributes[@"type"].Value;
            string gameId = gameManifestXmlNode.Attributes[@"game"].Value;

            Version gameVersion = Version.Parse(gameManifestXmlNode.Attributes[@"version"].Value);
            Version basePatchVerion = null;

            // The type is matched case-insensitively and then normalised to the constant's
            // spelling, because all later checks compare ManifestType with ordinal ==. For
            // example, type="patch" becomes "Patch", while "Composite" is rejected.
            if (string.Equals(GameManifest.cManifestTypeFull, manifestType, StringComparison.OrdinalIgnoreCase))
            {
                manifestType = GameManifest.cManifestTypeFull;
            }
            else if (string.Equals(GameManifest.cManifestTypePatch, manifestType, StringComparison.OrdinalIgnoreCase))
            {
                manifestType = GameManifest.cManifestTypePatch;
                // A Patch manifest must carry baseVersion, and Version.Parse throws on a malformed
                // value.
                basePatchVerion = Version.Parse(gameManifestXmlNode.Attributes[@"baseVersion"].Value);
            }
            else
            {
                throw new ArgumentException(@"Unrecognised manifest type " + manifestType);
            }

            var manifest = new GameManifest(gameId, gameVersion);

            manifest.ManifestType = manifestType;
            manifest.PatchBaseVersion = basePatchVerion;

            // The file reader relies on ManifestType and GameVersion already being set on the
            // manifest.
            LoadFromXml_ReadDependecies(manifest, xmlManifest);
            LoadFromXml_ReadFiles(manifest, xmlManifest);

            return manifest;
        }
        
        /// <summary>
        /// Mirrors the layout LoadFromXml reads, except that the game id is lower-cased and neither
        /// UnchangedSince nor PostPatches is written.
        /// </summary>
        public void SaveToXml( string filename )
        {
            // LoadFromXml has no Composite form to read back, so saving one is refused.
            if (ManifestType == GameManifest.cManifestTypeComposite)
            {
                throw new InvalidOperationException();
            }

            var xmlManifest = new XmlDocument { XmlResolver = null };

            var gameManifestXmlNode = xmlManifest.AppendChild(xmlManifest.CreateElement(@"BHP_Game_Manifest"));

            gameManifestXmlNode.Attributes.Append(xmlManifest.CreateAttribute(@"game")).Value = GameId.ToLowerInvariant();
            gameManifestXmlNode.Attributes.Append(xmlManifest.CreateAttribute(@"version")).Value = GameVersion.ToString();
            gameManifestXmlNode.Attributes.Append(xmlManifest.CreateAttribute(@"type")).Value = ManifestType;

            if (ManifestType == GameManifest.cManifestTypePatch)
            {
                gameManifestXmlNode.Attributes.Append(xmlManifest.CreateAttribute(@"baseVersion")).Value = PatchBaseVersion.ToString();
            }

            foreach (string dependency in Dependencies)
            {
                var dependencyItem = gameManifestXmlNode.AppendChild(xmlManifest.CreateElement(@"Dependency"));

                dependencyItem.Attributes.Append(xmlManifest.CreateAttribute(@"name")).Value = dependency;
            }

            foreach (var file in Files)
            {
                var fileNode = gameManifestXmlNode.AppendChild(xmlManifest.CreateElement(@"File"));

                fileNode.Attributes.Append(xmlManifest.CreateAttribute(@"name")).Value = file.Filename;

                // A removed file is written with only removedsince, and its checksum, package and
                // Patch children are omitted; the reader requires none of these for removed
                // entries.
                if (null != file.RemovedSince)
                {
                    fileNode.Attributes.Append(xmlManifest.CreateAttribute(@"removedsince")).Value = file.RemovedSince.ToString();
                }
                else
                {
                    fileNode.Attributes.Append(xmlManifest.CreateAttribute(@"checksum")).Value = file.Checksum;

                    if (file.BasePackage != null)
                    {
                        // The package is written only when it belongs to this manifest's version.
                        // For example, a file with BasePackageVersion 1.0 in a manifest now at 1.2
                        // gets no package attribute, which the reader accepts only in Patch
                        // manifests.
                        if (null == file.BasePackageVersion || file.BasePackageVersion == GameVersion)
                        {
                            fileNode.Attributes.Append(xmlManifest.CreateAttribute(@"package")).Value = file.BasePackage;
                        }
                    }

                    foreach (var prePatch in file.PrePatches)
                    {
                        // Pre-patch children reuse the "Patch" constant as their element name,
                        // which matches the SelectNodes query in LoadFromXml_ReadFiles.
                        var patchNode = fileNode.AppendChild(xmlManifest.CreateElement(cManifestTypePatch));

                        if (patchNode?.Attributes != null)
                        {
                            patchNode.Attributes.Append(xmlManifest.CreateAttribute(@"from")).Value = prePatch.Key.ToString();
                            patchNode.Attributes.Append(xmlManifest.CreateAttribute(@"package")).Value = prePatch.Value;
                        }
                    }
                }
            }

            xmlManifest.Save(filename);
        }

        /// <summary>
        /// Entries marked removedsince or with a blank name are dropped on load, while duplicate
        /// names in the XML are kept.
        /// </summary>
        private static void LoadFromXml_ReadDependecies(GameManifest manifest, XmlDocument xmlManifest)
        {
            var dependencyNodes = xmlManifest.SelectNodes(@"/BHP_Game_Manifest/Dependency");
            
            if (dependencyNodes == null)
            {
                return;
            }

            foreach (XmlNode dependencyNode in dependencyNodes)
            {
                string removedSince = dependencyNode?.Attributes?[@"removedsince"]?.Value;
                string name = dependencyNode?.Attributes?[@"name"]?.Value;

                if (string.IsNullOrWhiteSpace(removedSince) && !string.IsNullOrWhiteSpace(name))
                {
                    manifest.Dependencies.Add(name);
                }
            }
        }

        /// <summary>
        /// Builds one GameManifestFile per File element. A live file must have a checksum and,
        /// outside Patch manifests, a package; elements without attributes are skipped.
        /// </summary>
        private static void LoadFromXml_ReadFiles(GameManifest manifest, XmlDocument xmlManifest)
        {
            var fileNodes = xmlManifest.SelectNodes(@"/BHP_Game_Manifest/File");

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

                string checksum = fileNode.Attributes[@"checksum"]?.Value;
                
                // A File element without a name attribute makes this throw NullReferenceException.
                var file = new GameManifestFile(fileNode.Attributes[@"name"].Value, checksum);

                if (fileNode.Attributes[@"unchangedsince"] != null)
                {
                    file.UnchangedSince = Version.Parse(fileNode.Attributes[@"unchangedsince"].Value);
                }

                if (fileNode.Attributes[@"removedsince"] != null)
                {
                    file.RemovedSince = Version.Parse(fileNode.Attributes[@"removedsince"].Value);
                }
                else if ( null == file.Checksum )
                {
                    // Removed entries may omit the checksum. ValidateFilesAsync skips entries
                    // whose checksum is null.
                    throw new InvalidOperationException(@"A file must have a checksum if it is not marked as removed");
                }

                if (fileNode.Attributes[@"package"] != null)
                {
                    file.BasePackage = fileNode.Attributes[@"package"].Value;
                    // Records which version's package supplies the whole file; SaveToXml uses this
                    // to decide whether the package attribute still applies.
                    file.BasePackageVersion = manifest.GameVersion;
                }
                else if (manifest.ManifestType != GameManifest.cManifestTypePatch && (null == file.RemovedSince) )
                {
                    throw new ArgumentException(@"Non-patch manifests cannot contain files without a package name");
                }

                var patchNodes = fileNode.SelectNodes( cManifestTypePatch );

                if (patchNodes != null)
                {
                    foreach (XmlNode patchNode in patchNodes)
                    {
                        if (patchNode?.Attributes != null)
                        {
                            // A Patch child whose from value is missing or unparsable is skipped
                            // silently. One with a valid from but no package attribute throws
                            // NullReferenceException.
                            if (Version.TryParse(patchNode.Attributes[@"from"]?.Value ?? string.Empty, out var fromVersion))
                            {
                                file.PrePatches.Add(new KeyValuePair<Version, string>(fromVersion, patchNode.Attributes[@"package"].Value));
                            }
                        }
                    }
                }

                manifest.Files.Add(file);
            }
        }
        
        /// <summary>
        /// Merges a Patch manifest into this Full or Composite manifest in place and advances it to
        /// the patch's version. Patch file objects are added by reference, so they are shared with
        /// the patch manifest afterwards.
        /// </summary>
        public void ApplyPatch(GameManifest patch)
        {
            if ((ManifestType != GameManifest.cManifestTypeFull) && (ManifestType != GameManifest.cManifestTypeComposite))
            {
                throw new InvalidOperationException(@"Cannot apply a patch manifest to a manifest of type " + ManifestType);
            }

            if (patch.ManifestType != GameManifest.cManifestTypePatch)
            {
                throw new InvalidOperationException(@"Cannot apply a manifest of type " + patch.ManifestType + " as a patch");
            }

            if (patch.GameId != GameId)
            {
                throw new InvalidOperationException(@"Cannot apply a patch for game " + patch.GameId + " to a manifest for game " + GameId);
            }

            // Version's operators compare by value, so a 1.1 manifest accepts a patch with
            // baseVersion 1.1 and rejects one based on 1.0. Note that "1.1" and "1.1.0" parse to
            // unequal versions.
            if (patch.PatchBaseVersion != GameVersion)
            {
                throw new InvalidOperationException(string.Format(@"Cannot apply a patch for version {0} to a manifest for version {1}", 
                    patch.PatchBaseVersion, GameVersion));
            }

            // Dependencies are only ever added here, never removed, and duplicates are skipped.
            foreach( string dependency in patch.Dependencies )
            {
                if (!Dependencies.Contains(dependency))
                {
                    Dependencies.Add(dependency);
                }
            }

            // Files not yet stamped are marked unchanged since the current version before merging.
            // For example, for a full 1.0 base, then a 1.1 patch and a 1.2 patch that never touch
            // a.dat, a.dat keeps UnchangedSince 1.0. DiffManifests then skips it against an old
            // manifest at 1.1.
            foreach (GameManifestFile file in Files)
            {
                if (null == file.UnchangedSince)
                {
                    file.UnchangedSince = GameVersion;
                }
            }

            foreach (GameManifestFile patchFile in patch.Files)
            {
                var file = FindFile(patchFile.Filename);
                
                if (file != null)
                {
                    // A patch entry with a package or a removal marker replaces the existing entry
                    // outright. One with neither falls through to the in-place merge below.
                    if (patchFile.BasePackage != null || null != patchFile.RemovedSince)
                    {
                        Files.Remove(file);
                        file = null;
                    }
                }

                if (file == null)
                {
                    Files.Add(patchFile);
                }
                else
                {
                    // The in-place update takes the new checksum and clears UnchangedSince to flag
                    // the file as changed in this version.
                    file.Checksum = patchFile.Checksum;
                    file.UnchangedSince = null;

                    // This branch is reached only when the patch entry has no RemovedSince, so it
                    // clears any earlier removal of the file.
                    file.RemovedSince = patchFile.RemovedSince;

                    // Each pre-patch from version F becomes a post-patch range from F to this
                    // patch's version. For example, a 1.0 pre-patch in the 1.1 patch is stored as
                    // (1.0, 1.1).
                    foreach (var prePatch in patchFile.PrePatches)
                    {
                        var versionRange = new Tuple<Version, Version>(prePatch.Key, patch.GameVersion);

                        file.PostPatches.Add(new KeyValuePair<Tuple<Version, Version>, string>( versionRange, prePatch.Value));
                    }
                }
            }

            // Once any patch has been merged, the manifest becomes Composite. ApplyPatch still
            // accepts it, but SaveToXml does not.
            GameVersion = patch.GameVersion;
            ManifestType = GameManifest.cManifestTypeComposite;
        }

        /// <summary>
        /// Linear, case-insensitive search by name that returns the first match or null. Names
        /// differing only by case resolve to the earlier entry.
        /// </summary>
        public GameManifestFile FindFile( string name )
        {
            foreach (GameManifestFile file in Files)
            {
                if (file.Filename.Equals(name, StringComparison.OrdinalIgnoreCase ))
                {
                    return file;
                }
            }

            return null;
        }
        

        /// <summary>
        /// Builds a Patch manifest from oldManifest to newManifest without modifying either input.
        /// File objects from newManifest are added by reference.
        /// </summary>
        public static GameManifest DiffManifests( GameManifest oldManifest, GameManifest newManifest )
        {
            if ( (oldManifest.ManifestType != GameManifest.cManifestTypeFull) && (oldManifest.ManifestType != GameManifest.cManifestTypeComposite) )
            {
                throw new InvalidOperationException(@"Cannot diff from an old manifest of type " + oldManifest.ManifestType);
            }

            if ((newManifest.ManifestType != GameManifest.cManifestTypeFull) && (newManifest.ManifestType != GameManifest.cManifestTypeComposite) )
            {
                throw new InvalidOperationException(@"Cannot diff from a new manifest of type " + newManifest.ManifestType);
            }

            if (oldManifest.GameId != newManifest.GameId)
            {
                throw new InvalidOperationException(@"Cannot diff a manifest for game " + oldManifest.GameId + " against a manifest for game " + newManifest.GameId);
            }

            if (oldManifest.GameId != newManifest.GameId)
            {
                throw new InvalidOperationException(@"Cannot use a manifest for version " + oldManifest.GameVersion + " as the old manifest in a diff with a new manifest for version " + newManifest.GameVersion);
            }

            // The patch is at the new version with the old version as its base, so ApplyPatch on
            // oldManifest passes the version check.
            var patchManifest = new GameManifest(newManifest.GameId, newManifest.GameVersion);

            patchManifest.ManifestType = GameManifest.cManifestTypePatch;
            patchManifest.PatchBaseVersion = oldManifest.GameVersion;

            foreach (var dependency in newManifest.Dependencies)
            {
                if (!oldManifest.Dependencies.Contains(dependency))
                {
                    patchManifest.Dependencies.Add(dependency);
                }
            }

            foreach (var file in oldManifest.Files)
            {
                if (null != file.RemovedSince)
                {
                    continue;
                }

                GameManifestFile newManifestFile = newManifest.FindFile(file.Filename);

                if ((newManifestFile != null) && (null == newManifestFile.RemovedSince) )
                {
                    continue;
                }

                // A removal entry gets an empty checksum. Its RemovedSince comes from
                // newManifest's own marker if it has one, otherwise from the new version; a file
                // simply missing from a 1.2 manifest is marked removed since 1.2.
                var fileRemovedFromManifest = new GameManifestFile(file.Filename, string.Empty);
                
                fileRemovedFromManifest.RemovedSince = (newManifestFile == null) ? newManifest.GameVersion : newManifestFile.RemovedSince;

                patchManifest.Files.Add(fileRemovedFromManifest);
            }
            
            foreach (var file in newManifest.Files)
            {
                if (null != file.RemovedSince)
                {
                    continue;
                }

                // Files stamped unchanged since a version at or below the old one are skipped
                // without comparing checksums; for example, UnchangedSince 1.0 against an old
                // manifest at 1.1. The stamps come from ApplyPatch or from an unchangedsince
                // attribute in the XML.
                if ((null != file.UnchangedSince) && (file.UnchangedSince <= oldManifest.GameVersion))
                {
                    continue;
                }

                GameManifestFile oldManifestFile = oldManifest.FindFile(file.Filename);

                // Checksums are compared with ordinal string equality, so any difference,
                // including letter case, counts as a change.
                if ((oldManifestFile == null) || (oldManifestFile.Checksum != file.Checksum))
                {
                    patchManifest.Files.Add(file);
                }
            }

            return patchManifest;
        }

        public void ValidateAllFilesAsync( string directory, ValidateFilesComplete handler, object userState = null )
        {
            GameManifest.ValidateFilesAsync( directory, Files, handler, userState );
        }

        /// <summary>
        /// Returns at once while hashing runs on a thread-pool thread. The handler later receives
        /// the files whose SHA-256 hex digest under directory differs from Checksum, and its error
        /// argument is always null.
        /// </summary>
        public static void ValidateFilesAsync( string directory, List<GameManifestFile> files, ValidateFilesComplete handler, object userState = null )
        {
            // CreateOperation captures the caller's SynchronizationContext, so the completion
            // posted below runs there, for example on a UI thread, rather than on the worker
            // thread.
            var asyncOp = AsyncOperationManager.CreateOperation(null);

            ThreadPool.QueueUserWorkItem(delegate
            {
                var invalidFiles = new List<GameManifestFile>();

                foreach (var file in files)
                {
                    if (null != file.Checksum)
                    {
                        string hash = null;

                        // Any failure to hash, such as a missing or locked file, leaves hash null
                        // and marks the file invalid instead of aborting the scan.
                        try
                        {
                            hash = Hashing.SHA256_Hex_File(Path.Combine(directory, file.Filename));
                        }
                        catch (Exception) { }
                        
                        if ((hash == null) || (file.Checksum != hash))
                        {
                            invalidFiles.Add(file);
                        }
                    }
                }

                // Posts the result to the captured context once and ends the async operation.
                asyncOp.PostOperationCompleted( delegate(object a)
                {
                    handler.Invoke(invalidFiles, null, userState);

                }, null);
            });
        }

        /// <summary>
        /// One manifest entry: a live entry has a Checksum and a removed one has RemovedSince set.
        /// BasePackage and BasePackageVersion name the version whose package holds the whole file.
        /// </summary>
        public class GameManifestFile
        {
            public string Filename                                  { get; set; }
            public string Checksum                                  { get; set; }
            public string BasePackage                               { get; set; }
            public Version BasePackageVersion                       { get; set; }
            /// <summary>
            /// Read from XML, each entry pairs a from version with a package name; ApplyPatch turns
            /// them into PostPatches ranges ending at the patch's version.
            /// </summary>
            public List<KeyValuePair< Version, string > > PrePatches;
            /// <summary>
            /// Filled only by ApplyPatch, with one (from, to) version range per merged pre-patch,
            /// accumulated across successive patches.
            /// </summary>
            public List<KeyValuePair< Tuple<Version, Version>, string > > PostPatches;
            public Version UnchangedSince                           { get; set; }
            public Version RemovedSince                             { get; set; }

            public GameManifestFile( string filename, string checksum = null )
            {
                Filename = filename;
                Checksum = checksum;
                PrePatches = new List<KeyValuePair<Version, string>>();
                PostPatches = new List<KeyValuePair<Tuple<Version, Version>, string>>();
            }
        }

        /// <summary>
        /// Callback for ValidateFilesAsync, invoked on the context captured when validation
        /// started.
        /// </summary>
        public delegate void ValidateFilesComplete(List<GameManifestFile> invalidFiles, Exception error, object userState);
    }
}
