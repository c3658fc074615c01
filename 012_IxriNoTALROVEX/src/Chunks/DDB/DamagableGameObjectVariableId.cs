/*
 * Byte codes for damageable game object variables, running without gaps from None at 0 to 7.
 */
namespace IxriNo.TALROVEX.Chunks.DDB;

public enum DamagableGameObjectVariableId : byte
{
    None                  = 0,
    TranslatedNameId      = 1,
    InfoIconTextureFilename = 2,
    EncyclopediaType      = 3,
    EncyclopediaId        = 4,
    NotTargetable         = 5,
    DefaultPlayerType     = 6,
    NotEnemyTargetable    = 7
}
