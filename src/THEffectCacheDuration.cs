/*
 * Three lifetime values for an explosion cache; THExplosionCache copies one from its explosion
 * data.
 */
namespace WelveRex
{
  public enum THEffectCacheDuration
  {
    FULLGAME,
    AREA,
    ROOM,
  }
}
