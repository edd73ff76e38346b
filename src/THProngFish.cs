/*
 * Drives a fish that waits at one end of a 144-unit horizontal span, leaps along a half-arc to the
 * other end when the hero comes near, then sinks for a few frames and waits there for the next
 * leap back. UpdateInternal cycles PEEK, ATTACK and ENTER_TUBE, uses mFrameCount as a per-state
 * timer that each transition resets, and writes mAngle to the sprite at the end of the frame. The
 * constructor builds a tail chain of segment sprites ending in a pincer and attaches it to the
 * body. Both registered names share this code and pick their animations by the creature's name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	// --------------------------------------------------------------------
	// THProngFish
	//
	// A fish that sticks their head out of water, lunges at their opponent
	// and then retreats when they can't reach it.
	//
	// --------------------------------------------------------------------
	[THFactory( typeof(THProngFish) )]
	internal class THProngFish : THCreature
   {
		private enum THProngFishStates
		{
			PEEK,
			ATTACK,
			ENTER_TUBE,
		}

		private THSpriteChain				mTail;
		private THProngFishStates			mState;
		private bool						mFlipH;
		private bool						mFlipV;
		private float						mFrameCount;
		private Vector2						mStartPosition;
		private Vector2						mEndPosition;
		private float						mAngle;

		private const float SPEED										= 5.0f;
		private const float X_ATTACK_RANGE								= 64.0f;
		private const float Y_ATTACK_RANGE								= 144.0f;
		private const float JUMP_DISTANCE								= 144.0f;
		private const float JUMP_HEIGHT									= 112.0f;
      	private const float FLIGH_DURATION								= 45;
      	private const float COOLDOWN 									= 20;
		private const int NUM_TAIL_SEGS									= 15;
		private const float ENTER_TUBE_SPEED							= 8;
		private const float ENTER_TUBE_FRAMES							= 15;
							
					
		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate( "Prongfish", Create );
			THCreatureFactory.AddDelegate( "Hookfish", Create );
		}

		public static THCreature Create( ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV )
		{
         return new THProngFish( content, creatureData, position, flipH, flipV );
		}
	        	    
		public THProngFish( ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV )
			: base( content, creatureData, position )
		{
			string idleAnimName = creatureData.mName + "Idle";
			string tailAnimName = creatureData.mName + "TailSeg";
			string pincerAnimName = creatureData.mName + "Pincer";
			mSprite.PlayAnimation( idleAnimName, true );
			// The spawn point is the left end of the span, or the right end when flipH is set;
			// mStartPosition is always the left end and mEndPosition the right.
			mStartPosition = position;
			mEndPosition = position;
			if( flipH == true )
			{
				mStartPosition.X -= JUMP_DISTANCE;
			}
			else
			{
				mEndPosition.X += JUMP_DISTANCE;
			}
			mPosition = position;
			mFlipH = flipH;
			mFlipV = flipV;
			mSprite.SetPosition( mPosition );
			mState = THProngFishStates.PEEK;

			// A vertically flipped fish is turned half a circle, and its tail and jump heights are
			// mirrored below.
			if( mFlipV == true )
			{
				mAngle = MathHelper.Pi;
			}
			else
			{
				mAngle = 0;
			}
			mSprite.SetAngle( mAngle );

			Vector2 tailAttachPoint = mSprite.GetAttachmentPoint( 0 );
            mTail = new THSpriteChain( tailAttachPoint, THSpriteChainType.UNIDIRECTIONAL, 16 );
			mTail.SetGravity( 0.0f );
			mTail.SetDrag( 0.0f );

			for( int i = 0; i < NUM_TAIL_SEGS; ++i )
			{
				THSprite tailSeg = new THSprite( mSprite.GetSpriteData(), mSprite.GetTexture() );
				tailSeg.PlayAnimation( tailAnimName, true );
				float tailHeight = tailSeg.GetVisualBounds().Height;
				// The first segment uses half its height as its offset from the attach point, and
				// the pincer below uses half the last segment's height.
				if( i == 0 )
				{
					tailHeight *= 0.5f;
				}
				mTail.SetSprite( tailSeg, new Vector2( 0, tailHeight ), i );
			}

			THSprite tailPincer = new THSprite( mSprite.GetSpriteData(), mSprite.GetTexture() );
			tailPincer.PlayAnimation( pincerAnimName, true );
			float pincerHeight = mTail.GetSprite( NUM_TAIL_SEGS - 1 ).GetVisualBounds().Height * 0.5f;
			// The pincer sits at index NUM_TAIL_SEGS, right after the last segment at index 14,
			// and turns to follow its own velocity.
			mTail.SetSprite( tailPincer, new Vector2( 0, pincerHeight ), NUM_TAIL_SEGS ).SetVelocityAligned( true );

			if( mFlipV == true )
			{
				mTail.Straighten( -Vector2.UnitY );
			}
			else
			{
				mTail.Straighten( Vector2.UnitY );
			}

			mSprite.AttachSprite( mTail, 0 );
		}
		
		protected override void UpdateInternal( float elapsedFrames )
		{
			if( mIsAlive == true && mPaused == false && mDamageStunFrames == 0 )
			{
				switch( mState )
				{
					case THProngFishStates.PEEK:
					{
						mFrameCount += elapsedFrames;
						
						if( mFrameCount >= COOLDOWN )
						{
							// Clamping holds the timer at COOLDOWN, so the range check repeats
							// every frame until the hero comes close.
							mFrameCount = COOLDOWN;
							Vector2 howFarAway = THGame.GetGameplay().GetHero().GetWorldCollisionBounds().GetCenter() - mStartPosition;
							Vector2 howFarAwayFromEnd = THGame.GetGameplay().GetHero().GetWorldCollisionBounds().GetCenter() - mEndPosition;
							// The X and Y tests each accept either end, so the hero can be near
							// one end horizontally and the other end vertically.
							if( Math.Abs( howFarAway.X ) <= X_ATTACK_RANGE || Math.Abs( howFarAwayFromEnd.X ) <= X_ATTACK_RANGE )
							{
								if( Math.Abs( howFarAway.Y ) <= Y_ATTACK_RANGE || Math.Abs( howFarAwayFromEnd.Y ) <= Y_ATTACK_RANGE )
								{
									mState = THProngFishStates.ATTACK;
									mFrameCount = 0;
									GetAdditionalSound( "Roar1" ).Play();
								}
							}
						}
					}
				    break;
				    case THProngFishStates.ATTACK:
				    {
						mFrameCount += elapsedFrames;
						if( mFrameCount >= FLIGH_DURATION )
						{
							mFrameCount = 0;
							mState = THProngFishStates.ENTER_TUBE;
							// Returning here skips both SetAngle and base.UpdateInternal for this
							// frame.
							return;
						}
					    float percent = mFrameCount / FLIGH_DURATION;
						
						// Lerp always runs from the left end to the right end, so reversing
						// percent makes a flipped fish fly from right to left.
						if( mFlipH == true )
						{
							percent = 1.0f - percent;
						}

						float wave = percent * MathHelper.Pi;
						// The square root of a half sine is zero at both ends and JUMP_HEIGHT in
						// the middle, and it rises steeply off the ends: at percent 0.25, sin is
						// 0.707 and its root 0.841, so the height is about −94.
						float height = -(float)Math.Sqrt( (float)Math.Sin( wave ) ) * JUMP_HEIGHT;

						if( mFlipV == true )
						{
							height = -height;
						}

						mPosition = Vector2.Lerp( mStartPosition, mEndPosition, percent );
						mPosition.Y = mStartPosition.Y + height;
						if( mFlipH == true )
						{
							mAngle = wave + MathHelper.Pi;
						}
						else
						{
							mAngle = wave;
						}

						if(mFlipV == true )
						{
							mAngle = MathHelper.Pi - mAngle;
						}
				    }
				    break;
				    case THProngFishStates.ENTER_TUBE:
				    {
						mFrameCount += elapsedFrames;

						if( mFlipV == true )
						{
							mPosition.Y -= ENTER_TUBE_SPEED * elapsedFrames;
						}
						else
						{
							mPosition.Y += ENTER_TUBE_SPEED * elapsedFrames;
						}

						// After 15 frames at 8 per frame the fish has sunk about 120 units; it
						// stays there through PEEK, because only ATTACK recomputes its position
						// from the arc.
						if( mFrameCount >= ENTER_TUBE_FRAMES )
						{
							// Toggling mFlipH makes the next leap start from the end where this
							// one finished.
							mFlipH = !mFlipH;
							if( mFlipV == true )
							{
								mAngle = MathHelper.Pi;
								mTail.Straighten( -Vector2.UnitY );
							}
							else
							{
								mAngle = 0;
								mTail.Straighten( Vector2.UnitY );
							}
							mFrameCount = 0;
							mState = THProngFishStates.PEEK;
							return;
						}
				    }
				    break;
				    default:
				    break;
				}
				mSprite.SetAngle( mAngle );
			}
			
			base.UpdateInternal( elapsedFrames );
		}

		public override void Draw( SpriteBatch spriteBatch, THCamera camera, Effect effect )
		{
			base.Draw( spriteBatch, camera, effect );
		}
	}
}
