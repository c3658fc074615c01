/*
 * Byte codes for explosion definition variables from None at 0 to 14. Code 9 is skipped, so
 * AnimatedExplosion follows DecalSize with 10 rather than 9.
 */
namespace IxriNo.TALROVEX.Chunks.DDB;

public enum ExplosionDefinitionVariableId : byte
{
    None                    = 0,
    PhysDefId               = 1,
    SoundDefId              = 2,
    DamageRadius            = 3,
    DamageStrength          = 4,
    Warhead                 = 5,
    DamageIsScaled          = 6,
    DecalFilename           = 7,
    DecalSize               = 8,
    AnimatedExplosion       = 10,
    CameraShakeIntensity    = 11,
    CameraShakeRadius       = 12,
    CameraShakeDuration     = 13,
    CollisionDamageMultiplier = 14
}
