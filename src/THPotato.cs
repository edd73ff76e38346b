/*
 * Drives a ground creature that crawls back and forth, turns at walls and ledges, and now and then
 * rolls fast at its target opponent. UpdateInternal moves first, then runs a WALK/ROLL state
 * machine in which EnterRoll and EnterCrawl set speed, animation and timers, then probes the tile
 * map at the leading edge and sets the sprite flip. mMovingDir is shared by every step: rolls,
 * turn checks and the flip all read it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	// --------------------------------------------------------------------
	// THPotato
	//
	// A little spud that crawls around and rolls at its opponent.
	//
	// --------------------------------------------------------------------
	[THFactory( typeof(THPotato) )]
	internal class THPotato : THCreature
   {
		private enum PotatoState
		{
			WALK,
			ROLL,
		}
		private PotatoState   mState;

		private const float   ATTACK_RANGE_X	= 128.0f;
		private const float   ATTACK_RANGE_Y	= 48.0f;
		private const float   CRAWL_SPEED		= 0.5f;
		private const float   ROLLING_SPEED		= 2.0f;
		private const float   COOLDOWN_TICKS	= 60.0f;
		private const float   ROLL_TICKS		= 120.0f;

		/// <summary>
		/// Starts at zero, so a new potato checks the attack range on its first walking frame;
		/// after that, EnterCrawl gives it 60 frames.
		/// </summary>
		private float         mCoolDownTicks;
		private float         mRollTicks;

		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate( "Potato", Create );
		}

		public static THCreature Create( ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV )
		{
			return new THPotato( content, creatureData, position );
		}

		public PotatoMovingDirs mMovingDir = PotatoMovingDirs.Left;
		public THPotato( ContentManager content, THCreatureData creatureData, Vector2 position )
			: base( content, creatureData, position )
		{
			mMovingDir = PotatoMovingDirs.Left;
			mVelocity.X = -CRAWL_SPEED;
			mSprite.PlayAnimation( "PotatoCrawl", true );
			mSprite.SetPosition( position );
		}

		/// <summary>
		/// Returns to crawling in the direction the roll ended with, plays the unmorph animation
		/// before the crawl loop, and restarts the 60-frame range-check cooldown.
		/// </summary>
		void EnterCrawl()
		{
			if ( mMovingDir == PotatoMovingDirs.Right )
			{
				mVelocity.X = CRAWL_SPEED; 
			}
			else
			{
				mVelocity.X = -CRAWL_SPEED; 
			}
			mSprite.PlayAnimation( "PotatoUnmorph", true );
			mSprite.QueueAnimation( "PotatoCrawl", 0 );
			mCoolDownTicks = COOLDOWN_TICKS;
			mState = PotatoState.WALK;
		}

		void EnterRoll( THCharacter opponent )
		{
			// Picks the direction from the opponent's X alone; an opponent at exactly the same X
			// counts as being to the right.
			if( opponent.mPosition.X < mPosition.X )
			{
				mVelocity.X = -ROLLING_SPEED;
				mMovingDir = PotatoMovingDirs.Left;
			}
			else
			{
				mVelocity.X = ROLLING_SPEED;
				mMovingDir = PotatoMovingDirs.Right;
			}

			mSprite.PlayAnimation( "PotatoMorph", true );
			mSprite.QueueAnimation( "PotatoRoll", 0 );
			GetAdditionalSound( "Roar1" ).Play();
			mState = PotatoState.ROLL;
			mRollTicks = ROLL_TICKS;
		}

		protected override void UpdateInternal( float elapsedFrames )
		{
			if( mIsAlive == true && mPaused == false && mDamageStunFrames == 0 )
			{
				mPosition += mVelocity  * elapsedFrames;

				switch( mState )
				{
					case PotatoState.WALK:
					{
						mCoolDownTicks -= elapsedFrames;
						if( mCoolDownTicks <= 0.0f )
						{
							mCoolDownTicks = 0.0f;

							// if we're within range to roll towards the opponent, then do it
							THCharacter opponent = GetTargetOpponent();
							Vector2 offset = opponent.mPosition - mPosition;
							// Once the cooldown is spent, this check repeats on every walking
							// frame until the opponent is within 128 units horizontally and 48
							// vertically.
							if( Math.Abs( offset.X ) <= ATTACK_RANGE_X && Math.Abs( offset.Y ) <= ATTACK_RANGE_Y )
							{
								EnterRoll( opponent );
							}
						}
					}
					break;
					case PotatoState.ROLL:
					{
						mRollTicks -= elapsedFrames;
						if( mRollTicks <= 0.0f )
						{
							EnterCrawl();
						}
					}
					break;
				}

	         	// The turn test probes one unit above and one unit below mPosition.Y at the
	         	// leading edge of the collision box. A solid point above means a wall and a
	         	// passable point below means a drop, and either one reverses direction. Reversing
	         	// by negation keeps the current speed, so a roll carries on at rolling speed.
	         	RectangleF bBox = GetWorldCollisionBounds().CreateBoundingRect();
	         		
				if ( mMovingDir == PotatoMovingDirs.Right )
				{	
					if( THGame.GetGameplay().GetCurrentTileMap().GetPointPassable( new Vector2( bBox.Right, mPosition.Y - 1 ) ) == false ||
					    THGame.GetGameplay().GetCurrentTileMap().GetPointPassable( new Vector2( bBox.Right, mPosition.Y + 1 ) ) == true )
					{
						mVelocity.X *= -1.0f;
						mMovingDir = PotatoMovingDirs.Left;

						// If we're walking, then it'd be nice to keep facing the way we were facing
						float offsetX = mPosition.X - mSprite.GetVisualBounds().Center.X;
						// While walking, the position is mirrored about the visual center as 2 ×
						// center − position, so center 100 and position 104 gives 96; rolls skip
						// this.
						if( mState == PotatoState.WALK )
						{
							mPosition.X = mSprite.GetVisualBounds().Center.X - offsetX;
						}
					}
				}
				else if( mMovingDir == PotatoMovingDirs.Left )
				{
					if( THGame.GetGameplay().GetCurrentTileMap().GetPointPassable( new Vector2( bBox.Left, mPosition.Y - 1 ) ) == false ||
						THGame.GetGameplay().GetCurrentTileMap().GetPointPassable( new Vector2( bBox.Left, mPosition.Y + 1 ) ) == true )
					{
						mVelocity.X *= -1.0f;
						mMovingDir = PotatoMovingDirs.Right;

						// If we're walking, then it'd be nice to keep facing the way we were facing
						float offsetX = mSprite.GetVisualBounds().Center.X - mPosition.X;
						// This is the same mirror as the right-hand case, center + (center −
						// position).
						if( mState == PotatoState.WALK )
						{
							mPosition.X = mSprite.GetVisualBounds().Center.X + offsetX;
						}
					}
				}

				// The art faces left when unflipped, so moving right needs FlipHorizontally.
				if( mMovingDir == PotatoMovingDirs.Left )
				{
					mSprite.SetFlip( SpriteEffects.None );
				}
				else
				{
					mSprite.SetFlip( SpriteEffects.FlipHorizontally );
				}
			}
			
            base.UpdateInternal( elapsedFrames );
		}
   }
}
