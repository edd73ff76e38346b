/*
 * Drives a creature that waits at its spawn point, leaps up along a gravity arc, falls back and
 * repeats the cycle. UpdateInternal runs a two-state machine: IDLE counts down mIdleTicks, then
 * JUMP integrates gravity, roars and splashes whenever the body crosses the surface line, and may
 * shoot at the hero on one animation frame. OnRoomEnter must run before the first shot, since it
 * fetches the weapon and caches the splash that UpdateInternal uses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
   internal class THPliaa : THCreature
   {
		private PliaaState mState;

		private const float ATTACK_RANGE_X					= 192.0f;
		private const float ATTACK_RANGE_Y					= 192.0f;
		private const float JUMP_HEIGHT						= 128.0f;
		private const float JUMP_TIME						= 48.0f;
		private const float MAX_FALL_SPEED					= 8.0f;
		private const float IDLE_TICKS						= 30.0f;

		private Vector2 mStartPosition;
		private Vector2 mSurfacePosition;
		private bool mRising;
		private float mJumpVelocity;
		private float mGravity;
		private float mIdleTicks = IDLE_TICKS;
		private THWeapon mWeapon;

		private enum PliaaState
		{
			IDLE,
			JUMP,
		}

		public THPliaa( ContentManager content, THCreatureData creatureData, Vector2 position )
			: base( content, creatureData, position )
		{
			mStartPosition = position;
			mSurfacePosition = position;
			// The surface line sits 32 units above the spawn point, so each jump crosses it once
			// going up and once coming down.
			mSurfacePosition.Y -= 32.0f;

			mSprite.PlayAnimation( "PliaaJump", true );
			mSprite.SetPosition( position );

			// Solves a constant-gravity jump that peaks JUMP_HEIGHT above the start after
			// JUMP_TIME frames: velocity is -2*128/48, about -5.33 per frame, and gravity is
			// 5.33/48, about 0.111 per frame squared.
			mJumpVelocity = -2.0f * JUMP_HEIGHT / JUMP_TIME;
			mGravity = -mJumpVelocity / JUMP_TIME;
		}

		public override void OnRoomEnter( THRoom room )
		{
			base.OnRoomEnter( room );

			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon( "PliaaProj" );
			THGame.GetGameplay().GetEffectsManager().CacheExplosion( "BubblingFluidSplash" );
		}

		protected override void UpdateInternal( float elapsedFrames )
		{
			if( mIsAlive == true && mPaused == false && mDamageStunFrames == 0 )
			{
				switch( mState )
				{
					case PliaaState.IDLE:
					{
						mIdleTicks -= elapsedFrames;
						if( mIdleTicks <= 0.0f )
						{
							mIdleTicks = 0.0f;
							mSprite.PlayAnimation( "PliaaJump", true );
							mVelocity.Y = mJumpVelocity;
							mState = PliaaState.JUMP;
							mRising = true;
						}
					}
					break;
					case PliaaState.JUMP:
					{
						// Once gravity has turned the velocity positive, the apex is passed, so
						// the fall animation starts and the fall speed restarts from zero.
						if( mRising && mVelocity.Y > 0 )
						{
							mSprite.PlayAnimation( "PliaaFall", true );
							mRising = false;
							mVelocity.Y = 0;
						}
						mVelocity.Y += mGravity * elapsedFrames;
						if( mVelocity.Y > MAX_FALL_SPEED )
						{
							mVelocity.Y = MAX_FALL_SPEED;
						}
						mPosition += mVelocity * elapsedFrames;

						// did we just break the surface?
						if( ( mLastPosition.Y < mSurfacePosition.Y && mPosition.Y > mSurfacePosition.Y ) ||
						   ( mLastPosition.Y > mSurfacePosition.Y && mPosition.Y < mSurfacePosition.Y ) )
						{
							GetAdditionalSound( "Roar1" ).Play();
							THGame.GetGameplay().GetEffectsManager().StartExplosion( "BubblingFluidSplash", mSurfacePosition, null, null, THAllegiance.NONE );
						}

						// did we reach the end?
						if( mPosition.Y > mStartPosition.Y )
						{
							// Snapping exactly to the spawn height makes every jump start from the
							// same place, and the 30-frame wait restarts.
							mPosition.Y = mStartPosition.Y;
							mSprite.PlayAnimation( "PliaaJump", true );
							mState = PliaaState.IDLE;
							mIdleTicks = IDLE_TICKS;
						}
						else if( mSprite.GetFrameIndex() == 3 && mSprite.GetPreviousFrameIndex() != 3 )
						{
							// if we're within range to shoot, launch a projectile
							Vector2 offset = THGame.GetGameplay().GetHero().mPosition - mPosition;
							// A shot fires only on the frame the animation first reaches frame 3,
							// and only with the hero inside a 192 by 192 box; it never fires on a
							// landing frame, because this branch is the else of the landing test.
							if( Math.Abs( offset.X ) <= ATTACK_RANGE_X && Math.Abs( offset.Y ) <= ATTACK_RANGE_Y )
							{
								mWeapon.Fire( this, "Muzzle0", mAllegiance, MathHelper.ToRadians( 270.0f ) );
							}
						}
					}
					break;
				}
			}

			base.UpdateInternal( elapsedFrames );
		}
   }
}
