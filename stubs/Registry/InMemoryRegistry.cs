// Stand-in for the Windows registry, which is not on Linux: an IRegistry (IxriNo.Utilities.Registry)
// that keeps keys, values and their kinds in memory, with the 32- and 64-bit views apart. The tests
// hand it to 006 where the launcher registers RegistryAccess. Compiled into tests/IxriNo.Tests.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using IxriNo.Utilities.Registry;

namespace IxriNo.Stubs.Registry
{
    public sealed class InMemoryRegistry : IRegistry
    {
        private readonly ConcurrentDictionary<string, InMemoryRegistryKey> mKeys = new ConcurrentDictionary<string, InMemoryRegistryKey>(StringComparer.OrdinalIgnoreCase);

        public IRegistryKey OpenKey(string path, RegistryView view, bool bCreate = false)
        {
            var name = path.TrimEnd('\\');
            if (bCreate)
            {
                // A key's parents exist with it, as they do in the registry.
                var parent = name.LastIndexOf('\\');
                if (parent > 0)
                {
                    OpenKey(name.Substring(0, parent), view, true);
                }
                return mKeys.GetOrAdd(Id(name, view), _ => new InMemoryRegistryKey(this, name, view));
            }
            return mKeys.TryGetValue(Id(name, view), out var key) ? key : null;
        }

        public IRegistryKey ReadKey(string path, RegistryView view)
        {
            return OpenKey(path, view);
        }

        public string ReadString(string path, string valueName, string defaultValue = null, RegistryView view = RegistryView.Default)
        {
            var key = ReadKey(path, view);
            return key == null ? defaultValue : key.GetValue(valueName, defaultValue) as string;
        }

        public Version ReadVersionString(string path, string valueName, Version defaultValue = null, RegistryView view = RegistryView.Default)
        {
            return Version.TryParse(ReadString(path, valueName, null, view), out var version) ? version : defaultValue;
        }

        public int? ReadDWord(string path, string valueName, int? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            var value = ReadKey(path, view)?.GetValue(valueName);
            return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public bool? ReadDWordAsBool(string path, string valueName, bool? defaultValue = null, RegistryView view = RegistryView.Default)
        {
            var value = ReadDWord(path, valueName, null, view);
            return value == null ? defaultValue : value == 1;
        }

        public void WriteString(string path, string valueName, string value, RegistryView view = RegistryView.Default)
        {
            OpenKey(path, view, true).SetValue(valueName, value, RegistryValueKind.String);
        }

        public void WriteDWord(string path, string valueName, int value, RegistryView view = RegistryView.Default)
        {
            OpenKey(path, view, true).SetValue(valueName, value, RegistryValueKind.DWord);
        }

        public void WriteDWord(string path, string valueName, bool value, RegistryView view = RegistryView.Default)
        {
            WriteDWord(path, valueName, value ? 1 : 0, view);
        }

        public bool DeleteKey(string path, RegistryView view = RegistryView.Default)
        {
            var name = Id(path.TrimEnd('\\'), view);
            var deleted = mKeys.Keys.Where(k => k.Equals(name, StringComparison.OrdinalIgnoreCase) || k.StartsWith(name + "\\", StringComparison.OrdinalIgnoreCase)).ToList();
            deleted.ForEach(k => mKeys.TryRemove(k, out _));
            return deleted.Count > 0;
        }

        public bool DeleteValue(string path, string valueName, RegistryView view = RegistryView.Default)
        {
            return OpenKey(path, view) is InMemoryRegistryKey key && key.Values.TryRemove(valueName, out _);
        }

        internal string[] GetSubKeyNames(string name, RegistryView view)
        {
            var prefix = Id(name, view) + "\\";
            return mKeys.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && k.IndexOf('\\', prefix.Length) < 0)
                             .Select(k => k.Substring(prefix.Length)).ToArray();
        }

        /// <summary>
        /// Default is the 64-bit view, as for the 64-bit process the tests run in.
        /// </summary>
        private static string Id(string name, RegistryView view)
        {
            // Here every key is kept apart by view. On Windows only redirected keys, chiefly under
            // HKLM\SOFTWARE, differ between the 32- and 64-bit views; shared keys such as most of
            // HKCU\Software read the same in both.
            return (view == RegistryView.Registry32 ? "32:" : "64:") + name;
        }
    }

    public sealed class InMemoryRegistryKey : IRegistryKey
    {
        private readonly InMemoryRegistry mRegistry;
        private readonly RegistryView mView;

        internal InMemoryRegistryKey(InMemoryRegistry registry, string name, RegistryView view)
        {
            mRegistry = registry;
            Name = name;
            mView = view;
        }

        public string Name { get; }

        internal ConcurrentDictionary<string, (object Value, RegistryValueKind Kind)> Values { get; } = new ConcurrentDictionary<string, (object, RegistryValueKind)>(StringComparer.OrdinalIgnoreCase);

        public object GetValue(string name, object defaultValue = null)
        {
            return Values.TryGetValue(name ?? string.Empty, out var value) ? value.Value : defaultValue;
        }

        /// <summary>
        /// Stores the value as its kind holds it; one that does not convert throws, as the registry does.
        /// </summary>
        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            Values[name ?? string.Empty] = (valueKind switch
            {
                RegistryValueKind.DWord => Convert.ToInt32(value, CultureInfo.InvariantCulture),
                RegistryValueKind.QWord => Convert.ToInt64(value, CultureInfo.InvariantCulture),
                RegistryValueKind.String or RegistryValueKind.ExpandString => Convert.ToString(value, CultureInfo.InvariantCulture),
                _ => value,
            }, valueKind);
        }

        public IRegistryKey OpenSubKey(string subkey)
        {
            return OpenSubKey(subkey, false);
        }

        /// <summary>
        /// The writable argument is ignored, so a key opened read-only can still be written. On
        /// Windows, a key opened without write access throws on SetValue.
        /// </summary>
        public IRegistryKey OpenSubKey(string subkey, bool writable)
        {
            return mRegistry.OpenKey(Name + "\\" + subkey, mView);
        }

        public string[] GetSubKeyNames()
        {
            return mRegistry.GetSubKeyNames(Name, mView);
        }

        public string[] GetValueNames()
        {
            return Values.Keys.ToArray();
        }

        public RegistryValueKind GetValueKind(string name)
        {
            return Values.TryGetValue(name ?? string.Empty, out var value) ? value.Kind : throw new IOException($"The value '{name}' does not exist.");
        }

        /// <summary>
        /// The body is empty, so the key stays usable after Close. The registry's Close releases
        /// the key's handle.
        /// </summary>
        public void Close()
        {
        }
    }
}
