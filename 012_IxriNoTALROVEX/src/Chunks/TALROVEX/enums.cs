/*
 * Serializes four emitter chunks: a header with a version and a 16-byte name; a fixed 332-byte
 * info block with a texture path, particle floats, vectors and colours; a 124-byte second info
 * block with randomizers, velocities, a shader and render and frame modes; and a variable-length
 * user text block. Each class reads its fields in the order its WriteData writes them, and its
 * Size must equal the number of bytes WriteData produces. Fixed-width strings are padded with zero
 * bytes on write. Reserved words and enum values are kept as read, so they are written back
 * unchanged.
 */
using System;
using System.IO;
using System.Text;
using IxriNo.Utilities;
using IxriNo.Model3D.Types;

namespace IxriNo.TALROVEX.Chunks.TALROVEX {
#region EmitterHeader
    public class EmitterHeaderChunk : DataChunk {
        public const uint cChunkType          = ChunkTypeId.TALROVEX_CHUNK_EMITTER_HEADER;
        /// <summary>
        /// The name fills a 16-byte field; the 15-character limit leaves at least one zero byte of
        /// padding.
        /// </summary>
        private const  uint cNameBytes        = 16;
        public const uint cMaxNameLength      = cNameBytes - 1;
        private string mName;

        public EmitterHeaderChunk() : base("Emitter Header") {}

        // -- Overrides -----------------------------------------------------------------------------
        public override UInt32 ChunkType { get { return cChunkType; } }

        public override UInt32 Size {
            get {
                // 4-byte version + 16-byte name = 20.
                return 20;
            }
        }

        protected override void ReadData(Stream source, uint bytes) {
            Version = StreamIO.ReadUInt32(source);
            // ReadString takes the whole 16-byte field; the Name setter strips trailing zero bytes
            // before its length check.
            Name = StreamIO.ReadString(source, cNameBytes, Encoding.GetEncoding(1252));
        }

        protected override void WriteData(Stream dest) {
            StreamIO.WriteUInt32(dest, Version);
            StreamIO.WriteString(dest, Name, Encoding.GetEncoding(1252));
            // Pads with zero bytes from the name's length up to 16, e.g. a 10-character name gets
            // 6 zeros.
            for(int i = Name.Length;i < cNameBytes;i++) {
                StreamIO.WriteUInt8(dest, 0);
            }
        }
        // -- Attributes ----------------------------------------------------------------------------
        public UInt32 Version { get; internal set; }

        public string Name {
            get {
                return mName;
            }
            set {
                // Null becomes an empty string, and trailing '\0' characters are removed before
                // the length check, so padding read from disk does not count toward the 15
                // characters.
                string newName = value?.TrimEnd('\0') ?? string.Empty;
                if (newName.Length > cMaxNameLength) {
                    throw new InvalidDataException($"Emitter name cannot be longer than {cMaxNameLength} characters");
                }
                mName = newName;
            }
        }
    }
#endregion

#region EmitterInfo
    public class EmitterInfoChunk : DataChunk {
        public const uint cChunkTypeId = ChunkTypeId.TALROVEX_CHUNK_EMITTER_INFO;
        /// <summary>
        /// This value is also the fixed width of the path field on disk, 260 bytes.
        /// </summary>
        public const uint cMaxTexturePathLength = 260;
        private string mTexturePath;

        public EmitterInfoChunk() : base("Emitter Info") {
            // Velocity, Acceleration and both colours are created here so WriteData can run on a
            // chunk that was never read.
            Velocity = new Vector3();
            Acceleration = new Vector3();
            StartColour = new Rgba(0,0,0,0xff);
            EndColour = new Rgba(0,0,0,0xff);
        }

        // -- Overrides -----------------------------------------------------------------------------
        public override UInt32 ChunkType { get { return cChunkTypeId; } }

        public override UInt32 Size {
            get {
                // 260-byte path + ten 4-byte floats (40) + two 12-byte vectors (24) + two 4-byte
                // colours (8) = 332.
                return 332;
            }
        }

