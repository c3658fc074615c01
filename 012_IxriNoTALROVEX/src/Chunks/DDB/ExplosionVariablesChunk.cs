/*
 * Defines the fixed set of typed fields that make up an explosion's variables block, each with a
 * numeric id, a name and a starting value.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class ExplosionVariablesChunk : MicroDataChunk
    {
        #region Chunk Metadata

        public const uint cChunkType = 0x033C0355;

        public override uint ChunkType => cChunkType;

        #endregion

        public ExplosionVariablesChunk()
            : base("Explosion Variables")
        {
            // Each new instance gets all thirteen fields registered here with these starting
            // values, for example Damage Size 10.0 and Camera Shake Duration 1.5. The ids run 1 to
            // 8 and then 10 to 14.
            RegisterMicroChunk(new IntMicroChunk(1, "Phys Def ID", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(2, "Sound", 0));
            RegisterMicroChunk(new FloatMicroChunk(3, "Damage Radius", 0.0f));
            RegisterMicroChunk(new FloatMicroChunk(4, "Damage Strength", 0.0f));
            RegisterMicroChunk(new IntMicroChunk(5, "Warhead", 0));
            RegisterMicroChunk(new BoolMicroChunk(6, "Damage Is Scaled", true));
            RegisterMicroChunk(new StringMicroChunk(7, "Decal", ""));
            RegisterMicroChunk(new FloatMicroChunk(8, "Damage Size", 10.0f));
            RegisterMicroChunk(new BoolMicroChunk(10, "Animated Explosion", true));
            RegisterMicroChunk(new FloatMicroChunk(11, "Camera Shake Intensity", 0.0f));
            RegisterMicroChunk(new FloatMicroChunk(12, "Camera Shake Radius", 25.0f));
            RegisterMicroChunk(new FloatMicroChunk(13, "Camera Shake Duration", 1.5f));
            RegisterMicroChunk(new FloatMicroChunk(14, "Collision Damage Multiplier", 0.25f));
        }
    }
}
