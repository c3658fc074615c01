/*
 * Reads, edits and writes INI-style text. An IniFile keeps sections in first-appearance order,
 * each holding name-to-value settings in a dictionary. Get, set and delete calls all find the
 * section by exact, case-sensitive name through GetSection, and SetSetting creates missing
 * sections. Load splits lines into ";" comments, "[name]" headers and "key=value" pairs; Save
 * writes sections and pairs back, dropping comments. The file and stream methods swallow every
 * exception and signal failure with null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IxriNo.Utilities.Extensions;

namespace IxriNo.Utilities.Ini
{
    public class IniSection
    {
        private Dictionary<string, string> settings;
        public IEnumerable<KeyValuePair<string, string>> Settings
        {
            get { return this.settings; }
        }
        public string Name { get; internal set; }
        public IniSection(string name)
        {
            this.Name = name;
            this.settings = new Dictionary<string, string>();
        }

        public string Get(string settingName, string defaultValue = null)
        {
            var s = (from setting in this.Settings
                     where setting.Key == settingName
                     select setting).FirstOrDefault();

            // Dictionary keys are never null, so a real match never equals the default pair; only
            // a missing name falls through to defaultValue, and a stored null value is still
            // returned.
            if (!s.Equals(default(KeyValuePair<string, string>))) return s.Value;

            return defaultValue;
        }

        public void Set(string setting, string value)
        {
            // Assigning through the indexer overwrites, so a key repeated in a loaded file keeps
            // its last value.
            settings[setting] = value;
        }

        public void Delete(string setting)
        {
            // Removing a name that is not present does nothing.
            settings.Remove(setting);
        }

    }

    /// <summary>
    /// Simple INI file handler.
    /// </summary>
    public class IniFile
    {
        private List<IniSection> sections;

        public IEnumerable<IniSection> Sections
        {
            get { return this.sections; }
        }

        public IniFile()
        {
            this.sections = new List<IniSection>();
        }

        public IniSection GetSection(string sectionName)
        {
            // Linear search returning the first section with that exact name, or null.
            return (from s in Sections where s.Name == sectionName select s).FirstOrDefault();
        }

        public string GetSetting(string sectionName, string settingName, string defaultValue = null)
        {
            var s = GetSection(sectionName);
            // A missing section yields the caller's default, just as a missing setting does.
            if (null == s) return defaultValue;
            return s.Get(settingName, defaultValue);
        }


        public void SetSetting(string sectionName, string settingName, string value)
        {
            var s = this.GetSection(sectionName);

            if (null == s)
            {
                s = new IniSection(sectionName);
                // New sections are appended, which fixes the order Save writes them in.
                this.sections.Add(s);
            }

            s.Set(settingName, value);
        }

        public void DeleteSetting(string sectionName, string settingName)
        {
            var s = this.GetSection(sectionName);
            if (null != s) s.Delete(settingName);
        }
        
        public static IniFile LoadFromFile(string filename)
        {
            try
            {
                // Load's StreamReader closes the stream too; the using block then disposes it
                // again once Load has returned.
                using (FileStream inputstream = File.OpenRead(filename))
                    return Load(inputstream);
            }
            catch (Exception)
            {
            }

            // Null covers both a missing or unreadable file and a parse failure, so callers must
            // check before use.
            return null;
        }

        public static IniFile Load(Stream stream)
        {
            try
            {
                IniFile inifile = new IniFile();
                string line;
                // Settings that appear before any header are stored under a section whose name is
                // empty.
                string sectionname = "";

                using (StreamReader inputfile = new StreamReader(stream))
                {
                    while ((line = inputfile.ReadLine()) != null)
                    {
                        // ignore comments
                        if (line.StartsWithOrdinal(";")) continue;

                        // "[Main]" becomes "Main"; "[]" becomes the empty section name.
                        if (line.StartsWithOrdinal("[") && line.EndsWithOrdinal("]"))
                        {
                            // section name
                            sectionname = line.Substring(1, line.Length - 2);
                        }
                        else
                        {
                            // Splitting at the first "=" keeps later ones in the value: "a=b=c"
                            // gives key "a" and value "b=c". Nothing is trimmed, so "a = b" gives
                            // key "a " and value " b".
                            int equalsIndex = line.IndexOf('=');

                            // Lines without "=", including blank lines, are dropped.
                            if (equalsIndex != -1)
                            {
                                inifile.SetSetting(sectionname, line.Substring(0, equalsIndex), line.Substring(equalsIndex + 1));
                            }
                        }
                    }
                }

                return inifile;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Replaces the whole file; any failure returns false.
        /// </summary>
        public bool SaveToFile(string filename)
        {
            try
            {
                // File.Create truncates any existing file before writing.
                using (FileStream outputstream = File.Create(filename))
                    return Save(outputstream);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public bool Save(Stream stream)
        {
            try
            {
                // Disposing the writer also closes the caller's stream.
                using (var output = new StreamWriter(stream))
                {
                    foreach (var sec in this.Sections)
                    {
                        // A section with an empty name is written as "[]", which Load reads back
                        // as the same empty name.
                        output.WriteLine("[" + sec.Name + "]");
                        foreach (var pair in sec.Settings)
                        {
                            output.WriteLine(pair.Key + "=" + pair.Value);
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

    }
}
