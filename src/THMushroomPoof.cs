/*
 * Drives a walking creature that patrols a platform and, after a cooldown, stops to spray spores
 * when the hero is horizontally close. IDLE walks and turns back at walls or ledges. FIRE ties
 * shots to animation frames and returns to IDLE on the last key frame. mLastFrameIndex lets each
 * frame index act only once, even when a frame lasts several updates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {
	class THMushroomPoof : THCreature {
		enum MushroomPoofState {
			IDLE,
			FIRE,
		}

		MushroomPoofState mState;

		public MushroomPoofMovingDirs mMovingDir = MushroomPoofMovingDirs.Left;


		const float FIRING_RANGE = 96f;
		const float FIRING_RATE = 96f;

		THWeapon mSporeGun;
		/// <summary>
		/// -1 never matches a frame index, so the first check always sees a change.
		/// </summary>
		int mLastFrameIndex = -1;
		/// <summary>
		/// The first attack can come no sooner than 96 frames after spawning.
		/// </summary>
		float mROFCounter = 96f;

		public THMushroomPoof(ContentManager content, THCreatureData creatureData, Vector2 position)
			: base(content, creatureData, position) {
				mSprite.PlayAnimation("MushroomPoofWalk", true);
				mMovingDir = MushroomPoofMovingDirs.Right;
				mVelocity.X = MushroomPoofFlags.SPEED;
				mSprite.SetPosition(position);
				// The weapon is fetched here and again in OnRoomEnter.
				mSporeGun = THGame.GetGameplay().GetWeaponFactory().GetWeapon("MushroomPoofSpore");
		}

		public override void OnRoomEnter(THRoom room) {
			base.OnRoomEnter(room);
			mSporeGun = THGame.GetGameplay().GetWeaponFactory().GetWeapon("MushroomPoofSpore");
		}

		protected override void UpdateInternal(float elapsedFrames) {
			if (mIsAlive && !mPaused && (mDamageStunFrames == 0)) {
				switch (mState) {
				case MushroomPoofState.IDLE:
					mROFCounter -= elapsedFrames;
					if (mROFCounter < 0) {
						// The counter is held at zero until the hero comes within 96 units
						// horizontally. Vertical distance is ignored, so the attack starts on the
						// first frame the hero is in horizontal range.
						mROFCounter = 0;
						if (Math.Abs(THGame.GetGameplay().GetHero().mPosition.X - mPosition.X) <= FIRING_RANGE) {
							mSprite.PlayAnimation("MushroomPoofAttack", true);
							mState = MushroomPoofState.FIRE;
						}
					}
					// The creature still moves on the frame the attack starts. FIRE never moves
					// it, and mVelocity is kept, so walking resumes in the same direction.
					mPosition += mVelocity * elapsedFrames;
					RectangleF r = GetWorldCollisionBounds().CreateBoundingRect();
					if (mMovingDir == MushroomPoofMovingDirs.Right) {
						if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Right, mPosition.Y - 1)) ||
							THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Right, mPosition.Y + 1))) {
								mVelocity.X = -MushroomPoofFlags.SPEED;
								mMovingDir = MushroomPoofMovingDirs.Left;
						}
					}
					else if (mMovingDir == MushroomPoofMovingDirs.Left) {
						if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Left, mPosition.Y - 1)) ||
							THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Left, mPosition.Y + 1))) {
								mVelocity.X = MushroomPoofFlags.SPEED;
								mMovingDir = MushroomPoofMovingDirs.Right;
						}
					}
					break;
				case MushroomPoofState.FIRE:
					if (mSprite.GetFrameIndex() != mLastFrameIndex) {
						switch (mSprite.GetFrameIndex()) {
						case 1:
						case 5:
						case 10:
							// Frames 1, 5 and 10 each release seven spores from Muzzle0 to
							// Muzzle6, aimed from 180 to 360 degrees in 30-degree steps.
							mSporeGun.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(180));
							mSporeGun.Fire(this, "Muzzle1", mAllegiance, MathHelper.ToRadians(210));
							mSporeGun.Fire(this, "Muzzle2", mAllegiance, MathHelper.ToRadians(240));
							mSporeGun.Fire(this, "Muzzle3", mAllegiance, MathHelper.ToRadians(270));
							mSporeGun.Fire(this, "Muzzle4", mAllegiance, MathHelper.ToRadians(300));
							mSporeGun.Fire(this, "Muzzle5", mAllegiance, MathHelper.ToRadians(330));
							mSporeGun.Fire(this, "Muzzle6", mAllegiance, MathHelper.ToRadians(360));
							break;
						default:
							// On the last key frame the walk animation is queued to follow the
							// attack, and the cooldown restarts at 96 frames.
							if (mSprite.GetFrameIndex() == mSprite.GetKeyFrameCount() - 1) {
								mSprite.QueueAnimation("MushroomPoofWalk");
								mState = MushroomPoofState.IDLE;
								mROFCounter = FIRING_RATE;
							}
							break;
						}
					}

					mLastFrameIndex = mSprite.GetFrameIndex();
					break;
				}
			}

			base.UpdateInternal(elapsedFrames);
		}
	}
}
