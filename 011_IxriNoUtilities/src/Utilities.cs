/*
 * General helpers: LogError appends exception reports to errors.log in the documents folder,
 * serialised by a lock; GetFilesList lists a tree's files relative to its root while skipping .svn
 * and .git folders; CopyDirectory copies or moves a tree, and CopyDirectoryAsync runs it on the
 * thread pool, posting the outcome through an AsyncOperation so the callback runs on the calling
 * context. Browser-opening and copy-cleanup failures are recorded through LogError instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxriNo.Utilities.Extensions;
using System.Threading;
using System.ComponentModel;

namespace IxriNo.Utilities
{
    public static class Utilities
    {
        /// <summary>
        /// One shared lock keeps concurrent callers from interleaving their entries or colliding
        /// while appending to the log file.
        /// </summary>
        private static object ms_errorLogLock = new object();
        static public void LogError(Exception e)
        {
            lock (ms_errorLogLock)
            {
                string folder = OperatingSystemApi.GetDocumentsFolder();
                Directory.CreateDirectory(folder);

                using (StreamWriter LogFile = File.AppendText(Path.Combine(folder, "errors.log")))
                {
                    DateTime now = DateTime.Now;
                    LogFile.WriteLine("");
                    LogFile.WriteLine("");
                    LogFile.WriteLine("--------------------------------------------------");
                    // Parts are not zero-padded, so 09:05:03 is written as "9:5:3".
                    LogFile.WriteLine(now.Year + "/" + now.Month + "/" + now.Day + " " + now.Hour + ":" + now.Minute + ":" + now.Second);
                    // Reading these properties triggers CurrentApplication's one-time load.
                    LogFile.WriteLine("Application version: " + CurrentApplication.Version + " " + CurrentApplication.Filename);
                    LogFile.WriteLine("--------------------------------------------------");
                    LogFile.WriteLine("");
                    LogFile.WriteLine("An exception of type " + e.GetType() + " occurred.");
                    LogFile.WriteLine("    Message: " + e.Message);
                    // When an inner exception exists, only its stack trace is logged; the outer
                    // exception's trace is omitted.
                    if (e.InnerException != null)
                    {
                        LogFile.WriteLine("    Inner Exception (" + e.InnerException.GetType() + ") " + e.InnerException.Message);
                        LogFile.WriteLine("    Stack Trace;");
                        LogFile.Write(e.InnerException.StackTrace + System.Environment.NewLine);
                    }
                    else
                    {
                        LogFile.WriteLine("    Stack Trace;");
                        LogFile.Write(e.StackTrace + System.Environment.NewLine);
                    }
                }
            }
        }

        /// <summary>
        /// Computes SHA256 hashcode for given file path.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        static public string ChecksumFile(String file)
        {
            return Hashing.Sha256HashFileAsHex(file);
        }

        /// <summary>
        /// Recursively enumerates a directory to find all files in a tree (non recursive result)
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="rootdirectory"></param>
        /// <returns></returns>
        static public List<string> GetFilesList(string directory, string rootdirectory=null)
        {
            // The first call fixes the root, so recursive calls strip the same prefix and every
            // path is relative to the top folder.
            if (null == rootdirectory ) rootdirectory = directory;
            List<string> result = new List<string>();

            var files = Directory.GetFiles(directory);
            foreach (string f in files)
            {
                // With root "C:\data" the file "C:\data\a\b.txt" becomes "\a\b.txt"; with root
                // "C:\data\" it becomes "a\b.txt". Paths not starting with the root have the root
                // text removed wherever it appears.
                result.Add(f.StartsWith(rootdirectory, StringComparison.Ordinal) ? f.Substring(rootdirectory.Length) : f.Replace(rootdirectory, ""));
            }

            var subdirectories = Directory.GetDirectories(directory);
            foreach (string d in subdirectories)
            {
                // exclude source control directories
                if (d.EndsWithOrdinal(".svn") || d.EndsWithOrdinal(".git")) continue;

                // Subfolder results are appended after the folder's own files, giving a
                // depth-first order.
                result.AddRange(GetFilesList(d, rootdirectory));
            }

            return result;
        }

        public static void CopyDirectory(string source, string destination, bool bMerge, bool bMove)
        {
            // Without merge the destination is wiped first; with merge existing files are kept and
            // same-named ones are overwritten below.
            if (Directory.Exists(destination) && !bMerge) Directory.Delete(destination, true);

            Directory.CreateDirectory(destination);
            var files = Directory.GetFiles(source);
            foreach (string f in files)
            {
                File.Copy(f, Path.Combine(destination, Path.GetFileName(f)), true);
            }
            var dirs = Directory.GetDirectories(source);
            foreach (string d in dirs)
            {
                var g = new DirectoryInfo(d).Name;
                Directory.CreateDirectory(Path.Combine(destination, g));
                // Recursive calls always pass bMove false, so only the outermost call deletes the
                // source, once, after the whole tree is copied.
                CopyDirectory(Path.Combine(source, g), Path.Combine(destination, g), bMerge, false);
            }
            try
            {
                // A failed delete is only logged, so the move counts as done; copy errors above
                // are not caught and reach the caller.
                if (bMove) 
                    Directory.Delete(source, true);
            }
            catch (Exception e)
            {
                LogError(new Exception("Successfully copied directory to new location but failed to delete source directory...", e));
            }
        }
        public delegate void MoveDirectoryComplete(Exception error);
        public static void CopyDirectoryAsync(string source, string destination, bool bMerge, bool bMove, MoveDirectoryComplete callback)
        {
            // Created on the calling thread so the completion callback is posted to that thread's
            // synchronization context.
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);

            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                try
                {
                    CopyDirectory(source, destination, bMerge, bMove);
                }
                catch (Exception ex)
                {
                    var thisex = ex;
                    // Exactly one completion is posted per call: the error here, or null below on
                    // success.
                    asyncOp.PostOperationCompleted((o2) =>  callback(thisex), null);
                    return;
                }

                asyncOp.PostOperationCompleted((o2) => callback(null), null);
            }, null);
        }

        /// <summary>
        /// Checks the url is valid and trys to open it in the system browser
        /// </summary>
        /// <param name="uri">The uri you wish to launch.</param>
        /// <returns></returns>
        public static bool OpenBrowserURL(string uri)
        {
            // Null, relative or malformed strings return false without trying to launch anything.
            return null != uri && Uri.IsWellFormedUriString(uri, UriKind.Absolute) && OpenBrowserURL(new Uri(uri));
        }

        /// <summary>
        /// Opens a url in the systems default browser
        /// </summary>
        /// <param name="uri">The uri you wish to launch.</param>
        /// <returns></returns>
        public static bool OpenBrowserURL(System.Uri uri)
        {
            if (uri != null)
            {
                try
                {
                    // Any launch failure is logged and turned into a false result.
                    System.Diagnostics.Process.Start(uri.AbsoluteUri);
                    return true;
                }
                catch (Exception e)
                {
                    LogError(e);
                }
            }

            return false;
        }
    }
}
