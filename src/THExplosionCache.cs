/*
 * Holds a pool of pre-built explosions for one explosion definition, sized by its max count and
 * handed out round-robin. StartExplosion reuses the slot at the cursor only if that explosion has
 * finished; it then advances the cursor and fires the explosion. If that slot is still running it
 * returns null and the cursor stays put, so no explosions are created beyond the pool.
 * GetNextExplosion peeks at the same slot without advancing or firing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THExplosionCache
    {
        THSpriteExplosion[] mExplosions;
        int mNextIndex = 0;
        
        THEffectCacheDuration mDuration = THEffectCacheDuration.ROOM;

        public THExplosionCache(THSpriteExplosionData data, THSpriteData spriteData, Texture2D texture,
                Effect effect) {
            mDuration = data.mCacheDuration;
            mExplosions = new THSpriteExplosion[data.mMaxCount];
            // The REBIRTH type fills every slot with the rebirth subclass; all other types use the
            // base explosion.
            if (data.mType == THSpriteExplosionType.REBIRTH) {
                for (int i = 0; i < data.mMaxCount; i++) {
                    mExplosions[i] = new THDamageableRebirthExplosion(data, spriteData, texture, effect);
                }
            } else {
                for (int i = 0; i < data.mMaxCount; i++) {
                    mExplosions[i] = new THSpriteExplosion(data, spriteData, texture, effect);
                }
            }
        }

        public THEffectCacheDuration GetDuration() {
            return mDuration;
        }

        public THSpriteExplosion GetNextExplosion() {
            THSpriteExplosion retVal = mExplosions[mNextIndex];
            if (retVal.IsFinished()) return retVal;
            else return null;
        }

        public THSpriteExplosion StartExplosion(Vector2 position, THWeapon weapon, THCharacter character, THBaseSprite attachSprite, string attachmentPoint, THAllegiance allegiance) {
            THSpriteExplosion retVal = null;
            if (mExplosions[mNextIndex].IsFinished()) {
                retVal = mExplosions[mNextIndex];
                // The cursor wraps around, e.g. with 4 slots it goes from 3 to 0.
                mNextIndex = (mNextIndex + 1) % mExplosions.Length;
                retVal.Explode(position, weapon, character, attachSprite, attachmentPoint, allegiance);
                return retVal;
            } else { 
                return retVal;      
            }
        }
       


    }

}