        protected override void ReadData(Stream source, uint bytes) {
            // The TexturePath setter keeps whatever ReadString returns and trims nothing, so any
            // padding stays in the stored path; Texture gives only the text before the first '\0'.
            TexturePath = StreamIO.ReadString(source, cMaxTexturePathLength, Encoding.GetEncoding(1252));
            StartSize = StreamIO.ReadFloat(source);
            EndSize = StreamIO.ReadFloat(source);
            Lifetime = StreamIO.ReadFloat(source);
            EmissionRate = StreamIO.ReadFloat(source);
            MaxEmissions = StreamIO.ReadFloat(source);
            VelocityRandom = StreamIO.ReadFloat(source);
            PositionRandom = StreamIO.ReadFloat(source);
            FadeTime = StreamIO.ReadFloat(source);
            Gravity = StreamIO.ReadFloat(source);
            Elasticity = StreamIO.ReadFloat(source);
            Velocity = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
            Acceleration = new Vector3(StreamIO.ReadFloat(source), StreamIO.ReadFloat(source), StreamIO.ReadFloat(source));
            // Each colour is four single bytes, and WriteData emits them as red, green, blue,
            // alpha.
            StartColour = new Rgba(StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source));
            EndColour = new Rgba(StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source), StreamIO.ReadUInt8(source));
        }

        protected override void WriteData(Stream dest) {
            StreamIO.WriteString(dest, TexturePath, Encoding.GetEncoding(1252));
            // Pads from the path's length up to 260 bytes; a path that is already 260 characters
            // long gets no zero byte at all.
            for(int i = TexturePath.Length;i < cMaxTexturePathLength;i++) {
                StreamIO.WriteUInt8(dest, 0);
            }
            StreamIO.WriteFloat(dest, StartSize);
            StreamIO.WriteFloat(dest, EndSize);
            StreamIO.WriteFloat(dest, Lifetime);
            StreamIO.WriteFloat(dest, EmissionRate);
            StreamIO.WriteFloat(dest, MaxEmissions);
            StreamIO.WriteFloat(dest, VelocityRandom);
            StreamIO.WriteFloat(dest, PositionRandom);
            StreamIO.WriteFloat(dest, FadeTime);
            StreamIO.WriteFloat(dest, Gravity);
            StreamIO.WriteFloat(dest, Elasticity);
            StreamIO.WriteFloat(dest, Velocity.X);
            StreamIO.WriteFloat(dest, Velocity.Y);
            StreamIO.WriteFloat(dest, Velocity.Z);
            StreamIO.WriteFloat(dest, Acceleration.X);
            StreamIO.WriteFloat(dest, Acceleration.Y);
            StreamIO.WriteFloat(dest, Acceleration.Z);
            StreamIO.WriteUInt8(dest, StartColour.Red);
            StreamIO.WriteUInt8(dest, StartColour.Green);
            StreamIO.WriteUInt8(dest, StartColour.Blue);
            StreamIO.WriteUInt8(dest, StartColour.Alpha);
            StreamIO.WriteUInt8(dest, EndColour.Red);
            StreamIO.WriteUInt8(dest, EndColour.Green);
            StreamIO.WriteUInt8(dest, EndColour.Blue);
            StreamIO.WriteUInt8(dest, EndColour.Alpha);
        }

        // -- Getters Setters -----------------------------------------------------------------------
        public string TexturePath { get { return mTexturePath; } set { if (value.Length > cMaxTexturePathLength) throw new InvalidDataException($"Emitter texture path cannot be longer than {cMaxTexturePathLength} characters"); mTexturePath = value; } }
        /// <summary>
        /// Returns the whole path when it contains no '\0'.
        /// </summary>
        public string Texture { get { int nullIdx = mTexturePath.IndexOf('\0'); return (nullIdx == -1 ? mTexturePath : mTexturePath.Substring(0, nullIdx)); } }
        public float StartSize { get; internal set; }
        public float EndSize { get; internal set; }
        public float Lifetime { get; internal set; }
        public float EmissionRate { get; internal set; }
        public float MaxEmissions { get; internal set; }
        public float VelocityRandom { get; internal set; }
        public float PositionRandom { get; internal set; }
        public float FadeTime { get; internal set; }
        public float Gravity { get; internal set; }
        public float Elasticity { get; internal set; }
        public Vector3 Velocity { get; internal set; }
        public Vector3 Acceleration { get; internal set; }
        public Rgba StartColour { get; internal set; }
        public Rgba EndColour { get; internal set; }
    }
