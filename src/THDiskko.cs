/*
 * A Diskko floats idle until its target comes within 192 pixels while it is not stunned. It then
 * switches for good to an attract state: it weaves toward the target, holds 64 to 96 pixels away,
 * bounces off tiles and fires a rotating pair of lasers. Eight laser weapons, one per sprite
 * attachment point, are created up front. BeginFire starts a volley, the update steps through the
 * muzzles on a tick timer, and a cooldown follows before the next volley. Movement and timers use
 * elapsed frames scaled by 1.25, while the base update gets the unscaled value.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

#endregion

namespace WelveRex
{
    [THFactory(typeof(THDiskko))]
    class THDiskko : THCreature
    {
        // Constants

        private enum THDiskkoState
        {
            /// <summary>
            /// IDLE has no movement or firing; ATTRACT is entered once and never left.
            /// </summary>
            IDLE,
            ATTRACT
        };

        private const float WAVE_PER_BEAT = 0.25f;
        private static float RADIUS = 32.0f;
        private const float MAX_SPEED = 2.0f;
        private const float ACCELERATION = 0.075f;
        private const float AGGRO_RANGE = 192.0f;
        private const float ATTRACT_DISTANCE = 96.0f;
        private const float REPEL_DISTANCE = 64.0f;
        private const float BOUNCE_SPEED = 3.0f;
        private const float MOVEMENT_SPEED_BOOST = 1.25f;

        // Attack Phase
        private const int NUM_MUZZLES = 8;
        /// <summary>
        /// Ticks each muzzle stays current; a full volley over eight muzzles takes 8 × 17.3125 =
        /// 138.5 ticks.
        /// </summary>
        private const float TICKS_PER_MUZZLE = 17.3125f;
        /// <summary>
        /// Exactly two muzzle periods of rest between volleys.
        /// </summary>
        private const float COOLDOWN_TICKS = 34.625f;

        // Members

        private THDiskkoState mState;
        private THCreatureLaser[] mWeapons = new THCreatureLaser[NUM_MUZZLES];

        private int mCurrentMuzzle;
        /// <summary>
        /// A random rotation added to the muzzle index, so each volley starts its sweep at a
        /// different attachment point.
        /// </summary>
        private int mCurrentMuzzleOffset;
        private float mCooldownTicks;
        private float mMuzzleTicks;
        private float mTotalElapsedFrames;

        // Factory Methods

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Diskko", new THCreatureCreationDelegate(Create));
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject /* optional */, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THDiskko(content, creatureData, position);
        }

        // Core

        public THDiskko(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("DiskkoIdle", true);
            mSprite.SetLockToBeat(true);
            mSprite.SetTimeStretch(2.0f);

            mPosition = position;
            mSprite.SetPosition(position);

            mState = THDiskkoState.IDLE;

            // One laser per muzzle. Index i matches sprite attachment i used when firing, and
            // opposite indices i and i + 4 are given the same color below because they fire
            // together.
            for(int i = 0; i < mWeapons.Length; ++i)
            {
                mWeapons[i] = THGame.GetGameplay().GetWeaponFactory().CreateWeapon(content, "DiskkoLaser") as THCreatureLaser;
            }

            // Color the bullets
            mWeapons[0].mLaser.SetColor(Color.Red);
            mWeapons[4].mLaser.SetColor(Color.Red);
            mWeapons[1].mLaser.SetColor(Color.Magenta);
            mWeapons[5].mLaser.SetColor(Color.Magenta);
            mWeapons[2].mLaser.SetColor(Color.Blue);
            mWeapons[6].mLaser.SetColor(Color.Blue);
            mWeapons[3].mLaser.SetColor(Color.Cyan);
            mWeapons[7].mLaser.SetColor(Color.Cyan);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        public override void Shutdown()
        {
            // Releases each laser and clears its slot. UpdateInternal and DrawWeapons use the
            // slots without null checks, so neither may run after this.
            for (int i = 0; i < mWeapons.Length; ++i)
            {
                mWeapons[i].Shutdown();
                mWeapons[i] = null;
            }

            base.Shutdown();
        }

        private void BeginFire()
        {
            // A zero cooldown sends the update into the muzzle-stepping branch, and the muzzle
            // timer starts full so the first muzzle gets a whole period.
            mCooldownTicks = 0;
            mMuzzleTicks = TICKS_PER_MUZZLE;

            mCurrentMuzzle = 0;
            mCurrentMuzzleOffset = mRandom.Next(0, NUM_MUZZLES);

            if (mWeapons[0].GetFireSoundEffect() != null)
            {
                // Plays the first weapon's fire sound with a random argument in -0.5 to 0.5; all
                // muzzles share this one sound.
                mWeapons[0].GetFireSoundEffect().Play(THGame.mGame.GetDateTimeRandom().NextFloat(-0.5f, 0.5f));
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Kept so the base update runs on real time while movement and attack timers use the
            // boosted value.
            float realElapsedFrames = elapsedFrames;

            if (mIsAlive && !mPaused)
            {
                elapsedFrames *= MOVEMENT_SPEED_BOOST;

                mTotalElapsedFrames += elapsedFrames;

                THCharacter target = GetTargetOpponent();
                Vector2 targetPosition = target.GetPosition();

                // Calc acceleration vector
                Vector2 diff = targetPosition - mPosition;

                // Switch into attack mode when in range and no-longer being knocked back
                if (mState == THDiskkoState.IDLE && mDamageStunFrames == 0 && diff.Length() < AGGRO_RANGE)
                {
                    // Aggro needs mDamageStunFrames at zero, so a Diskko knocked back into range
                    // waits until its stun ends.
                    mSprite.PlayAnimation("DiskkoAggro", true);
                    mSprite.SetTimeStretch(1.0f);
                    mState = THDiskkoState.ATTRACT;

                    BeginFire();
                }

                // Attract to the player when combat has begun
                if (mState == THDiskkoState.ATTRACT)
                {
                    if(diff != Vector2.Zero)
                    {
                        // Only the X part of the wave is used, shifting the aim point sideways so
                        // the approach weaves instead of running straight.
                        Vector2 wave = THGameObject.ComputeWaveMotion(mTotalElapsedFrames, 0, WAVE_PER_BEAT, WAVE_PER_BEAT, RADIUS, RADIUS);

                        diff.X += wave.X;

                        Vector2 direction = diff;
                        direction.Normalize();

                        float maxSpeed;
                        if(mVelocity != Vector2.Zero)
                        {
                            // Speed above MAX_SPEED, for example from knockback, is kept rather
                            // than cut, but acceleration cannot raise it further.
                            maxSpeed = MathHelper.Max(MAX_SPEED, mVelocity.Length());
                        }
                        else
                        {
                            maxSpeed = MAX_SPEED;
                        }

                        Vector2 acceleration = direction * ACCELERATION * elapsedFrames;

                        // Between REPEL_DISTANCE and ATTRACT_DISTANCE (64 to 96 pixels), no
                        // acceleration is applied and the current velocity carries on.
                        if(diff.Length() >= ATTRACT_DISTANCE)
                        {
                            mVelocity += acceleration;
                        }
                        else if(diff.Length() <= REPEL_DISTANCE)
                        {
                            mVelocity -= acceleration;
                        }

                        float speed = MathHelper.Min(maxSpeed, mVelocity.Length());

                        if(speed != 0)
                        {
                            Vector2 normVelocity = Vector2.Normalize(mVelocity);
                            mVelocity = normVelocity * speed;
                        }
                    }
                    else
                    {
                        mVelocity = Vector2.Zero;
                    }

                    // bounce off wall if about to collide
                    bool collided = false;
                    THCollisionResults colResults;
                    collided = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out colResults);

                    if (collided)
                    {
                        // Puts the full speed onto the other axis, keeping that axis's sign. A
                        // side hit at (2, -1) becomes (0, -2.236). If the other component was
                        // zero, Math.Sign yields 0 and the Diskko stops.
                        if ((colResults.mCollisionDirs & (THCollisionDirs.Left | THCollisionDirs.Right)) != 0)
                        {
                            float speed = mVelocity.Length();
                            mVelocity.X = 0;
                            mVelocity.Y = Math.Sign(mVelocity.Y) * speed;
                        }
                        else if ((colResults.mCollisionDirs & (THCollisionDirs.Bottom | THCollisionDirs.Top)) != 0)
                        {
                            float speed = mVelocity.Length();
                            mVelocity.Y = 0;
                            mVelocity.X = Math.Sign(mVelocity.X) * speed;
                        }
                    }

                    // The collision result supplies the new position; there is no separate
                    // integration step in this branch.
                    mPosition = colResults.mNewPosition;

                    // Attack
                    bool isAtkMuzzle = false;

                    // After the last muzzle, the cooldown counts down. Reaching zero starts a new
                    // volley, and the block below runs in the same update.
                    if(mCooldownTicks > 0)
                    {
                        mCooldownTicks -= elapsedFrames;
                        if(mCooldownTicks <= 0)
                        {
                            BeginFire();
                        }
                    }

                    if(mCooldownTicks <= 0)
                    {
                        mMuzzleTicks -= elapsedFrames;

                        // When the timer drops below zero, it wraps by one period and the sweep
                        // moves on. No sound plays for the step that ends the volley.
                        if (mMuzzleTicks < 0)
                        {
                            mMuzzleTicks += TICKS_PER_MUZZLE;

                            ++mCurrentMuzzle;
                            if(mCurrentMuzzle < NUM_MUZZLES && mWeapons[0].GetFireSoundEffect() != null)
                            {
                                mWeapons[0].GetFireSoundEffect().Play(THGame.mGame.GetDateTimeRandom().NextFloat(-0.5f, 0.5f));
                            }
                        }

                        // Clamping to the last muzzle keeps the index valid for the firing loop
                        // while the cooldown runs.
                        if (mCurrentMuzzle >= NUM_MUZZLES)
                        {
                            mCurrentMuzzle = NUM_MUZZLES - 1;
                            mCooldownTicks = COOLDOWN_TICKS;

                            isAtkMuzzle = false;
                        }
                        // Only fire during the first half of each muzzle's cycle
                        else if (mMuzzleTicks > TICKS_PER_MUZZLE / 2.0f)
                        {
                            // With the 1.25 boost, the timer starts at 17.3125 and stays above
                            // 8.65625 for six updates. Each pair therefore fires for six updates
                            // and then holds fire for the rest of its period.
                            isAtkMuzzle = true;
                        }
                    }

                    // shoot
                    bool firing;
                    int currentMuzzle;
                    Vector2 laserPos;
                    for (int i = 0; i < mWeapons.Length; ++i)
                    {
                        firing = false;
                        // The muzzle is rotated by the volley's random offset. With offset 5 and
                        // muzzle 3, (3 + 5) % 8 = 0, so weapons 0 and 4 fire.
                        currentMuzzle = (mCurrentMuzzle + mCurrentMuzzleOffset) % NUM_MUZZLES;

                        if(isAtkMuzzle)
                        {
                            // If we're on an attack muzzle, fire it and the one opposite it
                            if(i == currentMuzzle || i == ((currentMuzzle + (NUM_MUZZLES / 2)) % NUM_MUZZLES))
                            {
                                firing = true;
                            }
                        }

                        // Attachment offsets are relative to the body's center, so each laser
                        // points straight outward along its own offset.
                        laserPos = mSprite.GetAttachmentOffset(i);

                        Vector2 direction = Vector2.Normalize(laserPos);
                        float angle = THUtil.GetAngleFromVector(direction);
                        laserPos += mPosition;

                        // Every weapon is updated each frame, firing or not, so lasers outside the
                        // current pair still advance.
                        mWeapons[i].Update(elapsedFrames, firing, this, laserPos, laserPos, Vector2.Zero, angle, angle, SpriteEffects.None);
                    }
                }
            }

            base.UpdateInternal(realElapsedFrames);
        }

        public override void DrawWeapons(SpriteBatch spriteBatch, THCamera camera)
        {
            for (int i = 0; i < mWeapons.Length; ++i)
            {
                // Draws all eight lasers in index order.
                mWeapons[i].DrawFront(spriteBatch, camera);
            }
        }
    }
}
