/*
 * Extracts and creates zip archives with SharpZipLib on thread-pool threads, posting progress and
 * completion through an AsyncOperation so callbacks run on the caller's synchronization context.
 * Extraction tests the archive, counts the selected file entries and their sizes, checks that
 * every requested name exists, then writes each entry under the output folder through
 * GetEntryPath, which rejects paths leaving that folder. Creation writes the listed relative files
 * into a new archive at the highest compression level. Any exception becomes an error message
 * passed to the completion callback, which is posted once per call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace IxriNo.Utilities
{
    public static class Zip
    {
        public delegate void ExtractZipCompleted(string zipfile, string outputDirectory, bool bSuccess, string error, object userState);
        public delegate void ExtractZipProgressCallback(string zipfile,
            int nCurrentFile,
            string strCurrentFile,
            long nCurrentfileBytes,
            long nCurrentfileTotalBytes,
            int nTotalFiles,
            long nExtractedBytes,
            long nTotalBytes,
            object userState);
        public static void ExtractToDirectoryAsync(string zipfile, string outputDirectory, List<string> files, ExtractZipCompleted completedCallback, ExtractZipProgressCallback progressCallback = null, object userState = null)
        {
            // Created on the calling thread so callbacks are posted back to its context.
            AsyncOperation m_asyncOp = AsyncOperationManager.CreateOperation(null);

            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                string error = null;

                try
                {
                    // FileShare.Read lets other readers open the archive while it is being
                    // extracted.
                    using (ZipFile zip = new ZipFile(File.Open(zipfile, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        // enumerate the files - data, files, total
                        int fileindex=0;

                        // Makes disposing the ZipFile close the underlying file stream.
                        zip.IsStreamOwner = true;

                        // Tests the whole archive, data included, before anything is written, so a
                        // corrupt archive produces no output files.
                        if (!zip.TestArchive(true)) { throw new Exception("Zip archive appears to be corrupted"); }

                        int nFiles = 0;
                        long nTotalBytes = 0;
                        long nExtractedBytes = 0;

                        // First pass only totals the work; directory entries are skipped, and a
                        // null list selects every file.
                        foreach (ZipEntry entry in zip)
                        {
                            if (entry.IsFile)
                            {
                                if (null == files || files.Contains(entry.Name))
                                {
                                    nFiles++;
                                    nTotalBytes += entry.Size;
                                }
                            }
                        }

                        // Every requested name must match an entry: if the list names 3 files and
                        // the archive holds 2 of them, 2 != 3 and extraction stops. A name listed
                        // twice also fails, since its entry is counted once.
                        if (null != files && files.Count != nFiles) { throw new Exception("One or more of the expected files were not found in this archive"); }

                        ProgressHandler handler = null;

                        if (null != progressCallback )
                        {
                            string fname = null;
                            // The library reports bytes processed so far for the current entry, so
                            // the last value is kept to add only the increase: reports of 4048
                            // then 8096 for one file add 4048 each, and a new name resets the
                            // baseline to 0.
                            long nlast = 0;
                            handler = new ProgressHandler(delegate(object sender, ProgressEventArgs args)
                            {
                                if (fname != args.Name)
                                {
                                    fname = args.Name;
                                    nlast = 0;
                                }
                                nExtractedBytes += args.Processed - nlast;
                                nlast = args.Processed;

                                // post it
                                m_asyncOp.Post((s) => 
                                    progressCallback(zipfile,
                                        fileindex,
                                        args.Name,
                                        args.Processed,
                                        args.Target, 
                                        nFiles,
                                        nExtractedBytes,
                                        nTotalBytes,
                                        userState), null);
                            });
                        }

                        // The output folder is created even when no entries are selected.
                        System.IO.Directory.CreateDirectory(outputDirectory);
                        foreach (ZipEntry entry in zip)
                        {
                            if (entry.IsFile)
                            {                              
                                if (null == files
                                    || files.Contains(entry.Name))
                                {
                                    // A rejected entry throws here, ending extraction; files
                                    // written before it stay on disk.
                                    string entryPath = GetEntryPath(outputDirectory, entry.Name);
                                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                                    // File.Create overwrites an existing file at that path; with a
                                    // handler, progress events come at most about once per second.
                                    using (FileStream outfile = File.Create(entryPath))
                                        if(null != handler)
                                            StreamUtils.Copy(zip.GetInputStream(entry), outfile, new byte[4048], handler, TimeSpan.FromSeconds(1), null, entry.Name);
                                        else
                                            StreamUtils.Copy(zip.GetInputStream(entry), outfile, new byte[4048]);

                                    fileindex++;
                                }
                            }
                        }


                    }
                }
                catch (Exception ex)
                {
                    // Only the message is kept; the exception itself does not reach the callback.
                    error = ex.Message;
                }

                m_asyncOp.PostOperationCompleted((b) =>  completedCallback(zipfile, outputDirectory, error == null, error, userState), null);
            }, null);
        }


        internal static string GetEntryPath(string outputDirectory, string entryName)
        {
            // Normalising to a full path with a trailing separator stops the prefix check from
            // accepting a sibling folder, such as "C:\out2" for "C:\out".
            string root = Path.GetFullPath(outputDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            // With root "C:\out\" the entry "..\x.txt" resolves to "C:\x.txt", which lacks the
            // prefix and is rejected. The comparison ignores case.
            if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Zip archive entry '" + entryName + "' lies outside the output directory");
            }
            return target;
        }

        public delegate void CreateZipCompleted(string zipfile, bool bSuccess, string error, object userState);

        public delegate void CreateZipProgressCallback(string zipfile, int nCurrentFile, int nFiles, string strCurrentFile, long nCurrentfileBytes, long nCurrentfileTotalBytes, object userState);
        public static void CreateFromDirectoryAsync(string zipfile, string sourceDirectory, List<string> files, CreateZipCompleted completedCallback, CreateZipProgressCallback progressCallback = null, object userState = null)
        {
            AsyncOperation m_asyncOp = AsyncOperationManager.CreateOperation(null);

            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                string error = null;
                // Captured by the progress handler, so each report shows the file currently being
                // added.
                int fileindex = 0;

                try
                {
                    // CreateNew fails if the zip file already exists; that error reaches the
                    // caller through the completion callback.
                    using (ZipOutputStream s = new ZipOutputStream(File.Open(zipfile, FileMode.CreateNew)))
                    {
                        // Tell ZipOutputStream that it owns the baseOutputStream 
                        s.IsStreamOwner = true;

                        // Define compression level 
                        //   0 - store only to 
                        //   9 - means best compression 
                        s.SetLevel(9);

                        ProgressHandler handler = null;
                        if (null != progressCallback)
                        {
                            if (null == handler)
                            {
                                handler = new ProgressHandler(delegate(object sender, ProgressEventArgs args)
                                {
                                    // post it
                                    m_asyncOp.Post((x) =>
                                        progressCallback(zipfile, fileindex, files.Count, args.Name, args.Processed, args.Target, userState), null);

                                });
                            }
                        }


                        // One buffer is reused for every file.
                        byte[] buffer = new byte[4096];
                        // Unlike extraction, the list is required here; a null list throws and is
                        // reported as an error.
                        foreach (string f in files)
                        {
                            // Paths are joined by plain concatenation, so the folder and the
                            // relative names must supply the separator between them, as names from
                            // GetFilesList with a leading separator do.
                            string filename = sourceDirectory + f;

                            System.IO.FileInfo fi = new System.IO.FileInfo(sourceDirectory + f);

                            // CleanName turns the relative path into a zip entry name without a
                            // drive or leading separator and with forward slashes.
                            ZipEntry entry = new ZipEntry(ZipEntry.CleanName(f));
                            entry.DateTime = fi.LastWriteTime;
                            entry.Size = fi.Length;
                            s.PutNextEntry(entry);
                            using (FileStream fs = File.OpenRead(filename))
                            {
                                if (null != handler)
                                   StreamUtils.Copy(fs, s, buffer, handler, TimeSpan.FromSeconds(1), null, f);
                                else
                                    StreamUtils.Copy(fs, s, buffer);
                            }
                            fileindex++;
                        }

                        // Finish writes the archive's central directory; the using block then
                        // closes the file.
                        s.Finish();

                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }

                m_asyncOp.PostOperationCompleted((b) => completedCallback(zipfile, error == null, error, userState), null);
            }, null);

        }

    }
}
