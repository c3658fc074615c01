/*
 * Describes the fields of a sound definition's variables chunk. The constructor registers one
 * typed micro chunk per ID, each with a display name and a default, and Filename reads the 0x0B
 * field back. Every float field defaults to 0, Volume and Pitch Factor included.
 */
using System;
using IxriNo.Model3D.Types;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class AudibleSoundVariablesChunk : MicroDataChunk
    {
        /// <summary>
        /// 256 is also DefinitionIdChunk.cChunkType. AudibleSoundDefinitionFactory maps 256 to this
        /// class, while DefinitionContainerChunk acts as its own factory and maps 256 to
        /// DefinitionIdChunk, so the class a type-256 chunk becomes depends on its parent.
        /// </summary>
        public const uint cChunkType = 256U;// FS_SOUND_VARIABLES (256)

        public override uint ChunkType => cChunkType;

        /// <summary>
        /// The as cast yields null when 0x0B is absent or is not a StringMicroChunk, so callers
        /// then get null rather than the registered empty string.
        /// </summary>
        public string Filename => (FindMicroChunk(0x0B) as StringMicroChunk)?.Value;

        public AudibleSoundVariablesChunk()
            : base("Audio Variables")
        {
            // Warning - The types need to be right as the code uses the Value property to get the actual micro chunk.
            RegisterMicroChunk(new FloatMicroChunk(0x03, "Priority", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x04, "Volume", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x05, "Pan", 0));
            RegisterMicroChunk(new IntMicroChunk(0x06, "Loop Count", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x07, "Drop Off Radius", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x08, "Max Volume Radius", 0));
            RegisterMicroChunk(new IntMicroChunk(0x09, "Type", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x0A, "Is 3D Sound", false));
            RegisterMicroChunk(new StringMicroChunk(0x0B, "File Name", ""));
            RegisterMicroChunk(new StringMicroChunk(0x0C, "Display Text", ""));
            RegisterMicroChunk(new IntMicroChunk(0x0D, "Logical Type", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x0E, "Logical Not If Delay", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x0F, "Create Logical Sound", false));
            RegisterMicroChunk(new FloatMicroChunk(0x10, "Logical Drop Off Radius", 0));
            RegisterMicroChunk(new Vector3MicroChunk(0x11, "Sphere Colour"));
            RegisterMicroChunk(new FloatMicroChunk(0x12, "Start Offset", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x13, "Pitch Factor", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x14, "Pitch Factor Randomiser", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x15, "Volume Randomiser", 0));
            RegisterMicroChunk(new IntMicroChunk(0x16, "Virtual Channel", 0));
        }
    }
}
