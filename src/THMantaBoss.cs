/*
 * A boss whose movement and shots follow the player's own input, while the player character held
 * in mTrace is steered by a scripted THInput that this class fills each frame. Creation returns
 * null once the save marks the map object completed. Call order matters: OnRoomEnter looks up the
 * two weapons, and OnRoomActivate reads the bounds regions, records the save's weapons and
 * installs the scripted input. Only then can UpdateInternal run. Die removes that input, restores
 * the recorded weapons in randomizer saves and pushes a THDreamState.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex {
	
	[THFactory( typeof( THMantaBoss ) )]
	class THMantaBoss : THBoss {
		public static void AddToFactory() {
			THCreatureFactory.AddDelegate( "MantaBoss", new THCreatureCreationDelegate( Create ) );
		}

		public static THCreature Create( Microsoft.Xna.Framework.Content.ContentManager content,
				THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV ) {
			// A completed map object yields no creature, so the factory gets null instead of a
			// boss.
			if (!THGame.mGame.GetCurrentSave().IsCompleted( mapObject.mName )) {
				return new THMantaBoss( content, creatureData, position );
			}

			return null;
		}

		public THMantaBoss( Microsoft.Xna.Framework.Content.ContentManager content,
					THCreatureData creatureData, Vector2 position )
			: base( content, creatureData, position )
		{
			SwitchToHoverState();

			// mGeneralPosition is the anchor that input moves and bounds clamp; mPosition adds the
			// wave offset on top of it.
			mGeneralPosition = position;
			mSprite.SetPosition( position );
			mFacing = THFacingDirs.Left;

			mTrace = THGame.GetGameplay().GetTrace();
			// Built from the settings data but fed only by UpdateTrace; OnRoomActivate installs it
			// as the trace's input override.
			mTraceInput = new THInput( THGame.mGame.GetSettingsData() );
		}

		public override void OnRoomEnter( THRoom room ) {
			base.OnRoomEnter( room );

			mAuxWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon( "MantaBullet1" );
			mBombWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon( "MantaBomb" );
		}

		public override void OnRoomActivate() {
			base.OnRoomActivate();

			THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();

			System.Collections.Generic.List<THGenericRegion> regions = currentRoom.GetGenericRegionsMatching( "MantaBounds" );
			// Needs at least one region named "MantaBounds" in the room; only the first match is
			// used, and the same holds for "TraceBounds".
			mMovementBounds = regions[0].GetBounds().CreateBoundingRect();

			regions = currentRoom.GetGenericRegionsMatching( "TraceBounds" );
			mTraceBounds = regions[0].GetBounds().CreateBoundingRect();

			current_weapon_data = THGame.mGame.GetItemFactory().GetItemData(THGame.mGame.GetCurrentSave().mCurrentWeapon);
			previous_weapon_data = THGame.mGame.GetItemFactory().GetItemData(THGame.mGame.GetCurrentSave().mPreviousWeapon);

			// These reads must come before the forced switch to "DataDisruptor" below, because
			// GetCurrentItem asks mTrace for the weapon it holds right now.
			current_weapon = GetCurrentItem(current_weapon_data);
			previous_weapon = GetPreviousItem(previous_weapon_data);
			THGame.mGame.GetCurrentSave().SetCurrentWeapon("DataDisruptor");
			mTrace.SetCurrentWeapon("DataDisruptor");
			mTrace.SetInputOverride( mTraceInput );
		}

        /// <summary>
        /// weapon_data only picks between an empty string and a name; the name comes from the
        /// trace's equipped weapon, not from weapon_data.
        /// </summary>
        private string GetCurrentItem(THItemData weapon_data)
        {
            if (weapon_data != null)
            {
                return mTrace.GetCurrentWeapon().mWeaponData.mName;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Like GetCurrentItem, the name comes from the save's mPreviousWeapon and weapon_data is
        /// only tested for null.
        /// </summary>
        private string GetPreviousItem(THItemData weapon_data)
        {
            if (weapon_data != null)
            {
                return THGame.mGame.GetCurrentSave().mPreviousWeapon;
            } else
            {
                return String.Empty;
            }
        }

		internal void SwitchToHoverState() {
			mState = THMantaBossState.HOVER;

			mSprite.PlayAnimation( "MantaBossFrontIdle", true );
			mSprite.SetLockToBeat( true );
		}

		internal void SwitchToBombingState( float damageAmount ) {
			GetAdditionalSound( "Roar2" ).Play();
			mState = THMantaBossState.BOMBING;

			mSprite.PlayAnimation( "MantaBossSideIdle", true );
		}

		protected override void UpdateInternal( float elapsedFrames ) {
			if( mIsAlive && !mIsDying ) {
				switch( mState ) {
				case THMantaBossState.HOVER:
					break;
				}

				// The game's global input drives the boss, so the player's own keys fly it.
				THInput input = THGame.mGame.mInput;

				// Velocity is rebuilt every frame, so opposite keys cancel out. Up plus Right
				// gives (1, -1), and at 2 elapsed frames the anchor moves by (2, -2) with no
				// normalizing.
				mVelocity = Vector2.Zero;

				if( input.ActionDown( THInputActions.Up ) ) {
					mVelocity.Y -= 1;
				}

				if( input.ActionDown( THInputActions.Down ) ) {
					mVelocity.Y += 1;
				}

				if( input.ActionDown( THInputActions.Left ) ) {
					mVelocity.X -= 1;
				}

				if( input.ActionDown( THInputActions.Right ) ) {
					mVelocity.X += 1;
				}

				mGeneralPosition += mVelocity * elapsedFrames;
				// Only the anchor is clamped; the wave offset is added afterwards, so mPosition
				// itself is not held inside the bounds.
				mGeneralPosition.X = MathHelper.Clamp( mGeneralPosition.X, mMovementBounds.X, mMovementBounds.Right );
				mGeneralPosition.Y = MathHelper.Clamp( mGeneralPosition.Y, mMovementBounds.Y, mMovementBounds.Bottom );
				mElapsedFrames += elapsedFrames;
				mPosition = mGeneralPosition + THGameObject.ComputeWaveMotion( mElapsedFrames, 0,
					WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y );

				mAuxCooldown -= elapsedFrames;

				// The cooldown is pinned at zero so it never builds up credit below zero while
				// fire is not pressed.
				if( mAuxCooldown <= 0 ) {
					mAuxCooldown = 0;

					if( input.ActionDepressed( THInputActions.Fire ) ) {
						// The two shots at 110 and 70 degrees sit symmetrically about 90 degrees,
						// the angle the bomb uses.
						mAuxWeapon.Fire(
							this,
							"Muzzle1",
							mAllegiance,
							MathHelper.ToRadians( 110 ) );
						mAuxWeapon.Fire(
							this,
							"Muzzle2",
							mAllegiance,
							MathHelper.ToRadians( 70 ) );

						mAuxCooldown = mAuxWeapon.GetCoolDown();
					}
				}

				mBombCooldown -= elapsedFrames;

				if( mBombCooldown <= 0 ) {
					mBombCooldown = 0;

					if( input.ActionDepressed( THInputActions.Drone ) ) {
						mBombWeapon.Fire(
							this,
							"Muzzle3",
							mAllegiance,
							MathHelper.ToRadians( 90 ) );

						mBombCooldown = mBombWeapon.GetCoolDown();
					}
				}

                // The scripted trace only acts while the boss is alive and not dying;
                // base.UpdateInternal below runs in every case.
                UpdateTrace(elapsedFrames);
			}			
			base.UpdateInternal( elapsedFrames );
		}

		internal void UpdateTrace( float elapsedFrames ) {
			// Saves this frame's starting actions as the last state before new actions are set.
			mTraceInput.CopyCurrentToLast();

			// Ping-pong patrol: moving left flips right once the trace passes left of
			// mTraceBounds.X, and moving right flips left at or past the right edge.
			if( mTraceMovingDir == THFacingDirs.Left ) {
				if( mTrace.GetPosition().X < mTraceBounds.X ) {
					mTraceMovingDir = THFacingDirs.Right;
				}
			} else if( mTrace.GetPosition().X >= mTraceBounds.Right ) {
				mTraceMovingDir = THFacingDirs.Left;
			}

			mTraceFireTicks -= elapsedFrames;

			if( mTraceFireTicks <= 0 ) {
				// Adding TRACE_ROF keeps any overshoot. At 1 frame per update, ticks go 16 to 0
				// and fire on the 16th update, then every 16 after.
				mTraceFireTicks += TRACE_ROF;
				mTraceInput.SetActionDown( THInputActions.Fire );
			}

			// These are the boss's own world bounds, used to test whether the trace is beneath it.
			THCollidable traceBounds = GetWorldCollisionBounds();

			mTraceReactionTimeTicks -= elapsedFrames;

			// A new movement choice is made only every TRACE_REACTION_TIME frames; in between, the
			// last choice is repeated below.
			if( mTraceReactionTimeTicks <= 0 ) {
				mTraceReactionTimeTicks = TRACE_REACTION_TIME;

				if( mTrace.GetPosition().X >= traceBounds.GetLeft() && mTrace.GetPosition().X < traceBounds.GetRight() ) {
					mTraceMovementAction = THInputActions.Up;
				} else {
					if( mTraceMovingDir == THFacingDirs.Left ) {
						mTraceMovementAction = THInputActions.Left;
					} else if( mTraceMovingDir == THFacingDirs.Right ) {
						mTraceMovementAction = THInputActions.Right;
					}

					// Actions combine as flags, so the trace keeps pressing Up while it walks.
					mTraceMovementAction |= THInputActions.Up;
				}
			}

			mTraceInput.SetActionDown( mTraceMovementAction );
		}

		public override void BeginDeath() {
			base.BeginDeath();

			// Clearing the scripted input at death start stops the trace from acting on stale held
			// actions.
			mTraceInput.Clear();
		}

		public override void Die() {
			base.Die();

			if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Hallucination))
			{
				THGame.mGame.GetTrophyManager().Unlock(THTrophies.Hallucination);
			}

			THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);
			mTrace.SetInputOverride( null );

            // Only randomizer saves get back the weapons recorded in OnRoomActivate; those names
            // are empty strings if the item data was null.
            if (THGame.mGame.GetCurrentSave().mIsRandomizer)
            {
                THGame.mGame.GetCurrentSave().SetCurrentWeapon(current_weapon);
                mTrace.SetCurrentWeapon(current_weapon);
                THGame.mGame.GetCurrentSave().mPreviousWeapon = previous_weapon;
            }

			THGame.GetGameplay().GetStateManager().AddState( new THDreamState(THGame.GetGameplay().GetCurrentRoom(), mTrace ) );
		}

		public override void Draw( SpriteBatch spriteBatch, THCamera camera, Effect effect ) {
			if( mIsAlive && mSprite.GetVisible() ) {
				// Fraction of health lost: 30 of 100 hit points left gives 0.7.
				float barProgress = 1 - (float)mHitPoints / mMaxHitPoints;
				barProgress = MathHelper.Clamp( barProgress, 0, 1 );

				// A 20-frame flash maps to 0.75 and scales linearly below that.
				float damageProgress = mDamageFlashFrames * 0.75f / 20.0f;

				if( IsDying() && mCreatureData.mDeathDuration > 0 ) {
					// Squared death progress: with mDeathTicks at half the duration, 0.5 squared
					// is 0.25, times 0.75 gives 0.1875, and the larger of this and the flash is
					// used.
					float deathProgress = 1 - mDeathTicks / mCreatureData.mDeathDuration;
					deathProgress = (float)Math.Pow( deathProgress, 2 );
					damageProgress = MathHelper.Max( damageProgress, deathProgress * 0.75f );
				}

				if( mDamageFlashFrames > 0 || IsDying() ) {
					effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
				} else {
					effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
				}

				// Damage progress goes in X and health-lost progress in Y of the shader parameter.
				THGraphics.SetEffectParameter( effect, "Static_Heat_Glitch_W",
					new Vector4( damageProgress, barProgress, 0, 0 ) );

				spriteBatch.Begin(
					SpriteSortMode.Immediate,
					BlendState.NonPremultiplied,
					SamplerState.PointWrap,
					DepthStencilState.None,
					RasterizerState.CullNone,
					effect );

				foreach( EffectPass pass in effect.CurrentTechnique.Passes ) {
					mSprite.Draw( spriteBatch );
					pass.Apply();
				}

				spriteBatch.End();
			}
		}

		/// <summary>
		/// Passed to ComputeWaveMotion as the per-beat rates and amplitudes of the hover offset.
		/// </summary>
		private static float WAVE_AMPLITUDE_Y = 8.0f;
		private static float WAVE_PER_BEAT_Y = 1.0f;
		private static float WAVE_AMPLITUDE_X = 8.0f;
		private static float WAVE_PER_BEAT_X = 0.5f;

		public float mElapsedFrames;
        private THFacingDirs mTraceMovingDir = THFacingDirs.Left;
        private const float TRACE_ROF = 16.0f;
        private const float TRACE_REACTION_TIME = 10.0f;
        /// <summary>
        /// Starts at the full interval, so the first scripted shot comes after TRACE_ROF frames.
        /// </summary>
        private float mTraceFireTicks = 16.0f;
        private float mTraceReactionTimeTicks = 10.0f;

        private const float SPEED = 1.5f;

		private Vector2 mGeneralPosition;

        /// <summary>
        /// Weapon names recorded on room activation and given back in Die.
        /// </summary>
        private string current_weapon;

        private string previous_weapon;

		private THWeapon mAuxWeapon;
		private THWeapon mBombWeapon;

		private float mAuxCooldown;
		private float mBombCooldown;

		// State
		private THMantaBossState mState;
		
		// Movement bounds
		private RectangleF mMovementBounds;

		// Trace
		private THInput mTraceInput;
		private RectangleF mTraceBounds;
		private THTrace mTrace;
		private THInputActions mTraceMovementAction;

        private THItemData current_weapon_data;
        private THItemData previous_weapon_data;
	}
}
