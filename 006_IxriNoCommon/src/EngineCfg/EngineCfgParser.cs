/*
 * Reads and writes the game's .cfg format, in which named sections hold "key = value;" pairs and
 * may nest. Parse walks the stream one character at a time through a state machine. It creates a
 * section on "name :", enters it on "{", stores a setting on ";" and returns to the parent on "}".
 * It throws on any character the current state does not allow, or if the text ends mid-item. The
 * public methods only check arguments and open streams through the injected IFileIo.
 */
using System;
using System.IO;
using System.Linq;
using IxriNo.Utilities;
using IxriNo.Utilities.Abstractions;

namespace IxriNo.Common.EngineCfg
{
    /// <summary>
    /// Provides methods to parse and write .cfg files which contain wnd layout and engine configuration.
    /// </summary>
    public class EngineCfgParser
    {
        /// <summary>
        /// Tracing "Video : { width = 800; };": letters go to ReadingKey and a space to
        /// LookingForMarker. ':' creates section Video and moves to LookingForSectionOpen; '{'
        /// returns to LookingForKey. "width" is read and '=' moves to LookingForValue. "800" goes
        /// to ReadingValue and ';' stores width=800. '}' moves to EndingSection, and the final ';'
        /// returns to LookingForKey.
        /// </summary>
        private enum States
        {
            LookingForKey,
            ReadingKey,
            LookingForMarker,
            LookingForSectionOpen,
            EndingSection,
            LookingForValue,
            ReadingValue,
            EndingValue,
            ReadingQuotedValue,
            EndingQuotedValue,
        }

        private readonly IFileIo mFileIo;

        public EngineCfgParser(IFileIo fileIo)
        {
            mFileIo = fileIo ?? throw new ArgumentNullException(nameof(fileIo));
        }

        public EngineCfgData ParseFile(string filepath)
        {
            if (filepath == null) throw new ArgumentNullException(nameof(filepath));

            return ReadConfigFile(filepath);
        }

        public void SaveToFile(string filepath, EngineCfgData data)
        {
            if (filepath == null) throw new ArgumentNullException(nameof(filepath));
            if (data == null) throw new ArgumentNullException(nameof(data));

            WriteConfigFile(filepath, data);
        }

