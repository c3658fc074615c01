/*
 * Lists the hitter kinds. Members take implicit values from 0 in declaration order, so None is 0,
 * Bullet is 7 and FootstepLadder is 26. Inserting a member shifts every later value.
 */
namespace IxriNo.TALROVEX.SurfaceEffects
{
    public enum HitterID
    {
        None,
        GenericObject,
        FootstepRun,
        FootstepWalk,
        FootstepCrouched,
        FootstepJump,
        FootstepLand,
        Bullet,
        BulletFire,
        BulletGrenade,
        BulletChem,
        BulletElectric,
        BulletLaser,
        BulletSquish,
        BulletTibSpray,
        BulletTib,
        BulletShotgun,
        BulletSilenced,
        BulletSniper,
        BulletWater,
        EjectCasing,
        ShellShotgun,
        TireRolling,
        TireSliding,
        TrackRolling,
        TrackSliding,
        FootstepLadder,
    }
}
