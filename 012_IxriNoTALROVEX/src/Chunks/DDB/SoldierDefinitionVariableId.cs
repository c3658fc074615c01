/*
 * Byte codes for soldier definition variables from None at 0 to 24, with 8, 9, 11, 12 and 14 left
 * without a name.
 */
namespace IxriNo.TALROVEX.Chunks.DDB;

public enum SoldierDefinitionVariableId : byte
{
    None                      = 0,
    /// <summary>
    /// TurnRate is 1 here but 18 in AmmoDefinitionVariableId, so codes cannot be compared across
    /// the two enums.
    /// </summary>
    TurnRate                  = 1,
    JumpVelocity              = 2,
    SkeletonHeight            = 3,
    SkeletonWidth             = 4,
    UseInnateBehavior         = 5,
    InnateAggressiveness      = 6,
    InnateTakeCoverProbability= 7,
    FirstPersonHands          = 10,
    InnateIsStationary        = 13,
    HumanAnimOverrideDefId    = 15,
    DeathSoundDefId           = 16,
    HumanLoiterCollectionDefId= 17,
    CanStealVehicles          = 18,
    CanDriveVehicles          = 19,
    IsSpy                     = 20,
    IsUnsquishable            = 21,
    CanRefill                 = 22,
    Profile                   = 23,
    Hint                      = 24,
    HintTitle                 = 25
}
