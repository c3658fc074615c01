/*
 * Opens a definition file as a chunked file read with SubSystemFactory. Definitions is its first
 * top-level child of type 257, and it is null when no such child exists or that child is not a
 * DefinitionSubSystem.
 */
using System.Linq;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class DefinitionFile
    {
        private readonly ChunkedFile<SubSystemFactory> mChunkedFile;

        public string Filename => mChunkedFile.Filename;
        public Chunk RootChunk => mChunkedFile;
        public DefinitionSubSystem Definitions => mChunkedFile.Children.FirstOrDefault(c => c.ChunkType == DefinitionSubSystem.cChunkType) as DefinitionSubSystem;

        public static DefinitionFile Open(string filename)
        {
            return new DefinitionFile(ChunkedFile<SubSystemFactory>.Open(filename));
        }

        internal DefinitionFile(ChunkedFile<SubSystemFactory> chunkedFile)
        {
            mChunkedFile = chunkedFile;
        }
    }
}
