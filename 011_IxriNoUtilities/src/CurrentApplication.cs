/*
 * Lazily loads facts about the running program on first read of any property: the entry assembly's
 * folder, the executable file name of the process, and the version, company, internal name and
 * product name from the entry assembly file's version resource. Each getter checks only its own
 * field and calls LoadData, which fills all six fields at once, so later reads use the stored
 * values. A field left null by loading makes LoadData run again on every read of that property.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace IxriNo.Utilities
{
    public static class CurrentApplication
    {
        public static string Directory { get { if (null == directory) LoadData();return directory; } }
        public static string Filename { get { if (null == filename) LoadData(); return filename; } }
        public static string CompanyName { get { if (null == companyName) LoadData(); return companyName; } }
        public static string AppName { get { if (null == appName) LoadData(); return appName; } }
        public static string ProductName { get { if (null == productName) LoadData(); return productName; } }
        public static System.Version Version { get { if (null == version) LoadData(); return version; } }

        private static string directory;
        private static string filename;
        private static Version version;
        private static string companyName;
        private static string appName;
        private static string productName;

        private static void LoadData()
        {
            var exefilename = Assembly.GetEntryAssembly().Location;
            // The folder always ends with a separator, so callers can append a file name directly.
            directory = Path.GetDirectoryName(exefilename) + Path.DirectorySeparatorChar;
            // The executable that started the process (the launcher's .exe), not its .dll.
            filename = Path.GetFileName(System.Environment.ProcessPath);

            FileVersionInfo info = FileVersionInfo.GetVersionInfo(exefilename);
            version = new Version(info.FileVersion);
            companyName = info.CompanyName;
            appName = info.InternalName;
            productName = info.ProductName;
        }

    }
}
