/*
 * Maps named ammo definition variables to explicit byte codes, from None at 0 up to 75. Each code
 * is written out, so reordering members leaves the mapping unchanged, but renumbering a member
 * changes which name a given byte maps to. The codes skip 1, 8, 9, 16, 22, 33, 34 and 65. Casting
 * such a byte to the enum gives a value with no name, and Enum.IsDefined returns false for it.
 */
namespace IxriNo.TALROVEX.Chunks.DDB;

public enum AmmoDefinitionVariableId : byte
{
    /// <summary>
    /// As the zero value, None is what default(AmmoDefinitionVariableId) and an unset field of this
    /// type hold.
    /// </summary>
    None                           = 0,
    Model                          = 2,
    Warhead                        = 3,
    Damage                         = 4,
    Range                          = 5,
    Velocity                       = 6,
    Gravity                        = 7,
    SprayAngle                     = 10,
    SprayCount                     = 11,
    TrailEmitter                   = 12,
    AquireTime                     = 13,
    BurstDelayTime                 = 14,
    BurstMax                       = 15,
    SoftPierceLimit                = 17,
    TurnRate                       = 18,
    TimeActivated                  = 19,
    TerrainActivated               = 20,
    IsTracking                     = 21,
    EffectiveRange                 = 23,
    ExplosionDefId                 = 24,
    RandomTrackingScale            = 25,
    DisplayLaser                   = 26,
    ChargeTime                     = 27,
    ContinuousSoundDefId           = 28,
    ContinuousEmitterName          = 29,
    MaxBounces                     = 30,
    SprayBulletCost                = 31,
    AmmoType                       = 32,
    /// <summary>
    /// Each C4 group numbers in step with its suffix n: trigger times are 34 + n, ranges 37 + n and
    /// timing sounds 40 + n, so C4TriggerRange2 is 37 + 2 = 39.
    /// </summary>
    C4TriggerTime1                 = 35,
    C4TriggerTime2                 = 36,
    C4TriggerTime3                 = 37,
    C4TriggerRange1                = 38,
    C4TriggerRange2                = 39,
    C4TriggerRange3                = 40,
    C4TimingSound1Id               = 41,
    C4TimingSound2Id               = 42,
    C4TimingSound3Id               = 43,
    Elasticity                     = 44,
    AliasedSpeed                   = 45,
    HitterType                     = 46,
    BeaconDefId                    = 47,
    RateOfFire                     = 48,
    BeamEnabled                    = 49,
    BeamColor                      = 50,
    BeamTime                       = 51,
    BeamWidth                      = 52,
    BeamTexture                    = 53,
    BeamSubdivisionEnabled         = 54,
    BeamSubdivisionScale           = 55,
    BeamSubdivisionFrozen          = 56,
    BeamEndCaps                    = 57,
    /// <summary>
    /// The icon codes here run from 58 to 61, while the same names in WeaponDefinitionVariableId
    /// use 38 to 41, so a code is only meaningful within its own enum.
    /// </summary>
    IconNameId                     = 58,
    IconTextureName                = 59,
    IconTextureUv                  = 60,
    IconOffset                     = 61,
    FireSoundDefId                 = 62,
    GrenadeSafetyTime              = 63,
    ProjectileAnimation            = 64,
    ProjectileExtent               = 66,
    ShouldPreLight                 = 67,
    TargetingRange                 = 68,
    C4Preset                       = 69,
    DisableHitscan                 = 70,
    TrackingIgnoreTarget           = 71,
    TrackingLockTime               = 72,
    UntrackTime                    = 73,
    AutoAdjustMuzzlesOnEnemyTarget = 74,
    CanShatterMeshes               = 75
}
