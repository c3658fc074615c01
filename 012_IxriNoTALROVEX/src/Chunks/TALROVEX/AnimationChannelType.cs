/*
 * Ushort channel codes with no gaps from 0 to 15: plain axes and quaternion 0–6, time-coded 7–10,
 * adaptive delta 11–14, then Visibility 15, which is 0 in AnimationBitChannelType.
 */
namespace IxriNo.TALROVEX.Chunks.TALROVEX;

public enum AnimationChannelType : ushort
{
    XTranslation = 0,
    YTranslation = 1,
    ZTranslation = 2,
    XRotation = 3,
    YRotation = 4,
    ZRotation = 5,
    Quaternation = 6,
    TimeCodedXTranslation = 7,
    TimeCodedYTranslation = 8,
    TimeCodedZTranslation = 9,
    TimeCodedQuaternation = 10,
    AdaptiveDeltaXTranslation = 11,
    AdaptiveDeltaYTranslation = 12,
    AdaptiveDeltaZTranslation = 13,
    AdaptiveDeltaQuaternation = 14,
    Visibility = 15
}
