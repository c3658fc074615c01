/*
 * Describes the weapon variables chunk as a MicroDataChunk whose constructor registers each field
 * as a typed micro chunk with a numeric id, a display name and a default value. ChunkType reports
 * the fixed cChunkType constant.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class WeaponVariablesChunk : MicroDataChunk
    {
        public const uint cChunkType = 1205091654u;

        public override uint ChunkType => cChunkType;

        public WeaponVariablesChunk() : base("Weapon Variables")
        {
            // Ids are not contiguous: 6, 7, 10 to 15 and several others have no registration here,
            // and WeaponVariables2Chunk carries on from 45.
            RegisterMicroChunk(new IntMicroChunk(1, "Style", 0));
            RegisterMicroChunk(new StringMicroChunk(2, "Model", ""));
            RegisterMicroChunk(new StringMicroChunk(3, "Idle Animation", ""));
            RegisterMicroChunk(new StringMicroChunk(4, "Fire Animation", ""));
            RegisterMicroChunk(new StringMicroChunk(5, "Back Model", ""));
            RegisterMicroChunk(new FloatMicroChunk(8, "Switch Time", 0));
            RegisterMicroChunk(new FloatMicroChunk(9, "Reload Time", 0));

            RegisterMicroChunk(new BoolMicroChunk(16, "Can Snipe", false));

            RegisterMicroChunk(new DefinitionIdMicroChunk(19, "Eject Phys Def ID", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(20, "Muzzle Flash Phys Def ID", 0));

            // Non-zero defaults are Rating 0.1, Recoil Time 0.1, Recoil Scale 1.0, Max Inventory
            // Rounds 100 and Can Receive Generic Ammo true. The other fields start at zero, false
            // or empty.
            RegisterMicroChunk(new FloatMicroChunk(21, "Rating", 0.1f));
            RegisterMicroChunk(new StringMicroChunk(22, "First Person Model", ""));
            // The vector, rect and vector2 micro chunks are constructed without a default
            // argument.
            RegisterMicroChunk(new Vector3MicroChunk(23, "First Person Offset"));
            RegisterMicroChunk(new FloatMicroChunk(24, "Recoil Impulse", 0));

            RegisterMicroChunk(new DefinitionIdMicroChunk(26, "Reload Sound Def ID", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(27, "Primary Ammo Def ID", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(28, "Secondary Ammo Def ID", 0));
            RegisterMicroChunk(new IntMicroChunk(29, "Clip Size", 0));

            RegisterMicroChunk(new FloatMicroChunk(30, "Recoil Time",0.1f));
            RegisterMicroChunk(new FloatMicroChunk(31, "Recoil Scale", 1.0f));
            RegisterMicroChunk(new BoolMicroChunk(32, "A Give Weapons Weapon",false));

            RegisterMicroChunk(new StringMicroChunk(34, "HUD Icon Texture", ""));

            RegisterMicroChunk(new IntMicroChunk(35, "Max Inventory Rounds", 100));

            RegisterMicroChunk(new FloatMicroChunk(37, "Key Number", 0));
            // Icon Name ID uses a translation id type, unlike the definition id chunks used for
            // sounds, ammo and physics.
            RegisterMicroChunk(new TranslationIdMicroChunk(38, "Icon Name ID", 0));
            RegisterMicroChunk(new StringMicroChunk(39, "Icon Texture Name", ""));
            RegisterMicroChunk(new RectMicroChunk(40, "Icon Texture UV"));
            RegisterMicroChunk(new Vector2MicroChunk(41, "Icon Offset"));

            RegisterMicroChunk(new StringMicroChunk(42, "Human Firing Animation", ""));
            RegisterMicroChunk(new DefinitionIdMicroChunk(43, "Empty Sound Def ID", 0));
            RegisterMicroChunk(new BoolMicroChunk(44, "Can Receive Generic Ammo", true));
        }
    }
}
