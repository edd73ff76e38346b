/*
 * Drives a hopping creature that waits on the ground, jumps left or right, and turns aggressive
 * once wounded or once the hero comes close. UpdateInternal alternates an idle phase and a jump
 * phase through a two-state switch, and mCoolDownTicks serves as the wait before the next jump
 * and, while aggressive, as the firing interval in mid-air. EnterAggro is reached from TakeDamage
 * or from the proximity check. It doubles horizontal speed, raises the jump and makes later jumps
 * head toward the hero. The base-class update runs every frame after the creature's own logic.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {
	class THArachnoptopus : THCreature {
		private enum ArachnoptopusState {
			IDLE,
			JUMP,
		}

		const float ATTACK_RANGE_X = 128f;
		const float ATTACK_RANGE_Y = 64f;

		const float JUMPING_SPEED = 1.5f;
		const float JUMP_HEIGHT = 24f;
		const float JUMP_TIME = 24f; // frames
		const float AGGRO_JUMP_HEIGHT = JUMP_HEIGHT * 2;
		const float AGGRO_JUMP_TIME = JUMP_TIME + 4;

		const float MAX_FALL_SPEED = 5f;

		/// <summary>
		/// Wait between landing and the next jump while aggressive; COOLDOWN_TICKS is the calm
		/// wait. Both count frames, since they are reduced by elapsedFrames.
		/// </summary>
		const float AGGRO_COOLDOWN_TICKS = 10;
		const float COOLDOWN_TICKS = 60;

		/// <summary>
		/// Scales JUMPING_SPEED once aggressive, so horizontal speed goes from 1.5 to 3 per frame.
		/// </summary>
		const float AGGRO_MULTIPLIER = 2f;
		/// <summary>
		/// Frames between mid-air shots while aggressive. An aggressive takeoff also sets this
		/// wait, so the first shot comes 18 frames after the jump starts.
		/// </summary>
		const float ROF = 18f;


		ArachnoptopusState mState;

		bool mRising;
		float mJumpVelocity;
		float mGravity;

		public ArachnoptopusMovingDirs mMovingDir = ArachnoptopusMovingDirs.Left;

		/// <summary>
		/// Starts at the full calm wait, so a new creature waits 60 frames before its first jump
		/// unless aggro shortens that.
		/// </summary>
		float mCoolDownTicks = COOLDOWN_TICKS;

		bool mAggro;
		float mMultiplier = 1f;

		THWeapon mWeapon;

		public THArachnoptopus(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position) {
			mSprite.PlayAnimation("ArachnoptopusIdle", true);
			mMovingDir = ArachnoptopusMovingDirs.Right;
			mSprite.SetPosition(position);
			// An upward speed of 2 lost at 1/12 per frame rises for 24 frames and climbs 2 * 24 /
			// 2 = 24 units, which matches JUMP_TIME and JUMP_HEIGHT.
			mJumpVelocity = -2f;
			mGravity = (1f/12f);
		}

		public override void OnRoomEnter(THRoom room) {
			base.OnRoomEnter(room);
			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("ArachnoptopusProj");
		}

		public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults) {
			THDamageResult damageResult = base.TakeDamage(weapon, attacker, ref collisionResults);

			// Only a wound triggers aggression; every other damage result is passed back
			// unchanged.
			if (damageResult == THDamageResult.WOUNDED)
				EnterAggro();

		 	return damageResult;
		}

		private void EnterAggro() {
			// The guard makes aggression one-way and the roar play once; this class never resets
			// mAggro.
			if (mAggro == false) {
				mAggro = true;
				mMultiplier = AGGRO_MULTIPLIER;
				// Min keeps a wait that is already shorter: 45 frames left becomes 10, while 4
				// frames left stays 4.
				mCoolDownTicks = Math.Min(mCoolDownTicks, AGGRO_COOLDOWN_TICKS);
				// -48 / (28 / 2) gives an upward speed of about 3.43 per frame, against -2 when
				// calm.
				mJumpVelocity = -AGGRO_JUMP_HEIGHT / (AGGRO_JUMP_TIME / 2);
				mGravity = 0.12244898f;

				GetAdditionalSound("Roar3").Play(-0.75f);
			}
		}

		private bool TryToEnterAggro(float elapsedFrames) {
			// The range is a box, not a circle: the hero must be within 128 units horizontally and
			// within 64 units vertically.
			Vector2 vectorToTarget = THGame.GetGameplay().GetHero().mPosition - mPosition;

			if (Math.Abs(vectorToTarget.X) <= ATTACK_RANGE_X && Math.Abs(vectorToTarget.Y) <= ATTACK_RANGE_Y)
				EnterAggro();
			
			return mAggro;
		}

		protected override void UpdateInternal(float elapsedFrames) {
			if (mIsAlive && !mPaused && (mDamageStunFrames == 0)) {
				if (mMovingDir == ArachnoptopusMovingDirs.Left)
					mSprite.SetFlip(SpriteEffects.FlipHorizontally);
				else
					mSprite.SetFlip(SpriteEffects.None);

				switch (mState) {
				case ArachnoptopusState.IDLE:
					#region IDLE
					if (!mAggro)
						TryToEnterAggro(elapsedFrames);


					mCoolDownTicks -= elapsedFrames;
					if (mCoolDownTicks <= 0f) {
						// Clamping at zero stops leftover negative frames from carrying into the
						// next wait.
						mCoolDownTicks = 0;
						// work out a new direction

						if (mAggro) {
							// Lock onto hero
							if  (THGame.GetGameplay().GetHero().mPosition.X < mPosition.X)
								mMovingDir = ArachnoptopusMovingDirs.Left;
							else
								mMovingDir = ArachnoptopusMovingDirs.Right;

							// In the jump phase this becomes the countdown to the first shot. A
							// calm jump leaves the wait at zero, and the jump phase only reads it
							// when aggressive.
							mCoolDownTicks = ROF;
						} else {
							if (mRandom.Next(0, 2) == 0)
								mMovingDir = ArachnoptopusMovingDirs.Left;
							else
								mMovingDir = ArachnoptopusMovingDirs.Right;
						}

						mSprite.PlayAnimation("ArachnoptopusJump", true);
						mVelocity.Y = mJumpVelocity;

						GetAdditionalSound("Roar1").Play();

						mState = ArachnoptopusState.JUMP;
						// Marks the upward part of the jump so the jump phase can flatten the
						// velocity once at the apex.
						mRising = true;
					}
					#endregion
					break;
				case ArachnoptopusState.JUMP:
					#region JUMP
					// On the first downward frame the velocity is zeroed, so the descent starts
					// from rest rather than from the small overshoot gravity produced.
					if (mRising && mVelocity.Y > 0) {
						mRising = false;
						mVelocity.Y = 0;
					}

					mVelocity.Y += (mGravity * elapsedFrames);
					if (mVelocity.Y > MAX_FALL_SPEED)
						mVelocity.Y = MAX_FALL_SPEED;

					if (mMovingDir == ArachnoptopusMovingDirs.Right)
						mVelocity.X = JUMPING_SPEED * mMultiplier;
					else
						mVelocity.X = -JUMPING_SPEED * mMultiplier;

					THCollisionResults collisionResults;

					Vector2 previousPosition = mPosition;
					Vector2 previousVelocity = mVelocity;
					THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out collisionResults);

					mPosition = collisionResults.mNewPosition;
					mVelocity = collisionResults.mNewVelocity;

					// A vertical hit together with a side hit means the body is wedged. The move
					// is redone from the previous height with no horizontal speed, tested against
					// the room instead of only the tile map, and keeps the X reached by the first
					// pass.
					if (((collisionResults.mCollisionDirs & THCollisionDirs.Top) != 0) || ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)) {
						if ((collisionResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right )) != 0) {
							// Arachnoptopuses often get jammed in crevasses when they try to run across.
							previousVelocity.X = 0;
							mPosition.Y = previousPosition.Y;
							THRectanglePhysics.ComputeCharacterVersusRoomCollision(this, THGame.GetGameplay().GetCurrentRoom(), mPosition, mSprite.GetLocalCollisionBounds(), previousVelocity, elapsedFrames, false, out collisionResults);
							mPosition = collisionResults.mNewPosition;
							mVelocity = collisionResults.mNewVelocity;
						}
					}

					// Landing restores the idle wait: 10 frames when aggressive, 60 when calm.
					if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0) {
						GetAdditionalSound("Roar2").Play(-1f);
						mSprite.PlayAnimation("ArachnoptopusLand", true);
						mSprite.QueueAnimation("ArachnoptopusIdle");
						mState = ArachnoptopusState.IDLE;

						if (mAggro)
							mCoolDownTicks = AGGRO_COOLDOWN_TICKS;
						else
							mCoolDownTicks = COOLDOWN_TICKS;
					}
					else if (mAggro) {
						mCoolDownTicks -= elapsedFrames;
						if (mCoolDownTicks <= 0f) {
							// 90 degrees is passed as the firing angle, once every ROF frames
							// while airborne.
							mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(90));
							mCoolDownTicks = ROF;
						}
					}
					#endregion
					break;
				}
			}

			base.UpdateInternal(elapsedFrames);
		}
	}
}
