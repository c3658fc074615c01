/*
 * A FileArchiveBase subclass that can hold an ICompressionAlgorithm; the parameterless constructor
 * leaves the algorithm null.
 */
using System.Collections.Generic;

namespace IxriNo.Utilities.IO.Compression
{
    public class TarFileArchive : FileArchiveBase
    {
        private readonly ICompressionAlgorithm mAlgorithm;

        public TarFileArchive()
        { }

        public TarFileArchive(ICompressionAlgorithm algorithm)
        {
            mAlgorithm = algorithm;
        }

        public override IReadOnlyList<IFileArchiveEntry> Files { get; }
    }
}
