/*
 * Treats a whole seekable stream or file as a root container that has no header of its own.
 * Reading fills its children from the full stream length, and writing emits only the children,
 * each with its own header. The chunk factory type argument decides which chunk classes are built
 * for top-level chunks.
 */
using System;
using System.IO;

namespace IxriNo.TALROVEX.Chunks
{
    public class ChunkedFile<TChunkFactory> : ContainerChunk<TChunkFactory> where TChunkFactory : IChunkFactory, new()
    {
        /// <summary>
        /// The root has no header, so asking for its chunk type throws.
        /// </summary>
        public override uint ChunkType => throw new InvalidOperationException();

        public string Filename { get; }

        public static ChunkedFile<TChunkFactory> Open(string filename)
        {
            using (var fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return FromStream(Path.GetFileName(filename), fs);
            }
        }

        public static ChunkedFile<TChunkFactory> FromStream(string filename, Stream source)
        {
            ChunkedFile<TChunkFactory> cf = new ChunkedFile<TChunkFactory>(filename);

            ReadFromStream(source, cf);

            return cf;
        }

        protected static void ReadFromStream(Stream source, ChunkedFile<TChunkFactory> chunkedFile)
        {
            // Seeking is required because the read starts from position zero and the child reads
            // compare and move stream positions.
            if (!source.CanRead || !source.CanSeek) { throw new ArgumentException("Source stream must support seeking and reading"); }

            source.Position = 0;

            chunkedFile.Read(source, (uint)source.Length);
        }

        protected ChunkedFile(string filename) : base("ChunkedFile")
        {
            Filename = filename;
        }

        public void Save(string filePath)
        {
            using (var fs = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Write(fs);
            }
        }

        public override void Write(Stream dest)
        {
            foreach (IChunk c in Children)
            {
                c.Write(dest);
            }
        }
    }
}
