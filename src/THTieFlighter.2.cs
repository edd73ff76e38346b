/*
 * Runs a flying enemy that fires a downward laser. Once its target comes within aggro range it
 * keeps hovering in a band above that target, sways sideways, and alternates firing bursts with
 * cooldowns. BeginFire and EndFire set the two timers, and UpdateInternal counts them down,
 * calling each in turn. Every movement and timer step uses frames scaled by MOVEMENT_SPEED_BOOST.
 * Under an ADDRESS glitch the player's input steers it and fires it instead. The laser weapon is
 * updated each frame from the sprite's attachment point and released in Shutdown.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    [THFactory(typeof(THTieFlighter))]
    class THTieFlighter : THCreature
    {
        /// <summary>
        /// Only IDLE to ATTRACT is ever set; the flighter never drops back to IDLE.
        /// </summary>
        private enum THTieFlighterState
        {
            IDLE = 0,
            ATTRACT,
        }

        private const float WAVE_PER_BEAT = 1f / 4;
        private const float RADIUS = 32;
        private const float HEIGHT = RADIUS * 3;
        private const float MAX_SPEED = 2;
        /// <summary>
        /// This is velocity added per boosted frame, before the speed cap is applied.
        /// </summary>
        private const float ACCELERATION = 75f / 1000f;
        private const float AGGRO_RANGE = 192;
        private const float ATTRACT_DISTANCE = 96;
        private const float REPEL_DISTANCE = 64;
        private const float MOVEMENT_SPEED_BOOST = 1.25f;
        /// <summary>
        /// A burst lasts FIRE_TICKS boosted frames, followed by COOLDOWN_TICKS before the next
        /// burst while in ATTRACT.
        /// </summary>
        private const float FIRE_TICKS = 60 * 1.5f;
        private const float COOLDOWN_TICKS = 60;

        private THCreatureLaser mWeapon;
        private THTieFlighterState mState;
        private float mCooldownTicks;
        private float mFireTicks;
        /// <summary>
        /// This drives the phase of the sideways wave, so the sway also runs 1.25 times faster.
        /// </summary>
        private float mTotalElapsedFrames;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("TieFlighter",
                Create);
        }

        public static THCreature Create(
            ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position,
            bool flipH, bool flipV)
        {
            return new THTieFlighter(content, creatureData, position);
        }


        public THTieFlighter(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("TieFlighterIdle");
            mPosition = position;
            mSprite.SetPosition(position);
            mState = THTieFlighterState.IDLE;
            mWeapon = THGame.GetGameplay().GetWeaponFactory().CreateWeapon(content, "TieFlighterLaser")
                as THCreatureLaser;
            mWeapon.mLaser.SetColor(Color.Magenta);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
            // Every glitch type plays the open animation and jumps to its last key frame.
            // BeginFire and EndFire then leave ADDRESS-glitched sprites in that pose.
            mSprite.PlayAnimation("TieFlighterOpen");
            THSprite sprite = mSprite as THSprite;
            sprite.SetFrameIndex(sprite.GetKeyFrameCount() - 1);
        }
        public override void Shutdown()
        {
            // The weapon is shut down before the creature's own base shutdown.
            mWeapon.Shutdown();
            base.Shutdown();
        }

        private void BeginFire()
        {
            if (!IsGlitched(THGlitchType.ADDRESS))
            {
                mSprite.PlayAnimation("TieFlighterOpen");
            }
            // Zeroing the cooldown stops the cooldown branch from starting a second burst while
            // this one runs.
            mCooldownTicks = 0f;
            mFireTicks = FIRE_TICKS;
            mWeapon.GetFireSoundEffect().Play();
        }

        private void EndFire()
        {
            if (!IsGlitched(THGlitchType.ADDRESS))
            {
                mSprite.PlayAnimation("TieFlighterClose");
                mSprite.QueueAnimation("TieFlighterIdle");
            }
            // Setting the cooldown arms the next automatic BeginFire, but that countdown only
            // ticks in the ATTRACT branch.
            mCooldownTicks = COOLDOWN_TICKS;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // The unscaled value is kept so the base update still gets real frames.
            float original_elapsed_frames = elapsedFrames;
            if (mIsAlive && !mPaused)
            {
                // One real frame becomes 1.25 frames for movement, wave, fire, cooldown and weapon
                // timing.
                elapsedFrames *= MOVEMENT_SPEED_BOOST;
                mTotalElapsedFrames += elapsedFrames;
                THCharacter targetPlayer = GetTargetOpponent();
                Vector2 heroPosition = targetPlayer.GetPosition();
                // The vector points from the flighter to the target.
                Vector2 vectorFromHeroToEnemy = heroPosition - mPosition;

                //ADDRESS CONTROLS
                if (IsGlitched(THGlitchType.ADDRESS))
                {
                    THInput input = THGame.mGame.mInput;
                    mVelocity = Vector2.Zero;
                    // Each held direction adds 1 on its axis, so a diagonal moves at about 1.41
                    // per frame.
                    if (input.ActionDown(THInputActions.Up))
                    {
                        mVelocity.Y -= 1;
                    }
                    if (input.ActionDown(THInputActions.Down))
                    {
                        mVelocity.Y += 1;
                    }
                    if (input.ActionDown(THInputActions.Left))
                    {
                        mVelocity.X -= 1;
                    }
                    if (input.ActionDown(THInputActions.Right))
                    {
                        mVelocity.X += 1;
                    }

                    THCollisionResults results;
                    THCollidable ccc = mSprite.GetLocalCollisionBounds();
                    // The collision box is widened to 44 units here, and in the ATTRACT branch,
                    // before tile physics.
                    ccc.mExtents.X = 22 * 2;
                    THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
mPosition, ccc.CreateBoundingRect(),
 mVelocity, elapsedFrames, false, out results);
                    mPosition = results.mNewPosition;

                    // A new burst can only start when none is in progress, and only on the frame
                    // Fire is pressed.
                    if (mFireTicks <= 0 && input.ActionDepressed(THInputActions.Fire))
                    {
                        BeginFire();
                    }
                }
                else
                {
                    // Aggro needs IDLE state, no damage stun and the target inside 192 units. It
                    // fires on the same frame.
                    if ((int)mState == (int)THTieFlighterState.IDLE
                        && mDamageStunFrames == 0 && vectorFromHeroToEnemy.Length() < AGGRO_RANGE)
                    {
                        mState = THTieFlighterState.ATTRACT;
                        BeginFire();
                    }

                    if (mState == THTieFlighterState.ATTRACT)
                    {
                        if (vectorFromHeroToEnemy != Vector2.Zero)
                        {
                            // The goal point is 96 units above the target, so the flighter hovers
                            // over it rather than at it.
                            vectorFromHeroToEnemy.Y -= ATTRACT_DISTANCE;
                            // Only the X part of the wave is used, giving a side-to-side sway of
                            // radius 32 around the goal.
                            Vector2 waveOffset = ComputeWaveMotion(mTotalElapsedFrames, 0, WAVE_PER_BEAT, WAVE_PER_BEAT, RADIUS, RADIUS);
                            vectorFromHeroToEnemy.X += waveOffset.X;
                            Vector2 normalizedVector = vectorFromHeroToEnemy;
                            normalizedVector.Normalize();
                            float max_length;
                            // If speed is already above MAX_SPEED, that speed becomes the cap, so
                            // acceleration can turn it but not grow it. At speed 1.95 plus a
                            // boosted step of 0.094, the result is capped at 2.
                            if (mVelocity != Vector2.Zero)
                            {
                                max_length = MathHelper.Max(MAX_SPEED, mVelocity.Length());
                            }
                            else
                            {
                                max_length = MAX_SPEED;
                            }
                            Vector2 appliedAcceleration = normalizedVector * ACCELERATION * elapsedFrames;
                            // Between 64 and 96 units from the goal neither branch runs, so the
                            // flighter coasts inside that band.
                            if (vectorFromHeroToEnemy.Length() >= ATTRACT_DISTANCE)
                            {
                                mVelocity += appliedAcceleration;
                            }
                            else if (vectorFromHeroToEnemy.Length() <= REPEL_DISTANCE)
                            {
                                mVelocity -= appliedAcceleration;
                            }
                            float tempLength = MathHelper.Min(max_length, mVelocity.Length());
                            // This guard keeps a zero velocity from being normalized.
                            if (tempLength != 0)
                            {
                                Vector2 temporaryNormalizedVelocity = Vector2.Normalize(mVelocity);
                                mVelocity = temporaryNormalizedVelocity * tempLength;
                            }
                        }
                        else
                        {
                            mVelocity = Vector2.Zero;
                        }

                        //Check to see if we ran into a wall
                        //@compare Similar to hero smushing
                        bool unspawn = false;

                        THCollisionResults results;
                        THCollidable local_collidable = mSprite.GetLocalCollisionBounds();
                        local_collidable.mExtents.X = 22 * 2;
                        unspawn = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                        mPosition, local_collidable.CreateBoundingRect(),
                        mVelocity, elapsedFrames,
                        false, out results);

                        if (unspawn)
                        {
                            // Speed is kept and moved onto the other axis with that axis's current
                            // sign. If that component is exactly 0, Math.Sign gives 0 and the
                            // flighter stops.
                            if ((results.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                            {
                                //we're hitting a wall, we should slide along it like we do when the player collides
                                //swap X and Y to do this
                                var temp_length = mVelocity.Length();
                                mVelocity.X = 0;
                                mVelocity.Y = Math.Sign(mVelocity.Y) * temp_length;
                            }
                            else if ((results.mCollisionDirs & (THCollisionDirs.Bottom | THCollisionDirs.Top)) != 0)
                            {
                                //we're hitting a floor/ceiling, we should slide along it like we do when the player collides
                                //swap X and Y to do this
                                var temp_length = mVelocity.Length();
                                mVelocity.Y = 0;
                                mVelocity.X = Math.Sign(mVelocity.X) * temp_length;
                            }
                        }

                        // The position always comes from the physics result, whether or not a tile
                        // was hit.
                        mPosition = results.mNewPosition;

                        // When the cooldown expires a new burst begins. The cooldown is 60 boosted
                        // frames, about 48 real frames.
                        if (mCooldownTicks > 0f)
                        {
                            mCooldownTicks -= elapsedFrames;
                            if (mCooldownTicks <= 0f)
                            {
                                BeginFire();
                            }
                        }
                    }
                }

                // The burst timer runs in both modes and clamps to 0 before EndFire.
                if (mFireTicks > 0f)
                {
                    mFireTicks -= elapsedFrames;
                    if (mFireTicks <= 0f)
                    {
                        mFireTicks = 0f;
                        EndFire();
                    }
                }

                bool weaponFiring = mFireTicks > 0f;
                Vector2 attachmentOffset = mSprite.GetAttachmentOffset(0);
                // The laser orientation is fixed at straight down, and the same angle is passed
                // for both of the weapon's angle arguments.
                Vector2 orientation = new Vector2(0, 1);
                float angle = THUtil.GetAngleFromVector(orientation);
                attachmentOffset += mPosition;
                mWeapon.Update(elapsedFrames, weaponFiring, this, attachmentOffset,
                                        attachmentOffset, Vector2.Zero, angle, angle, (SpriteEffects)0);
            }
            base.UpdateInternal(original_elapsed_frames);
        }

        public override void DrawWeapons(SpriteBatch spriteBatch, THCamera camera)
        {
            mWeapon.DrawFront(spriteBatch, camera);
        }
    }

}
