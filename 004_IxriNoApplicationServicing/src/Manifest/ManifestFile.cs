/*
 * Describes one file to install: its path, type name and checksum, which are all required, plus
 * any packages inherited from ManifestEntryBase. FileName and Extension are computed once from the
 * path.
 */
using System;
using System.IO;

namespace IxriNo.ApplicationServicing.Manifest
{
    /// <summary>
    /// Manifest of a file to download
    /// </summary>
    public class ManifestFile : ManifestEntryBase, IManifestFile
    {
        public ManifestFile(string filePath, string fileType, string checksum)
        {
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            FileType = fileType ?? throw new ArgumentNullException(nameof(fileType));
            Checksum = checksum ?? throw new ArgumentNullException(nameof(checksum));
            // Both are taken from FilePath here, for example "data/a.mix" gives FileName "a.mix"
            // and Extension ".mix".
            FileName = Path.GetFileName(FilePath);
            Extension = Path.GetExtension(FilePath);
        }

        public string FilePath { get; }

        public string FileName { get; }

        public string Extension { get; }

        public string FileType { get; }

        public string Checksum { get; }
    }
}
