/*
 * Gives fixed one-byte numeric codes to the named settings of a weapon definition, from 0 to 53;
 * each number is written out, and many numbers in that range have no name.
 */
namespace IxriNo.TALROVEX.Chunks.DDB
{
    /// <summary>
    /// With byte as the underlying type, a cast from any byte succeeds even when no member matches,
    /// so (WeaponDefinitionVariableIDs)6 is an unnamed value; Enum.IsDefined tells such values
    /// apart.
    /// </summary>
    public enum WeaponDefinitionVariableIDs : byte
    {
        /// <summary>
        /// Because None is 0, it is default(WeaponDefinitionVariableIDs) and the value of an unset
        /// field of this type.
        /// </summary>
        None                            = 0,
        Style                           = 1,
        Model                           = 2,
        IdleAnimation                   = 3,
        FireAnimation                   = 4,
        BackModel                       = 5,
        /// <summary>
        /// The numbering skips 6 and 7 here, so reordering members keeps their numbers unchanged.
        /// </summary>
        SwitchTime                      = 8,
        ReloadTime                      = 9,
        /// <summary>
        /// Codes 10 to 15 are unnamed.
        /// </summary>
        CanSnipe                        = 16,
        EjectPhysDefId                  = 19,
        MuzzleFlashPhysDefId            = 20,
        Rating                          = 21,
        FirstPersonModel                = 22,
        FirstPersonOffset               = 23,
        RecoilImpulse                   = 24,
        ReloadSoundDefId                = 26,
        PrimaryAmmoDefId                = 27,
        SecondaryAmmoDefId              = 28,
        ClipSize                        = 29,
        RecoilTime                      = 30,
        RecoilScale                     = 31,
        GiveWeaponsWeapon               = 32,
        HudIconTexture                  = 34,
        MaxInventoryRounds              = 35,
        KeyNumber                       = 37,
        IconNameId                      = 38,
        IconTextureName                 = 39,
        IconTextureUv                   = 40,
        IconOffset                      = 41,
        HumanFiringAnimation            = 42,
        EmptySoundDefId                 = 43,
        CanRecieveGenericAmmo           = 44,
        ScopeTexture                    = 45,
        MaxZoom                         = 46,
        MinZoom                         = 47,
        GlobalFireSoundDefId            = 48,
        AreaEffectWeapon                = 49,
        AreaEffectWeaponAffectsOwner    = 50,
        AreaEffectWeaponAffectsFriendly = 51,
        AreaEffectWeaponAffectsEnemy    = 52,
        AreaEffectWeaponAffectsNeutral  = 53,
    }
}
