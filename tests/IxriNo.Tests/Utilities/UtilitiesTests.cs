/*
 * Checks the shared utility layer against files in a TestFolder or against memory streams. It
 * covers INI editing and saving, zip extraction with progress and path checks, SHA-256 and MD5
 * over files and byte ranges, progress-reporting copies, LZMA decoding of a properties-length-data
 * layout, and per-user application paths. Each test builds its own input and compares results with
 * values that follow from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using IxriNo.Utilities;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Ini;
using IxriNo.Utilities.IO;
using IxriNo.Utilities.IO.Compression;
using IxriNo.Utilities.Threading;
using SharpCompress.Compressors.LZMA;
using Xunit;

namespace IxriNo.Tests.Utilities
{
    public class UtilitiesTests
    {
        [Fact]
        public void IniFileIsReadChangedAndWrittenBack()
        {
            using (var folder = new TestFolder())
            {
                var path = folder.File("game.ini");
                // The value "800=600" is read back whole, so only the first '=' splits key from
                // value.
                File.WriteAllText(path, "; comment\n[Graphics]\nResolution=800=600\nShadows=1\n[Sound]\nVolume=100\n");

                var ini = IniFile.LoadFromFile(path);
                Assert.Equal("800=600", ini.GetSetting("Graphics", "Resolution"));
                ini.SetSetting("Graphics", "Shadows", "0");
                ini.DeleteSetting("Graphics", "Resolution");
                ini.SetSetting("Network", "Port", "4848");
                Assert.True(ini.SaveToFile(path));

                // The saved text loses the comment line, keeps section order, drops Resolution and
                // appends the new Network section. CRLF is folded to LF so either line ending
                // passes.
                Assert.Equal("[Graphics]\nShadows=0\n[Sound]\nVolume=100\n[Network]\nPort=4848\n", File.ReadAllText(path).Replace("\r\n", "\n"));
                Assert.Null(IniFile.LoadFromFile(folder.File("missing.ini")));
            }
        }

        [Fact]
        public async Task ZipFileArchiveExtractsAllOrChosenFilesWithProgress()
        {
            using (var folder = new TestFolder())
            {
                var zipPath = folder.File("package.zip");
                // The two entries hold 5 and 5000 bytes, which gives the 5005 expected in the
                // final progress report.
                WriteZip(zipPath, ("readme.txt", "hello"), ("data/always.dat", new string('x', 5000)));

                using (var archive = new ZipFileArchive(zipPath))
                {
                    var reports = new List<FileArchiveBatchExtractProgress>();
                    await archive.ExtractToDirectoryAsync(folder.File("all"), new DelegateProgress<FileArchiveBatchExtractProgress>(reports.Add));
                    Assert.Equal("hello", File.ReadAllText(Path.Combine(folder.File("all"), "readme.txt")));
                    Assert.Equal(5000, new FileInfo(Path.Combine(folder.File("all"), "data", "always.dat")).Length);
                    Assert.Equal(5005, reports.Last().TotalBytesExtracted);
                    Assert.Equal(5005, reports.Last().TotalBytesToExtract);

                    // With false, the chosen entry lands directly in the target folder, not under
                    // data/.
                    await archive.ExtractFilesToDirectoryAsync(new[] { "data/always.dat" }, folder.File("chosen"), false);
                    Assert.Equal(new[] { "always.dat" }, Directory.GetFiles(folder.File("chosen")).Select(Path.GetFileName));

                    await Assert.ThrowsAsync<FileNotFoundException>(() => archive.ExtractFilesToDirectoryAsync(new[] { "nothere.txt" }, folder.File("none"), true));
                }
            }
        }

        [Fact]
        public async Task ZipFileArchiveRefusesAnEntryOutsideTheTargetFolder()
        {
            using (var folder = new TestFolder())
            {
                var zipPath = folder.File("evil.zip");
                // Extracting to folder/target would place this entry at folder/escaped.txt, which
                // is checked afterwards.
                WriteZip(zipPath, ("../escaped.txt", "bad"));

                using (var archive = new ZipFileArchive(File.ReadAllBytes(zipPath)))
                {
                    // ThrowsAsync<Exception> matches only the exact Exception type, so the
                    // extractor must throw a plain Exception with this message.
                    var error = await Assert.ThrowsAsync<Exception>(() => archive.ExtractToDirectoryAsync(folder.File("target")));
                    Assert.Contains("outside the output directory", error.Message);
                }
                Assert.False(File.Exists(folder.File("escaped.txt")));
            }
        }

        [Fact]
        public async Task FilesAndRangesAreHashed()
        {
            using (var folder = new TestFolder())
            {
                var path = folder.File("data.bin");
                // Bytes 2 to 4 of "xxabcyy" are "abc", the whole content of abc.bin.
                File.WriteAllText(path, "xxabcyy");
                File.WriteAllText(folder.File("abc.bin"), "abc");
                var generator = new ChecksumGenerator();

                Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Hashing.Sha256HashFileAsHex(folder.File("abc.bin")));
                // The range at offset 2 with length 3 must give the same upper-case hex digest as
                // hashing abc.bin whole.
                Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", await generator.ChecksumFileAsync(ChecksumAlgorithm.Sha256, path, 2, 3));
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", await generator.ChecksumFileAsync(ChecksumAlgorithm.Md5, path, 2, 3));
            }
        }

        [Fact]
        public async Task CopyToAsyncReportsTheRunningByteCount()
        {
            var source = new MemoryStream(new byte[200000]);
            var destination = new MemoryStream();
            var reports = new List<long>();

            await source.CopyToAsync(destination, new DelegateProgress<long>(reports.Add));

            Assert.Equal(200000, destination.Length);
            // More than one report, with the last equal to the full length, shows each report is
            // the running total, not one block's size.
            Assert.True(reports.Count > 1);
            Assert.Equal(200000, reports.Last());
        }

        [Fact]
        public async Task LzmaStreamIsDecompressedFromItsPropertiesSizeAndData()
        {
            var original = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("IxriNo LZMA ", 500)));
            var compressed = new MemoryStream();
            var data = new MemoryStream();
            byte[] properties;
            using (var encoder = new LzmaStream(LzmaEncoderProperties.Default, false, data))
            {
                encoder.Write(original, 0, original.Length);
                properties = encoder.Properties;
            }
            // The input is laid out as 5 property bytes, then the uncompressed length as an 8-byte
            // long, then the compressed data.
            compressed.Write(properties, 0, 5);
            compressed.Write(BitConverter.GetBytes((long)original.Length), 0, 8);
            compressed.Write(data.ToArray(), 0, (int)data.Length);
            compressed.Position = 0;

            var output = new MemoryStream();
            await new LzmaCompressionAlgorithm().DecompressFromAsync(compressed, output);
            Assert.Equal(original, output.ToArray());

            // Three bytes are fewer than the 5 property bytes, so decoding throws.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new LzmaCompressionAlgorithm().DecompressFromAsync(new MemoryStream(new byte[3]), new MemoryStream()));
        }

        [Fact]
        public void ApplicationPathsLieUnderTheUsersProfile()
        {
            var info = new ApplicationInfo();
            var paths = new ApplicationPaths(info);
            var appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            // The data folder is the roaming ApplicationData folder plus company and product
            // names, and the company folder is its prefix.
            Assert.Equal(Path.Combine(appData, info.CompanyName, info.ProductName), paths.AppDataDirectory);
            Assert.StartsWith(paths.CompanyAppDataDirectory, paths.AppDataDirectory);
            Assert.Equal($@"HKEY_CURRENT_USER\Software\{info.CompanyName}\{info.ProductName}\", paths.CurrentUserRegistryKey);
            Assert.NotNull(info.Version);
        }

        /// <summary>
        /// Stores each entry name as given, including "../". Disposing the ZipOutputStream finishes
        /// the archive and closes the file.
        /// </summary>
        private static void WriteZip(string path, params (string Name, string Content)[] entries)
        {
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                foreach (var entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Name));
                    var bytes = Encoding.ASCII.GetBytes(entry.Content);
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
