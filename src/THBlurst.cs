/*
 * Runs a crawling creature that moves in fixed steps each time its crawl animation finishes, grows
 * more agitated as the hero approaches, and finally bursts. mCrawlLevel climbs from 1 to 4 and
 * selects the crawl animation. The step after level 4 plays the burst and switches to BURST, which
 * has no further logic. The burst either spawns a swarm of child creatures into the current room
 * or, when the creature is address-glitched, leaves an item pickup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {
	class THBlurst : THCreature {
		THBlurstState mState;
		/// <summary>
		/// Runs from 1 to 4 and is also the suffix of the crawl animation name.
		/// </summary>
		int mCrawlLevel = 1;

		const float AGGRO_RANGE_1 = 224f;
		const float AGGRO_RANGE_2 = 160f;
		const float AGGRO_RANGE_3 = 96f;

		const int NUM_CHILDREN = 32;
		const float CHILD_SPREAD = 1f;

		public THBlurst(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject) : base(content, creatureData, position) {
			mState = THBlurstState.WALK;
			mSprite.PlayAnimation("BlurstCrawl1", true);
			if (mapObject != null && mapObject.mFlipH) {
				mFacing = THFacingDirs.Right;
			}
			else {
				mFacing = THFacingDirs.Left;
			}

			mSprite.SetFacing(mFacing);
			mSprite.SetPosition(mPosition);
		}

		protected override void UpdateInternal(float elapsedFrames) {
			if (mIsAlive && !mPaused && (mDamageStunFrames == 0)) {
				Vector2 distance = (THGame.GetGameplay().GetHero().GetPosition() - GetPosition());
				float dist = distance.Length();

				switch (mState) {
				case THBlurstState.WALK:
					// The creature only moves when the crawl animation completes, giving one
					// 7-unit step per animation cycle.
					if (mSprite.IsFinished()) {
						float moveAmount = 7f;

						// The else-if chain allows one promotion per step. A hero 50 units away
						// from a level 1 crawler brings it to level 4 after three steps, and it
						// bursts on the fourth.
						if (mCrawlLevel == 1 && dist < AGGRO_RANGE_1) {
							mCrawlLevel = 2;
						}
						else if (mCrawlLevel == 2 && dist < AGGRO_RANGE_2) {
							mCrawlLevel = 3;
						}
						else if (mCrawlLevel == 3 && dist < AGGRO_RANGE_3) {
							mCrawlLevel = 4;
						}
						else if (mCrawlLevel == 4) {
							mSprite.PlayAnimation("BlurstBurst", true);

							if (IsGlitched(THGlitchType.ADDRESS) == false) {
								for (int i = 0 ; i < NUM_CHILDREN ; i++) {
									// Each child is placed at a random angle and at a random
									// radius of up to CHILD_SPREAD around attachment point 0.
									float myRad = (float)mRandom.NextDouble() * CHILD_SPREAD;
									Vector2 direction = THUtil.GetVectorFromAngle(MathHelper.Lerp(0f, MathHelper.TwoPi, (float)mRandom.NextDouble()));

									Vector2 childPos = mSprite.GetAttachmentPoint(0) + (direction * myRad);
									// Each child is created with no map object and added to the
									// room before SetParent links it to this creature.
									THBlurstSpawn child = (THBlurstSpawn)THGame.GetGameplay().GetCreatureFactory().Create(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().mContent, (THMapObject)null, "BlurstSpawn", childPos, false, false);

									THGame.GetGameplay().GetCurrentRoom().AddCreature(child);
									child.SetParent(this);
								}
							}
							else {
								// an address-glitched Blurst drops a health node fragment instead
								string fragment = "HealthNodeFragment15";
								// In randomizer saves the slot name is looked up to find the item
								// assigned to that slot.
								if (THGame.mGame.GetCurrentSave().mIsRandomizer)
									fragment = THGame.mGame.GetCurrentSave().mItemRandom["HealthNodeFragment15"];

								if (THGame.mGame.GetCurrentSave().IsAcquired(fragment) == false) {
									Vector2 position = mSprite.GetAttachmentPoint(0);
									// The pickup uses the attachment point's X but the creature's
									// own Y.
									position.Y = mPosition.Y;

									THItem item = THGame.mGame.GetItemFactory().CreateNonConsumable(fragment, position);
									if (item != null)
										THGame.GetGameplay().GetCurrentRoom().AddItem(item);
								}
								else {
									// Once the fragment is already collected, a normal drop is
									// made instead, so the burst still yields something.
									CreateItemDrop(true);
								}
							}
							GetAdditionalSound("Blurst").Play();
							mState = THBlurstState.BURST;
							// The burst step moves 6 units instead of 7 and skips the edge check
							// below.
							moveAmount = 6f;
						}

						if (mFacing == THFacingDirs.Left)
							moveAmount = -moveAmount;

						Vector2 pos = mPosition;
						pos.X += moveAmount;

						int invalidSegments = 0;

						if (mState != THBlurstState.BURST) {
							// check if pos is OK
							mSprite.PlayAnimation("BlurstCrawl" + mCrawlLevel, true);
							mSprite.RestartAnimation();
							// The sprite is moved to the candidate position before the collision
							// bounds are read.
							mSprite.SetPosition(pos);
							RectangleF r = GetWorldCollisionBounds().CreateBoundingRect();

							if (mFacing == THFacingDirs.Right) {
								// A wall ahead or a missing floor ahead reverses facing. pos was
								// computed before this check, so the current step still moves the
								// old way and the turn takes effect from the next step.
								if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Right + mVelocity.X, mPosition.Y - 1)) ||
								     THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Right + mVelocity.X, mPosition.Y + 1))) {
									mFacing = THFacingDirs.Left;
								}
							}
							else if (mFacing == THFacingDirs.Left) {
								if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Left + mVelocity.X, mPosition.Y - 1)) ||
								     THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Left + mVelocity.X, mPosition.Y + 1))) {
									mFacing = THFacingDirs.Right;
								}
							}
						}

						if (invalidSegments == 0)
							SetPosition(pos);
					}
					break;
				case THBlurstState.BURST:
					break;
				}

				if (mFacing == THFacingDirs.Right)
					mSprite.SetFlip(SpriteEffects.FlipHorizontally);
				else
					mSprite.SetFlip(SpriteEffects.None);
			}

			base.UpdateInternal(elapsedFrames);
		}
	}
}
