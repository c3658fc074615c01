using System;
using System.IO;

namespace IxriNo.Utilities
{
    /// <summary> RAII class for an automatically-cleaned-up temporary file. </summary>
    public sealed class TemporaryFile : IDisposable
    {
        /// <summary> Gets the full path to the temporary file. </summary>
        public string? Filename { get; private set; }

        /// <summary> Initializes a new instance of the <see cref="TemporaryFile"/> class. </summary>
        public TemporaryFile()
        {
            // The file already exists and is empty once the constructor returns.
            Filename = OperatingSystemApi.GetTemporaryFileName();
        }

        /// <summary> Releases unmanaged resources and performs other cleanup operations </summary>
        ~TemporaryFile()
        {
            Dispose(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // From the finalizer nothing is deleted, so a TemporaryFile that is never disposed
            // leaves its file behind.
            if (!disposing)
            {
                return;
            }

            if (Filename != null && File.Exists(Filename))
            {
                try
                {
                    File.Delete(Filename);
                    // The name is only cleared once the delete succeeds, so a failed delete can be
                    // retried by a later Dispose.
                    Filename = null;
                }
                catch
                {
                    // Don't care
                }
            }
        }

        /// <summary>
        /// Tries to make the file permanent by moving it to another path.
        /// </summary>
        /// <param name="destinationPath">Path to move the file to.</param>
        /// <param name="overwrite">A value indicating whether an existing file should be overwritten.</param>
        /// <returns>True if the file has been moved to the new location; false otherwise.</returns>
        public bool MakePermanent(string destinationPath, bool overwrite)
        {
            try
            {
                if (File.Exists(destinationPath))
                {
                    if (!overwrite)
                    {
                        return false;
                    }

                    // Deleting and then moving is not atomic; if the move fails, the old
                    // destination is already gone.
                    File.Delete(destinationPath);
                }

                File.Move(Filename!, destinationPath);
                // After the move, Dispose must not touch the file, since it now lives at the new
                // path.
                Filename = null; // don't delete the file on dispose anymore
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
