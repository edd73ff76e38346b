/*
 * A creature that sinks slowly under a weak gravity and pushes upward in random strokes, wandering
 * within a box around where it was placed. Each tick, gravity and a clamp set the vertical speed,
 * and a timer decides every 45 frames whether to stroke. The room collision then moves it, and
 * walls, floor, ceiling and the box limits turn it around or trigger a stroke. Heroes riding it
 * are folded into its collision bounds. An ADDRESS glitch swaps its texture and makes it
 * invulnerable and a solid surface.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    [THFactory(typeof(THSeamk))]
    class THSeamk : THCreature
    {
        private const float STROKE_SPEED = 1.0f;
        private const float MAX_Y_VEL = 1.0f;
        private const float MIN_Y_VEL = -1.0f;
        private const float HORIZONTAL_SPEED = 0.25f;
        private const float GRAVITY = 0.0075f;
        private const int STROKE_FRAME = 2;
        /// <summary>
        /// Half-size of the roaming box around the starting position, in pixels.
        /// </summary>
        private const float BOUNDS_EXTENTS = 128.0f; // in pixels
        private const float STROKE_CHANCE = 0.5f;
        private const float DIRECTION_CHANGE_INTERVAL = 45.0f;

        private float mDirChangeFrames;
        /// <summary>
        /// Registers Create under the key "Seamk". Create ignores the map object and the flip
        /// flags.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Seamk", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THSeamk(content, creatureData, position);
        }
        private THSeamkMovinDir mMovingDir = THSeamkMovinDir.STRAIGHT;
        private Vector2 mStartingPosition;

        public THSeamk(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("SeamkIdle");

            mPosition = position;
            mStartingPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;
            mMovingDir = THSeamkMovinDir.STRAIGHT;

            mFacing = THFacingDirs.Right;
        }

        /// <summary>
        /// A stroke restarts the idle animation and sets an upward speed of 1 px/frame; gravity of
        /// 0.0075 then takes about 133 frames to bring it back to zero. The new heading is a random
        /// value of 0, 1 or 2 cast to THSeamkMovinDir, and the switch sets the horizontal speed to
        /// match.
        /// </summary>
        internal void Stroke()
        {
            mSprite.PlayAnimation("SeamkIdle");
            mSprite.RestartAnimation();
            mVelocity.Y = -STROKE_SPEED;
            mMovingDir = (THSeamkMovinDir)mRandom.Next(0, 3);
            switch (mMovingDir)
            {
                case THSeamkMovinDir.LEFT:
                    mVelocity.X = -HORIZONTAL_SPEED;
                    break;
                case THSeamkMovinDir.RIGHT:
                    mVelocity.X = HORIZONTAL_SPEED;
                    break;
                case THSeamkMovinDir.STRAIGHT:
                    mVelocity.X = 0.0f;
                    break;
            }
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);

            if (glitchType == THGlitchType.ADDRESS)
            {
                // The cast throws if the sprite is not a THSprite, which SetTexture requires.
                THSprite sprite = (THSprite)mSprite;
                sprite.SetTexture(THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetTileSetTexture());
                // Once glitched, it draws from the area's tileset texture and its collision flags
                // are set to INVULNERABLE and SOLID_SURFACE.
                mSprite.SetSpriteCollisionFlags(THSpriteCollisionFlags.INVULNERABLE | THSpriteCollisionFlags.SOLID_SURFACE);
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                // Gravity and the ±1 clamp apply even while stunned; only the stroke timer below
                // pauses.
                mVelocity.Y += GRAVITY * elapsedFrames;
                mVelocity.Y = MathHelper.Clamp(mVelocity.Y, MIN_Y_VEL, MAX_Y_VEL);

                if (mDamageStunFrames == 0.0f)
                {
                    mDirChangeFrames -= elapsedFrames;
                    // The timer starts at zero, so the first decision comes on the first unstunned
                    // tick. Every 45 frames there is a 50% chance to stroke, but only while Y is
                    // greater than start − 128, so it does not stroke itself above the top of its
                    // box. The timer resets either way.
                    if (mDirChangeFrames <= 0.0f)
                    {
                        if (mRandom.NextDouble() < STROKE_CHANCE && mPosition.Y > mStartingPosition.Y - BOUNDS_EXTENTS)
                            Stroke();

                        mDirChangeFrames = DIRECTION_CHANGE_INTERVAL;
                    }
                }

                THCollidable spriteCollisionBounds = mSprite.GetLocalCollisionBounds();
                // With heroes mounted, each hero's world bounds are shifted into this creature's
                // local space by subtracting mPosition and unioned with its own bounds. The room
                // collision then moves creature and riders as one shape. For example, a hero box
                // corner at (96,180) with mPosition (100,200) becomes local (−4,−20).
                if (mMountedHeroes != null && mMountedHeroes.Count >= 1)
                {
                    THCollidable heroBounds = mMountedHeroes[0].GetWorldCollisionBounds();
                    RectangleF copy = heroBounds.CreateBoundingRect();
                    copy.Location -= mPosition;
                    RectangleF worldBounds = spriteCollisionBounds.CreateBoundingRect();
                    worldBounds = RectangleF.Union(copy, worldBounds);
                    for (int iMount = 1; iMount < mMountedHeroes.Count; iMount++)
                    {
                        copy = mMountedHeroes[iMount].GetWorldCollisionBounds().CreateBoundingRect();
                        copy.Location -= mPosition;
                        worldBounds = RectangleF.Union(copy, worldBounds);
                    }

                    spriteCollisionBounds.InitFromRectangle(worldBounds);
                }

                bool collidedWithWorld = false;

                THCollisionResults collisionResults;
                collidedWithWorld = THRectanglePhysics.ComputeCharacterVersusRoomCollision(this, THGame.GetGameplay().GetCurrentRoom(), mPosition, spriteCollisionBounds, mVelocity, elapsedFrames, false, out collisionResults);
                mPosition = collisionResults.mNewPosition;
                mVelocity = collisionResults.mNewVelocity;

                // A side hit reverses LEFT and RIGHT headings; a STRAIGHT heading is left as it
                // is.
                if (collidedWithWorld)
                {
                    if ((collisionResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                    {
                        if (mMovingDir == THSeamkMovinDir.LEFT)
                        {
                            mMovingDir = THSeamkMovinDir.RIGHT;
                            mVelocity.X = HORIZONTAL_SPEED;
                        }
                        else if (mMovingDir == THSeamkMovinDir.RIGHT)
                        {
                            mMovingDir = THSeamkMovinDir.LEFT;
                            mVelocity.X = -HORIZONTAL_SPEED;
                        }

                        // When ADDRESS-glitched, a side hit also stops vertical motion.
                        if (IsGlitched(THGlitchType.ADDRESS))
                            mVelocity.Y = 0.0f;
                    }

                    // Hitting a ceiling stops the upward speed. Landing on a floor triggers an
                    // immediate stroke and restarts the timer.
                    if ((collisionResults.mCollisionDirs & THCollisionDirs.Top) != 0)
                    {
                        mVelocity.Y = 0.0f;
                    }
                    else if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                    {
                        Stroke();
                        mDirChangeFrames = DIRECTION_CHANGE_INTERVAL;
                    }
                }
                else
                {
                    // With no collision, the box limits apply. Sinking more than 128 pixels below
                    // the start forces a stroke. Drifting more than 128 pixels left or right of
                    // the start turns it back toward the start.
                    if (mPosition.Y > mStartingPosition.Y + BOUNDS_EXTENTS)
                    {
                        Stroke();
                        mDirChangeFrames = DIRECTION_CHANGE_INTERVAL;
                    }

                    if (mPosition.X < mStartingPosition.X - BOUNDS_EXTENTS)
                    {
                        mMovingDir = THSeamkMovinDir.RIGHT;
                        mVelocity.X = HORIZONTAL_SPEED;
                    }
                    else if (mPosition.X > mStartingPosition.X + BOUNDS_EXTENTS)
                    {
                        mMovingDir = THSeamkMovinDir.LEFT;
                        mVelocity.X = -HORIZONTAL_SPEED;
                    }
                }

            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
