using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	/// <summary>
	/// Base for anything positioned, updated and drawn. Objects start alive, not dying and not
	/// paused.
	/// </summary>
	class THGameObject 
	{  
        public THBaseSprite mSprite;            //The CSprite that the object will currently draw with
        public Vector2 mPosition;               //The current position of the varyent
        public Vector2 mLastPosition;           //The last good position, prior to interacting with the world and possibly getting corrected
        public Vector2 mVelocity;               //The current velocity of the varyent
        public Vector2 mPushVector;             //This vector is used by insidious things like conveyor belts, fans, magnets, to push a varyent around.  Doing this
                                                //via setting position directly can cause the varyent to become stuck in other objects, so we set it here, and
                                                //the movement code's TileCollide() function computes it all in one pass based on all collision constraints.
                                                //You could also think of this as a second velocity vector for the varyent.
        protected bool mIsAlive;                //Whether the varyent is alive or not.  This can be used as an indication to not do certain things.
        protected bool mIsDying;                //This should be set to true ahead of HitPoints.  This indicates that the monster is in the midst of dying
        protected bool mPaused;                 //Whether this varyent should be Updated() or not.  No updating whatsoever will be done on this varyent if this
        //is true.  This is good if it's far offscreen and you don't want to waste the extra compute time;
        protected bool mUseCustomDraw;          //this is used to indicate that the application will be handling drawing this varyent on its own.
        	
		public THGameObject()
		{
			mIsAlive = true;
		}
		public THGameObject(Vector2 position)
		{
			mPosition = position;
			mVelocity = Vector2.Zero;
			mIsAlive = true;
		}

        public virtual void Shutdown()
        {
        }

        public Vector2 GetPosition()
        {
            return mPosition;
        }
        public Vector2 GetLastPosition()
        {
            return mLastPosition;
        }
        /// <summary>
        /// Keeps the sprite in step with the object so drawing and collision use the new position
        /// at once.
        /// </summary>
        public virtual void SetPosition(Vector2 position)
        {
            mPosition = position;

            if (mSprite != null)
            {
                mSprite.SetPosition(position);
            }
        }

        /// <summary>
        /// World minus camera top-left, e.g. object at (300,200) with the camera at (256,192) gives
        /// (44,8).
        /// </summary>
        public Vector2 GetScreenPosition()
        {
            return mPosition - THGame.GetGameplay().GetCamera().GetTopLeft();
        }

        public Vector2 GetVelocity()
        {
            return mVelocity;
        }

        internal void SetVelocity(Vector2 velocity)
        {
            mVelocity = velocity;
        }

        public virtual void SetPaused(bool onoff)
        {
            mPaused = onoff;
        }

        public bool GetPaused()
        {
            return mPaused;
        }

		public THBaseSprite GetSprite()
		{
			return mSprite;
		}

        internal void SetUseCustomDraw(bool onoff)
        {
            mUseCustomDraw = onoff;
        }

        public bool GetUseCustomDraw()
        {
            return mUseCustomDraw;
        }

		public bool IsAlive()
		{
            return mIsAlive;
		}
        /// <summary>
        /// Also true while dying, even though mIsAlive is still set.
        /// </summary>
        public bool IsDyingOrDead()
        {
            return !mIsAlive || mIsDying;
        }
        /// <summary>
        /// Reviving clears the dying flag, so a revived object is not reported as dying.
        /// </summary>
        internal void SetIsAlive(bool onoff)
        {
            mIsAlive = onoff;
            if (onoff)
            {
                mIsDying = false;
            }
        }


        public bool IsDying()
        {
            return mIsDying;
        }
        public virtual void Die()
        {
            SetDead();
        }
        /// <summary>
        /// Clears mIsDying so a dead object is reported as dead, not dying.
        /// </summary>
        internal void SetDead()
        {
            mIsDying = false;
            mIsAlive = false;
        }

        /// <summary>
        /// Returns an offset, not a position, with the phase tied to the current music track's
        /// beat. Phase = frames / framesPerBeat * pi + beatOffset * pi, so one beat advances it by
        /// pi. Example: framesPerBeat 30, 15 frames, offset 0, wavePerBeatX 1 gives phase pi/2, so
        /// X = amplitudeX. Y uses cos, so with equal rates it traces an ellipse.
        /// </summary>
        static public Vector2 ComputeWaveMotion(float totalElapsedFrames, float beatOffset, float wavePerBeatX, float wavePerBeatY, float amplitudeX, float amplitudeY)
        {
            float x = ((totalElapsedFrames) / (THGame.mGame.mAudio.GetCurrentTrack().GetFramesPerBeat()));
            x *= MathHelper.Pi;
            x += (beatOffset * MathHelper.Pi);

            float a1 = x * (wavePerBeatX);
            float a2 = x * (wavePerBeatY);

            Vector2 deltaPosition;

            deltaPosition.X = (float)Math.Sin(a1);
            deltaPosition.X *= amplitudeX;

            deltaPosition.Y = (float)Math.Cos(a2);
            deltaPosition.Y *= amplitudeY;

            return deltaPosition;
        }

        /// <summary>
        /// Recorded before UpdateInternal so it holds the pre-movement position that collision
        /// correction can fall back to.
        /// </summary>
        public virtual void Update(float elapsedFrames)
        {
            mLastPosition = mPosition;
            UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// The sprite is repositioned even when paused; only its animation is skipped.
        /// </summary>
        protected virtual void UpdateInternal(float elapsedFrames)
        {
            if (mSprite != null)
            {
                mSprite.SetPosition(mPosition);

                if (!mPaused)
                {

                    mSprite.Update(elapsedFrames);
                }
            }
        }

        //This exists to provide a means of forcing a visual update on an object outside its normal time.  Useful just before a room starts
        //updating, if things are supposed to be in animated states, but are not because they haven't been updated since they activated
        public virtual void UpdateVisualOnly(float elapsedFrames)
        {
            if (mSprite != null)
            {
                mSprite.SetPosition(mPosition);

                if (!mPaused)
                {

                    mSprite.Update(elapsedFrames);
                }
            }
        }


        /// <summary>
        /// Each object opens and closes its own batch with the given effect. Needs a sprite.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);

            mSprite.Draw(spriteBatch);

            spriteBatch.End();
        }

        /// <summary>
        /// The caller must already have begun the batch; nothing is begun or ended here.
        /// </summary>
        public virtual void CustomDraw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            mSprite.Draw(spriteBatch);
        }

        public virtual void DrawWeapons(SpriteBatch spriteBatch, THCamera camera)
        {

        }

        public virtual void DrawBack(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {

        }
        public virtual void DrawFront(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
        }

        /// <summary>
        /// With no sprite, an empty collidable is returned.
        /// </summary>
        public virtual THCollidable GetWorldCollisionBounds()
        {
            if(mSprite != null)
            {
                return mSprite.GetWorldCollisionBounds();
            }
            return new THCollidable();
        }

        public virtual RectangleF GetVisualBounds()
        {
            return mSprite.GetVisualBounds();
        }

        //called when Hero has died
        public virtual void OnHeroDied()
        {
        }

        //this is called when something is about to activate inside that room, but has not yet be call update, am pretty sure
        public virtual void OnRoomEnter(THRoom room)
        {
        }
        //called when something is about to be deactivated from a room, but has not yet not be updated in time for that room's update, though
        public virtual void OnRoomExit(THRoom room)
        {
        }

        //called after the object has actually activated and updated
        public virtual void OnRoomActivate()
        {
        }
        //called after object has deactivated and will not be updated at all for that room
        public virtual void OnRoomDeactivate()
        {
        }
	}
}
