using System;
using IxriNo.Utilities;
using System.IO;

namespace IxriNo.TALROVEX
{
    /// <summary>
    /// Stores information on how to render a piece of geometry.
    /// Used with Mesh and TriangleIndices
    /// </summary>
    public class Shader
    {
        /// <summary>
        /// Used to configure depth buffer. Just set this to LEQUAL unless you want to do
        /// something fancy.
        /// </summary>
        public enum DepthCompareMode : byte
        {
            /// <summary>
            /// Stored as a byte, so the member order sets each value; Never is 0 and Always is 7.
            /// Do not reorder.
            /// </summary>
            Never,
            Less,
            Equal,
            LEqual,
            Greater,
            NotEqual,
            GEqual,
            Always
        }

        /// <summary>
        /// Used to configure depth buffer. Just set this to TRUE unless you want to do
        /// something fancy.
        /// </summary>
        public bool DepthMask { get; set; } = true;

        /// <summary>
        /// Byte:      Color write mask. 0=disable, 1=enable.
        /// </summary>
        [Obsolete("Marked as obsolete in engine code")]
        internal byte ColourMask { get; set; } = 0;

        /// <summary>
        /// Byte:      Destination blend function (see below)
        /// </summary>
        public DestBlendFunc DestBlend { get; set; } = DestBlendFunc.Zero;

        /// <summary>
        /// Byte
        /// </summary>
        public enum DestBlendFunc : byte
        {
            /// <summary>
            /// Member order sets the stored byte; Zero is 0 and SrcColourPreFog is 6.
            /// </summary>
            Zero,
            One,
            SrcColour,
            OneMinusSrcColour,
            SrcAlpha,
            OneMinusSrcAlpha,
            SrcColourPreFog
        }

        /// <summary>
        /// Byte:      Fog enable: 0=disable, 1=enable
        /// </summary>
        [Obsolete("Marked as obsolete in engine code")]
        internal byte Fog { get; set; }

        /// <summary>
        /// Byte:      Primary gradient type
        /// </summary>
        public PriGradientType PriGradient { get; set; } = PriGradientType.Modulate;

        /// <summary>
        /// Byte
        /// </summary>
        public enum PriGradientType : byte
        {
            /// <summary>
            /// Member order sets the stored byte; Disable is 0 and BumpEnvMap is 3.
            /// </summary>
            Disable,
            Modulate,
            Add,
            BumpEnvMap
        }

        /// <summary>
        /// Byte:      Secondary gradient enable: 0=disable, 1=enable
        /// </summary>
        public bool SecGradient { get; set; } = false;

        /// <summary>
        /// Byte:      Source blend function (see below)
        /// </summary>
        public SrcBlendFunc SrcBlend { get; set; } = SrcBlendFunc.One;

        /// <summary>
        /// Byte
        /// </summary>
        public enum SrcBlendFunc : byte
        {
            /// <summary>
            /// Member order sets the stored byte; Zero is 0 and OneMinusSrcAlpha is 3.
            /// </summary>
            Zero,
            One,
            SrcAlpha,
            OneMinusSrcAlpha
        }

        /// <summary>
        /// Byte:      Texturing: 0=disable, 1=enable
        /// </summary>
        public bool Texturing { get; set; } = false;

        /// <summary>
        /// Byte:      Detail Color function
        /// </summary>
        public DetailColourFunc DetailColour { get; set; } = DetailColourFunc.Disable;

        /// <summary>
        /// Byte
        /// </summary>
        public enum DetailColourFunc : byte
        {
            /// <summary>
            /// Member order sets the stored byte; Disable is 0 and DetailBlend is 8.
            /// </summary>
            Disable,
            Detail,
            Scale,
            InvScale,
            Add,
            Sub,
            SubR,
            Blend,
            DetailBlend
        }

        /// <summary>
        /// Byte:      Detail Alpha function
        /// </summary>
        public DetailAlphaFunc DetailAlpha { get; set; } = DetailAlphaFunc.Disable;

        /// <summary>
        /// Byte
        /// </summary>
        public enum DetailAlphaFunc : byte
        {
            /// <summary>
            /// Member order sets the stored byte; Disable is 0 and InvScale is 3.
            /// </summary>
            Disable,
            Detail,
            Scale,
            InvScale
        }

