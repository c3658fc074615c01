/*
 * Opens files through System.IO.File, with shared read access for reading and exclusive access for
 * writing, and builds both copy methods on those two openers. Each copy opens the source before
 * the destination and disposes them in reverse order. The overwriteExisting flag picks between
 * FileMode.Create and FileMode.CreateNew for the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Utilities.IO;


namespace IxriNo.Utilities.Abstractions
{
	/// <summary>
	/// Basic file I/O provider.
	/// </summary>
	public class FileIo : IFileIo
	{
		/// <inheritdoc />
		public bool Exists(string path)
		{
			return File.Exists(path);
		}


		/// <inheritdoc />
		public Stream OpenRead(string path)
		{
			// Other readers may open the same file at once, but writers are shut out;
			// FileMode.Open throws if the file is absent.
			return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <inheritdoc />
		public Stream OpenWrite(string path, FileMode mode = FileMode.Create)
		{
			// FileShare.None keeps every other handle out of the file while this stream is open.
			return File.Open(path, mode, FileAccess.Write, FileShare.None);
		}


		/// <inheritdoc />
		public void CopyFile(string source, string destination, bool overwriteExisting = false)
		{
			using (Stream sourceFile = OpenRead(source))
			{
				// CreateNew throws when the destination exists, so an existing file is kept unless
				// overwriteExisting is true; because the source is opened first, a missing source
				// fails before any destination is created.
				using (Stream destinationFile = OpenWrite(destination, overwriteExisting ? FileMode.Create : FileMode.CreateNew))
				{
					sourceFile.CopyTo(destinationFile);
				}
			}
		}

		/// <inheritdoc />
		public async Task CopyFileAsync(string source, string destination, bool overwriteExisting = false, IProgress<long>? progress = null, CancellationToken cancellationToken = default)
		{
			using (Stream sourceFile = OpenRead(source))
			{
				using (Stream destinationFile = OpenWrite(destination, overwriteExisting ? FileMode.Create : FileMode.CreateNew))
				{
					// Calls the CopyToAsync overload from IxriNo.Utilities.IO that takes
					// progress and cancellation.
					await sourceFile.CopyToAsync(destinationFile, progress, cancellationToken).ConfigureAwait(false);
				}
			}
		}
	}
}
