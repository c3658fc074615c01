namespace IxriNo.ApplicationServicing.Manifest
{
    /// <summary>
    /// Defines an interface for a type that describes a file that is intended to be installed as part of an application
    /// </summary>
    public interface IManifestFile : IManifestEntry
    {
        /// <summary>
        /// The relative path to the file
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// The name of the file
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// The extension of the file, including the leading '.'
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// A description of what the file is
        /// </summary>
        string FileType { get; }

        /// <summary>
        /// The checksum of the file within the target state
        /// </summary>
        string Checksum { get; }
    }
}