#endregion EmitterInfo

#region EmitterInfoV2
    public class EmitterInfoV2Chunk : DataChunk {
        public const uint cChunkTypeId = ChunkTypeId.TALROVEX_CHUNK_EMITTER_INFOV2;

        public EmitterInfoV2Chunk() : base("Emitter Info V2"){
            CreationVolume = new VolumeRandomizer();
            VelocityRandom = new VolumeRandomizer();
            Shader = new Shader();
            Reserved = new uint[6];
        }

        // -- Overrides -----------------------------------------------------------------------------
        public override UInt32 ChunkType { get { return cChunkTypeId; } }
        public override UInt32 Size {
            get {
                // BurstSize 4 + two randomizers of 32 bytes each + OutwardVelocity and
                // VelocityInherit 8 + the render and frame modes 8 + six reserved words 24 = 108,
                // which leaves 16 bytes for the Shader's own Read and Write.
                return 124;
            }
        }

        protected override void ReadData(Stream source, uint bytes) {
            BurstSize = StreamIO.ReadUInt32(source);
            CreationVolume.ClassId = StreamIO.ReadUInt32(source);
            CreationVolume.Value1 = StreamIO.ReadFloat(source);
            CreationVolume.Value2 = StreamIO.ReadFloat(source);
            CreationVolume.Value3 = StreamIO.ReadFloat(source);
            // Reserved words are read and written as they are, so a read followed by a write keeps
            // their contents.
            for(int i = 0;i < 4;i++) CreationVolume.Reserved[i] = StreamIO.ReadUInt32(source);
            VelocityRandom.ClassId = StreamIO.ReadUInt32(source);
            VelocityRandom.Value1 = StreamIO.ReadFloat(source);
            VelocityRandom.Value2 = StreamIO.ReadFloat(source);
            VelocityRandom.Value3 = StreamIO.ReadFloat(source);
            for(int i = 0;i < 4;i++) VelocityRandom.Reserved[i] = StreamIO.ReadUInt32(source);
            OutwardVelocity = StreamIO.ReadFloat(source);
            VelocityInherit = StreamIO.ReadFloat(source);
            // The Shader reads its own bytes from the current stream position, so its place
            // between VelocityInherit and RenderMode must match the order in WriteData.
            Shader.Read(source);
            // The cast accepts any uint, so values outside RenderModes or FrameModes are kept and
            // written back unchanged.
            RenderMode = (RenderModes)StreamIO.ReadUInt32(source);
            FrameMode = (FrameModes)StreamIO.ReadUInt32(source);
            for(int i = 0;i < 6;i++) Reserved[i] = StreamIO.ReadUInt32(source);
        }

        protected override void WriteData(Stream dest) {
            StreamIO.WriteUInt32(dest, BurstSize);
            StreamIO.WriteUInt32(dest, CreationVolume.ClassId);
            StreamIO.WriteFloat(dest, CreationVolume.Value1);
            StreamIO.WriteFloat(dest, CreationVolume.Value2);
            StreamIO.WriteFloat(dest, CreationVolume.Value3);
            for(int i = 0;i < 4;i++) StreamIO.WriteUInt32(dest, CreationVolume.Reserved[i]);
            StreamIO.WriteUInt32(dest, VelocityRandom.ClassId);
            StreamIO.WriteFloat(dest, VelocityRandom.Value1);
            StreamIO.WriteFloat(dest, VelocityRandom.Value2);
            StreamIO.WriteFloat(dest, VelocityRandom.Value3);
            for(int i = 0;i < 4;i++) StreamIO.WriteUInt32(dest, VelocityRandom.Reserved[i]);
            StreamIO.WriteFloat(dest, OutwardVelocity);
            StreamIO.WriteFloat(dest, VelocityInherit);
            Shader.Write(dest);
            StreamIO.WriteUInt32(dest, (uint)RenderMode);
            StreamIO.WriteUInt32(dest, (uint)FrameMode);
            for(int i = 0;i < 6;i++) StreamIO.WriteUInt32(dest, Reserved[i]);
        }

        // -- Attributes ----------------------------------------------------------------------------
        public uint BurstSize { get; internal set; }
        public VolumeRandomizer CreationVolume { get; internal set; }
        public VolumeRandomizer VelocityRandom { get; internal set; }
        public float OutwardVelocity { get; internal set; }
        public float VelocityInherit { get; internal set; }
        public Shader Shader { get; internal set; }

        public RenderModes RenderMode { get; internal set; }
        public enum RenderModes : uint {
            TriParticles    = 0x00000000,
            QuadParticles   = 0x00000001,
            Line            = 0x00000002,
            LineGrpTetra    = 0x00000003,
            LineGrpPrism    = 0x00000004
        }

        public FrameModes FrameMode { get; internal set; }
        public enum FrameModes : uint {
            Frame1X1   = 0x00000000,
            Frame2X2   = 0x00000001,
            Frame4X4   = 0x00000002,
            Frame8X8   = 0x00000003,
            Frame16X16 = 0x00000004
        }

        public uint[] Reserved { get; internal set; }

        /// <summary>
        /// This is the layout shared by CreationVolume and VelocityRandom: a class id, three floats
        /// and four reserved words, 32 bytes on disk.
        /// </summary>
        public class VolumeRandomizer {
            public VolumeRandomizer() {
                Reserved = new uint[4];
            }
            public uint ClassId { get; set; }
            public float Value1 { get; set; }
            public float Value2 { get; set; }
            public float Value3 { get; set; }
            public uint[] Reserved { get; internal set; }
        }
    }
