/*
 * Drives a creature that rests at its starting height until Stroke launches it upward, after which
 * gravity brings it back down to land. Rising moves freely, while falling goes through room
 * collision with a shape that grows to cover any heroes riding on it. Example: launched at -4 with
 * gravity 0.05 per frame, it stops rising after 80 frames, roughly 160 pixels up, then falls at up
 * to 1 pixel per frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THNightRay))]
    class THNightRay : THCreature
    {
        private const float STROKE_SPEED = 4.0f;
        private const float MAX_Y_VEL = 1.0f;
        private const float MIN_Y_VEL = -4.0f;
        private const float GRAVITY = 0.05f;

        private const float STROKE_CHANCE = 0.5f;
        private const float DIRECTION_CHANGE_INTERVAL = 45.0f;

        /// <summary>
        /// The landing height: falling below this Y snaps the creature back to it and grounds it.
        /// </summary>
        Vector2 mStartingPosition;

        /// <summary>
        /// Set by Stroke and cleared on landing; UpdateInternal moves the creature only while it is
        /// true.
        /// </summary>
        bool mAirborne = false;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("NightRay", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THNightRay(content, creatureData, position);
        }

        public THNightRay(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("NightRayIdle", true);

            mPosition = position;

            mStartingPosition = position;
            mSprite.SetPosition(position);

            mVelocity = Vector2.Zero;

            mFacing = THFacingDirs.Right;
        }

        

        /// <summary>
        /// Ignored while already airborne, so a second stroke cannot be started in mid-air.
        /// </summary>
        internal void Stroke()
        {
            if (!mAirborne)
            {
                mSprite.PlayAnimation("NightRayRise", true);

                mVelocity.Y = MIN_Y_VEL;
                mVelocity.X = 0f;
                mAirborne = true;
            }
        }
        public bool IsAirborne() {
            return mAirborne;
        }

        public override void Die()
        {
            base.Die();
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                if (mAirborne)
                {
                    Vector2 prevVelocity = mVelocity;

                    // Gravity is added before moving and the result is clamped to between -4
                    // (rising) and 1 (falling).
                    mVelocity.Y += GRAVITY * elapsedFrames;
                    mVelocity.Y = MathHelper.Clamp(mVelocity.Y, MIN_Y_VEL, MAX_Y_VEL);

                    // Switches to the fall animation once, on the frame the vertical velocity
                    // crosses from negative to zero or positive.
                    if (prevVelocity.Y < 0 && mVelocity.Y >= 0)
                    {
                        mSprite.PlayAnimation("NightRayFall", true);
                    }

                    // The collision shape starts as the sprite's local bounds and is widened below
                    // when heroes are mounted.
                    THCollidable bounds = mSprite.GetLocalCollisionBounds();

                    // Each mounted hero's world bounds are made relative to this creature by
                    // subtracting its position, then unioned with the sprite bounds, so the shape
                    // covers the creature and every rider.
                    if (mMountedHeroes != null && mMountedHeroes.Count >= 1)
                    {
                        THCollidable firstHeroPositionRelativeToSpelunky = mMountedHeroes[0].GetWorldCollisionBounds();
                        RectangleF firstCumulativeHeroBounds = firstHeroPositionRelativeToSpelunky.CreateBoundingRect();
                        firstCumulativeHeroBounds.Location -= this.mPosition;

                        RectangleF cumulativeHeroBounds = RectangleF.Union(firstCumulativeHeroBounds, bounds.CreateBoundingRect());

                        for (int heroIndex = 1; heroIndex < mMountedHeroes.Count; heroIndex++)
                        {
                            RectangleF currHeroWorldBounds = mMountedHeroes[heroIndex].GetWorldCollisionBounds().CreateBoundingRect();
                            RectangleF currHeroBoundsRelativeToSpelunky = currHeroWorldBounds;
                            currHeroBoundsRelativeToSpelunky.Location -= this.mPosition;

                            // combine the world bounds of the heroes with the world bounds of the spelunky model.
                            cumulativeHeroBounds = RectangleF.Union(currHeroBoundsRelativeToSpelunky, cumulativeHeroBounds);
                        }

                        // The physics call below then collides the combined shape, so riders stop
                        // the fall when they hit the room.
                        bounds.InitFromRectangle(cumulativeHeroBounds);
                    }

                    // Rising ignores room collision entirely; only falling or zero vertical
                    // velocity is checked against the room.
                    if (mVelocity.Y < 0f)
                    {
                        mPosition += mVelocity * elapsedFrames;
                    }
                    else
                    {
                        // Only the Y results are used, since X velocity stays at zero after a
                        // stroke.
                        THCollisionResults collisionResults;
                        THRectanglePhysics.ComputeCharacterVersusRoomCollision(this, THGame.GetGameplay().GetCurrentRoom(), mPosition,
                            bounds, mVelocity, elapsedFrames, false, out collisionResults);
                        mPosition.Y = collisionResults.mNewPosition.Y;
                        mVelocity.Y = collisionResults.mNewVelocity.Y;
                    }

                    // Positive Y is downward here, so passing below the start height counts as
                    // landing.
                    if (mPosition.Y > mStartingPosition.Y)
                    {
                        mPosition.Y = mStartingPosition.Y;

                        mAirborne = false;

                        mSprite.PlayAnimation("NightRayIdle", true);
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
