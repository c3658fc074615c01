/*
 * Reads and writes a hierarchy block: a container whose first child must be a header with a
 * version, a 16-byte name, a pivot count and a center point, followed by a pivot chunk with one
 * fixed 60-byte record per pivot. HierarchyChunk checks the header's position after its base class
 * has read the children and before it writes them. The pivot chunk takes the count and version
 * from its sibling header, so that header must be read first. For versions below 0x0002FFFF the
 * pivot reader adds a root pivot, shifts parent indices by one, and raises the header's count and
 * version so later writes describe the larger list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IxriNo.Utilities;
using IxriNo.Model3D.Types;

namespace IxriNo.TALROVEX.Chunks.TALROVEX {
#region Hierarchy
    public class HierarchyChunk : ContainerChunk<TALROVEXChunkFactory> {
        public const uint cChunkTypeId      = ChunkTypeId.TALROVEX_CHUNK_HIERARCHY;

        public HierarchyChunk() : base("Hierarchy") {}

        public override UInt32 ChunkType { get { return cChunkTypeId; } }

        /// <summary>
        /// Header is the first child only if that child is a HierarchyHeaderChunk; any other first
        /// child gives null, which Read and Write turn into an InvalidDataException, and Name
        /// dereferences it with no check.
        /// </summary>
        internal HierarchyHeaderChunk Header { get { return Children.FirstOrDefault() as HierarchyHeaderChunk; } }
        public string Name { get { return Header.HierarchyName; } }

        public override void Read(Stream source, uint bytes) {
            base.Read(source, bytes);
            // The check runs after base.Read, so every child, including the pivot chunk that
            // depends on the header, has already been parsed by the time a missing header is
            // reported.
            if (Header == null) { throw new InvalidDataException("The first chunk in a hierarchy chunk must be a hierarchy header chunk"); }
        }

        public override void Write(Stream dest) {
            // The check comes before base.Write, so nothing reaches dest when the header is
            // missing.
            if (Header == null) { throw new InvalidDataException("The first chunk in a hierarchy chunk must be a hierarchy header chunk"); }
            base.Write(dest);
        }
    }

    internal class HierarchyHeaderChunk : DataChunk {
        public const uint cChunkType            = ChunkTypeId.TALROVEX_CHUNK_HIERARCHY_HEADER;
        /// <summary>
        /// Names fill a fixed 16-byte field; the 15-character limit leaves at least one zero byte
        /// of padding.
        /// </summary>
        private const uint cHierarchyNameBytes  = 16;
        public const uint cMaxHierarchyNameLength    = cHierarchyNameBytes - 1;

        private string mHierarchyName;

        public HierarchyHeaderChunk() : base("Hierarchy Header") {
            Center = new Vector3();
        }

        // -- Overrides -----------------------------------------------------------------------------
        public override UInt32 ChunkType { get { return cChunkType; } }

        public override UInt32 Size {
            get {
                // 4-byte version + 16-byte name + 4-byte pivot count + three 4-byte floats for
                // Center = 36.
                return 36;
            }
        }

        protected override void ReadData(Stream source, uint bytes) {
           Version = StreamIO.ReadUInt32(source);
           // ReadString takes the whole 16-byte field; the HierarchyName setter strips trailing
           // zero bytes before its length check.
           HierarchyName = StreamIO.ReadString(source, cHierarchyNameBytes, Encoding.GetEncoding(1252));
           NumPivots = StreamIO.ReadUInt32(source);
           Center = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
        }

        protected override void WriteData(Stream dest) {
           StreamIO.WriteUInt32(dest, Version);
           StreamIO.WriteString(dest, HierarchyName, Encoding.GetEncoding(1252));
            // Pads with zero bytes from the name's length up to 16 so the field keeps its fixed
            // width, e.g. a 6-character name gets 10 zeros.
            for(int i = HierarchyName.Length;i < cHierarchyNameBytes;i++) {
                StreamIO.WriteUInt8(dest, 0);
            }
           StreamIO.WriteUInt32(dest, NumPivots);
           StreamIO.WriteFloat(dest, Center.X);
           StreamIO.WriteFloat(dest, Center.Y);
           StreamIO.WriteFloat(dest, Center.Z);
        }

        // -- Getters Setters -----------------------------------------------------------------------
        public uint Version { get; internal set; }

        public string HierarchyName { get { return mHierarchyName; }
            set {
                // Null becomes an empty string, and trailing '\0' characters are removed before
                // the length check, so a padded field read from disk passes when its text has at
                // most 15 characters.
                string newName = value?.TrimEnd('\0') ?? string.Empty;
                if (newName.Length > cMaxHierarchyNameLength) throw new InvalidDataException($"Hierarchy name cannot be longer than {cMaxHierarchyNameLength} characters");
                mHierarchyName = newName;
            }
        }

        public UInt32 NumPivots { get; set; }
        public Vector3 Center { get; set; }
    }

    public class HierarchyPivotChunk : DataChunk {
        public const uint cChunkType            = ChunkTypeId.TALROVEX_CHUNK_PIVOTS;
        private const uint cPivotNameBytes      = 16;
        public const uint cMaxPivotNameLength   = cPivotNameBytes - 1;

        public HierarchyPivotChunk() : base("Pivot") {}

        // -- Overrides -----------------------------------------------------------------------------
        public override UInt32 ChunkType { get { return cChunkType; } }

        public override UInt32 Size {
            get {
                // Per pivot: 16-byte name + 4-byte parent index + 12 bytes of translation + 12
                // bytes of Euler angles + 16 bytes of quaternion = 60. The count includes the
                // added root pivot when there is one.
                return (uint)mPivots.Count * 60;
            }
        }

        protected override void ReadData(Stream source, uint bytes) {
           // The pivot count and version come from the header sibling, which must already have
           // been read.
           var header = Parent.Children.FirstOrDefault() as HierarchyHeaderChunk;

            // The test uses the pivot count stored in the file, before any root pivot is added.
            if (header == null || bytes < (header.NumPivots * 60)) {
                throw new InvalidDataException("Hierarchy header missing or num pivots exceeds the amount of data in this chunk");
            }

            int idx = 0;
            // Older layouts store no root, so a ROOTTRANSFORM pivot is put at index 0 and the
            // count goes up by one: 3 stored pivots become 4 list entries.
            if (header.Version < 0x0002FFFF) {
                var rootPivot = new Pivot();
                rootPivot.Name = "ROOTTRANSFORM";
                mPivots.Insert(0, rootPivot);
                header.NumPivots++;
            }

            // create all pivots
            idx = header.Version < 0x0002FFFF ? 1 : 0;
            // Every pivot object is created before any record is read, so a parent index may point
            // at a pivot that comes later in the stream.
            for(var o = idx;o < header.NumPivots;o++) {
                var pivot = new Pivot();
                mPivots.Add(pivot);
            }

            // connect parents/children / read data
            for(var o = idx;o < header.NumPivots;o++) {
                var pivot = mPivots[o];
                pivot.Name = StreamIO.ReadString(source, cPivotNameBytes, Encoding.GetEncoding(1252));
                // In older layouts a stored -1 becomes 0, which makes the added root the parent of
                // every top-level pivot; a stored 2 becomes 3.
                var parentIdx = StreamIO.ReadInt32(source) + idx;
                // In the newer layout only the pivot at index 0 may have no parent.
                if (parentIdx < 0 && header.Version >= 0x0002FFFF && o != 0) {
                    throw new System.IO.InvalidDataException("Parent index cannot be NULL for non-root pivots");
                }
                if (parentIdx >= mPivots.Count) {
                    throw new System.IO.InvalidDataException("Parent index exceeds the number of pivots");
                }
                pivot.Parent = parentIdx < 0 ? null : mPivots[parentIdx];
                pivot.Translation = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
                pivot.EulerAngles = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
                pivot.Rotation.Q0 = StreamIO.ReadFloat(source);
                pivot.Rotation.Q1 = StreamIO.ReadFloat(source);
                pivot.Rotation.Q2 = StreamIO.ReadFloat(source);
                pivot.Rotation.Q3 = StreamIO.ReadFloat(source);
            }

            // the root pivot is now part of the list, so the header describes the current layout
            if (idx == 1) { header.Version = 0x0002FFFF; }
        }

        protected override void WriteData(Stream dest) {
            foreach(var pivot in mPivots) {
                StreamIO.WriteString(dest, pivot.Name, Encoding.GetEncoding(1252));
                for(int i = pivot.Name.Length;i < cPivotNameBytes;i++) {
                    StreamIO.WriteUInt8(dest, 0);
                }
                // A parent is written as its position in mPivots, or -1 for none. After an older
                // file has been read, the added root is written as an ordinary pivot, which
                // matches the raised Version.
                StreamIO.WriteInt32(dest, pivot.Parent == null ? -1 : mPivots.IndexOf(pivot.Parent));
                StreamIO.WriteFloat(dest, pivot.Translation.X);
                StreamIO.WriteFloat(dest, pivot.Translation.Y);
                StreamIO.WriteFloat(dest, pivot.Translation.Z);
                StreamIO.WriteFloat(dest, pivot.EulerAngles.X);
                StreamIO.WriteFloat(dest, pivot.EulerAngles.Y);
                StreamIO.WriteFloat(dest, pivot.EulerAngles.Z);
                StreamIO.WriteFloat(dest, pivot.Rotation.Q0);
                StreamIO.WriteFloat(dest, pivot.Rotation.Q1);
                StreamIO.WriteFloat(dest, pivot.Rotation.Q2);
                StreamIO.WriteFloat(dest, pivot.Rotation.Q3);
            }
        }

        public class Pivot {
            private string mName;

            public Pivot() {
                Translation = new Vector3();
                EulerAngles = new Vector3();
                Rotation = new Types.Quaternion();
            }

            public string Name {
                get {
                    return mName;
                }
                set {
                    int nullIdx = value?.IndexOf('\0') ?? -1;
                    // The text after the first '\0' is dropped, so a padded 16-byte field shrinks
                    // to just its name.
                    string name = ((value == null || nullIdx <= 0) ? value : value.Substring(0, nullIdx)) ?? string.Empty;
                    if (name.Length > cMaxPivotNameLength) throw new InvalidDataException($"Aggregate name cannot be longer than {cMaxPivotNameLength} characters");
                    mName = name;
                }
            }
            public Pivot Parent { get; set; }
            public Vector3 Translation { get; set; }
            public Vector3 EulerAngles { get; set; }
            public Types.Quaternion Rotation { get; set; }
        }
        /// <summary>
        /// Pivots are kept in file order, and a pivot's position in this list is the parent index
        /// written for its children.
        /// </summary>
        private List<Pivot> mPivots = new List<Pivot>();
        // -- Accessors -----------------------------------------------------------------------------
        public IEnumerable<Pivot> Pivots { get { return mPivots; } }
    }
#endregion
}
