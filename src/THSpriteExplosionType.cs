/*
 * Explosion kinds; REBIRTH makes THExplosionCache build THDamageableRebirthExplosion instances.
 */
namespace WelveRex
{
  public enum THSpriteExplosionType
  {
    NORMAL,
    REBIRTH,
  }
}
