using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// The save pod a SavePoint map object becomes. Its rectangle is its collision bounds; the
    /// sprite stands at the bottom centre, where the hero hatches. The pod opens by playing the
    /// non-looping "SaveStation" animation forward and closes by playing it backward. While it is
    /// open and a hero stands in it, the "Glow" sprite fades in and the pod will save; after a save
    /// or load it stays dark until the hero has stepped out once.
    /// </summary>
    class THSaveStation : THGameObject
    {
        const string SPRITE_SHEET = "Content/Art/Sprites/Packed/SaveStation.xml";
        const float GLOW_FADE_FRAMES = 15.0f;

        THCollidable mBounds;
        THSprite mGlowSprite;
        THSaveStationState mState;
        THSaveStationGlowState mGlowState = THSaveStationGlowState.HIDDEN;
        float mGlowAlpha;
        bool mJustSavedOrLoaded;

        public THSaveStation(THMapObject mapObject, ContentManager content)
            : base(new Vector2(mapObject.mObjectData.mXPixels + mapObject.mObjectData.mWidthPixels / 2, mapObject.mObjectData.mYPixels + mapObject.mObjectData.mHeightPixels))
        {
            mBounds = new THCollidable(new RectangleF(mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels, mapObject.mObjectData.mWidthPixels, mapObject.mObjectData.mHeightPixels));

            THSprite sprite = new THSprite(content, SPRITE_SHEET);
            sprite.PlayAnimation("SaveStation", true);
            sprite.SetPosition(mPosition);
            mSprite = sprite;

            mGlowSprite = new THSprite(content, SPRITE_SHEET);
            mGlowSprite.PlayAnimation("Glow", true);
            mGlowSprite.SetPosition(mPosition);

            SetOpen();
        }

        public override THCollidable GetWorldCollisionBounds()
        {
            return mBounds;
        }

        public THSaveStationState GetState()
        {
            return mState;
        }

        public void Open()
        {
            mState = THSaveStationState.OPENING;
            mSprite.SetReverse(false);
            mSprite.RestartAnimation();
            THGame.mGame.mAudio.mEggLiftSound.Play();
        }

        public void Close()
        {
            mState = THSaveStationState.CLOSING;
            mSprite.SetReverse(true);
            mSprite.RestartAnimation();
            THGame.mGame.mAudio.mEggLiftSound.Play();
        }

        internal void SetOpen()
        {
            mState = THSaveStationState.OPEN;
            mSprite.SetReverse(false);
            mSprite.RestartAnimation();
            mSprite.SetFrameIndex(mSprite.GetKeyFrameCount() - 1);
        }

        internal void SetClosed()
        {
            mState = THSaveStationState.CLOSED;
            mSprite.SetReverse(true);
            mSprite.RestartAnimation();
            mSprite.SetFrameIndex(0);
        }

        /// <summary>
        /// Scales the frame delays of the open and close animation; 0.4 runs it 2.5 times faster.
        /// </summary>
        internal void SetDurationScale(float scale)
        {
            mSprite.SetTimeStretch(scale);
        }

        internal void SetJustSavedOrLoaded(bool onoff)
        {
            mJustSavedOrLoaded = onoff;
        }

        /// <summary>
        /// True while the pod is lit for the hero standing in it.
        /// </summary>
        internal bool GetReadyToSave()
        {
            return mGlowState == THSaveStationGlowState.FADE_IN;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            base.UpdateInternal(elapsedFrames);

            if (mState == THSaveStationState.OPENING && mSprite.IsFinished())
            {
                mState = THSaveStationState.OPEN;
                THGame.mGame.mAudio.mEggHitTopSound.Play();
            }
            else if (mState == THSaveStationState.CLOSING && mSprite.IsFinished())
            {
                mState = THSaveStationState.CLOSED;
            }

            THHero hero = THGame.GetGameplay().GetHero();
            bool heroInside = hero != null && mBounds.CreateBoundingRect().Intersects(hero.GetWorldCollisionBounds().CreateBoundingRect());
            if (!heroInside)
            {
                mJustSavedOrLoaded = false;
            }

            if (heroInside && mState == THSaveStationState.OPEN && !mJustSavedOrLoaded)
            {
                if (mGlowState != THSaveStationGlowState.FADE_IN)
                {
                    mGlowState = THSaveStationGlowState.FADE_IN;
                    THGame.mGame.mAudio.mSaveStationActivateSound.Play();
                }

                mGlowAlpha = Math.Min(1.0f, mGlowAlpha + elapsedFrames / GLOW_FADE_FRAMES);
            }
            else if (mGlowState != THSaveStationGlowState.HIDDEN)
            {
                mGlowState = THSaveStationGlowState.FADE_OUT;
                mGlowAlpha = Math.Max(0.0f, mGlowAlpha - elapsedFrames / GLOW_FADE_FRAMES);
                if (mGlowAlpha <= 0.0f)
                {
                    mGlowState = THSaveStationGlowState.HIDDEN;
                }
            }

            if (!mPaused)
            {
                mGlowSprite.Update(elapsedFrames);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            mSprite.Draw(spriteBatch);
            if (mGlowState != THSaveStationGlowState.HIDDEN)
            {
                mGlowSprite.SetTint(new Color(1.0f, 1.0f, 1.0f, mGlowAlpha));
                mGlowSprite.Draw(spriteBatch);
            }
            spriteBatch.End();
        }
    }
}
