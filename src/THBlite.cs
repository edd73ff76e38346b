/*
 * Controls a flying creature that bobs around an anchor point, dives diagonally at the hero when
 * lined up, then climbs back to a new anchor past the end of the dive. UpdateInternal cycles
 * through IDLE, DIVE and RISE. The wave motion is added to mStartingPosition, and mElapsedFrames
 * is the wave clock. Each dive reverses mFacing, so successive dives alternate direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {
	[THFactory(typeof(THBlite))]
	class THBlite : THCreature {
		const float WAVE_PER_BEAT_X = 2.0f;
		const float WAVE_PER_BEAT_Y = 2.0f;
		const float WAVE_AMPLITUDE_X = 4f;
		const float WAVE_AMPLITUDE_Y = 4f;
		const float DIVE_SPEED = 5f;
		const float RISE_SPEED = 2f;
		const float DIVING_RANGE = 128f;
		const float COOLDOWN_TICKS = 60f;

		THBliteState mState;
		Vector2 mStartingPosition;
		/// <summary>
		/// Wave clock, advanced only in IDLE. During RISE the target point therefore stays fixed,
		/// and the bobbing resumes from the same phase.
		/// </summary>
		float mElapsedFrames;
		float mBeatOffset;

		float mDiveDistance;
		Vector2 mDiveDir;
		Vector2 mDiveStartPos;
		float mCoolDownTicks;

		public static void AddToFactory() {
			THCreatureFactory.AddDelegate("Blite", new THCreatureCreationDelegate(Create));
		}

		public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV) {
			return new THBlite(content, creatureData, position, mapObject);
		}

		public THBlite(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject) : base(content, creatureData, position) {
			mSprite.PlayAnimation("BliteIdle", true);
			mPosition = position;
			mStartingPosition = position;
			mSprite.SetPosition(position);
			mVelocity = Vector2.Zero;

			if (mapObject != null) {
				// A horizontally flipped map object starts facing right; otherwise the creature
				// starts facing left.
				if (mapObject.mFlipH)
					mFacing = THFacingDirs.Right;
				else
					mFacing = THFacingDirs.Left;
			}

			// we use the beatoffset to stagger the movement of each Blite
			mBeatOffset = (float)THCreature.mCreaturesSpawned * 0.5f;
		}

		protected override void UpdateInternal(float elapsedFrames) {
			if (mIsAlive && !mPaused && (mDamageStunFrames == 0)) {
				switch (mState) {
				case THBliteState.IDLE:
					#region IDLE
					mCoolDownTicks -= elapsedFrames;
					// mCoolDownTicks starts at zero, so the very first idle frame can already
					// dive.
					if (mCoolDownTicks <= 0) {
						mCoolDownTicks = 0;
						// check if the hero is in range
						Vector2 vectorToHero = THGame.GetGameplay().GetHero().mPosition - mPosition;
						mDiveDistance = vectorToHero.Length();
						if (mDiveDistance <= DIVING_RANGE) {
							mDiveStartPos = mPosition; // backup
							// Example: a hero 100 units away gives a 108-unit dive, about 22
							// frames at 5 units per frame.
							mDiveDistance += 8f; // fudge factor

							// set up the dive direction
							if (mFacing == THFacingDirs.Left) {
								mDiveDir = new Vector2(-1f, 1f); // dive down and to the left
								mDiveDir.Normalize();
							}
							else {
								mDiveDir = new Vector2(1f, 1f); // dive down and to the right
								mDiveDir.Normalize();
							}

							// only dive if the hero lies close enough to the dive direction
							if (Vector2.Dot(Vector2.Normalize(vectorToHero), mDiveDir) > 0.75f) {
								mSprite.PlayAnimation("BliteAttack", true);
								GetAdditionalSound("Roar1").Play();
								mState = THBliteState.DIVE;
							}
						}
					}

					mElapsedFrames += elapsedFrames;
					mPosition = mStartingPosition + THGameObject.ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
					#endregion
					break;
				case THBliteState.DIVE:
					#region DIVE
					mPosition += mDiveDir * (DIVE_SPEED * elapsedFrames);
					// The dive ends on distance travelled from its start, not on collision; the
					// path is a straight line.
					if ((mPosition - mDiveStartPos).Length() >= mDiveDistance) {
						mState = THBliteState.RISE;
						mSprite.PlayAnimation("BliteIdle", true);
						// wiggle is the vertical drop below the anchor. The new anchor lies past
						// the dive end by half of it, so a 60-unit drop places it 30 units further
						// along. The anchor's Y is unchanged, so the creature climbs back to its
						// old height.
						float wiggle = mPosition.Y - mStartingPosition.Y;
						// switch direction
						if (mDiveDir.X > 0) {
							mStartingPosition.X = mPosition.X + Math.Abs(wiggle) * 0.5f;
							mFacing = THFacingDirs.Left;
						}
						else {
							mStartingPosition.X = mPosition.X - Math.Abs(wiggle) * 0.5f;
							mFacing = THFacingDirs.Right;
						}
					}
					#endregion 
					break;
				case THBliteState.RISE:
					#region RISE
					Vector2 risePosition = mStartingPosition + THGameObject.ComputeWaveMotion(mElapsedFrames, mBeatOffset, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);
					Vector2 direction = risePosition - mPosition;
					// Within 2 units it snaps to the wave point, which avoids overshooting at 2
					// units per frame.
					if (direction.Length() > 2) {
						direction.Normalize();
						mPosition += (direction * (RISE_SPEED * elapsedFrames));
					}
					else {
						mPosition = risePosition;
						mState = THBliteState.IDLE;
						mCoolDownTicks = COOLDOWN_TICKS;
					}
					#endregion 
					break;
				}

				// The art faces left when unflipped.
				if (mFacing == THFacingDirs.Left)
					mSprite.SetFlip(SpriteEffects.None);
				else
					mSprite.SetFlip(SpriteEffects.FlipHorizontally);
			}

			base.UpdateInternal(elapsedFrames);
		}

	}
}
