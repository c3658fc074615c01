using System;
using System.IO;
using System.Collections.Generic;


namespace IxriNo.Utilities.Abstractions
{
	/// <summary>
	/// File system queries and deletions behind an interface so callers can be run against a substitute file system.
	/// </summary>
	public interface IFileSystem
	{
		bool FileExists(string path);
		void DeleteFile(string path);
		/// <summary>
		/// Returns false instead of throwing when the file could not be deleted.
		/// </summary>
		bool TryDeleteFile(string path);

		bool DirectoryExists(string path);
		IEnumerable<string> EnumerateDirectories(string path);
		IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly);

		IEnumerable<string> EnumerateFiles(string path, Predicate<string> filterPredicate = null);
		IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly, Predicate<string> filterPredicate = null);

		IEnumerable<string> EnumerateFileSystemEntries(string path);
		IEnumerable<string> EnumerateFileSystemEntries(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly);
	}
}
