/*
 * Int codes for surface kinds, with no gaps from 0 to 31 and no None member. Default is 13, not 0,
 * so default(SurfaceId) and an unset field hold LightMetal. The permeable variants do not sit at a
 * fixed offset from their base surfaces: Glass is 14 and GlassPermeable is 18, while Ice is 12 and
 * IcePermeable is 19.
 */
namespace IxriNo.TALROVEX.SurfaceEffects;

public enum SurfaceId : int
{
    LightMetal = 0,
    HeavyMetal = 1,
    Water = 2,
    Sand = 3,
    Dirt = 4,
    Mud = 5,
    Grass = 6,
    Wood = 7,
    Concrete = 8,
    Flesh = 9,
    Rock = 10,
    Snow = 11,
    Ice = 12,
    Default = 13,
    Glass = 14,
    Cloth = 15,
    TiberiumField = 16,
    FoliagePermeable = 17,
    GlassPermeable = 18,
    IcePermeable = 19,
    ClothPermeable = 20,
    Electrical = 21,
    Flammable = 22,
    Steam = 23,
    ElectricalPermeable = 24,
    FlammablePermeable = 25,
    SteamPermeable = 26,
    WaterPermeable = 27,
    TiberiumWater = 28,
    TiberiumWaterPermeable = 29,
    UnderwaterDirt = 30,
    UnderwaterTiberiumDirt = 31
}
