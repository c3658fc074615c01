/*
 * Places each test under a new hyphen-free GUID in the temp path's ixrino-tests folder so tests do
 * not share files, and joins relative names onto it.
 */
using System;
using System.IO;

namespace IxriNo.Tests
{
    /// <summary>
    /// A fresh folder under the system's temporary folder, deleted on dispose.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ixrino-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string relativePath)
        {
            return System.IO.Path.Combine(Path, relativePath);
        }

        public void Dispose()
        {
            // An IOException, such as one from a file still open, is swallowed so cleanup cannot
            // fail a test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
