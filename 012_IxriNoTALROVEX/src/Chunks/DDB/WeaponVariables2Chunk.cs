/*
 * Describes the second weapon variables chunk by registering its typed micro chunks, each with an
 * id, display name and default.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class WeaponVariables2Chunk : MicroDataChunk
    {
        public const uint cChunkType = 1205091656u;

        public override uint ChunkType => cChunkType;

        public WeaponVariables2Chunk() : base("Weapon Variables 2")
        {
            // Ids continue from 45, after WeaponVariablesChunk's last id of 44. The area effect
            // flags default to true for friendly, enemy and neutral, but false for the owner.
            RegisterMicroChunk(new StringMicroChunk(45, "Scope Texture", ""));
            RegisterMicroChunk(new FloatMicroChunk(46, "Max Zoom", 0));
            RegisterMicroChunk(new FloatMicroChunk(47, "Min Zoom", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(48, "Global Fire Sound Def ID", 0));

            RegisterMicroChunk(new BoolMicroChunk(49, "Area Effect Weapon", false));
            RegisterMicroChunk(new BoolMicroChunk(50, "Area Effect Weapon Affects Owner", false));
            RegisterMicroChunk(new BoolMicroChunk(51, "Area Effect Weapon Affects Friendly", true));
            RegisterMicroChunk(new BoolMicroChunk(52, "Area Effect Weapon Affects Enemy", true));
            RegisterMicroChunk(new BoolMicroChunk(53, "Area Effect Weapon Affects Neutral", true));
        }
    }
}