        private static EngineCfgData Parse(Stream stream)
        {
            EngineCfgData data = new EngineCfgData();
            EngineCfgSection currentSection = null;

            using (StreamReader reader = new StreamReader(stream))
            {
                int c;
                States currentState = States.LookingForKey;
                string currentItem = string.Empty;
                string itemKey = string.Empty;
                while ((c = reader.Read()) != -1)
                {
                    char chTemp = (char)c;
                    if (chTemp == '"')
                    {
                        // An opening quote is accepted only right after '='. A quote in any other
                        // state reaches the exception at the end of the loop.
                        if (currentState == States.LookingForValue)
                        {
                            currentItem = string.Empty;
                            currentState = States.ReadingQuotedValue;
                            continue;
                        }

                        if (currentState == States.ReadingQuotedValue)
                        {
                            currentState = States.EndingQuotedValue;
                            continue;
                        }

                        // Two quotes in a row continue the same quoted value without keeping a
                        // quote character, so "a""b" reads as ab.
                        if (currentState == States.EndingQuotedValue)
                        {
                            currentState = States.ReadingQuotedValue;
                            continue;
                        }
                    }

                    // Inside quotes every character is kept verbatim, including line breaks, ';',
                    // '{' and spaces.
                    if (currentState == States.ReadingQuotedValue)
                    {
                        currentItem += chTemp.ToString();
                        continue;
                    }

                    // Line breaks are dropped without changing state, so "wid", a line break and
                    // then "th" read as the key "width".
                    if (chTemp == '\r' || chTemp == '\n')
                    {
                        continue;
                    }

                    // A ';' stores the pending setting after a value, or closes a section after
                    // '}'. In any other state it falls through to the exception. For example, "key
                    // = ;" throws, while an empty value written as "" is stored as an empty
                    // string.
                    if (chTemp == ';')
                    {
                        if (currentState == States.ReadingValue
                            || currentState == States.EndingValue
                            || currentState == States.EndingQuotedValue)
                        {
                            currentSection?.SetSetting(itemKey, currentItem);
                            itemKey = string.Empty;
                            currentItem = string.Empty;
                            currentState = States.LookingForKey;
                            continue;
                        }

                        if (currentState == States.EndingSection)
                        {
                            currentState = States.LookingForKey;
                            continue;
                        }
                    }

                    if (chTemp == ':')
                    {
                        if (currentState == States.LookingForMarker || currentState == States.ReadingKey)
                        {
                            // The current section becomes the parent, so a section opened inside
                            // another is nested under it.
                            currentSection = data.CreateSection(currentItem, currentSection);
                            currentItem = string.Empty;
                            currentState = States.LookingForSectionOpen;
                            continue;
                        }
                    }

                    if (chTemp == '=')
                    {
                        if (currentState == States.LookingForMarker || currentState == States.ReadingKey)
                        {
                            if (currentSection == null)
                            {
                                // A key with no enclosing section cannot be stored, so parsing
                                // stops.
                                throw new Exception($"Found setting outside a section");
                            }

                            itemKey = currentItem;
                            currentItem = string.Empty;
                            currentState = States.LookingForValue;
                            continue;
                        }
                    }

                    // Only ASCII letters and digits may appear unquoted. Values such as -1, 1.5 or
                    // a_b must be quoted, or their first other character throws.
                    if ((chTemp >= 'a' && chTemp <= 'z') || (chTemp >= 'A' && chTemp <= 'Z') || (chTemp >= '0' && chTemp <= '9'))
                    {
                        if (currentState == States.LookingForKey)
                        {
                            currentState = States.ReadingKey;
                        }

                        if (currentState == States.LookingForValue)
                        {
                            currentState = States.ReadingValue;
                        }

                        // A letter in LookingForMarker or EndingValue falls through to the
                        // exception. That is why keys cannot contain spaces and "800 900" is
                        // rejected.
                        if (currentState == States.ReadingKey || currentState == States.ReadingValue)
                        {
                            currentItem += chTemp.ToString();
                            continue;
                        }
                    }

                    if (chTemp == ' ' || chTemp == '\t')
                    {
                        if (currentState == States.ReadingKey)
                        {
                            currentState = States.LookingForMarker;
                        }

                        // A space after a closing quote is allowed, so whitespace may sit between
                        // a quoted value and its ';'.
                        if (currentState == States.ReadingValue || currentState == States.EndingQuotedValue)
                        {
                            currentState = States.EndingValue;
                        }

                        // Spaces are not skipped after '}', so "} ;" throws while "};" or "}"
                        // followed by a line break and ';' is accepted.
                        if (currentState != States.EndingSection)
                        {
                            continue;
                        }
                    }

                    if (chTemp == '{')
                    {
                        if (currentState == States.LookingForSectionOpen)
                        {
                            currentState = States.LookingForKey;
                            continue;
                        }
                    }
                    else if (chTemp == '}')
                    {
                        // '}' is accepted only when no setting is pending, that is, after a ';' or
                        // straight after '{'.
                        if (currentState == States.LookingForKey)
                        {
                            // An extra '}' at the top level leaves no current section, so a later
                            // key = value throws.
                            currentSection = currentSection?.Parent;
                            currentState = States.EndingSection;
                            continue;
                        }
                    }

                    throw new Exception($"Unexpected character '{chTemp}' (0x{(int)chTemp:X2}) in state '{currentState}'");
                }

                // Only the state is checked here, so a file ending inside an unclosed section,
                // such as "A : { x = 1;", is accepted. A final "}" without its ';' is rejected.
                if (currentState != States.LookingForKey)
                {
                    throw new Exception($"Unexpected end of file in state '{currentState}'");
                }
            }

            return data;
        }

        /// <summary>
        /// Writes only the sections listed in data.Sections, each as a flat block, and does not
        /// write child sections inside their parents. Values that parse as an int or a bool and hold
        /// only the letters and digits the parser reads bare are left unquoted; all others are quoted. Quotes inside a value are not escaped.
        /// </summary>
        private static void Write(Stream stream, EngineCfgData data)
        {
            foreach (EngineCfgSection section in data.Sections)
            {
                // Each block is written as "Name :", then "{" on its own line, settings indented
                // by two spaces, and a closing "};", all with CRLF line endings.
                stream.WriteString(section.Name + " :\r\n{\r\n");
                foreach (var de in section.Settings)
                {
                    string value = de.Value;
                    // A value stays bare only if it parses as an int or bool and is made only of
                    // ASCII letters and digits. So "42" and "true" stay bare, while "-1", "abc"
                    // and an empty string are quoted. An empty string is written as "", which
                    // Parse reads back as empty.
                    if ((!int.TryParse(value, out _) && !bool.TryParse(value, out _)) || !value.All(char.IsAsciiLetterOrDigit))
                    {
                        value = "\"" + de.Value + "\"";
                    }

                    stream.WriteString("  " + de.Key + " = " + value + ";\r\n");
                }
                stream.WriteString("};\r\n");
            }
        }

        private EngineCfgData ReadConfigFile(string filepath)
        {
            if (!mFileIo.Exists(filepath))
            {
                // A missing file is reported with the path as the message, before any stream is
                // opened.
                throw new FileNotFoundException(filepath);
            }

            using (var readStream = mFileIo.OpenRead(filepath))
            {
                return Parse(readStream);
            }
        }

        private void WriteConfigFile(string filepath, EngineCfgData data)
        {
            // FileMode.Create replaces an existing file, so its previous content is lost even if
            // Write fails partway.
            using (var writeStream = mFileIo.OpenWrite(filepath, FileMode.Create))
            {
                Write(writeStream, data);
            }
        }
    }
}
