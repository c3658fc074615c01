/*
 * Ushort codes for bit channel kinds: Visibility is 0 and TimeCodedVisibility is 1.
 */
namespace IxriNo.TALROVEX.Chunks.TALROVEX;

public enum AnimationBitChannelType : ushort
{
    Visibility = 0,
    TimeCodedVisibility = 1
}
