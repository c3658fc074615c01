/*
 * Declares registry access through its own hive, view and value-kind enums: open or read keys,
 * read and write typed values with defaults, delete keys or values, and browse sub-keys.
 */
using System;
using Microsoft.Win32;

namespace IxriNo.Utilities.Registry
{
    /// <summary>
    /// These enums take precedence over the same-named Microsoft.Win32 types inside this namespace,
    /// so the signatures below use them despite the using directive.
    /// </summary>
    public enum RegistryHive
    {
        Unknown,
        CurrentUser,
        LocalMachine
    }

    public enum RegistryView
    {
        /// <summary>
        /// Values run 0 to 2 here, whereas Microsoft.Win32.RegistryView uses 0, 512 and 256, so
        /// convert between them by name.
        /// </summary>
        Default,
        Registry32,
        Registry64
    }

    /// <summary>
    /// Kinds of registry value, as Microsoft.Win32.RegistryValueKind names them.
    /// </summary>
    public enum RegistryValueKind
    {
        /// <summary>
        /// Values follow declaration order, from None 0 to QWord 7, so String is 2 here but 1 in
        /// Microsoft.Win32; map between the two by name, not by cast.
        /// </summary>
        None,
        Unknown,
        String,
        ExpandString,
        Binary,
        DWord,
        MultiString,
        QWord
    }

    public interface IRegistry
    {
        /// <summary>
        /// Only OpenKey takes bCreate, which defaults to false.
        /// </summary>
        IRegistryKey OpenKey(string path, RegistryView view, bool bCreate = false);
        IRegistryKey ReadKey(string path, RegistryView view);

        string ReadString(string path, string valueName, string defaultValue = default, RegistryView view = RegistryView.Default);
        Version ReadVersionString(string path, string valueName, Version defaultValue = default, RegistryView view = RegistryView.Default);
        /// <summary>
        /// Nullable returns let a missing value come back as the supplied default, which is null
        /// unless given.
        /// </summary>
        int? ReadDWord(string path, string valueName, int? defaultValue = default, RegistryView view = RegistryView.Default);
        bool? ReadDWordAsBool(string path, string valueName, bool? defaultValue = default, RegistryView view = RegistryView.Default);

        void WriteString(string path, string valueName, string value, RegistryView view = RegistryView.Default);
        void WriteDWord(string path, string valueName, int value, RegistryView view = RegistryView.Default);
        /// <summary>
        /// This overload lets a bool be stored as a DWord, which ReadDWordAsBool reads back.
        /// </summary>
        void WriteDWord(string path, string valueName, bool value, RegistryView view = RegistryView.Default);

        bool DeleteKey(string path, RegistryView view = RegistryView.Default);
        /// <summary>
        /// Both deletes report their outcome as a bool.
        /// </summary>
        bool DeleteValue(string path, string valueName, RegistryView view = RegistryView.Default);
    }

    public interface IRegistryKey
    {
        string Name { get; }

        Object GetValue(string name, object defaultValue = null);
        void SetValue(string name, object value, RegistryValueKind valueKind);

        IRegistryKey OpenSubKey(string subkey);
        IRegistryKey OpenSubKey(string subkey, bool writable);

        string[] GetSubKeyNames();
        string[] GetValueNames();
        RegistryValueKind GetValueKind(string name);

        /// <summary>
        /// Close is declared explicitly because IRegistryKey does not extend IDisposable.
        /// </summary>
        void Close();
    }
}
