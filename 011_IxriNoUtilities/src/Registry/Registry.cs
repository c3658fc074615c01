using System;
using Microsoft.Win32;

namespace IxriNo.Utilities.Registry
{
    public class Registry : IRegistry
    {
        /// <summary>
        ///		Open a writable registry key (which can be created).
        /// </summary>
        public IRegistryKey OpenKey(string path, RegistryView view, bool bCreate = false)
        {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }

            (var hive, var key) = ParsePath(path);
            // The key is opened for writing, so a missing key without bCreate, or too few rights,
            // yields null or an exception.
            var baseKey = RegistryKey.OpenBaseKey(hive, view);
            if (baseKey != null) {
                IRegistryKey registryKey = baseKey.OpenSubKey(key, true);
                // Non-short-circuit & evaluates both sides; the key is created only when it is
                // missing and bCreate is set.
                if (registryKey == null & bCreate) {
                    registryKey = baseKey.CreateSubKey(key);
                }
                // Closing the base key leaves the opened subkey usable, so the subkey is returned
                // after it.
                baseKey.Close();
                return registryKey;
            }
            else {
                return null;
            }
        }

        /// <summary>
        ///		Open a read-only registry key.
        /// </summary>
        public IRegistryKey ReadKey(string path, RegistryView view)
        {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }

            (var hive, var key) = ParsePath(path);
            var baseKey = RegistryKey.OpenBaseKey(hive, view);
            if (baseKey != null) {
                IRegistryKey registryKey = baseKey.OpenSubKey(key, false);
                baseKey.Close();
                return registryKey;
            }
            else {
                return null;
            }
        }

        /// <summary>
        ///		Attempt to read <paramref name="valueName"/> as a string
        /// </summary>
        public string ReadString(string path, string valueName, string defaultValue = null, RegistryView view = RegistryView.Default)
        {
            try {
                IRegistryKey key = ReadKey(path, view);
                if (key != null) {
                    // A value of another registry type, such as a DWORD, becomes null here rather
                    // than defaultValue.
                    string value = key.GetValue(valueName, defaultValue) as string;
                    return value;
                }
            }
            catch (Exception) {
                /* swallow, not our problem */
            }

            // Reached when the key is missing or any exception, including a bad hive name, was
            // swallowed.
            return defaultValue;
        }

        /// <summary>
        ///		Attempt to read <paramref name="valueName"/> as a string and parse it as a Version.
        /// </summary>
        public Version ReadVersionString(string path, string valueName, Version defaultValue = null, RegistryView view = RegistryView.Default)
        {
            string versionString = ReadString(path, valueName, null, view);
            // Unparsable text falls back to defaultValue just as a missing value does.
            if (versionString != null && Version.TryParse(versionString, out var version)) {
                return version;
            }
            else {
                return defaultValue;
            }
        }

        /// <summary>
        ///		Write an integer to <paramref name="valueName"/>.
        /// </summary>
        public void WriteDWord(string path, string valueName, int value, RegistryView view = RegistryView.Default)
        {
            var key = OpenKey(path, view, true);
            // A key that could not be opened or created is skipped without notice.
            key?.SetValue(valueName, value, RegistryValueKind.DWord);
        }

        /// <summary>
        ///		Write a bool to <paramref name="valueName"/>.
        /// </summary>
        public void WriteDWord(string path, string valueName, bool value, RegistryView view = RegistryView.Default)
            => WriteDWord(path, valueName, value ? 1 : 0, view);

        /// <summary>
        ///		Write a string to <paramref name="valueName"/>.
        /// </summary>
        public void WriteString(string path, string valueName, string value, RegistryView view = RegistryView.Default)
        {
            var key = OpenKey(path, view, true);
            key?.SetValue(valueName, value, RegistryValueKind.String);
        }

        /// <summary>
        ///		Attempt to read <paramref name="valueName"/> as an integer.
        /// </summary>
        /// <remarks>
        ///		Returns <paramref name="defaultValue"/> if the value didn't exist, the key didn't exist, or another exception was raised.
        /// </remarks>
        public int? ReadDWord(string path, string valueName, int? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            try {
                IRegistryKey key = ReadKey(path, view);
                if (key != null) {
                    object value = key.GetValue(valueName, defaultValue);
                    // Strings holding digits are converted as well; text that is not a number
                    // throws and is swallowed, giving defaultValue.
                    return value != null ? (int?)Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
                }
            }
            catch (Exception) {
                /* swallow, not our problem */
            }

            return defaultValue;
        }

        /// <summary>
        ///		Attempt to read <paramref name="valueName"/> as a boolean predicate represented by an integer (1 = true).
        /// </summary>
        public bool? ReadDWordAsBool(string path, string valueName, bool? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            try {
                IRegistryKey key = ReadKey(path, view);
                if (key != null) {
                    object value = key.GetValue(valueName, defaultValue);
                    // Only exactly 1 is true; 0, 2 or -1 all read as false.
                    return value != null ? (bool?)(Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture) == 1) : defaultValue;
                }
            }
            catch (Exception) {
                /* swallow, not our problem */
            }

            return defaultValue;
        }

        /// <summary>
        ///		Delete <paramref name="path"/>. Returns false if an exception was raised.
        /// </summary>
        public bool DeleteKey(string path, RegistryView view = RegistryView.Default)
        {
            try {
                (var hive, var key) = ParsePath(path);
                var baseKey = RegistryKey.OpenBaseKey(hive, view);
                // Deletes the whole subtree; a missing base key is treated as success.
                baseKey?.DeleteSubKeyTree(key);
                return true;
            }
            catch (Exception) {
                /* swallow, not our problem */
            }

            return false;
        }

        /// <summary>
        ///		Delete <paramref name="valueName"/> in <paramref name="path"/>. Returns false if an exception was raised.
        /// </summary>
        public bool DeleteValue(string path, string valueName, RegistryView view = RegistryView.Default)
        {
            try {
                (var hive, var key) = ParsePath(path);
                var baseKey = RegistryKey.OpenBaseKey(hive, view);
                baseKey?.OpenSubKey(key, true)?.DeleteValue(valueName);
                return true;
            }
            catch (Exception) {
                /* swallow, not our problem */
            }

            return false;
        }

        /// <summary>
        /// The path must be "HIVE\subkey", e.g. "HKCU\Software\X" gives CurrentUser and
        /// "Software\X". With no backslash, IndexOf returns -1 and Substring(0, -1) throws.
        /// </summary>
        private static (RegistryHive hive, string key) ParsePath(string path)
        {
            int firstSepIndex = path.IndexOf('\\');
            RegistryHive hive = RegistryHiveFromString(path.Substring(0, firstSepIndex));
            string key = path.Substring(firstSepIndex + 1);

            return (hive, key);
        }

        /// <summary>
        /// Only the local machine and current user hives are accepted, by full or short name in any
        /// case; any other name throws.
        /// </summary>
        private static RegistryHive RegistryHiveFromString(string hiveName)
        {
            switch (hiveName.ToUpperInvariant()) {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return RegistryHive.LocalMachine;

                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return RegistryHive.CurrentUser;

                default:
                    throw new Exception("Unknown hive name " + hiveName);
            }
        }
    }
}