        /// <summary>
        /// Byte:      Shader preset identifier - not used in RenX/Gmax
        /// </summary>
        [Obsolete("Marked as obsolete in engine code")]
        internal byte ShaderPreset { get; set; } = 0;

        /// <summary>
        /// Byte:      Alpha Test: 0 = Disable ( "NoAlphaTest" ), 1 = Enable ( "AlphaTest" )
        /// </summary>
        public bool AlphaTest { get; set; } = false;

        /// <summary>
        /// Byte:      Post-Lighting Color function
        /// </summary>
        public DetailColourFunc PostDetailColour { get; set; } = DetailColourFunc.Disable;

        /// <summary>
        /// Byte:      Post-Lighting Alpha function
        /// </summary>
        public DetailAlphaFunc PostDetailAlpha { get; set; } = DetailAlphaFunc.Disable;

        /// <summary>
        /// Byte:      padding (set to 0)
        /// </summary>
        byte mPadding = 0;

        public void Read(Stream source)
        {

            // Fields are read as sixteen single bytes in a fixed order that must match Write
            // exactly; moving one line shifts every later field. Enum bytes are cast without range
            // checks, so an out-of-range byte is kept as an undefined enum value and written back
            // unchanged.
            DepthCompare = (DepthCompareMode)StreamIO.ReadUInt8(source);
            // Any nonzero byte reads as true, so a stored value such as 2 is written back as 1.
            DepthMask = (StreamIO.ReadUInt8(source) != 0);
            // The obsolete bytes are still read so their values survive a Read and Write round
            // trip.
            ColourMask = StreamIO.ReadUInt8(source);
            DestBlend = (DestBlendFunc)StreamIO.ReadUInt8(source);
            Fog = StreamIO.ReadUInt8(source);
            PriGradient = (PriGradientType)StreamIO.ReadUInt8(source);
            SecGradient = StreamIO.ReadUInt8(source) != 0;
            SrcBlend = (SrcBlendFunc)StreamIO.ReadUInt8(source);
            Texturing = StreamIO.ReadUInt8(source) != 0;
            DetailColour = (DetailColourFunc)StreamIO.ReadUInt8(source);
            DetailAlpha = (DetailAlphaFunc)StreamIO.ReadUInt8(source);
            ShaderPreset = StreamIO.ReadUInt8(source);
            AlphaTest = StreamIO.ReadUInt8(source) != 0;
            PostDetailColour = (DetailColourFunc)StreamIO.ReadUInt8(source);
            PostDetailAlpha = (DetailAlphaFunc)StreamIO.ReadUInt8(source);
            // The padding byte is kept as read rather than forced to zero, so a rewritten shader
            // matches its source byte for byte.
            mPadding = StreamIO.ReadUInt8(source);
        }

        /// <summary>
        /// Writes the same sixteen bytes in the same order as Read. Booleans are written as 1 or 0.
        /// </summary>
        public void Write(Stream dest)
        {

            StreamIO.WriteUInt8(dest, (byte)DepthCompare);
            StreamIO.WriteUInt8(dest, (byte)(DepthMask ? 1 : 0));
            StreamIO.WriteUInt8(dest, ColourMask);
            StreamIO.WriteUInt8(dest, (byte)DestBlend);
            StreamIO.WriteUInt8(dest, Fog);
            StreamIO.WriteUInt8(dest, (byte)PriGradient);
            StreamIO.WriteUInt8(dest, (byte)(SecGradient ? 1 : 0));
            StreamIO.WriteUInt8(dest, (byte)SrcBlend);
            StreamIO.WriteUInt8(dest, (byte)(Texturing ? 1 : 0));
            StreamIO.WriteUInt8(dest, (byte)DetailColour);
            StreamIO.WriteUInt8(dest, (byte)DetailAlpha);
            StreamIO.WriteUInt8(dest, ShaderPreset);
            StreamIO.WriteUInt8(dest, (byte)(AlphaTest ? 1 : 0));
            StreamIO.WriteUInt8(dest, (byte)PostDetailColour);
            StreamIO.WriteUInt8(dest, (byte)PostDetailAlpha);
            StreamIO.WriteUInt8(dest, mPadding);
        }
        /// <summary>
        /// Byte:      Depth compare function (see below).
        /// </summary>
        public DepthCompareMode DepthCompare { get; set; } = DepthCompareMode.LEqual;
    }
}
