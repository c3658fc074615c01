/*
 * Builds a patch archive by comparing an old and a new mix archive by file name, ignoring case.
 * Names only in the old archive become removals, and names only in the new archive or files whose
 * content differs become updates. The result holds those files from the new archive plus an
 * in-memory .ixrino.patch JSON list, which MixArchivePatcher reads when applying the patch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using IxriNo.Utilities;
using IxriNo.Utilities.Extensions;
using IxriNo.Utilities.IO;

namespace IxriNo.TALROVEX.Mix
{
    public static class Patcher
    {

        private static bool IsPatchArchive(MixArchive archive)
        {
            // Names match case-sensitively here, and they are the same names MixArchivePatcher
            // looks for.
            return archive.MixFiles.Any(f => f.FileName.Equals(".ixrino.patch") || f.FileName.Equals(".bhppatch") || f.FileName.Equals("rmpdata"));
        }

        public static MixArchive CreatePatch(MixArchive oldArchive, MixArchive newArchive)
        {
            if (oldArchive is null || newArchive is null) { throw new ArgumentNullException(); }

            if (IsPatchArchive(oldArchive) || IsPatchArchive(newArchive))
            {
                throw new ArgumentException("Cannot create a patch to or from a patch archive");
            }

            // Removal and addition checks ignore case, as does the changed-file check below.
            var removedFiles = oldArchive.MixFiles
                .Where(f => !newArchive.MixFiles.Any(nf => nf.FileName.EqualsOrdinalIgnoreCase(f.FileName)));

            var updatedFiles = new List<MixArchiveFileBase>();

            // Files that are new to the archive come first, then changed files in the new
            // archive's order.
            updatedFiles.AddRange(
                newArchive.MixFiles.Where(f => !oldArchive.MixFiles.Any(of => of.FileName.EqualsOrdinalIgnoreCase(f.FileName))));

            foreach (var file in newArchive.MixFiles)
            {
                MixArchiveFileBase oldFile = oldArchive.MixFiles.FirstOrDefault(f => f.FileName.EqualsOrdinalIgnoreCase(file.FileName));

                if (oldFile is not null)
                {
                    if (!AreFilesIdentical(oldFile, file))
                    {
                        updatedFiles.Add(file);
                    }
                }
            }

            // The constructor copies the names here, which also runs the removal query. The patch
            // list file is added only afterwards, so the list never names itself.
            var patchInfo = new PatchInfoDtoV2(
                removedFiles.Select(f => f.FileName),
                updatedFiles.Select(f => f.FileName));

            var patchInfoFile = new MixArchiveFileInMemory(".ixrino.patch");

            StreamIO.WriteString(patchInfoFile.Stream, JsonSerializer.Serialize(patchInfo));

            updatedFiles.Add(patchInfoFile);

            return new MixArchive(updatedFiles);
        }

        private static bool AreFilesIdentical(MixArchiveFileBase file1, MixArchiveFileBase file2)
        {

            // Different sizes end the check at once. Otherwise both streams are compared in blocks
            // of up to 10240 bytes, so a 25000-byte file takes blocks of 10240, 10240 and 4520.
            if (file1.FileSize != file2.FileSize)
            {
                return false;
            }

            using (var s1 = file1.OpenRead())
            using (var s2 = file2.OpenRead())
            {
                byte[] data1 = new byte[10240];

                byte[] data2 = new byte[data1.Length];

                long remainingBytes = file1.FileSize;

                while (remainingBytes != 0)
                {
                    int length = (remainingBytes > data1.Length) ? data1.Length : (int)remainingBytes;

                    s1.ReadAtLeast(data1.AsSpan(0, length), length, throwOnEndOfStream: false);
                    s2.ReadAtLeast(data2.AsSpan(0, length), length, throwOnEndOfStream: false);

                    remainingBytes -= length;

                    if (!data1.SequenceEqual(data2))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

    }
}
