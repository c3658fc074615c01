/*
 * Checks the engine.cfg parser and the registry-backed application settings. The parser tests
 * write files to a temporary folder and read them back through FileIo. The settings tests use an
 * in-memory registry, so stored values and their kinds can be read directly.
 */
using System;
using System.IO;
using System.Linq;
using IxriNo.Common.ApplicationSettings;
using IxriNo.Common.EngineCfg;
using IxriNo.Stubs.Registry;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Registry;
using Xunit;

namespace IxriNo.Tests.Common
{
    public class EngineCfgAndSettingsTests
    {
        [Fact]
        public void EngineCfgIsParsedAndSavedBackUnchanged()
        {
            // Two sections with integer, boolean and quoted values, CRLF line ends and "};"
            // closers. The round trip below has to reproduce this text exactly.
            const string cText = "Render :\r\n{\r\n  Width = 1024;\r\n  Windowed = true;\r\n  Texture = \"high-res.dds\";\r\n  Gamma = \"-1\";\r\n};\r\nSound :\r\n{\r\n  Volume = 80;\r\n};\r\n";
            using (var folder = new TestFolder())
            {
                File.WriteAllText(folder.File("engine.cfg"), cText);
                var parser = new EngineCfgParser(new FileIo());

                var data = parser.ParseFile(folder.File("engine.cfg"));
                Assert.Equal(new[] { "Render", "Sound" }, data.Sections.Select(s => s.Name));
                // Quoted values are returned without their quotes.
                Assert.Equal("high-res.dds", data.GetSection("Render").GetSetting("Texture"));
                Assert.Equal("80", data.GetSection("Sound").GetSetting("Volume"));

                parser.SaveToFile(folder.File("copy.cfg"), data);
                // Saving has to keep the quoting, indentation and line ends, so the copy equals
                // the input text.
                Assert.Equal(cText, File.ReadAllText(folder.File("copy.cfg")));
                // A quoted "-1" survives the round trip as a string value.
                Assert.Equal("-1", parser.ParseFile(folder.File("copy.cfg")).GetSection("Render").GetSetting("Gamma"));
            }
        }

        [Fact]
        public void MalformedEngineCfgLinesAreRefused()
        {
            using (var folder = new TestFolder())
            {
                var parser = new EngineCfgParser(new FileIo());
                File.WriteAllText(folder.File("spaces.cfg"), "Render :\r\n{\r\n  Size = 1024 768;\r\n};\r\n");
                File.WriteAllText(folder.File("outside.cfg"), "Width = 1024;\r\n");

                // The space in "1024 768" ends the value, so the parser is expected to fail at the
                // '7' that follows it.
                Assert.StartsWith("Unexpected character '7'", Assert.Throws<Exception>(() => parser.ParseFile(folder.File("spaces.cfg"))).Message);
                Assert.Equal("Found setting outside a section", Assert.Throws<Exception>(() => parser.ParseFile(folder.File("outside.cfg"))).Message);
                // A missing file surfaces FileNotFoundException, not the parser's own Exception.
                Assert.Throws<FileNotFoundException>(() => parser.ParseFile(folder.File("missing.cfg")));
            }
        }

        [Fact]
        public void RegistrySettingsArePersistedWithTheirKind()
        {
            const string cKey = @"HKEY_CURRENT_USER\Software\IxriNo\games\ren-release\";
            var registry = new InMemoryRegistry();

            // The last argument fixes the registry kind used when the value is persisted.
            var nickname = new RegistryApplicationSetting("Nickname", "Nickname", cKey, "Nickname", "Player", registry, RegistryValueKind.String);
            var width = new DWordRegistryApplicationSetting("Width", "Width", cKey, "Width", 800, registry);
            // Nothing is stored yet, so both settings return their defaults.
            Assert.Equal(("Player", 800), (nickname.Value, width.Value));

            nickname.Value = "Alice";
            width.Value = 1024;
            // Setting a value marks it modified until PersistValue writes it.
            Assert.True(nickname.IsModified);
            nickname.PersistValue();
            width.PersistValue();
            Assert.False(nickname.IsModified || width.IsModified);

            var key = registry.ReadKey(cKey, RegistryView.Default);
            // The stored kinds match each setting's kind: a string for the nickname, a DWord for
            // the width.
            Assert.Equal((RegistryValueKind.String, RegistryValueKind.DWord), (key.GetValueKind("Nickname"), key.GetValueKind("Width")));
            // New settings over the same registry read the persisted values, not their defaults.
            Assert.Equal("Alice", new RegistryApplicationSetting("Nickname", "Nickname", cKey, "Nickname", "Player", registry, RegistryValueKind.String).Value);
            Assert.Equal(1024, new DWordRegistryApplicationSetting("Width", "Width", cKey, "Width", 800, registry).Value);
        }

        [Fact]
        public void DWordSettingsRefuseOtherValues()
        {
            const string cKey = @"HKEY_CURRENT_USER\Software\IxriNo\games\ren-release\";
            var registry = new InMemoryRegistry();
            // A string is stored under the name the DWord setting reads.
            registry.WriteString(cKey, "Width", "wide");

            var width = new DWordRegistryApplicationSetting("Width", "Width", cKey, "Width", 800, registry);
            // The stored value is not a DWord, so the default 800 is returned.
            Assert.Equal(800, width.Value);
            // Through IApplicationSetting the value is untyped, and a string is refused with
            // ArgumentException even when it holds only digits.
            Assert.Throws<ArgumentException>(() => ((IApplicationSetting)width).Value = "1024");
        }
    }
}
