namespace IxriNo.TALROVEX.Chunks.DDB;

/// <summary>
/// Byte codes for weapon definition variables from None at 0 to 53, with 6, 7, 10 to 15, 17, 18,
/// 25, 33 and 36 left without a name. Those bytes still cast to the enum without error, so a switch
/// over it can meet values that no case names.
/// </summary>
public enum WeaponDefinitionVariableId : byte
{
    None                          = 0,
    Style                         = 1,
    Model                         = 2,
    IdleAnimation                 = 3,
    FireAnimation                 = 4,
    BackModel                     = 5,
    SwitchTime                    = 8,
    ReloadTime                    = 9,
    CanSnipe                      = 16,
    EjectPhysDefId                = 19,
    MuzzleFlashPhysDefId          = 20,
    Rating                        = 21,
    FirstPersonModel              = 22,
    FirstPersonOffset             = 23,
    RecoilImpulse                 = 24,
    ReloadSoundDefId              = 26,
    PrimaryAmmoDefId              = 27,
    SecondaryAmmoDefId            = 28,
    ClipSize                      = 29,
    RecoilTime                    = 30,
    RecoilScale                   = 31,
    GiveWeaponsWeapon             = 32,
    HudIconTexture                = 34,
    MaxInventoryRounds            = 35,
    KeyNumber                     = 37,
    /// <summary>
    /// These icon names match the ammo enum's, but there they are 58 to 61 and here 38 to 41, so
    /// casting a value between the enums by number mixes them up.
    /// </summary>
    IconNameId                    = 38,
    IconTextureName               = 39,
    IconTextureUv                 = 40,
    IconOffset                    = 41,
    HumanFiringAnimation          = 42,
    EmptySoundDefId               = 43,
    CanRecieveGenericAmmo         = 44,
    ScopeTexture                  = 45,
    MaxZoom                       = 46,
    MinZoom                       = 47,
    GlobalFireSoundDefId          = 48,
    /// <summary>
    /// The area effect flags take the consecutive codes 49 to 53, one for each affected party.
    /// </summary>
    AreaEffectWeapon              = 49,
    AreaEffectWeaponAffectsOwner  = 50,
    AreaEffectWeaponAffectsFriendly = 51,
    AreaEffectWeaponAffectsEnemy  = 52,
    AreaEffectWeaponAffectsNeutral = 53,
}
