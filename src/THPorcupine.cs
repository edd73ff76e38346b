/*
 * Drives a floating creature that stays still until its target opponent comes within 128 units,
 * then homes in on it for the rest of its life and explodes when it dies. In the ATTRACT state
 * each update accelerates toward the opponent, caps the speed, moves through the tile map, turns
 * wall hits into slides, and bounces off the opponent on contact. Die starts a damaging explosion
 * with the weapon fetched in OnRoomEnter, so OnRoomEnter must run before the creature can die.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	// --------------------------------------------------------------------
	// THPorcupine
	//
	// The aggressive floating bomb-like creature.
	//
	// --------------------------------------------------------------------
	[THFactory( typeof(THPorcupine) )]
	internal class THPorcupine : THCreature
   {	
		private enum THPorcupineState
		{
			IDLE,
			ATTRACT,
		}

		private const float MAX_SPEED		= 2.0f;
		private const float ACCELERATION	= 0.075f;
		private const float AGGRO_RANGE	 	= 128.0f;
		private const float BOUNCE_SPEED	= 3.0f;
		
		private THWeapon		mDeathWeapon;
		/// <summary>
		/// Defaults to IDLE; nothing sets it back, so once ATTRACT starts it lasts until death.
		/// </summary>
		private THPorcupineState mState;

		public static void AddToFactory()
		{
			THCreatureFactory.AddDelegate( "Porcupine", Create );
		}

        public static THCreature Create( ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV )
		{
			return new THPorcupine( content, creatureData, position );
		}

		public THPorcupine( ContentManager content, THCreatureData creatureData, Vector2 position )
			: base( content, creatureData, position )
		{
			mSprite.PlayAnimation( "PorcupineIdle", true );
			mPosition = position;
			mSprite.SetPosition( position );
			mState = THPorcupineState.IDLE;
		}

		public override void OnRoomEnter( THRoom room )
		{
			base.OnRoomEnter( room );

			mDeathWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon( "PorcupineBomb" );
		}

		public override void Glitch( THGlitchType glitchType )
		{
			base.Glitch( glitchType );
		}

		public override void Die()
		{
			base.Die();

			THSpriteExplosion explosion = THGame.GetGameplay().GetEffectsManager().StartExplosion( "PorcupineExplosion", mPosition, mDeathWeapon, this, THAllegiance.NONE );
			if( explosion != null )
			{
				explosion.SetCausesDamage( true );
			}
		}

		protected override void UpdateInternal( float elapsedFrames )
		{
			if( mIsAlive == true && mPaused == false )
			{
				THCharacter opponent = GetTargetOpponent();
				Vector2 offset = opponent.GetPosition() - mPosition;

				if( mState == THPorcupineState.IDLE && mDamageStunFrames == 0 && offset.Length() < AGGRO_RANGE )
				{
					mState = THPorcupineState.ATTRACT;
				}

				if( mState == THPorcupineState.ATTRACT )
				{
					THCollisionResults collisionResults;

					if( offset != Vector2.Zero )
					{
						Vector2 normalDir = offset;

						normalDir.Normalize();

						// The cap is the larger of MAX_SPEED and the speed before this frame's
						// push, so a bounce faster than MAX_SPEED is kept rather than clipped:
						// after a 3.0 bounce, maxVel is 3.0 and the added acceleration only turns
						// the velocity instead of raising its length.
						float maxVel = ( mVelocity != Vector2.Zero ? MathHelper.Max( MAX_SPEED, mVelocity.Length() ) : MAX_SPEED );
						Vector2 direction = normalDir;
						Vector2 addVel = ( direction * ACCELERATION ) * elapsedFrames;
						mVelocity += addVel;

						// Cap enemy's speed if it's greater than the maximum allowed.
						float curLength = Math.Min( maxVel, mVelocity.Length() );
						if( curLength != 0 )
						{
							Vector2 dirVel = Vector2.Normalize( mVelocity );
							mVelocity = dirVel * curLength;
						}
					}
					else
					{
						mVelocity = Vector2.Zero;
					}

					if( THRectanglePhysics.ComputeCollision( THGame.GetGameplay().GetCurrentTileMap(), mPosition,  mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out collisionResults ) )
					{
						// A side hit moves the whole speed into the vertical axis and keeps the
						// vertical sign; if the vertical velocity was exactly zero, Math.Sign
						// gives 0 and the creature stops.
						if( ( collisionResults.mCollisionDirs & ( THCollisionDirs.Left | THCollisionDirs.Right ) ) != 0 )
						{
							float magnitude = mVelocity.Length();
							mVelocity.X = 0.0f;
							mVelocity.Y = Math.Sign( mVelocity.Y ) * magnitude;
						}
						else if( ( collisionResults.mCollisionDirs & ( THCollisionDirs.Bottom | THCollisionDirs.Top ) ) != 0 )
						{
							float magnitude = mVelocity.Length();
							mVelocity.Y = 0.0f;
							mVelocity.X = Math.Sign( mVelocity.X ) * magnitude;
						}
					}
					else
					{					
						float depth = 0.0f;
						// With no tile hit, overlapping the opponent pushes the creature off at
						// BOUNCE_SPEED along the contact normal, or straight back along its own
						// path if the normal is zero.
						if( mSprite.GetWorldCollisionBounds().ComputeDeepestCollision( opponent.GetWorldCollisionBounds(), ref depth, ref collisionResults ) == true )
						{
							if( collisionResults.mNormal != Vector2.Zero )
							{
								mVelocity = collisionResults.mNormal * BOUNCE_SPEED;
							}
							else if( mVelocity != Vector2.Zero )
							{
								mVelocity = -Vector2.Normalize( mVelocity ) * BOUNCE_SPEED;
							}
						}
					}

					// collisionResults is always assigned by this point, because ComputeCollision
					// fills it as an out parameter.
					mPosition = collisionResults.mNewPosition;
				}
			}
			base.UpdateInternal( elapsedFrames );
		}
   }
}
