using System;
using System.Collections.Generic;

namespace IxriNo.Common.EngineCfg
{
    /// <summary>
    /// Represents a section of settings from an .cfg file.
    /// </summary>
    public class EngineCfgSection
    {
        private readonly Dictionary<string, string> mSettings;

        /// <summary>
        /// A null parent marks a top-level section.
        /// </summary>
        internal EngineCfgSection(string name, EngineCfgSection parent)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Parent = parent;
            mSettings = new Dictionary<string, string>();
        }

        /// <summary>
        /// The name of this section.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The parent of this section, if any. Null otherwise.
        /// </summary>
        public EngineCfgSection Parent { get; }

        /// <summary>
        /// A <see cref="IReadOnlyDictionary{TKey, TValue}"/> of the settings loaded for this section.
        /// </summary>
        public IReadOnlyDictionary<string, string> Settings => mSettings;

        /// <summary>
        /// Sets a value for a named setting.
        /// </summary>
        public void SetSetting(string name, string value)
        {
            if (mSettings.ContainsKey(name))
            {
                mSettings[name] = value;
                return;
            }

            mSettings.Add(name, value);
        }

        /// <summary>
        /// Gets a string value for a named setting, or <paramref name="defaultValue"/>
        /// if the specified setting does not exist in this section.
        /// </summary>
        public string GetSetting(string name, string defaultValue = null)
        {
            if (mSettings.ContainsKey(name))
            {
                return mSettings[name];
            }

            return defaultValue;
        }
    }
}
