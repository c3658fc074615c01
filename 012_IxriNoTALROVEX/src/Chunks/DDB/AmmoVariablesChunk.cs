/*
 * Describes the fields of an ammo definition's variables chunk. The constructor registers one
 * typed micro chunk per field ID, each with a display name and a default value. Readers look a
 * field up by ID and by micro chunk type, as HitterType does, so the type registered for an ID has
 * to match every typed lookup of it. The IDs are not registered in numeric order: 0x42 follows
 * 0x06, and 0x3E follows 0x1C. Some values in between, such as 0x08, 0x10 and 0x41, are not
 * registered here at all.
 */
using System;
using IxriNo.Model3D.Types;
using IxriNo.TALROVEX.SurfaceEffects;

namespace IxriNo.TALROVEX.Chunks.DDB
{
    public class AmmoVariablesChunk : MicroDataChunk
    {
        /// <summary>
        /// 1206091429 is also the key under which AmmoDefinitionFactory creates this class, so the
        /// two must agree.
        /// </summary>
        public const uint cChunkType = 1206091429U;    // FS_AMMO_VARIABLES (1206091429)

        public override uint ChunkType => cChunkType;

        public AmmoVariablesChunk()
            : base("Ammo Variables")
        {
            // Warning - The types need to be right as the code uses the Value property to get the actual micro chunk.
            RegisterMicroChunk(new StringMicroChunk(0x02, "Model", ""));
            RegisterMicroChunk(new IntMicroChunk(0x03, "Warhead", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x04, "Damage", 1.0f));
            RegisterMicroChunk(new FloatMicroChunk(0x05, "Range", 10));
            RegisterMicroChunk(new FloatMicroChunk(0x06, "Velocity", 1f));
            // Projectile Extent is built without a default argument, like Icon Texture UV and Icon
            // Offset at 0x3C and 0x3D, so their starting value is whatever those micro chunk
            // constructors choose. Beam Color at 0x32 instead passes an explicit (1, 1, 1).
            RegisterMicroChunk(new Vector3MicroChunk(0x42, "Projectile Extent"));
            RegisterMicroChunk(new FloatMicroChunk(0x07, "Gravity", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x2C, "Elasticity", 1f));
            RegisterMicroChunk(new FloatMicroChunk(0x30, "RateOfFire", 1f));
            RegisterMicroChunk(new FloatMicroChunk(0x0A, "Spray Angle", 0));
            // Spray Count and Spray Bullet Cost (0x1F) default to 1; every other integer field
            // here defaults to 0.
            RegisterMicroChunk(new IntMicroChunk(0x0B, "Spray Count", 1));
            RegisterMicroChunk(new StringMicroChunk(0x0C, "Trail Emitter", ""));
            RegisterMicroChunk(new FloatMicroChunk(0x0D, "Aquire Time", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x0E, "Burst Delay Time", 0));
            RegisterMicroChunk(new IntMicroChunk(0x0F, "Burst Max", 0));
            RegisterMicroChunk(new IntMicroChunk(0x11, "Soft Pierce Limit", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x12, "Turn Rate", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x13, "Time Activated", false));
            RegisterMicroChunk(new BoolMicroChunk(0x14, "Terrain Activated", false));
            RegisterMicroChunk(new BoolMicroChunk(0x15, "Is Tracking", false));
            RegisterMicroChunk(new FloatMicroChunk(0x17, "Effective Range", 10.0f));
            // DefinitionIdMicroChunk fields such as this one are what
            // DefinitionChunkBase.DefinitionReferences collects from the variables chunk. A
            // reference field registered as another micro chunk type would drop out of that list.
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x18, "Explosion", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x19, "Random Tracking Scale", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x1A, "Display Laser", false));
            RegisterMicroChunk(new FloatMicroChunk(0x1B, "Charge Time", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x1C, "Continuous Sound", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x3E, "Fire Sound", 0));
            RegisterMicroChunk(new StringMicroChunk(0x1D, "Continuous Emitter Name", ""));
            RegisterMicroChunk(new IntMicroChunk(0x1E, "Max Bounces", 0));
            RegisterMicroChunk(new IntMicroChunk(0x1F, "Spray Bullet Cost", 1));
            RegisterMicroChunk(new IntMicroChunk(0x20, "Ammo Type", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x23, "C4 Trigger Time 1", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x24, "C4 Trigger Time 2", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x25, "C4 Trigger Time 3", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x26, "C4 Trigger Range 1", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x27, "C4 Trigger Range 2", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x28, "C4 Trigger Range 3", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x29, "C4 Timing Sound 1", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x2A, "C4 Timing Sound 2", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x2B, "C4 Timing Sound 3", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x2D, "Aliased Speed", 0));
            // Hitter Type must stay an IntMicroChunk, because HitterType below looks up 0x2E with
            // FindMicroChunk<IntMicroChunk>.
            RegisterMicroChunk(new IntMicroChunk(0x2E, "Hitter Type", 0));
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x2F, "Beacon", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x31, "Beam Enabled", false));
            RegisterMicroChunk(new Vector3MicroChunk(0x32, "Beam Color", new Vector3(1f, 1f, 1f)));
            RegisterMicroChunk(new FloatMicroChunk(0x33, "Beam Time", 0.30f));
            RegisterMicroChunk(new FloatMicroChunk(0x34, "Beam Width", 0.25f));
            RegisterMicroChunk(new StringMicroChunk(0x35, "Beam Texture", ""));
            RegisterMicroChunk(new BoolMicroChunk(0x36, "Beam Subdivision Enabled", false));
            RegisterMicroChunk(new FloatMicroChunk(0x37, "Beam Subdivision Scale", 1f));
            RegisterMicroChunk(new BoolMicroChunk(0x38, "Beam Subdivision Frozen", false));
            RegisterMicroChunk(new BoolMicroChunk(0x39, "Beam End Caps", true));
            // Icon Name is the only TranslationIdMicroChunk registered here, so it is the only
            // field this chunk adds to DefinitionChunkBase.TranslationReferences.
            RegisterMicroChunk(new TranslationIdMicroChunk(0x3A, "Icon Name", 0));
            RegisterMicroChunk(new StringMicroChunk(0x3B, "Icon Texture", ""));
            RegisterMicroChunk(new RectMicroChunk(0x3C, "Icon Texture UV"));
            RegisterMicroChunk(new Vector2MicroChunk(0x3D, "Icon Offset"));
            RegisterMicroChunk(new FloatMicroChunk(0x3F, "Grenade Safety Time", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x40, "Projectile Animation", false));
            RegisterMicroChunk(new BoolMicroChunk(0x43, "Should Pre Light", true));
            RegisterMicroChunk(new FloatMicroChunk(0x44, "Targeting Range", -1.0f));
            RegisterMicroChunk(new DefinitionIdMicroChunk(0x45, "C4 Preset", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x46, "Disable Hitscan", false));
            RegisterMicroChunk(new BoolMicroChunk(0x47, "Tracking Ignore Target", false));
            RegisterMicroChunk(new FloatMicroChunk(0x48, "Tracking Lock Time", 0));
            RegisterMicroChunk(new FloatMicroChunk(0x49, "Untrack Time", 0));
            RegisterMicroChunk(new BoolMicroChunk(0x4A, "Auto Adjust Muzzles On Enemy Target", false));
            RegisterMicroChunk(new BoolMicroChunk(0x4B, "Can Shatter Meshes", true));
        }

        /// <summary>
        /// The stored int is cast straight to HitterId, so any int comes through, whether or not
        /// the enum defines it. The ?? fallback to HitterId.None applies only when the lookup
        /// yields null. With the registered default of 0, the result is (HitterId)0.
        /// </summary>
        public HitterId HitterType => (HitterId?)FindMicroChunk<IntMicroChunk>(0x2E)?.Value ?? HitterId.None;
    }
}
