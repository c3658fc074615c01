/*
 * Byte codes for physical game object variables. The values are sparse: 3, 5 through 16, 19 and 21
 * have no name between None and 29.
 */
namespace IxriNo.TALROVEX.Chunks.DDB;

public enum PhysicalGameObjectVariableId : byte
{
    None = 0,
    Type = 1,
    BullseyeOffsetZ = 2,
    RadarBlipType = 4,
    Animation = 17,
    PhysDefId = 18,
    KilledExplosion = 20,
    DefaultHibernationEnable = 22,
    AllowInnateConversations = 23,
    OratorType = 24,
    UseCreationEffect = 25,
    TeamVisibility = 26,
    IgnoreForTracking = 27,
    DefaultPlayerVisible = 28,
    IgnoreCollisionMultiplier = 29,
}
