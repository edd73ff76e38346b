/*
 * Runs a flying creature that, once the target opponent comes within aggro range, hovers well
 * above it while swaying sideways and repeatedly fires a laser on a fire/cooldown cycle. Under the
 * ADDRESS glitch it instead moves from the player's directional actions and fires on the Fire
 * action. UpdateInternal scales elapsed time by MOVEMENT_SPEED_BOOST for its own motion, wave
 * phase and timers, but passes the unscaled value to the base class. BeginFire and EndFire switch
 * animations and set mFireTicks and mCooldownTicks. The weapon is updated every frame with a
 * firing flag that is true while mFireTicks is positive.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /**
     *  The TieFlighter creature.
     */
    [THFactoryAttribute(typeof(THTieFlighter))]
    internal class THTieFlighter : THCreature
    {
        // Types
        private enum THTieFlighterState
        {
            IDLE,
            ATTRACT,
        };

        // Members
        private const float WAVE_PER_BEAT = 0.25f;         // Beats per second
        /// <summary>
        /// Horizontal sway amplitude passed to ComputeWaveMotion; only the X part of the result is
        /// used.
        /// </summary>
        private const float RADIUS = 32.0f;                // Pixels
        /// <summary>
        /// The aim point sits this many pixels above the target's position.
        /// </summary>
        private const float HEIGHT = 96.0f;                // Pixels
        private const float MAX_SPEED = 2f;                // Pixels per frame
        private const float ACCELERATION = 0.075f;         // Pixels per frame squared
        private const float AGGRO_RANGE = 192.0f;          // Pixels
        /// <summary>
        /// Between REPEL_DISTANCE (64) and ATTRACT_DISTANCE (96) the velocity is not steered at
        /// all, which forms a dead band where the creature coasts.
        /// </summary>
        private const float ATTRACT_DISTANCE = 96.0f;      // Pixels
        private const float REPEL_DISTANCE = 64.0f;        // Pixels
        /// <summary>
        /// Multiplies elapsed frames for this creature's logic; one real frame counts as 1.25, so
        /// FIRE_TICKS of 90 lasts 72 real frames.
        /// </summary>
        private const float MOVEMENT_SPEED_BOOST = 1.25f;

        private const float FIRE_TICKS = 90.0f;            // Ticks
        private const float COOLDOWN_TICKS = 60.0f;        // Ticks

        /// <summary>
        /// Created per instance in the constructor and shut down in Shutdown.
        /// </summary>
        private THCreatureLaser mWeapon;

        private THTieFlighterState mState;
        /// <summary>
        /// Positive only between EndFire and the next BeginFire; counting it down to zero in
        /// ATTRACT triggers the next shot.
        /// </summary>
        private float mCooldownTicks;
        /// <summary>
        /// Counts down while the laser is on; firing lasts as long as it stays above zero.
        /// </summary>
        private float mFireTicks;
        /// <summary>
        /// Accumulated boosted time that drives the sway phase.
        /// </summary>
        private float mTotalElapsedFrames;

        // Methods
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("TieFlighter", new THCreatureCreationDelegate(Create));

        }

        public static THCreature Create(Microsoft.Xna.Framework.Content.ContentManager content,
                                        THMapObject mapObject, THCreatureData creatureData,
                                        Vector2 position, bool flipH, bool flipV)
        {
            return new THTieFlighter(content, creatureData, position);
        }

        public THTieFlighter(Microsoft.Xna.Framework.Content.ContentManager content,
                                 THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("TieFlighterIdle", true);
            mPosition = position;
            mSprite.SetPosition(position);
            mState = THTieFlighterState.IDLE;

            mWeapon = THGame.GetGameplay().GetWeaponFactory().CreateWeapon(content, "TieFlighterLaser") as THCreatureLaser;
            // Tints this instance's laser magenta.
            mWeapon.mLaser.SetColor(Color.Magenta);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
            // Forces the open animation and jumps to its last keyframe, so the creature appears
            // held open while glitched.
            mSprite.PlayAnimation("TieFlighterOpen", true);

            THSprite sprite = mSprite as THSprite;
            sprite.SetFrameIndex(sprite.GetKeyFrameCount() - 1);
        }

        public override void Shutdown()
        {
            // The weapon is shut down before the base class.
            mWeapon.Shutdown();

            base.Shutdown();
        }

        private void BeginFire()
        {
            // While ADDRESS-glitched, the animation is left as Glitch set it.
            if (!IsGlitched(THGlitchType.ADDRESS))
            {
                mSprite.PlayAnimation("TieFlighterOpen", true);
            }

            // Clearing the cooldown keeps the ATTRACT countdown from calling BeginFire again while
            // a shot is in progress.
            mCooldownTicks = 0.0f;
            mFireTicks = FIRE_TICKS;
            mWeapon.GetFireSoundEffect().Play();
        }

        private void EndFire()
        {
            if (!IsGlitched(THGlitchType.ADDRESS))
            {
                mSprite.PlayAnimation("TieFlighterClose", true);
                mSprite.QueueAnimation("TieFlighterIdle", 0);
            }

            // Starts the pause that the ATTRACT branch counts down before calling BeginFire again.
            mCooldownTicks = COOLDOWN_TICKS;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Saved so the base class receives unboosted time.
            float originalElapsedFrames = elapsedFrames;
            if (mIsAlive && !mPaused)
            {
                elapsedFrames *= MOVEMENT_SPEED_BOOST;

                mTotalElapsedFrames += elapsedFrames;

                // Offset to the target is taken before any movement this frame.
                Vector2 collisionDelta = GetTargetOpponent().GetPosition() - mPosition;

                bool isFiring;
                Vector2 firingPortOffset;
                float firingAngle;

                // Address interaction is a special slow-down with no collision detection.
                if (IsGlitched(THGlitchType.ADDRESS))
                {
                    // Get input from keyboard to make TieFlighter MOVE!!!
                    THInput input = THGame.mGame.mInput;
                    // Velocity is rebuilt from held actions every frame; diagonals give (±1, ±1),
                    // which has a length of about 1.41 because it is not normalized.
                    mVelocity = Vector2.Zero;
                    if (input.ActionDown(THInputActions.Up))
                        mVelocity.Y -= 1;
                    if (input.ActionDown(THInputActions.Down))
                        mVelocity.Y += 1;
                    if (input.ActionDown(THInputActions.Left))
                        mVelocity.X -= 1;
                    if (input.ActionDown(THInputActions.Right))
                        mVelocity.X += 1;

                    // Set correct hitbox
                    THCollidable collidable = mSprite.GetLocalCollisionBounds();
                    // The hitbox X extent is overridden to 44 in both modes before building the
                    // bounding rectangle.
                    collidable.mExtents.X = 44;
                    RectangleF worldHitbox = collidable.CreateBoundingRect();

                    THCollisionResults results;
                    THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                                                        mPosition, worldHitbox, mVelocity, elapsedFrames, false, out results);
                    mPosition = results.mNewPosition;

                    // A new shot can only start once the previous one has ended (mFireTicks at
                    // zero or below).
                    if (mFireTicks <= 0.0f && input.ActionDepressed(THInputActions.Fire))
                    {
                        BeginFire();
                    }
                }
                // Normal mode
                else
                {
                    // Check if the target is within aggro range.
                    if (mState == THTieFlighterState.IDLE && mDamageStunFrames == 0.0f && collisionDelta.Length() < AGGRO_RANGE)
                    {
                        mState = THTieFlighterState.ATTRACT;

                        BeginFire();
                    }

                    if (mState == THTieFlighterState.ATTRACT)
                    {
                        // A zero offset is handled separately so a zero vector is never
                        // normalized.
                        if (collisionDelta != Vector2.Zero)
                        {
                            // Offset so that the attractor aims at a point well above the target.
                            collisionDelta.Y -= HEIGHT;

                            // Wavelet Motion Plus
                            Vector2 desiredDistance = ComputeWaveMotion(mTotalElapsedFrames, 0.0f, WAVE_PER_BEAT, WAVE_PER_BEAT, RADIUS, RADIUS);

                            // Adds sideways sway to the aim point, so the creature drifts back and
                            // forth over the target.
                            collisionDelta.X += desiredDistance.X;
                            
                            Vector2 normalizedDelta = collisionDelta;
                            normalizedDelta.Normalize();
                            // The limit is MAX_SPEED or the current speed, whichever is larger, so
                            // steering never pushes speed above max(2, old speed); for example, at
                            // speed 2 an added 0.09375 is clamped back to 2.
                            float limitSpeed = 0.0f;
                            if (mVelocity != Vector2.Zero)
                            {
                                limitSpeed = MathHelper.Max(MAX_SPEED, mVelocity.Length());
                            }
                            else
                            {
                                limitSpeed = MAX_SPEED;
                            }
                            
                            // With a boosted elapsed time of 1.25, each step changes velocity by
                            // 0.075 × 1.25 = 0.09375 pixels per frame.
                            Vector2 deltaVelocity = normalizedDelta * ACCELERATION * elapsedFrames;
                            // Both distance checks use the offset that includes HEIGHT and the
                            // sway, not the raw distance to the target.
                            if (collisionDelta.Length() >= ATTRACT_DISTANCE)
                            {
                                // Move towards the player
                                mVelocity += deltaVelocity;
                            }
                            else if (collisionDelta.Length() <= REPEL_DISTANCE)
                            {
                                // Move away from the player
                                mVelocity -= deltaVelocity;
                            }

                            float speed = MathHelper.Min(limitSpeed, mVelocity.Length());
                            if (speed != 0.0f)
                            {
                                Vector2 normalizedVelocity = Vector2.Normalize(mVelocity);
                                mVelocity = normalizedVelocity * speed;
                            }
                        }
                        else
                        {
                            mVelocity = Vector2.Zero;
                        }

                        // Apply velocity, and check to ensure that the enemy doesn't collide with solid matter.
                        THCollisionResults results;
                        THCollidable collidable = mSprite.GetLocalCollisionBounds();
                        collidable.mExtents.X = 44;
                        RectangleF worldHitbox = collidable.CreateBoundingRect();
                        if (THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                                                                mPosition, worldHitbox, mVelocity, elapsedFrames, false, out results))
                        {
                            // Set the resulting direction vector
                            if ((results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0) 
                            {
                                // Bounce in the X direction.
                                float magnitude = mVelocity.Length();
                                mVelocity.X = 0;
                                mVelocity.Y = Math.Sign(mVelocity.Y) * magnitude;
                            }
                            else if ((results.mCollisionDirs & (THCollisionDirs.Bottom | THCollisionDirs.Top)) != 0) 
                            {
                                // Bounce in the Y direction.
                                float magnitude = mVelocity.Length();
                                mVelocity.Y = 0;
                                mVelocity.X = Math.Sign(mVelocity.X) * magnitude;
                            }
                        }

                        // Apply position
                        mPosition = results.mNewPosition;

                        // The cooldown only counts down in normal ATTRACT mode; under the glitch
                        // it is frozen.
                        if (mCooldownTicks > 0.0f)
                        {
                            mCooldownTicks -= elapsedFrames;

                            if (mCooldownTicks <= 0.0f)
                            {
                                BeginFire();
                            }
                        }
                    }
                }

                // Runs in both modes; the timer is clamped to zero and EndFire then starts the
                // cooldown.
                if (mFireTicks > 0.0f)
                {
                    mFireTicks -= elapsedFrames;

                     if (mFireTicks <= 0.0f)
                     {
                        mFireTicks = 0.0f;

                        EndFire();
                     }
                }

                isFiring = mFireTicks > 0.0f;
                firingPortOffset = mSprite.GetAttachmentOffset(0);
                // The firing angle is fixed to the direction of the vector (0, 1) regardless of
                // target position.
                firingAngle = THUtil.GetAngleFromVector(new Vector2(0.0f, 1f));

                // Move the weapon to my mPosition + offset from the attachment point
                firingPortOffset += mPosition;
                mWeapon.Update(elapsedFrames, isFiring, this, firingPortOffset, firingPortOffset, Vector2.Zero, firingAngle, firingAngle, SpriteEffects.None);
            }

            base.UpdateInternal(originalElapsedFrames);
        }

        public override void DrawWeapons(SpriteBatch spriteBatch, THCamera camera)
        {
            // Only the weapon's front layer is drawn.
            mWeapon.DrawFront(spriteBatch, camera);
        }
    }
}
