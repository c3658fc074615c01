/*
 * Int codes for hitter kinds, with no gaps from None at 0 to 26. Footsteps are split: run through
 * land are 2 to 6, but FootstepLadder is 26, after the tire and track codes.
 */
namespace IxriNo.TALROVEX.SurfaceEffects;

public enum HitterId : int
{
    None = 0,
    GenericObject = 1,
    FootstepRun = 2,
    FootstepWalk = 3,
    FootstepCrouched = 4,
    FootstepJump = 5,
    FootstepLand = 6,
    Bullet = 7,
    BulletFire = 8,
    BulletGrenade = 9,
    BulletChem = 10,
    BulletElectric = 11,
    BulletLaser = 12,
    BulletSquish = 13,
    BulletTibSpray = 14,
    BulletTib = 15,
    BulletShotgun = 16,
    BulletSilenced = 17,
    BulletSniper = 18,
    BulletWater = 19,
    EjectCasing = 20,
    ShellShotgun = 21,
    TireRolling = 22,
    TireSliding = 23,
    TrackRolling = 24,
    TrackSliding = 25,
    FootstepLadder = 26
}
