/*
 * Assigns byte codes to named audio definition variables: None is 0, the rest run without gaps
 * from 3 to 22, and 1 and 2 have no name.
 */
namespace IxriNo.TALROVEX.Chunks.DDB;

public enum AudioDefinitionVariableId : byte
{
    None                 = 0,
    Priority             = 3,
    Volume               = 4,
    Pan                  = 5,
    LoopCount            = 6,
    DropOffRadius        = 7,
    MaxVolumeRadius      = 8,
    Type                 = 9,
    Is3dSound            = 10,
    FileName             = 11,
    DisplayText          = 12,
    LogicalType          = 13,
    LogicalNotIfDelay    = 14,
    CreateLogicalSound   = 15,
    LogicalDropOffRadius = 16,
    SphereColour         = 17,
    StartOffset          = 18,
    PitchFactor          = 19,
    PitchFactorRandomiser= 20,
    VolumeRandomiser     = 21,
    VirtualChannel       = 22
}
