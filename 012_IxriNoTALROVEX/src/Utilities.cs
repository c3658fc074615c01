using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxriNo.TALROVEX.Mix;
using IxriNo.Utilities.Extensions;

namespace IxriNo.TALROVEX
{
    public static class Utilities
    {
        /// <summary>
        /// Gets the active stream of a file if it exists in any of the registered MIX archives. Searched in the same priority as Generals
        /// </summary>
        /// <param name="filename">The name and extension of the file to find</param>
        /// <param name="dataFolder">The directory that contains the MIX archives</param>
        /// <returns>The stream to the file if it exists in any of the MIX archives, or null if it could not be found.</returns>
        public static Stream GetActiveFile(string filename, string dataFolder)
        {
            // With no extra archives, only loose files and the archives on disk in dataFolder are
            // searched.
            return GetActiveFile(filename, dataFolder, new List<MixArchive>());
        }

        /// <summary>
        /// Gets the active stream of a file if it exists in any of the registered MIX archives. Searched in the same priority as Generals
        /// </summary>
        /// <param name="filename">The name and extension of the file to find</param>
        /// <param name="dataFolder">The directory that contains the MIX archives</param>
        /// <param name="archives">Additional MIX archives that can override the default data folder files</param>
        /// <returns>The stream to the file if it exists in any of the MIX archives, or null if it could not be found.</returns>
        /// <exception cref="IOException">When any of the MIX archives cannot be parsed</exception>
        public static Stream GetActiveFile(string filename, string dataFolder, IReadOnlyList<MixArchive> archives)
        {
            // The game prioritizes loose files first
            if (File.Exists(Path.Combine(dataFolder, filename)))
                return File.OpenRead(Path.Combine(dataFolder, filename));

            // Search order is loose file, then always3.dat, then always2.dat, then always.dat. The
            // first match wins and later archives are skipped.
            Stream file = null;

            // Is Zero Hour - read always3 second
            MixArchive archive = archives.FirstOrDefault(a => Path.GetFileName(a.Filename).EqualsOrdinalIgnoreCase("always3.dat"));
            // A supplied archive with this name replaces the one on disk. If the file is not in
            // the supplied archive, the disk copy is not searched.
            if (archive != null)
                file = OpenFileFromArchive(archive, filename);
            else if (File.Exists(Path.Combine(dataFolder, "always3.dat")))
            {
                // The archive opened here is disposed at the end of the using block, so the entry
                // is copied into memory before the archive closes.
                using (MixArchive downloadsArchive = new MixArchive(Path.Combine(dataFolder, "always3.dat")))
                    file = GetActiveFile_CopyToMemoryStream(downloadsArchive, filename);
            }

            // Generals likes to check always2 second        
            archive = archives.FirstOrDefault(a => Path.GetFileName(a.Filename).EqualsOrdinalIgnoreCase("always2.dat"));
            // Generals requires two checks as well for always2
            if (file == null && archive != null)
                file = OpenFileFromArchive(archive, filename);
            else if (file == null && File.Exists(Path.Combine(dataFolder, "always2.dat")))
            {
                using (MixArchive downloadsArchive = new MixArchive(Path.Combine(dataFolder, "always2.dat")))
                    file = GetActiveFile_CopyToMemoryStream(downloadsArchive, filename);
            }

            // Generals likes to check always 3rd
            archive = archives.FirstOrDefault(a => Path.GetFileName(a.Filename).EqualsOrdinalIgnoreCase("always.dat"));
            // Generals requires two checks as well for always
            if (file == null && archive != null)
                file = OpenFileFromArchive(archive, filename);
            else if (file == null && File.Exists(Path.Combine(dataFolder, "always.dat")))
            {
                using (MixArchive downloadsArchive = new MixArchive(Path.Combine(dataFolder, "always.dat")))
                    file = GetActiveFile_CopyToMemoryStream(downloadsArchive, filename);
            }

            // Returns null when the file is in neither a loose file nor any of the three archives.
            return file;
        }

        /// <summary>
        /// Returns null when the archive has no entry with this name. Otherwise the caller owns the
        /// returned MemoryStream.
        /// </summary>
        private static MemoryStream GetActiveFile_CopyToMemoryStream(MixArchive archive, string filename)
        {
            using (Stream s = OpenFileFromArchive(archive, filename))
            {
                if (s != null)
                {
                    MemoryStream file = new MemoryStream();
                    s.CopyTo(file);
                    file.Seek(0, SeekOrigin.Begin);
                    return file;
                }
            }

            return default;
        }

        /// <summary>
        /// Opens the file from the archive
        /// </summary>
        /// <param name="archive">The archive to search</param>
        /// <param name="filename">The filename of a file contained in the archive.</param>
        /// <returns></returns>
        public static Stream OpenFileFromArchive(MixArchive archive, string filename)
        {
            if (archive is null)
                throw new ArgumentNullException(nameof(archive));

            // Names are compared ordinally and ignoring case. If names repeat, the first entry in
            // MixFiles wins.
            MixArchiveFileBase file = archive.MixFiles.FirstOrDefault(f => f.FileName.EqualsOrdinalIgnoreCase(filename));

            // Returns null when no entry matches.
            return file?.OpenRead();
        }

        /// <summary>
        /// Determines if a MIX archive contains a specific filename.
        /// </summary>
        /// <param name="archive">The archive containing the file.</param>
        /// <param name="filename">The name of the file.</param>
        /// <returns>True if the filename exists in the archive.</returns>
        public static bool MixArchiveContainsFile(MixArchive archive, string filename)
        {
            if (archive is null)
                throw new ArgumentNullException(nameof(archive));

            // Uses the same case-insensitive match as OpenFileFromArchive, so the two methods
            // agree on whether a file is present.
            return archive.MixFiles.Any(f => f.FileName.EqualsOrdinalIgnoreCase(filename));
        }
    }
}
