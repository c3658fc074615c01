/*
 * Round-trips the game's file formats through bytes built by hand. The private helpers at the
 * bottom lay out chunks, micro chunks, padded names and MIX archives. The library parses them and
 * the tests check the parsed fields. Where a writer exists, the written bytes are compared with
 * the input. Tests that touch disk work inside a TestFolder, so the files they create vanish when
 * its using block ends. The last three tests take valid bytes, overwrite one size, count or
 * manifest entry, and check that the reader drops or refuses the bad part.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IxriNo.TALROVEX.Armour;
using IxriNo.TALROVEX.Chunks;
using IxriNo.TALROVEX.Chunks.DDB;
using IxriNo.TALROVEX.Chunks.TALROVEX;
using IxriNo.TALROVEX.Mix;
using Xunit;
using GameFiles = IxriNo.TALROVEX.Utilities;

namespace IxriNo.Tests.TALROVEX
{
    public class TALROVEXTests
    {
        [Fact]
        public void ModelFileIsReadAndWrittenBackByteForByte()
        {
            // The mesh container holds a header, two sets of three vectors and one triangle. Read
            // back, the first set gives vertex X values 0, 1, 0 and the second ends with a normal
            // whose Z is 1. The triangle's indices 0, 1, 2 make V2 equal 2, and both names are
            // padded to 16 bytes.
            var mesh = Chunk(0x0000, true,
                Chunk(0x001F, false, UInts(0x00040002, 0), Name("BOX", 16), Name("CRATE", 16), UInts(1, 3, 0, 0, 0, 0, 0, 1, 1), Floats(-1, -1, -1, 1, 1, 1, 0, 0, 0, 1.7f)),
                Chunk(0x0002, false, Floats(0, 0, 0, 1, 0, 0, 0, 1, 0)),
                Chunk(0x0003, false, Floats(0, 0, 1, 0, 0, 1, 0, 0, 1)),
                Chunk(0x0020, false, UInts(0, 1, 2, 0), Floats(0, 0, 1, 0)));
            var hierarchy = Chunk(0x0100, true,
                Chunk(0x0101, false, UInts(0x00040001), Name("BOXHIER", 16), UInts(1), Floats(0, 0, 0)),
                Chunk(0x0102, false, Name("ROOTTRANSFORM", 16), UInts(uint.MaxValue), Floats(0, 0, 0, 0, 0, 0, 0, 0, 0, 1)));
            var sound = Chunk(0x0A00, true, Chunk(0x0A01, false, UInts(1), Name("HUM", 16), UInts(0), new byte[32]));
            // Type 0x7777 is not one of the types the test reads back by class, yet it counts as
            // the fourth child and its five bytes must reappear in the output. So unrecognised
            // chunks are kept verbatim.
            var file = Concat(mesh, hierarchy, sound, Chunk(0x7777, false, new byte[] { 1, 2, 3, 4, 5 }));

            var model = ChunkedFile<TALROVEXChunkFactory>.FromStream("box.talrovex", new MemoryStream(file));

            var meshChunk = model.Children.OfType<MeshChunk>().Single();
            Assert.Equal("BOX", meshChunk.Name);
            Assert.Equal("CRATE", meshChunk.ContainerName);
            Assert.Equal(new[] { 0f, 1f, 0f }, meshChunk.Verticies.Select(v => v.X));
            Assert.Equal(1f, meshChunk.VertexNormals.Last().Z);
            Assert.Equal(2u, meshChunk.Triangles.Single().V2);
            Assert.Equal("BOXHIER", model.Children.OfType<HierarchyChunk>().Single().Name);
            Assert.Equal("HUM", model.Children.OfType<SoundRenderObjChunk>().Single().Name);
            Assert.Equal(4, model.Children.Count);
            Assert.Equal(file, Written(model));
        }

        [Fact]
        public void CreatedMeshIsWrittenAndReadBack()
        {
            // Leading and trailing spaces are trimmed and the name is cut to its first 15
            // characters, "a very long mod", before the extension is added.
            var created = TALROVEXFile.Create("  a very long model name ");
            created.AddMesh("CRATE");

            var model = ChunkedFile<TALROVEXChunkFactory>.FromStream(created.Filename, new MemoryStream(Written(created)));

            Assert.Equal("a very long mod.talrovex", created.Filename);
            Assert.Equal("CRATE", model.Children.OfType<MeshChunk>().Single().Name);
            Assert.Empty(model.Children.OfType<MeshChunk>().Single().Verticies);
        }

        [Fact]
        public void DefinitionsFileIsReadByTypeAndWrittenBackUnchanged()
        {
            // A definition nests an id container and a variables chunk. The id container holds
            // micro chunk 1, read as DefinitionId, and micro chunk 3, the NUL-terminated name, so
            // "Bullet" takes 7 bytes. The 0xCAFE chunk is never asserted and only has to survive
            // the write.
            var ammo = Chunk(AmmoDefinitionChunk.cChunkType, true,
                Chunk(0x00100100, false, UInts(0xCAFE)),
                Chunk(0x00100101, true,
                    Chunk(AmmoDefinitionChunk.cIdContainerChunkType, true, Chunk(256, false, Micro(1, UInts(1001)), Micro(3, Name("Bullet", 7)))),
                    Chunk(AmmoVariablesChunk.cChunkType, false, Micro(0x04, Floats(25)), Micro(0x18, UInts(2002)), Micro(0x02, Name("w_bullet", 9)), Micro(0x7E, new byte[0]))));
            var explosion = Chunk(ExplosionDefinitionChunk.cChunkType, true,
                Chunk(0x00100101, true,
                    Chunk(ExplosionDefinitionChunk.cIdContainerChunkType, true, Chunk(256, false, Micro(1, UInts(2002)), Micro(3, Name("Blast", 6)))),
                    Chunk(ExplosionVariablesChunk.cChunkType, false, Micro(3, Floats(5)))));
            var file = Chunk(257, true, Chunk(257, true, ammo, explosion));

            using (var folder = new TestFolder())
            {
                File.WriteAllBytes(folder.File("objects.ddb"), file);

                var definitions = DefinitionFile.Open(folder.File("objects.ddb"));

                var bullet = definitions.Definitions.AmmoDefinitions.Single();
                Assert.Equal(1001u, bullet.DefinitionId);
                Assert.Equal("Bullet", bullet.DefinitionName);
                Assert.Equal(25f, bullet.Variables.FindMicroChunk<FloatMicroChunk>(0x04).Value);
                Assert.Equal("w_bullet", bullet.Variables.FindMicroChunk<StringMicroChunk>(0x02).Value);
                // Micro chunk 0x05 is absent from the bytes, yet FindMicroChunk yields 10. The
                // written output still equals the input, so such values are not added to the file.
                Assert.Equal(10f, bullet.Variables.FindMicroChunk<FloatMicroChunk>(0x05).Value);
                // Micro chunk 0x18 holds 2002, the blast's id, and it must be the only non-zero
                // reference.
                Assert.Equal(2002, bullet.DefinitionReferences.Single(r => r.Value != 0).Value);
                var blast = definitions.Definitions.ExplosionDefinitions.Single();
                Assert.Equal(2002u, blast.DefinitionId);
                Assert.Equal("Blast", blast.DefinitionName);
                Assert.Equal(5f, blast.Variables.FindMicroChunk<FloatMicroChunk>(3).Value);

                var written = new MemoryStream();
                definitions.RootChunk.Write(written);
                // The write from RootChunk must reproduce both 257 containers, the unread 0xCAFE
                // chunk and the empty micro chunk 0x7E exactly.
                Assert.Equal(file, written.ToArray());
            }
        }

        [Fact]
        public void MixArchiveIsReadChangedSavedAndReadBack()
        {
            using (var folder = new TestFolder())
            {
                var path = folder.File("always.dat");
                File.WriteAllBytes(path, Mix(("a.ini", "alpha"), ("b.ini", "bravo bravo")));

                using (var archive = new MixArchive(path))
                {
                    Assert.Equal(new[] { "a.ini", "b.ini" }, archive.MixFiles.Select(f => f.FileName));
                    Assert.Equal("bravo bravo", Text(archive, "B.INI"));

                    // The second archive is built straight from bytes with no file behind it and
                    // supplies the new entries.
                    var added = new MixArchive(Mix(("b.ini", "new bravo"), ("c.ini", "charlie")));
                    // The new list keeps a.ini from the original and takes b.ini and c.ini from
                    // the in-memory archive, so the old b.ini is dropped.
                    archive.ReplaceFiles(archive.MixFiles.Where(f => f.FileName == "a.ini").Concat(added.MixFiles));
                    archive.Save();
                    Assert.Equal("charlie", Text(archive, "c.ini"));
                }

                using (var archive = new MixArchive(path))
                {
                    Assert.Equal(new[] { "alpha", "new bravo", "charlie" }, new[] { "a.ini", "b.ini", "c.ini" }.Select(n => Text(archive, n)));
                    // On reopening, the entries come back in ascending CRC order, though the
                    // helper wrote them in the order given.
                    Assert.Equal(archive.MixFiles.Select(f => f.FileNameCrc).OrderBy(c => c), archive.MixFiles.Select(f => f.FileNameCrc));
                }
            }
        }

        [Fact]
        public void PatchMadeFromTwoArchivesTurnsTheOldIntoTheNew()
        {
            using (var folder = new TestFolder())
            {
                var oldPath = folder.File("always.dat");
                var newPath = folder.File("new.dat");
                // Against the old archive, the new one changes a.ini, drops b.ini, adds c.ini,
                // leaves same.ini as is, and replaces d.ini with D.INI holding new content.
                File.WriteAllBytes(oldPath, Mix(("a.ini", "alpha"), ("b.ini", "bravo"), ("d.ini", "delta"), ("same.ini", "same")));
                File.WriteAllBytes(newPath, Mix(("a.ini", "ALPHA"), ("c.ini", "charlie"), ("D.INI", "DELTA"), ("same.ini", "same")));

                MixArchive patch;
                using (var oldArchive = new MixArchive(oldPath))
                using (var newArchive = new MixArchive(newPath))
                {
                    patch = Patcher.CreatePatch(oldArchive, newArchive);
                }
                // The patch holds one extra manifest entry plus only the changed and added files.
                // same.ini and the removed b.ini are absent, and D.INI keeps the new archive's
                // spelling.
                Assert.Equal(new[] { ".ixrino.patch", "a.ini", "c.ini", "D.INI" }, patch.MixFiles.Select(f => f.FileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));

                using (var patcher = new MixArchivePatcher())
                {
                    patcher.Initialise(oldPath);
                    patcher.ApplyPatch(patch);
                    patcher.Commit();
                }

                using (var patched = new MixArchive(oldPath))
                {
                    // After commit, b.ini is gone, the unchanged same.ini is still there and the
                    // manifest entry is not copied in. Looking up "d.ini" still finds D.INI.
                    Assert.Equal(new[] { "a.ini", "c.ini", "D.INI", "same.ini" }, patched.MixFiles.Select(f => f.FileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
                    Assert.Equal(new[] { "ALPHA", "charlie", "DELTA", "same" }, new[] { "a.ini", "c.ini", "d.ini", "same.ini" }.Select(n => Text(patched, n)));
                }
            }
        }

        [Fact]
        public void ActiveFileIsTheLooseFileThenAlways2ThenAlways()
        {
            using (var folder = new TestFolder())
            {
                File.WriteAllBytes(folder.File("always.dat"), Mix(("x.ini", "one"), ("y.ini", "only one")));
                File.WriteAllBytes(folder.File("always2.dat"), Mix(("x.ini", "two")));
                File.WriteAllText(folder.File("y.ini"), "loose");

                // always2.dat wins over always.dat for x.ini, and "X.INI" matches the lower-case
                // entry.
                Assert.Equal("two", Text(GameFiles.GetActiveFile("X.INI", folder.Path)));
                Directory.CreateDirectory(folder.File("downloads"));
                File.WriteAllBytes(folder.File("downloads/always2.dat"), Mix(("x.ini", "downloaded")));
                // An archive passed in explicitly wins over the folder's always2.dat for the same
                // name.
                Assert.Equal("downloaded", Text(GameFiles.GetActiveFile("x.ini", folder.Path, new[] { new MixArchive(folder.File("downloads/always2.dat")) })));
                // A loose file wins over the y.ini inside always.dat.
                Assert.Equal("loose", Text(GameFiles.GetActiveFile("y.ini", folder.Path)));
                // A name found neither loose nor in any archive gives null rather than an
                // exception.
                Assert.Null(GameFiles.GetActiveFile("z.ini", folder.Path));
            }
        }

        [Fact]
        public void ArmourIniIsLoadedChangedSavedAndLoadedAgain()
        {
            using (var folder = new TestFolder())
            {
                var path = folder.File("armor.ini");
                File.WriteAllText(path, "[Warhead_Save_IDs]\nSteel=0\nFire=1\n[Armor_Save_IDs]\nFlesh=0\n[Scale_Flesh]\nSteel=1.5\nFire=2\n");
                // Numbers are read as they are written, whatever the machine's language.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");

                var model = ArmourIniFile.LoadFromFile(path);
                var flesh = model.GetArmourTypeByName("Flesh");
                Assert.Equal(1.5f, flesh.WarheadScales.Single(s => s.Warhead.Name == "Steel").Scale);
                flesh.WarheadScales.Single(s => s.Warhead.Name == "Steel").Scale = 0.25f;
                var fire = model.GetWarheadByName("Fire");
                // The Fire warhead gets the model's own Fire special damage entry, whose duration
                // is then set through GetSpecialDamageType. The reload proves both are saved.
                fire.SpecialDamage = model.GetSpecialDamageType(SpecialDamageType.Fire);
                fire.SpecialDamageChance = 0.5;
                model.GetSpecialDamageType(SpecialDamageType.Fire).DurationSeconds = 3;
                ArmourIniFile.Save(path, model);

                var reloaded = ArmourIniFile.LoadFromFile(path);
                var scales = reloaded.GetArmourTypeByName("Flesh").WarheadScales;
                Assert.Equal(0.25f, scales.Single(s => s.Warhead.Name == "Steel").Scale);
                Assert.Equal(2f, scales.Single(s => s.Warhead.Name == "Fire").Scale);
                Assert.Equal(SpecialDamageType.Fire, reloaded.GetWarheadByName("Fire").SpecialDamage?.Type);
                Assert.Equal(0.5, reloaded.GetWarheadByName("Fire").SpecialDamageChance);
                Assert.Equal(3, reloaded.GetSpecialDamageType(SpecialDamageType.Fire).DurationSeconds);
            }
        }

        [Fact]
        public void ChunkOverrunningItsParentIsDroppedAndATruncatedFileRefused()
        {
            // The outer header takes bytes 0 to 7 and the child's type takes 8 to 11, so offset 12
            // is the child's size. 40 exceeds the 4 bytes left in the parent but fits in the file,
            // so only the parent's bounds are broken.
            var overrun = Chunk(0x7000, true, Chunk(0x7001, false, new byte[4]));
            BitConverter.GetBytes(40u).CopyTo(overrun, 12);
            var file = Concat(overrun, Chunk(0x7777, false, new byte[40]));

            var model = ChunkedFile<TALROVEXChunkFactory>.FromStream("bad", new MemoryStream(file));

            // The overrunning container is missing from the top level, and the 0x7777 chunk after
            // it is still read.
            Assert.Equal(0x7777u, model.Children.Single().ChunkType);
            // The first 30 bytes hold the 20-byte bad chunk and 10 bytes of the next one. Its
            // header claims 40 bytes but only 2 remain, so reading throws.
            Assert.Throws<IOException>(() => ChunkedFile<TALROVEXChunkFactory>.FromStream("bad", new MemoryStream(file.Take(30).ToArray())));
        }

        [Fact]
        public void MixNameTableWhoseCountDiffersFromTheIndexIsRefused()
        {
            var archive = Mix(("a.ini", "alpha"));
            // Offset 8 holds the name table offset. For one 5-byte file, the data ends at 24 and
            // the 16-byte index ends at 40, where the name count 1 becomes 2 while the index still
            // says 1.
            BitConverter.GetBytes(2).CopyTo(archive, BitConverter.ToInt32(archive, 8));

            Assert.Throws<InvalidDataException>(() => new MixArchive(archive));
        }

        [Fact]
        public void PatchNamingAFileItDoesNotHoldIsRefused()
        {
            using (var folder = new TestFolder())
            {
                File.WriteAllBytes(folder.File("always.dat"), Mix(("a.ini", "alpha")));
                // The legacy manifest: a count, then an instruction (3, update), a length and a name.
                var patch = new MixArchive(Mix(("rmpdata", "\u0001\0\0\0\u0003\u000bmissing.ini")));

                using (var patcher = new MixArchivePatcher())
                {
                    patcher.Initialise(folder.File("always.dat"));
                    // The update names a file the target archive lacks, so ApplyPatch throws with
                    // that name in its message.
                    var error = Assert.Throws<IOException>(() => patcher.ApplyPatch(patch));
                    Assert.Contains("missing.ini", error.Message);
                }
            }
        }

        private static byte[] Written(IChunk chunk)
        {
            var stream = new MemoryStream();
            chunk.Write(stream);
            return stream.ToArray();
        }

        private static string Text(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The entry stream is disposed together with the reader once its text is read.
        /// </summary>
        private static string Text(MixArchive archive, string fileName) => Text(archive.OpenFile(fileName));

        /// <summary>
        /// A chunk: its type, its size with the top bit set for a container, then its payload.
        /// </summary>
        private static byte[] Chunk(uint type, bool container, params byte[][] payload)
        {
            // The size field counts only the payload, not the 8-byte header. A container with a
            // 12-byte payload therefore gets 0x8000000C.
            var data = Concat(payload);
            return Concat(UInts(type, (uint)data.Length | (container ? 0x80000000 : 0)), data);
        }

        /// <summary>
        /// The length is one byte, so the data must stay under 256 bytes to be counted correctly.
        /// </summary>
        private static byte[] Micro(byte id, byte[] data) => Concat(new[] { id, (byte)data.Length }, data);

        /// <summary>
        /// Pads with NUL up to the length, so Name("BOX", 16) is 3 letters and 13 zeros. A longer
        /// name is not cut and would overflow the field.
        /// </summary>
        private static byte[] Name(string name, int length) => Encoding.ASCII.GetBytes(name.PadRight(length, '\0'));

        private static byte[] UInts(params uint[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Floats(params float[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>
        /// A MIX archive: "MIX1", the index and name table offsets, a reserved int, each file's
        /// data padded to 8 bytes, the index (a count, then CRC, offset and size) and the name
        /// table (a count, then a length byte and a NUL-terminated name).
        /// </summary>
        internal static byte[] Mix(params (string Name, string Content)[] files)
        {
            var data = new List<byte>(Encoding.ASCII.GetBytes("MIX1").Concat(new byte[12]));
            var index = new List<byte>(BitConverter.GetBytes(files.Length));
            var names = new List<byte>(BitConverter.GetBytes(files.Length));
            foreach (var (name, content) in files)
            {
                // The offset is taken before the content is added and already includes the 16
                // header bytes, so it counts from the archive start. The size is the unpadded
                // length.
                index.AddRange(UInts(CrcHash.Calculate(name), (uint)data.Count, (uint)content.Length));
                // Content is padded to a multiple of 8, so "alpha" becomes 8 bytes and "bravo
                // bravo" 16. The length is counted in characters, so content must be ASCII.
                data.AddRange(Encoding.ASCII.GetBytes(content.PadRight((content.Length + 7) / 8 * 8, '\0')));
                // The length byte includes the terminating NUL, so "a.ini" gives 6.
                names.AddRange(Concat(new[] { (byte)(name.Length + 1) }, Name(name, name.Length + 1)));
            }
            var result = data.Concat(index).Concat(names).ToArray();
            // For one 5-byte file, the values written here are 24 and 40.
            UInts((uint)data.Count, (uint)(data.Count + index.Count)).CopyTo(result, 4);
            return result;
        }
    }
}
