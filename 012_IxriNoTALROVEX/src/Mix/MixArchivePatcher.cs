/*
 * Applies patch archives to one target mix archive. Initialise binds the target, ApplyPatch reads
 * the patch's file list and rebuilds the target's entry list from it, and Commit saves the result.
 * The file list comes from a JSON file named .ixrino.patch or .bhppatch, or, failing those, from a
 * binary rmpdata file. A lock guards the bound archive in Initialise, ApplyPatch and Dispose, and
 * the patcher disposes only an archive it opened from a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using IxriNo.Utilities;
using IxriNo.Utilities.IO;

namespace IxriNo.TALROVEX.Mix
{
    public sealed class MixArchivePatcher : IMixPatcher
    {
        private readonly object mLock = new object();

        private MixArchive mArchive;
        private bool mShouldDisposeArchive;

        public void Initialise(string targetArchivePath)
        {
            lock (mLock)
            {
                Initialise(new MixArchive(targetArchivePath));
                // This is set after the inner call because that call resets the flag to false. The
                // lock is re-entrant, so the nested lock on the same object does not block.
                mShouldDisposeArchive = true;
            }
        }

        public void Initialise(MixArchive targetArchive)
        {
            lock (mLock)
            {
                // Binding is allowed again only after Dispose has cleared the archive.
                if (mArchive is not null)
                {
                    throw new InvalidOperationException("Cannot initialise a MixArchivePatcher which has already been initialised");
                }

                mArchive = targetArchive;
                mShouldDisposeArchive = false;
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                if (mShouldDisposeArchive) { mArchive.Dispose(); }
                mArchive = null;
            }
        }

        public void ApplyPatch(string patchArchivePath) => ApplyPatch(new MixArchive(patchArchivePath));

        public void ApplyPatch(IFileArchive patchArchive)
        {
            if (patchArchive is null) { throw new ArgumentNullException(nameof(patchArchive)); }

            // The file list is read before the lock is taken, so a patch without one throws before
            // the target is touched.
            if (!TryLoadPatchInfo(patchArchive, out var patchInfo))
            {
                throw new InvalidOperationException("Cannot find patch information in given archive");
            }

            lock (mLock)
            {
                if (mArchive is null)
                {
                    throw new InvalidOperationException("Cannot apply a patch using a MixArchivePatcher which has not been initialised");
                }

                // Edits go to a copy of the entry list, and the target changes only in the final
                // ReplaceFiles call, so a patch that fails midway leaves the target as it was.
                var newFileArchive = new List<IFileArchiveEntry>(mArchive.MixFiles);

                foreach (var removedFilename in patchInfo.FilesToRemove)
                {
                    // Names match ignoring case, and only the first match is removed; names not
                    // found in the target are ignored.
                    var removal = newFileArchive.FirstOrDefault(f => f.FileName.Equals(removedFilename, StringComparison.OrdinalIgnoreCase));

                    if (removal is not null)
                    {
                        newFileArchive.Remove(removal);
                    }
                }

                foreach (var newFilename in patchInfo.UpdatedFiles)
                {
                    var newSource = patchArchive.Files.FirstOrDefault(f => f.FileName.Equals(newFilename, StringComparison.OrdinalIgnoreCase));

                    if (newSource is null)
                    {
                        throw new IOException("Patch archive is invalid, missing content for updated file " + newFilename);
                    }

                    // An updated file replaces the existing entry of the same name, or is added as
                    // new; either way it goes to the end. Example: entries a, b, c, with b removed
                    // and A and d updated, become c, A, d.
                    var oldSource = newFileArchive.FirstOrDefault(f => f.FileName.Equals(newFilename, StringComparison.OrdinalIgnoreCase));

                    if (oldSource is not null)
                    {
                        newFileArchive.Remove(oldSource);
                    }

                    newFileArchive.Add(newSource);
                }

                // Patch entries that are not already mix files are wrapped so the target can hold
                // them.
                mArchive.ReplaceFiles(newFileArchive.Select(MixArchiveWrappedFile.WrapFileIfRequired));
            }
        }

        public void Commit() => mArchive.Save();

        private bool TryLoadPatchInfo(IFileArchive fileArchive, out IPatchInfo patchInfo)
        {
            // The list file's name matches case-sensitively here, unlike the file names inside the
            // list, and the JSON names are tried before the binary one.
            var patchInfoFile = fileArchive.Files.FirstOrDefault(f => f.FileName.Equals(".ixrino.patch"));

            if (patchInfoFile is null)
            {
                patchInfoFile =
                    fileArchive.Files.FirstOrDefault(f => f.FileName.Equals(".bhppatch"));
            }

            if (patchInfoFile is not null)
            {
                patchInfo = ParsePatchInfo(patchInfoFile);

                return true;
            }

            patchInfoFile =
                fileArchive.Files.FirstOrDefault(f => f.FileName.Equals("rmpdata"));

            if (patchInfoFile is not null)
            {
                patchInfo = ParseLegacyPatchInfo(patchInfoFile);

                return true;
            }

            patchInfo = null;
            return false;
        }

        private static IPatchInfo ParsePatchInfo(IFileArchiveEntry patchInfo)
        {
            using (var s = patchInfo.OpenRead())
            {
                return JsonSerializer.Deserialize<PatchInfoDtoV2>(s);
            }
        }

        private static IPatchInfo ParseLegacyPatchInfo(IFileArchiveEntry patchInfo)
        {
            using (var s = patchInfo.OpenRead())
            {
                return PatchInfoDtoV1.Parse(s);
            }
        }
    }
}
