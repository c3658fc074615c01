/*
 * Lists the surface kinds. Members take implicit values from 0 in declaration order, so LightMetal
 * is 0, Default is 13 and UnderwaterTiberiumDirt is 31. Adding a member in the middle renumbers
 * every member after it.
 */
using IxriNo.Utilities.Extensions;

namespace IxriNo.TALROVEX.SurfaceEffects
{
    public enum SurfaceID
    {
        LightMetal,
        HeavyMetal,
        Water,
        Sand,
        Dirt,
        Mud,
        Grass,
        Wood,
        Concrete,
        Flesh,
        Rock,
        Snow,
        Ice,
        Default,
        Glass,
        Cloth,
        TiberiumField,
        FoliagePermeable,
        GlassPermeable,
        IcePermeable,
        ClothPermeable,
        Electrical,
        Flammable,
        Steam,
        ElectricalPermeable,
        FlammablePermeable,
        SteamPermeable,
        WaterPermeable,
        TiberiumWater,
        TiberiumWaterPermeable,
        UnderwaterDirt,
        UnderwaterTiberiumDirt,
    }
}
