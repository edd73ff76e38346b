/*
 * Builds a fixed ring of explosion objects up front and reuses them in order. The constructor
 * fills every slot with one kind of explosion, picked by the data's type. StartExplosion looks
 * only at the slot under the cursor. If that explosion has finished, it fires it and moves the
 * cursor on, wrapping to zero. Otherwise it returns null and the cursor stays put.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
  internal class THExplosionCache
  {
    private THSpriteExplosion[] mExplosions;
    private int mNextIndex;
    private THEffectCacheDuration mDuration = THEffectCacheDuration.ROOM;

    public THExplosionCache(THSpriteExplosionData data, THSpriteData spriteData, Texture2D texture, Effect effect)
    {
      this.mDuration = data.mCacheDuration;
      // mMaxCount fixes the ring size for the cache's lifetime; a count of zero leaves no slot for
      // the cursor to index.
      this.mExplosions = new THSpriteExplosion[data.mMaxCount];
      if (THSpriteExplosionType.REBIRTH == data.mType)
      {
        for (int index = 0; index < data.mMaxCount; ++index)
          this.mExplosions[index] = new THDamageableRebirthExplosion(data, spriteData, texture, effect);
      }
      else
      {
        for (int index = 0; index < data.mMaxCount; ++index)
          this.mExplosions[index] = new THSpriteExplosion(data, spriteData, texture, effect);
      }
    }

    public THEffectCacheDuration GetDuration()
    {
      return this.mDuration;
    }

    /// <summary>
    /// Only peeks at the cursor slot without advancing, so repeated calls return the same object,
    /// or null while it is still running.
    /// </summary>
    public THSpriteExplosion GetNextExplosion()
    {
      THSpriteExplosion mExplosion = this.mExplosions[this.mNextIndex];
      if (mExplosion.IsFinished())
        return mExplosion;
      return null;
    }

    public THSpriteExplosion StartExplosion(
      Vector2 position,
      THWeapon weapon,
      THCharacter character,
      THBaseSprite attachSprite,
      string attachmentPoint,
      THAllegiance allegiance)
    {
      THSpriteExplosion mExplosion = null;
      if (this.mExplosions[this.mNextIndex].IsFinished())
      {
        mExplosion = this.mExplosions[this.mNextIndex];
        // Wraps the cursor; with mMaxCount 3, index 2 becomes 0.
        this.mNextIndex = (this.mNextIndex + 1) % this.mExplosions.Length;
        mExplosion.Explode(position, weapon, character, attachSprite, attachmentPoint, allegiance);
        return mExplosion;
      }
      return mExplosion;
    }
  }
}
