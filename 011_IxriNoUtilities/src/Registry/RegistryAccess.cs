using System;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace IxriNo.Utilities.Registry
{
    /// <summary>   Implements the ability to access the Windows registry. </summary>
    public class RegistryAccess : IRegistry
    {
        /// <summary>   Opens a registry key. </summary>
        /// <exception cref="ArgumentNullException">    Thrown when one or more required arguments are
        ///                                             null. </exception>
        /// <param name="path">     Path to the desired registry key. </param>
        /// <param name="view">     The view (where WOW64 exists this indicates where the key is
        ///                         sourced from). </param>
        /// <param name="bCreate">  A value indicating whether the key should be created if it
        ///                         doesn't exist. </param>
        /// <returns>   An IRegistryKey, or null if it doesn't exist. </returns>
        public IRegistryKey? OpenKey(string path, RegistryView view, bool bCreate = false)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            (var hive, var subPath) = ParsePath(path);

            var baseKey = RegistryKey.OpenBaseKey(hive, view);
            if (baseKey != null)
            {
                // The key is opened writable, so this needs write access even when bCreate is
                // false.
                var createdOrOpenedKey = baseKey.OpenSubKey(subPath, true);

                if (createdOrOpenedKey == null && bCreate)
                {
                    createdOrOpenedKey = baseKey.CreateSubKey(subPath);
                }

                // Closing the base key does not close the subkey returned here; the caller owns
                // that one.
                baseKey.Close();

                return createdOrOpenedKey;
            }

            return null;
        }

        /// <summary>   Reads a registry key. </summary>
        /// <exception cref="ArgumentNullException">    Thrown when one or more required arguments are
        ///                                             null. </exception>
        /// <param name="path"> Path to the desired key. </param>
        /// <param name="view"> The view (where WOW64 exists this indicates where the key is
        ///                     sourced from). </param>
        /// <returns>   An IRegistryKey, or null if it doesn't exist. </returns>
        public IRegistryKey? ReadKey(string path, RegistryView view)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            (var hive, var subPath) = ParsePath(path);

            var baseKey = RegistryKey.OpenBaseKey(hive, view);
            if (baseKey != null)
            {
                var key = baseKey.OpenSubKey(subPath, false);
                baseKey.Close();

                return key;
            }

            return null;
        }

        /// <summary>   Reads a string value a registry key. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="defaultValue"> (Optional) The default value. </param>
        /// <param name="view">         (Optional) The view. </param>
        /// <returns>   The string value. </returns>
        public string? ReadString(string path, string valueName, string? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            try
            {
                var key = this.ReadKey(path, view);
                if (key != null)
                {
                    // A value of a non-string kind gives null through the cast, not defaultValue.
                    return key.GetValue(valueName, defaultValue!) as string;
                }
            }
            catch
            {
                // don't care - just return default value
            }

            return defaultValue;
        }

        /// <summary>   Reads a version string from a registry key. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="defaultValue"> (Optional) The default value. </param>
        /// <param name="view">         (Optional) The view. </param>
        /// <returns>   An Version object, or null if the string could not be read. </returns>
        public Version? ReadVersionString(string path, string valueName, Version? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            var versionString = this.ReadString(path, valueName, null, view);

            // A missing or unparseable string both fall back to defaultValue.
            if (versionString != null && Version.TryParse(versionString, out var version))
            {
                return version;
            }

            return defaultValue;
        }

        /// <summary>   Writes an integer value to a registry key. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="value">        The value. </param>
        /// <param name="view">         (Optional) The view. </param>
        public void WriteDWord(string path, string valueName, int value, RegistryView view = RegistryView.Default)
        {
            var k = this.OpenKey(path, view, true);
            // The opened key is never closed here; when the key cannot be opened, nothing is
            // written and no error is raised.
            k?.SetValue(valueName, value, RegistryValueKind.DWord);
        }

        /// <summary>   Writes a boolean value to a registry key. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="value">        The value. </param>
        /// <param name="view">         (Optional) The view. </param>
        public void WriteDWord(string path, string valueName, bool value, RegistryView view = RegistryView.Default)
        {
            this.WriteDWord(path, valueName, value ? 1 : 0, view);
        }

        /// <summary>   Writes a string value to a registry key. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="value">        The value. </param>
        /// <param name="view">         (Optional) The view. </param>
        public void WriteString(string path, string valueName, string value, RegistryView view = RegistryView.Default)
        {
            var k = this.OpenKey(path, view, true);
            k?.SetValue(valueName, value, RegistryValueKind.String);
        }

        /// <summary>   Reads an integer value from a registry key. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="defaultValue"> (Optional) The default value. </param>
        /// <param name="view">         (Optional) The view. </param>
        /// <returns>
        /// An int? which will be the read value, or the default if it was not found.
        /// </returns>
        public int? ReadDWord(string path, string valueName, int? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            try
            {
                var key = this.ReadKey(path, view);
                if (key != null)
                {
                    var value = key.GetValue(valueName, defaultValue);
                    // Convert.ToInt32 accepts numeric strings too, and a value that cannot convert
                    // throws and falls back to defaultValue.
                    return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                // don't care - just return default value
            }

            return defaultValue;
        }

        /// <summary>   Reads a boolean value from a registry key. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="defaultValue"> (Optional) The default value. </param>
        /// <param name="view">         (Optional) The view. </param>
        /// <returns>
        /// A bool? which will be the read value, or the default if it was not found.
        /// </returns>
        public bool? ReadDWordAsBool(string path, string valueName, bool? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            try
            {
                var key = this.ReadKey(path, view);
                if (key != null)
                {
                    var value = key.GetValue(valueName, defaultValue);
                    // Only exactly 1 counts as true; 2 reads as false, unlike StreamIO.ReadBool.
                    return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture) == 1;
                }
            }
            catch
            {
                // don't care - just return default value
            }

            return defaultValue;
        }

        /// <summary>   Delete a registry key. </summary>
        /// <exception cref="ArgumentNullException">    Thrown when one or more required arguments are
        ///                                             null. </exception>
        /// <param name="path"> Path to the desired key. </param>
        /// <param name="view"> (Optional) The view. </param>
        /// <returns>   True if the key deletion was successful, false if not. </returns>
        public bool DeleteKey(string path, RegistryView view = RegistryView.Default)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            try
            {
                (var hive, var subPath) = ParsePath(path);

                var baseKey = RegistryKey.OpenBaseKey(hive, view);
                // DeleteSubKeyTree throws when the key is missing, so a missing key returns false.
                baseKey?.DeleteSubKeyTree(subPath);

                return true;
            }
            catch (Exception)
            {
                // Wellllll, shoot.
                return false;
            }
        }

        /// <summary>   Deletes a registry value. </summary>
        /// <param name="path">         Path to the desired key. </param>
        /// <param name="valueName">    Name of the value. </param>
        /// <param name="view">         (Optional) The view. </param>
        /// <returns>   True if the value deletion was successful, false if not. </returns>
        public bool DeleteValue(string path, string valueName, RegistryView view = RegistryView.Default)
        {
            try
            {
                // The cast to RegistryKey is the internal wrapper type that OpenKey returns.
                var k = this.OpenKey(path, view, false) as RegistryKey;
                k?.DeleteValue(valueName);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static (RegistryHive, string) ParsePath(string path)
        {
            var splitIdx = path.IndexOf('\\');
            // A path with no backslash gives -1 here, and the range then throws.
            var hive = RegistryHiveFromString(path[..splitIdx]);
            // Only the first backslash splits the path; everything after it is the subkey path.
            var subPath = path[(splitIdx + 1)..];
            return (hive, subPath);
        }

        [SuppressMessage("Design", "MA0011:IFormatProvider is missing", Justification = "<Pending>")]
        private static RegistryHive RegistryHiveFromString(string hiveName)
        {
            // Only the local machine and current user hives are accepted, in long or short form
            // and in any case.
            return hiveName.ToUpperInvariant() switch
            {
                "HKEY_LOCAL_MACHINE" or "HKLM" => RegistryHive.LocalMachine,
                "HKEY_CURRENT_USER" or "HKCU" => RegistryHive.CurrentUser,
                _ => throw new Exception(@"Unknown hive name " + hiveName),
            };
        }
    }

    internal class RegistryKey : IRegistryKey
    {
        internal RegistryKey(Microsoft.Win32.RegistryKey key)
        {
            mKey = key ?? throw new ArgumentNullException(nameof(key));
        }

        public string? Name => this.mKey.Name;

        internal static RegistryKey OpenBaseKey(RegistryHive hive, RegistryView view)
        {
            return new RegistryKey(Microsoft.Win32.RegistryKey.OpenBaseKey(TranslateHive(hive), TranslateView(view)));
        }

        public IRegistryKey OpenSubKey(string subkey)
        {
            // A missing subkey passes null to the constructor, which throws ArgumentNullException.
            return new RegistryKey(this.mKey.OpenSubKey(subkey));
        }

        public IRegistryKey? OpenSubKey(string subkey, bool writable)
        {
            return this.mKey.OpenSubKey(subkey, writable) is Microsoft.Win32.RegistryKey k ? new RegistryKey(k) : null;
        }

        internal RegistryKey CreateSubKey(string subkey)
        {
            return new RegistryKey(this.mKey.CreateSubKey(subkey));
        }

        public void Close()
        {
            this.mKey.Close();
        }

        public object? GetValue(string name, object defaultValue)
        {
            return this.mKey.GetValue(name, defaultValue);
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            this.mKey.SetValue(name, value, TranslateValueKind(valueKind));
        }

        public string[] GetSubKeyNames()
        {
            return this.mKey.GetSubKeyNames();
        }

        public string[] GetValueNames()
        {
            return this.mKey.GetValueNames();
        }

        public RegistryValueKind GetValueKind(string name)
        {
            return TranslateValueKind(this.mKey.GetValueKind(name));
        }

        internal void DeleteSubKeyTree(string subkey)
        {
            this.mKey.DeleteSubKeyTree(subkey);
        }

        internal void DeleteValue(string valueName)
        {
            this.mKey.DeleteValue(valueName);
        }

        private static Microsoft.Win32.RegistryHive TranslateHive(RegistryHive hive)
        {
            // Every value other than LocalMachine maps to CurrentUser.
            return hive == RegistryHive.LocalMachine ? Microsoft.Win32.RegistryHive.LocalMachine : Microsoft.Win32.RegistryHive.CurrentUser;
        }

        private static Microsoft.Win32.RegistryView TranslateView(RegistryView view)
        {
            return view switch
            {
                RegistryView.Registry32 => Microsoft.Win32.RegistryView.Registry32,
                RegistryView.Registry64 => Microsoft.Win32.RegistryView.Registry64,
                _ => Microsoft.Win32.RegistryView.Default,
            };
        }

        private static Microsoft.Win32.RegistryValueKind TranslateValueKind(RegistryValueKind valueKind)
        {
            return valueKind switch
            {
                RegistryValueKind.Unknown => Microsoft.Win32.RegistryValueKind.Unknown,
                RegistryValueKind.String => Microsoft.Win32.RegistryValueKind.String,
                RegistryValueKind.ExpandString => Microsoft.Win32.RegistryValueKind.ExpandString,
                RegistryValueKind.Binary => Microsoft.Win32.RegistryValueKind.Binary,
                RegistryValueKind.DWord => Microsoft.Win32.RegistryValueKind.DWord,
                RegistryValueKind.MultiString => Microsoft.Win32.RegistryValueKind.MultiString,
                RegistryValueKind.QWord => Microsoft.Win32.RegistryValueKind.QWord,
                _ => Microsoft.Win32.RegistryValueKind.None,
            };
        }

        private static RegistryValueKind TranslateValueKind(Microsoft.Win32.RegistryValueKind valueKind)
        {
            return valueKind switch
            {
                Microsoft.Win32.RegistryValueKind.Unknown => RegistryValueKind.Unknown,
                Microsoft.Win32.RegistryValueKind.String => RegistryValueKind.String,
                Microsoft.Win32.RegistryValueKind.ExpandString => RegistryValueKind.ExpandString,
                Microsoft.Win32.RegistryValueKind.Binary => RegistryValueKind.Binary,
                Microsoft.Win32.RegistryValueKind.DWord => RegistryValueKind.DWord,
                Microsoft.Win32.RegistryValueKind.MultiString => RegistryValueKind.MultiString,
                Microsoft.Win32.RegistryValueKind.QWord => RegistryValueKind.QWord,
                _ => RegistryValueKind.None,
            };
        }

        private readonly Microsoft.Win32.RegistryKey mKey;
    }
}
