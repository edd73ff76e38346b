/*
 * Runs an ambush creature that stays hidden until the hero is near, plays an emerge animation,
 * then alternates between leaping at the hero and patrolling a platform. UpdateInternal moves
 * through HIDING, EMERGE, JUMP and WALK. EnterJump is the shared way into JUMP from both emerging
 * and walking, and landing always returns to WALK. While the address glitch is active, a timer
 * steps through mPassCode and DrawFront prints the current character above the sprite. Draw is
 * empty and DrawFront calls the base Draw, so the body is drawn only in the front pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex {
	[THFactory(typeof(THArtichoker))]
	class THArtichoker : THCreature {
		private enum ArtichokerState {
			HIDING,
			EMERGE,
			WALK,
			JUMP,
		}

		const float EMERGE_RANGE = 160f;
		const float ATTACK_RANGE = 96f;

		const float IDLE_SPEED = 2f;
		const float JUMPING_SPEED = 4f;
		const float JUMP_HEIGHT = 48f;
		const float JUMP_TIME = 12f;
		const float MAX_FALL_SPEED = 5f;

		ArtichokerState mState;
		bool mRising;
		float mJumpVelocity;
		float mGravity;

		public ArtichokerMovingDirs mMovingDir = ArtichokerMovingDirs.Left;

		public static void AddToFactory() {
			THCreatureFactory.AddDelegate("Artichoker", new THCreatureCreationDelegate(Create));
		}

		public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV) {
			return new THArtichoker(content, creatureData, position);
		}

		// passcode shown one character at a time above this enemy while it is address-glitched
		string mPassCode = "ISKARTEHANZU";
		/// <summary>
		/// Frames left before moving to the next passcode character; starts at one full character
		/// period.
		/// </summary>
		float mPassCodeTimer = 30f;
		int mPassCodeIndex = 0;

		const float FRAMES_PER_PASS_CHARACTER = 30f;

		public THArtichoker(ContentManager content, THCreatureData creatureData, Vector2 position)
			: base(content, creatureData, position) {
				mSprite.PlayAnimation("ArtichokerIdle", true);
				mMovingDir = ArtichokerMovingDirs.Right;
				mVelocity.X = IDLE_SPEED;
				mSprite.SetPosition(position);
				// An upward speed of 8 lost at 2/3 per frame rises for 12 frames and climbs 8 * 12
				// / 2 = 48 units, which matches JUMP_TIME and JUMP_HEIGHT.
				mJumpVelocity = -8f;
				mGravity = (2f/3f);
		}

		internal void EnterJump() {
			// Direction is set at takeoff toward the hero's side. JUMP reapplies it every frame,
			// so the leap does not steer in mid-air.
			if (THGame.GetGameplay().GetHero().mPosition.X < mPosition.X) {
				mVelocity.X = -JUMPING_SPEED;
				mMovingDir = ArtichokerMovingDirs.Left;
			}
			else {
				mVelocity.X = JUMPING_SPEED;
				mMovingDir = ArtichokerMovingDirs.Right;
			}
			mVelocity.Y = mJumpVelocity;
			// The emerge animation is replayed for every leap, including leaps that start from
			// walking.
			mSprite.PlayAnimation("ArtichokerEmerge", true);
			GetAdditionalSound("Roar2").Play();
			mState = ArtichokerState.JUMP;
			mRising = true;
		}

		protected override void UpdateInternal(float elapsedFrames) {
			if (mIsAlive && !mPaused) {
				if (IsGlitched(THGlitchType.ADDRESS)) {
					// The passcode timer runs before the stun check, so the characters keep
					// cycling while the creature is stunned.
					mPassCodeTimer -= elapsedFrames;
					if (mPassCodeTimer <= 0.0) {
						// The index wraps around: with 12 characters, index 11 moves on to 0.
						mPassCodeIndex = (mPassCodeIndex + 1) % mPassCode.Length;
						mPassCodeTimer = FRAMES_PER_PASS_CHARACTER;
					}
				}

				if (mDamageStunFrames == 0) {
					// Straight-line length is used for both the emerge range and the attack range,
					// so vertical separation counts too.
					Vector2 vectorToHero = THGame.GetGameplay().GetHero().mPosition - mPosition;
					switch (mState) {
					case ArtichokerState.HIDING:
						if (vectorToHero.Length() <= EMERGE_RANGE) {
							mState = ArtichokerState.EMERGE;
							mSprite.PlayAnimation("ArtichokerEmerge", true);
						}
						break;
					case ArtichokerState.EMERGE:
						// The leap waits for the emerge animation to finish.
						if (mSprite.IsFinished())
							EnterJump();
						break;
					case ArtichokerState.WALK:
						// Walking is plain integration with no tile collision, and the position
						// moves before the edge test, so the test checks the new position.
						mPosition += mVelocity * elapsedFrames;

						if (vectorToHero.Length() <= ATTACK_RANGE) {
							EnterJump();
						}
						else {
							THCollidable collidable= GetWorldCollisionBounds();
							RectangleF r = collidable.CreateBoundingRect();

							if (mMovingDir == ArtichokerMovingDirs.Right) {
								// Turns back when the point one unit above mPosition.Y at the
								// leading edge is solid (a wall), or the point one unit below it
								// is open (a ledge).
								if (	THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Right, mPosition.Y - 1)) == false ||
									    THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Right, mPosition.Y + 1)) == true) {
									mVelocity.X = -IDLE_SPEED;
									mMovingDir = ArtichokerMovingDirs.Left;
								}
							}
							else if (mMovingDir == ArtichokerMovingDirs.Left) {
								if (	THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Left, mPosition.Y - 1)) == false ||
									    THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(r.Left, mPosition.Y + 1)) == true) {
									mVelocity.X = IDLE_SPEED;
									mMovingDir = ArtichokerMovingDirs.Right;
								}
							}
						}
						break;
					case ArtichokerState.JUMP:
						// Same apex flattening as the other jumpers: the descent starts from zero
						// vertical speed.
						if (mRising && mVelocity.Y > 0) {
							mRising = false;
							mVelocity.Y = 0;
						}

						mVelocity.Y += (mGravity * elapsedFrames);
						if (mVelocity.Y > MAX_FALL_SPEED)
							mVelocity.Y = MAX_FALL_SPEED;

						if (mMovingDir == ArtichokerMovingDirs.Right)
							mVelocity.X = JUMPING_SPEED;
						else
							mVelocity.X = -JUMPING_SPEED;

						THCollisionResults collisionResults;
						THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out collisionResults);

						mPosition = collisionResults.mNewPosition;
						mVelocity = collisionResults.mNewVelocity;

						// Only a floor hit ends the leap; wall or ceiling hits keep it in JUMP
						// with the velocity the collision returned.
						if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0) {
							mSprite.PlayAnimation("ArtichokerWalk", true);
							mState = ArtichokerState.WALK;
						}
						break;
					}
				}
			}

			base.UpdateInternal(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect) {
		}
		public override void DrawFront(SpriteBatch spriteBatch, THCamera camera, Effect effect) {
			base.Draw(spriteBatch, camera, effect);

			// draw the current passcode character while address-glitched
			if (IsGlitched(THGlitchType.ADDRESS)) {
				Vector2 pt = mPosition;
				// The offsets lift the glyph above the creature, and subtracting the camera's
				// top-left turns world coordinates into screen coordinates.
				pt.X -= 4;
				pt.Y -= 8;
				pt -= THGame.GetGameplay().GetCamera().GetTopLeft();

				char ch = mPassCode[mPassCodeIndex];
				Color color;
				// The first character is drawn in yellow, which marks where the sequence restarts.
				if (mPassCodeIndex == 0)
					color = Color.Yellow;
				else
					color = Color.LightPink;

				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone);
				THGame.mGame.GetMediumFont().DrawCharacter(spriteBatch, ch, pt, color);
				spriteBatch.End();
			}
		}
	}
}
