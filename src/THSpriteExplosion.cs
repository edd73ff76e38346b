/*
 * Plays a one-shot animated sprite effect described by XML-loaded settings, optionally following
 * another sprite and dealing area damage while it runs. THSpriteExplosionData holds the
 * parameters. THSpriteExplosion builds a THSprite from them and stays finished until Explode arms
 * it, because mFinished starts true. Each Update moves the sprite (taking the position from the
 * attached sprite when one is set), fades the tint in and out, interpolates the scale across the
 * run, advances the animation and, while unfinished and flagged to cause damage, passes the
 * sprite's world collision bounds to the weapon. Draw only forwards to the sprite.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace WelveRex
{
    //=============================================================================
    // THSpriteExplosionData
    //=============================================================================
    public class THSpriteExplosionData
    {
        /// <summary>
        /// Maps the name to an XML attribute called "mName". The other public fields use the
        /// serializer's default mapping.
        /// </summary>
        [XmlAttribute("mName")]
        public string mName;

        public THRenderLayer mRenderLayer;
        public Vector4 mTint = new Vector4(1, 1, 1, 1);
        public string mAnimationName;
        public string mSoundName;
        public int mSoundCount = 2;
        /// <summary>
        /// The fade-in and fade-out values are fractions of the stretched animation length, not
        /// frame counts. THSpriteExplosion multiplies them by its computed duration.
        /// </summary>
        public float mFadeInDuration;
        public float mFadeOutDuration;
        public Vector2 mStartScale = new Vector2(1, 1);
        public Vector2 mEndScale = new Vector2(1, 1);
        /// <summary>
        /// Multiplies the tint in every Update. Each explosion copies this value, and
        /// SetDistortionScale can override it per instance.
        /// </summary>
        public float mDistortionScale = 1f;
        public bool mReverse;
        /// <summary>
        /// Stretches both the duration used for fades and scaling and the sprite's own playback, so
        /// the two stay in step.
        /// </summary>
        public float mTimeStretch = 1f;
        public int mMaxCount = 1;
        public THEffectCacheDuration mCacheDuration = THEffectCacheDuration.ROOM;
        public THSpriteExplosionType mType;

        /// <summary>
        /// Because it is private, XmlSerializer does not read or write it. It is filled at runtime
        /// through SetSoundEffect.
        /// </summary>
        private THSoundEffect mSoundEffect;
        internal void SetSoundEffect(THSoundEffect sound) { mSoundEffect = sound; }
        public THSoundEffect GetSoundEffect() { return mSoundEffect; }

        public THSpriteExplosionData() {}

        /// <summary>
        /// Copies every field, including the sound effect set at runtime, so a copy needs no second
        /// SetSoundEffect call.
        /// </summary>
        public THSpriteExplosionData(THSpriteExplosionData other)
        {
            mName = other.mName;
            mAnimationName = other.mAnimationName;
            mTint = other.mTint;
            mSoundName = other.mSoundName;
            mSoundCount = other.mSoundCount;
            mFadeInDuration = other.mFadeInDuration;
            mFadeOutDuration = other.mFadeOutDuration;
            mStartScale = other.mStartScale;
            mEndScale = other.mEndScale;
            mDistortionScale = other.mDistortionScale;
            mRenderLayer = other.mRenderLayer;
            mTimeStretch = other.mTimeStretch;
            mSoundEffect = other.mSoundEffect;
            mReverse = other.mReverse;
            mMaxCount = other.mMaxCount;
            mCacheDuration = other.mCacheDuration;
            mType = other.mType;
        }
    }

    //=============================================================================
    // THSpriteExplosion
    //=============================================================================
    internal class THSpriteExplosion
    {
        public THSpriteExplosionData mExplosionData;
        public THSprite mSprite;
        /// <summary>
        /// When non-null, Update overwrites mPosition from this sprite every frame: from its
        /// attachment point if mAttachmentPoint is set, otherwise from its position.
        /// </summary>
        public THBaseSprite mAttachSprite;
        public string mAttachmentPoint;
        public Vector2 mPosition;
        public THWeapon mWeapon;
        public THCharacter mCharacter;

        private Effect mEffect;
        private THAllegiance mAllegiance;
        private bool mCausesDamage;
        /// <summary>
        /// Animation duration times time stretch. It is compared against mFrameCount, which sums
        /// the elapsedFrames passed to Update.
        /// </summary>
        private float mDuration;
        private float mFadeInFrames;
        private float mFadeOutFrames;
        /// <summary>
        /// Starts true, so an explosion made with the first constructor reports finished until
        /// Explode is called.
        /// </summary>
        protected bool mFinished = true;
        private float mFrameCount;
        /// <summary>
        /// Multiplies the start-to-end interpolated scale. It is changed only through
        /// SetOverallScale.
        /// </summary>
        private Vector2 mOverallScale = new Vector2(1, 1);
        private float mDistortionScale = 1f;

        //-----------------------------------------------------------------------------
        public THSpriteExplosion(THSpriteExplosionData explosionData, THSpriteData spriteData, Texture2D texture, Effect effect)
        {
            mExplosionData = explosionData;

            mSprite = new THSprite(spriteData, texture);
            mSprite.SetReverse(mExplosionData.mReverse);
            mSprite.PlayAnimation(mExplosionData.mAnimationName, true);
            mSprite.SetTint(mExplosionData.mTint);
            // Reads the current animation, so it must come after PlayAnimation. Example: a
            // 20-frame animation with time stretch 1.5 gives 30.
            mDuration = mSprite.mCurrentAnimation.GetDuration() * mExplosionData.mTimeStretch;
            mEffect = effect;
            mAttachSprite = null;
            mAttachmentPoint = null;

            mSprite.SetTimeStretch(explosionData.mTimeStretch);

            // Example: with a 30-frame duration, a fade-in fraction of 0.2 gives 6 frames and a
            // fade-out fraction of 0.25 gives 7.5 frames.
            mFadeInFrames = explosionData.mFadeInDuration * mDuration;
            mFadeOutFrames = explosionData.mFadeOutDuration * mDuration;
            mDistortionScale = explosionData.mDistortionScale;
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// A one-off explosion drawn from the effects manager's sprite effects sheet, started at
        /// once at the given position.
        /// </summary>
        public THSpriteExplosion(THSpriteExplosionData explosionData, Vector2 position, THWeapon weapon, THCharacter character, THAllegiance allegiance)
            : this(explosionData, THGame.GetGameplay().GetEffectsManager().GetSpriteEffectsData(), THGame.GetGameplay().GetEffectsManager().GetSpriteEffectsTexture(), THGame.mGame.GetSpriteEffect())
        {
            // The explosion starts running as soon as it is constructed, with no attachment.
            Explode(position, weapon, character, allegiance);
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Like the positioned form, but the explosion follows attachSprite: its named attachment
        /// point, or its position when attachmentPoint is null.
        /// </summary>
        public THSpriteExplosion(THSpriteExplosionData explosionData, THWeapon weapon, THCharacter character, THBaseSprite attachSprite, string attachmentPoint, THAllegiance allegiance)
            : this(explosionData, Vector2.Zero, weapon, character, allegiance)
        {
            // The chained constructor's Explode clears the attachment, so these assignments must
            // come after it.
            mAttachSprite = attachSprite;
            mAttachmentPoint = attachmentPoint;
        }

        //-----------------------------------------------------------------------------
        public void SetDistortionScale(float scale)
        {
            mDistortionScale = scale;
        }

        //-----------------------------------------------------------------------------
        public void Explode(Vector2 position, THWeapon weapon, THCharacter character, THAllegiance allegiance)
        {
            // Resets all per-run state so one instance can be exploded again after it finishes.
            mPosition = position;
            mWeapon = weapon;
            mCharacter = character;
            mAllegiance = allegiance;
            // Clears any earlier attachment so a positioned explosion does not keep following a
            // previous sprite.
            mAttachSprite = null;
            mAttachmentPoint = null;
            mSprite.RestartAnimation();
            mFinished = false;
            // Zeroing the counter restarts fade and scale progress together with the animation.
            mFrameCount = 0.0f;
        }

        //-----------------------------------------------------------------------------
        public void Explode(Vector2 position, THWeapon weapon, THCharacter character, THBaseSprite aAttachSprite, string aAttachmentPoint, THAllegiance allegiance)
        {
            // The four-argument Explode clears the attachment, so it runs first and the attachment
            // is set afterwards.
            Explode(position, weapon, character, allegiance);
            mAttachSprite = aAttachSprite;
            mAttachmentPoint = aAttachmentPoint;
        }

        //-----------------------------------------------------------------------------
        public Effect GetEffect() { return mEffect; }

        //-----------------------------------------------------------------------------
        public THSprite GetSprite() { return mSprite; }

        //-----------------------------------------------------------------------------
        public bool IsFinished() { return mFinished; }

        //-----------------------------------------------------------------------------
        public bool GetCausesDamage() { return mCausesDamage; }

        //-----------------------------------------------------------------------------
        internal void SetCausesDamage(bool onoff) { mCausesDamage = onoff; }

        //-----------------------------------------------------------------------------
        public Vector2 GetOverallScale() { return mOverallScale; }

        //-----------------------------------------------------------------------------
        internal void SetOverallScale(Vector2 scale) {mOverallScale = scale; }

        //-----------------------------------------------------------------------------
        public virtual void Update(float elapsedFrames)
        {
            if (mAttachSprite != null)
            {
                if (mAttachmentPoint != null)
                {
                    mPosition = mAttachSprite.GetAttachmentPoint(mAttachmentPoint);
                }
                else
                {
                    mPosition = mAttachSprite.GetPosition();
                }
                // The aim angle and flip come from the character only while attached. A free
                // explosion keeps whatever angle its sprite already has.
                if (mCharacter != null)
                {
                    float angle;
                    SpriteEffects flip;
                    mCharacter.GetAimingAngleAndFlip(out angle, out flip);
                    mSprite.SetAngle(angle);
                    mSprite.SetFlip(flip);
                }
            }
            mFrameCount += elapsedFrames;

            float colorScale = 1;
            // Fade-in is checked first, so where the two fade windows overlap, the fade-in ramp
            // wins. Example: with 6 fade-in frames, frame 3 gives 3 / 6 = 0.5.
            if (mFadeInFrames != 0 && mFrameCount <= mFadeInFrames)
            {
                colorScale = mFrameCount / mFadeInFrames;
                colorScale = MathHelper.Clamp(colorScale, 0, 1);
            }
            else if (mFadeOutFrames != 0 && (mDuration - mFrameCount) <= mFadeOutFrames)
            {
                // Scales by the remaining frames. Example: duration 30 and 7.5 fade-out frames; at
                // frame 27, (30 - 27) / 7.5 = 0.4. Past the end the clamp holds it at 0.
                colorScale = (mDuration - mFrameCount) / mFadeOutFrames;
                colorScale = MathHelper.Clamp(colorScale, 0, 1);

            }

            // The final tint is the configured tint times the distortion scale times the fade
            // factor, applied to all four channels including alpha.
            Vector4 color = mExplosionData.mTint * mDistortionScale;
            color *= colorScale;

            // Progress is clamped to 0–1. Example: start scale 1, end scale 2, frame 15 of 30
            // gives 1.5, which is then multiplied by mOverallScale.
            float explosionPercentage = mFrameCount / mDuration;
            explosionPercentage = MathHelper.Clamp(explosionPercentage, 0, 1);
            Vector2 scale = Vector2.Lerp(mExplosionData.mStartScale, mExplosionData.mEndScale, explosionPercentage);

            mSprite.SetTint(color);
            mSprite.SetScale(mOverallScale * scale);
            mSprite.SetPosition(mPosition);
            mSprite.Update(elapsedFrames);
            // Finishing follows the sprite's animation, not mFrameCount. mDuration only drives the
            // fade and the scale.
            mFinished = mSprite.IsFinished();


            //check for damage
            if (!mFinished && mCausesDamage)
            {
                // Runs on every Update while the explosion is active and damaging, so mWeapon must
                // be non-null whenever SetCausesDamage(true) has been called.
                mWeapon.ComputeAOECharacterCollisionAndDamage(mCharacter, mAllegiance, mSprite.GetWorldCollisionBounds());
                mWeapon.DamageTilesInBounds(mSprite.GetWorldCollisionBounds());
            }
        }

        //-----------------------------------------------------------------------------
        internal void Draw(SpriteBatch spriteBatch)
        {
            mSprite.Draw(spriteBatch);
        }
    }
}
