/*
 * Drives a creature that hops left or right at random, turns aggressive when wounded or when the
 * hero comes near, and then hops toward the hero and fires while within 48 units of it
 * horizontally. UpdateInternal sets the flip from mMovingDir, runs an IDLE/JUMP state machine with
 * a cooldown between hops, and then handles firing in either state. Aggression is one-way:
 * EnterAggro sets mAggro and nothing clears it. The weapon comes from OnRoomEnter, which must run
 * before the first shot.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    enum QuadropusMovingDirs
    {
        Left,
        Right
    };
    
	internal class THQuadropus : THCreature
   {
		private enum QuadropusState
		{
			IDLE,
			JUMP,
		}
		private QuadropusState					mState;

		private const float AGGRO_RANGE_X					= 128.0f;
		private const float AGGRO_RANGE_Y					= 256.0f;
		private const float ATTACK_RANGE_X					= 48.0f;
		private const float JUMPING_SPEED					= 2.0f;
		private const float JUMP_HEIGHT						= 24.0f;
		private const float JUMP_TIME						= 24.0f;
		private const float AGGRO_JUMP_HEIGHT					= 24.0f;
		private const float AGGRO_JUMP_TIME						= 24.0f;
		private const float MAX_FALL_SPEED					= -5.0f;
		private const float AGGRO_COOLDOWN_TICKS    		= 10.0f;
		private const float COOLDOWN_TICKS					= 60.0f;
		private const float AGGRO_MULTIPLIER				= 1.0f;
		private const float ROF						 		= 40.0f;

		private bool							mRising;
		private float							mJumpVelocity;
		private float							mGravity;
		private float							mFireTicks;
		private float         					mCoolDownTicks = COOLDOWN_TICKS;
		private bool							mAggro;
		private THWeapon					 mWeapon;
		private float						 mMultiplier = AGGRO_MULTIPLIER;

		public QuadropusMovingDirs mMovingDir = QuadropusMovingDirs.Left;
		

		public THQuadropus( ContentManager content, THCreatureData creatureData, Vector2 position )
			: base( content, creatureData, position )
		{
			// Only mPosition is raised 16 units; the sprite itself is placed at the spawn
			// position.
			mPosition.Y -= 16.0f;
			mSprite.PlayAnimation( "QuadropusIdle", true );
			mMovingDir = QuadropusMovingDirs.Right;
			mSprite.SetPosition( position );

			// Here a jump starts with positive Y velocity and gravity pulls toward negative Y, so
			// the apex comes after 2.0 / (2.0/24) = 24 frames.
			mJumpVelocity = JUMPING_SPEED;
			mGravity = -mJumpVelocity / JUMP_TIME;
		}

		public override void OnRoomEnter( THRoom room )
		{
			base.OnRoomEnter( room );

			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon( "QuadropusProj" );
		}

		public override THDamageResult TakeDamage( THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults )
		{
			THDamageResult result = base.TakeDamage( weapon, attacker, ref collisionResults );
			
			// Only a WOUNDED result triggers aggression, so other damage results leave the
			// creature calm.
			if( result == THDamageResult.WOUNDED )
			{
				EnterAggro();
			}
			return result;
		}

		private void EnterAggro()
		{
			if( mAggro == false )
			{
				mAggro = true;
				mMultiplier = AGGRO_MULTIPLIER;
				// This shortens a pending wait to at most 10 frames, so an aggressive creature
				// hops soon, but it never lengthens the wait.
				mCoolDownTicks = Math.Min( mCoolDownTicks, AGGRO_COOLDOWN_TICKS );
				mJumpVelocity = JUMPING_SPEED;
				mGravity = -mJumpVelocity / JUMP_TIME;
				GetAdditionalSound( "Roar3" ).Play( -0.5f );
			}
		}

		private bool TryToEnterAggro( float elapsedFrames )
		{
			// Uses a 128 by 256 box around the hero, taller than it is wide.
			Vector2 attackDiff = THGame.GetGameplay().GetHero().mPosition - mPosition;
			if( Math.Abs( attackDiff.X ) <= AGGRO_RANGE_X && Math.Abs( attackDiff.Y ) <= AGGRO_RANGE_Y )
			{
				EnterAggro();
			}
			return mAggro;
		}


		protected override void UpdateInternal( float elapsedFrames )
		{
			if( mIsAlive == true && mPaused == false && mDamageStunFrames == 0 )
			{
				// The art faces right when unflipped, and a direction chosen during this frame
				// only shows from the next update.
				if( mMovingDir == QuadropusMovingDirs.Left )
				{
					mSprite.SetFlip( SpriteEffects.FlipHorizontally );
				}
				else
				{
					mSprite.SetFlip( SpriteEffects.None );
				}
				
				switch( mState )
				{
					case QuadropusState.IDLE:
					{
						if( mAggro == false )
						{
							TryToEnterAggro( elapsedFrames );
						}
						mCoolDownTicks -= elapsedFrames;
						if( mCoolDownTicks <= 0.0f )
						{
							mCoolDownTicks = 0.0f;
							if( mAggro == true )
							{
								if( THGame.GetGameplay().GetHero().mPosition.X < mPosition.X )
								{
									mMovingDir = QuadropusMovingDirs.Left;
								}
								else
								{
									mMovingDir = QuadropusMovingDirs.Right;
								}
								mCoolDownTicks = ROF;
							}
							else
							{
								// mRandom.Next(0, 2) returns 0 or 1, which gives an even chance of
								// either direction.
								if( mRandom.Next( 0, 2 ) == 0 )
								{
									mMovingDir = QuadropusMovingDirs.Left;
								}
								else
								{
									mMovingDir = QuadropusMovingDirs.Right;
								}
							}
							mSprite.PlayAnimation( "QuadropusJump", true );
							mVelocity.Y = mJumpVelocity;
							GetAdditionalSound( "Roar1" ).Play();
							mState = QuadropusState.JUMP;
							mRising = true;
						}
					}
					break;
					case QuadropusState.JUMP:
					{
						// When the rising velocity turns negative, the apex is passed and the fall
						// restarts from zero.
						if( mRising && mVelocity.Y < 0 )
						{
							mRising = false;
							mVelocity.Y = 0;
						}
						mVelocity.Y += mGravity * elapsedFrames;
						// MAX_FALL_SPEED is negative, so this caps the fall at 5 per frame in the
						// negative direction.
						if( mVelocity.Y < MAX_FALL_SPEED )
						{
							mVelocity.Y = MAX_FALL_SPEED;
						}
						
						if( mMovingDir == QuadropusMovingDirs.Right )
						{
							mVelocity.X = JUMPING_SPEED * mMultiplier;
						}
						else
						{
							mVelocity.X = -JUMPING_SPEED * mMultiplier;
						}

						THCollisionResults collisionResults;
						Vector2 position = mPosition;
						Vector2 newVelocity = this.mVelocity;

						THRectanglePhysics.ComputeCollision( THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), newVelocity, elapsedFrames, false, out collisionResults );

						mPosition = collisionResults.mNewPosition;
						mVelocity = collisionResults.mNewVelocity;

						// When one step hits both a floor or ceiling and a wall, it is redone
						// against the room from the old Y with no horizontal speed, keeping the
						// first X result, so a corner does not block the vertical move.
						if( ( collisionResults.mCollisionDirs & THCollisionDirs.Top ) != 0 || ( collisionResults.mCollisionDirs & THCollisionDirs.Bottom ) != 0 )
						{
							if( ( collisionResults.mCollisionDirs & ( THCollisionDirs.Left | THCollisionDirs.Right ) ) != 0 )
							{
								newVelocity.X = 0;
								mPosition.Y = position.Y;

								THRectanglePhysics.ComputeCharacterVersusRoomCollision( this, THGame.GetGameplay().GetCurrentRoom(), mPosition, mSprite.GetLocalCollisionBounds(), newVelocity, elapsedFrames, false, out collisionResults );

								mPosition = collisionResults.mNewPosition;
								mVelocity = collisionResults.mNewVelocity;
							}
						}

						// Only a Top hit ends the jump; the wait before the next hop is 10 frames
						// when aggressive and 60 otherwise.
						if( ( collisionResults.mCollisionDirs & THCollisionDirs.Top ) != 0 )
						{
							GetAdditionalSound( "Roar2" ).Play( -1.0f );
							mSprite.PlayAnimation( "QuadropusLand", true );
							mSprite.QueueAnimation( "QuadropusIdle", 0 );
							mState = QuadropusState.IDLE;
							if( mAggro == true )
							{
								mCoolDownTicks = AGGRO_COOLDOWN_TICKS;
							}
							else
							{
								mCoolDownTicks = COOLDOWN_TICKS;
							}
						}

					}
					break;
				}

				// Firing ignores vertical distance. mFireTicks starts at zero, so the first shot
				// fires on the first frame in range, and each later shot after 40 more in-range
				// frames.
				if( mAggro == true && Math.Abs( ( THGame.GetGameplay().GetHero().mPosition - mPosition ).X ) <= ATTACK_RANGE_X )
				{
					mFireTicks -= elapsedFrames;
					if( mFireTicks <= 0.0f )
					{
						mWeapon.Fire( this, "Muzzle0", mAllegiance, MathHelper.ToRadians( 90.0f ) );
						mFireTicks = ROF;
					}
				}
			}
			
            base.UpdateInternal( elapsedFrames );
		}
   }
}
