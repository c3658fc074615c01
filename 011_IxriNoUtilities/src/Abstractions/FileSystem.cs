/*
 * Passes file and directory queries straight to the System.IO File and Directory static methods
 * behind an interface. TryDeleteFile sorts exceptions into rethrown misuse and a false result. The
 * file enumerators add an optional predicate on top of the system enumeration.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace IxriNo.Utilities.Abstractions
{
	/// <summary>
	/// Basic implementation of the <see cref="IFileSystem"/> interface.
	/// </summary>
	public class FileSystem : IFileSystem
	{
		/// <inheritdoc />
		public bool FileExists(string path)
		{
			return File.Exists(path);
		}

		/// <inheritdoc />
		public void DeleteFile(string path)
		{
			File.Delete(path);
		}

		/// <inheritdoc />
		public bool TryDeleteFile(string path)
		{
			// File.Delete does not throw for a missing file, so that case returns true.
			// ArgumentException, which also covers ArgumentNullException, is rethrown; any other
			// failure returns false.
			try
			{
				File.Delete(path);
				return true;
			}
			catch (ArgumentException)
			{
				// Incorrect usage, so throw unexpected error rather than continue regardless.
				throw;
			}
			catch
			{
				// Expected failures such as file in use or no permission will fall through to here.
			}

			return false;
		}


		/// <inheritdoc />
		public bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}


		/// <inheritdoc />
		public IEnumerable<string> EnumerateDirectories(string path)
		{
			return Directory.EnumerateDirectories(path);
		}

		/// <inheritdoc />
		public IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			return Directory.EnumerateDirectories(path, searchPattern, searchOption);
		}


		/// <inheritdoc />
		public IEnumerable<string> EnumerateFiles(string path, Predicate<string>? filterPredicate = null)
		{
			// Being an iterator, this runs nothing, not even Directory.EnumerateFiles and its path
			// checks, until the first MoveNext, so a bad path throws during enumeration rather
			// than at the call.
			foreach (string file in Directory.EnumerateFiles(path))
			{
				// A null predicate yields every file; otherwise the predicate receives each path
				// as the system returns it.
				if ((filterPredicate == null) || filterPredicate(file))
				{
					yield return file;
				}
			}
		}

		/// <inheritdoc />
		public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly, Predicate<string>? filterPredicate = null)
		{
			// The search pattern filters first, so the predicate only sees names that already
			// match it.
			foreach (string file in Directory.EnumerateFiles(path, searchPattern, searchOption))
			{
				if ((filterPredicate == null) || filterPredicate(file))
				{
					yield return file;
				}
			}
		}


		/// <inheritdoc />
		public IEnumerable<string> EnumerateFileSystemEntries(string path)
		{
			return Directory.EnumerateFileSystemEntries(path);
		}

		/// <inheritdoc />
		public IEnumerable<string> EnumerateFileSystemEntries(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
		{
			return Directory.EnumerateFileSystemEntries(path, searchPattern, searchOption);
		}
	}
}
