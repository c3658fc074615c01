namespace IxriNo.Utilities.IO
{
    /// <summary>
    /// Progress of extracting one file from an archive.
    /// </summary>
    public class FileArchiveExtractProgress
    {
        public string FilePath { get; }
        public long BytesExtracted { get; }
        public long BytesToExtract { get; }

        public FileArchiveExtractProgress(string filePath, long bytesExtracted, long bytesToExtract)
        {
            FilePath = filePath;
            BytesExtracted = bytesExtracted;
            BytesToExtract = bytesToExtract;
        }
    }

    /// <summary>
    /// Progress of extracting a list of files, summed over the whole list.
    /// </summary>
    public class FileArchiveBatchExtractProgress
    {
        public long TotalBytesExtracted { get; }
        public long TotalBytesToExtract { get; }

        public FileArchiveBatchExtractProgress(long totalBytesExtracted, long totalBytesToExtract)
        {
            TotalBytesExtracted = totalBytesExtracted;
            TotalBytesToExtract = totalBytesToExtract;
        }
    }
}
