/*
 * Drives a walking creature whose body rides above two separate leg sprites and two knee sprites,
 * all built from the body sprite's own data and texture. It rolls left or right at a fixed speed
 * and bobs its body height in time with the music's beat. When its leading leg meets a wall or a
 * drop, it stands still for 60 ticks and then turns around. UpdatePose rebuilds every part's
 * position from mBasePosition and mHeightlerp, so any change to either must be followed by a call
 * to it. The ADDRESS glitch swaps the leg flips and lifts the body higher, and Draw renders the
 * limbs over the body in a separate batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace WelveRex
{
    [THFactory(typeof(THAnnihiwaiter))]
    internal class THAnnihiwaiter : THCreature
    {
        private enum THAnnihiwaiterState
        {
            ROLL,
            PAUSE,
        }
        private const float BOBS_PER_BEAT = 1.0f;
        private const float SPEED = 1.0f;
        private const float PAUSE_TICKS = 60.0f;
        private const float LOWERED_LEG_X = 22.0f;
        private const float RAISED_LEG_X = 4.0f;
        private const float LOWERED_BODY_Y = 8.0f;
        private const float RAISED_BODY_Y = 24.0f;
        private const float RAISE_TICKS = 10.0f;

        /// <summary>
        /// 0 gives the lowest pose (body 8 above the base, legs 22 out) and 1 the highest (body 24
        /// above, legs 4 out); starting at 1 makes the constructor's first pose fully raised.
        /// </summary>
        private float mHeightlerp = 1.0f;

        private THAnnihiwaiter.THAnnihiwaiterState mState;

        private THSprite mLeftLeg;
        private THSprite mRightLeg;
        private THSprite mLeftKnee;
        private THSprite mRightKnee;
        /// <summary>
        /// Ground-level anchor of the whole creature; only its X moves while rolling, and mPosition
        /// is derived from it in UpdatePose.
        /// </summary>
        private Vector2 mBasePosition;
        private float mPauseTicks;
        /// <summary>
        /// Frames spent glitched, capped at RAISE_TICKS, which ramps the extra height from 0 to
        /// 0.75.
        /// </summary>
        private float mRaiseTicks;
        /// <summary>
        /// Last bob value, in the range 0 to 0.25; a pause keeps it so the body holds the height
        /// the roll ended at.
        /// </summary>
        private float mBobAmount;
        /// <summary>
        /// Counts frames only while rolling, so the bob phase stops during a pause and resumes
        /// where it left off.
        /// </summary>
        private float mTotalElapsedFrames;
        private int mLeftHipIndex, mRightHipIndex;
        THFacingDirs mMovingDir;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Annihiwaiter", new THCreatureCreationDelegate(THAnnihiwaiter.Create));
        }
        /// <summary>
        /// The map object and vertical flip are ignored; flipH picks the starting direction.
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THAnnihiwaiter(content, creatureData, position, flipH);
        }
        public THAnnihiwaiter(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH) : base(content, creatureData, position)
        {
            mBasePosition = position;
            if (flipH)
            {
                mMovingDir = THFacingDirs.Left;
            }
            else
            {
                mMovingDir = THFacingDirs.Right;
            }
            mSprite.PlayAnimation("Idle", true);
            mLeftLeg = new THSprite(((THSprite)mSprite).GetSpriteData(), ((THSprite)mSprite).GetTexture());
            mLeftLeg.PlayAnimation("Leg", true);
            mRightLeg = new THSprite(((THSprite)mSprite).GetSpriteData(), ((THSprite)mSprite).GetTexture());
            mRightLeg.PlayAnimation("Leg", true);
            // The right leg plays the same Leg frames as the left, mirrored.
            mRightLeg.SetFlip(SpriteEffects.FlipHorizontally);
            mLeftKnee = new THSprite(((THSprite)mSprite).GetSpriteData(), ((THSprite)mSprite).GetTexture());
            mLeftKnee.PlayAnimation("Knee", true);
            mRightKnee = new THSprite(((THSprite)mSprite).GetSpriteData(), ((THSprite)mSprite).GetTexture());
            mRightKnee.PlayAnimation("Knee", true);
            // Hip attachment indices are looked up once; UpdatePose reads the body's hip points
            // through them to place the knees.
            mLeftHipIndex = ((THSprite)mSprite).GetAttachmentIndex("LeftHip");
            mRightHipIndex = ((THSprite)mSprite).GetAttachmentIndex("RightHip");
            // Sets the roll state and unpauses the legs before the first pose is computed.
            EnterRoll();
            UpdatePose();
            
        }
        internal void UpdatePose()
        {
            // Example: mHeightlerp 0.25 gives a height of 8 + 16*0.25 = 12 and a legX of 22 -
            // 18*0.25 = 17.5, so raising the body draws the feet inward.
            float height = MathHelper.Lerp(LOWERED_BODY_Y, RAISED_BODY_Y, mHeightlerp);
	        float legX = MathHelper.Lerp(LOWERED_LEG_X, RAISED_LEG_X, mHeightlerp);
            // mPosition is rebuilt from the anchor on every call, so the physics step only moves
            // the creature through mBasePosition.X.
            mPosition = mBasePosition;
            mPosition.Y -= height;
            mSprite.SetPosition(mPosition);

            Vector2 leftPos = mBasePosition;
            leftPos.X -= legX;
            mLeftLeg.SetPosition(leftPos);

            Vector2 rightPos = mBasePosition;
            rightPos.X += legX;
            mRightLeg.SetPosition(rightPos);

	        // Each knee sits halfway between the body's hip point and the leg's first attachment
	        // point, so this must run after both body and leg positions are set in the same call.
	        Vector2 leftKnee = (((THSprite)mSprite).GetAttachmentPoint(mLeftHipIndex) + mLeftLeg.GetAttachmentPoint(0)) * 0.5f;
            Vector2 rightKnee = (((THSprite)mSprite).GetAttachmentPoint(mRightHipIndex) + mRightLeg.GetAttachmentPoint(0)) * 0.5f;

	        mLeftKnee.SetPosition(leftKnee);
	        mRightKnee.SetPosition(rightKnee);
        }
        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            return base.TakeDamage(weapon, attacker, ref collisionResults);
        }
        public override void Glitch(THGlitchType glitchType)
        {
            // Swapping both leg flips mirrors each leg against its normal look; base glitch
            // handling runs afterwards.
            if (glitchType == THGlitchType.ADDRESS)
            {
                mLeftLeg.SetFlip(SpriteEffects.FlipHorizontally);
                mRightLeg.SetFlip(SpriteEffects.None);
            }
            base.Glitch(glitchType);
        }
        internal void EnterRoll()
        {
            mRightLeg.SetPaused(false);
            mLeftLeg.SetPaused(false);
            mState = THAnnihiwaiterState.ROLL;
        }
        internal void EnterPause()
        {
            // The legs freeze on their current animation frame while paused.
            mPauseTicks = PAUSE_TICKS;
            mRightLeg.SetPaused(true);
            mLeftLeg.SetPaused(true);
            mState = THAnnihiwaiterState.PAUSE;
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                float raised = 0;
                // While the ADDRESS glitch is active, the raise ramps up over 10 frames, e.g.
                // after 5 frames raised = 0.75*0.5 = 0.375; added to the bob, mHeightlerp peaks at
                // 1.
                if (IsGlitched(THGlitchType.ADDRESS))
                {
                    mRaiseTicks += elapsedFrames;
                    if (mRaiseTicks > RAISE_TICKS)
                    {
                        mRaiseTicks = RAISE_TICKS;
                    }
                    raised = 0.75f * (mRaiseTicks / RAISE_TICKS);
                }
	            switch (mState)
	            {
		            case THAnnihiwaiterState.ROLL:
			            mTotalElapsedFrames += elapsedFrames;
			            // Each beat advances the cosine by pi, so the bob is 0.25 at beat 0, 0 at
			            // beat 1 and back to 0.25 at beat 2.
			            float coef = mTotalElapsedFrames / THGame.mGame.mAudio.GetCurrentTrack().GetFramesPerBeat();
			            coef *= MathHelper.Pi;
			            coef *= BOBS_PER_BEAT;
			            mBobAmount = (float)Math.Cos(coef);
			            mBobAmount = (mBobAmount + 1) * 0.5f;
			            mBobAmount *= 0.25f;
			            mHeightlerp = raised + mBobAmount;

			            if (mMovingDir == THFacingDirs.Right)
			            {
				            mVelocity.X = SPEED;
			            }
			            else
			            {
				            mVelocity.X = -SPEED;
			            }
			            // Collision runs from mPosition, the raised body position, and only its X
			            // result is kept; the anchor then follows it so the vertical pose stays
			            // driven by the height lerp.
			            THCollidable collidable = mSprite.GetLocalCollisionBounds();
			            THCollisionResults results;
			            THRectanglePhysics.ComputeCharacterVersusRoomCollision(this, THGame.GetGameplay().GetCurrentRoom(), mPosition, collidable, mVelocity, elapsedFrames, false, out results);
			            mPosition.X = results.mNewPosition.X;
			            mVelocity.X = results.mNewVelocity.X;
                        mBasePosition.X = mPosition.X;
			            // The pose is refreshed before the edge check so the leg bounds reflect
			            // this frame's position.
			            UpdatePose();

			            if (mMovingDir == THFacingDirs.Right)
			            {
				            // Pauses when the point just above the ground at the leading leg's
				            // outer edge is blocked (a wall) or the point just below it is open
				            // (no floor).
				            RectangleF rightLegBounds = mRightLeg.GetVisualBounds();
                            if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(rightLegBounds.Right, mBasePosition.Y - 1)) ||
                                THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(rightLegBounds.Right, mBasePosition.Y + 1)))
				            {
					            EnterPause();
				            }
			            }
			            else if (mMovingDir == THFacingDirs.Left)
			            {
				            RectangleF leftLegBounds = mLeftLeg.GetVisualBounds();
                            if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(leftLegBounds.Left, mBasePosition.Y - 1)) ||
                                THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(leftLegBounds.Left, mBasePosition.Y + 1)))
				            {
					            EnterPause();
				            }
			            }
			            break;
		            case THAnnihiwaiterState.PAUSE:
			            // Keeps the last bob value but still adds any glitch raise.
			            mHeightlerp = raised + mBobAmount;
			            mPauseTicks -= elapsedFrames;
			            // The direction flips only once the full 60 ticks have run out.
			            if (mPauseTicks <= 0)
			            {
				            if (mMovingDir == THFacingDirs.Left)
				            {
					            mMovingDir = THFacingDirs.Right;
				            }
				            else
				            {
					            mMovingDir = THFacingDirs.Left;
				            }
				            EnterRoll();
			            }

			            UpdatePose();
			            break;
	            }
	            // The limb sprites are advanced here; the body sprite is left to the base update.
	            mRightLeg.Update(elapsedFrames);
	            mLeftLeg.Update(elapsedFrames);
	            mLeftKnee.Update(elapsedFrames);
	            mRightKnee.Update(elapsedFrames);
            }
            // The base update runs even when the creature is dead or paused.
            base.UpdateInternal(elapsedFrames);
        }
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            base.Draw(spriteBatch, camera, effect);
            // The limbs are drawn in their own immediate batch with the passed effect, after the
            // body so they appear over it, and knees before legs so the legs cover them.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
            mLeftKnee.Draw(spriteBatch);
            mRightKnee.Draw(spriteBatch);
            mLeftLeg.Draw(spriteBatch);
            mRightLeg.Draw(spriteBatch);
            spriteBatch.End();
        }
    }
}