#endregion EmitterInfoV2

#region UserInfo
    public class EmitterUserInfoChunk : DataChunk {
        public const uint cChunkTypeId = ChunkTypeId.TALROVEX_CHUNK_EMITTER_USER_DATA;
        private string mInfo;

        public EmitterUserInfoChunk() : base("Emitter User Info") {}

        // -- Overrides -----------------------------------------------------------------------------
        public override UInt32 ChunkType { get { return cChunkTypeId; } }

        public override UInt32 Size {
            get {
                // Type, length and one zero word take 12 bytes, followed by the text and a
                // terminating zero. Info "abc" gives InfoLength 4 and Size 16; with no Info, Size
                // is 12.
                return InfoLength + 12;
            }
        }

        protected override void ReadData(Stream source, uint bytes) {
            Type = StreamIO.ReadUInt32(source);
            uint len = StreamIO.ReadUInt32(source);
            // The third word is read and discarded, and WriteData always writes 0 in its place.
            StreamIO.ReadUInt32(source);
            // The stored length counts the terminating zero, which the Info setter trims off; a
            // length of 0 leaves Info null.
            if (len > 0) Info = StreamIO.ReadString(source, len, Encoding.GetEncoding(1252));
        }

        protected override void WriteData(Stream dest) {
            StreamIO.WriteUInt32(dest, Type);
            StreamIO.WriteUInt32(dest, InfoLength);
            StreamIO.WriteUInt32(dest, 0x00000000);
            // When Info is null only the 12-byte prefix is written, which matches an InfoLength of
            // 0.
            if (Info != null) { 
                StreamIO.WriteString(dest, Info, Encoding.GetEncoding(1252));
                StreamIO.WriteUInt8(dest, 0);
            }
        }

        // -- Attributes ----------------------------------------------------------------------------
        public UInt32 Type { get; internal set; }
        /// <summary>
        /// One byte per character plus the terminator, the same bytes WriteData writes after the
        /// prefix.
        /// </summary>
        public UInt32 InfoLength { get { return (Info == null ? 0 : (uint)(mInfo.Length+1)); } }

        public string Info {
            get {
                return mInfo;
            }
            set {
                // Trailing zeros are removed, but null stays null, unlike the name setters, which
                // turn null into an empty string.
                mInfo = value?.TrimEnd('\0');
            }
        }
    }
#endregion UserInfo
}
