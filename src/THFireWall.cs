/*
 * Fires a projectile that flies under gravity until it hits a wall or a character. It then hides
 * its sprite and starts a "FireWall" particle spawner, whose emission rises and falls over
 * BURN_FRAMES before the projectile dies and removes the spawner. On bursting, the projectile
 * hands the spawner's particle buffer to its THFireWall weapon. The weapon keeps updating while
 * those particles live and applies their damage each frame. THFireWall registers itself with the
 * weapon factory under "FireWall".
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;


namespace WelveRex
{
    class THFireWallProjectile : THProjectile
    {
        public const float BURN_FRAMES = 10.0f;

        /// <summary>
        /// Stays null until the projectile bursts, which is why OnRoomExit checks it.
        /// </summary>
        THParticleSpawner mCentralSpawner;
        bool mBurst;
        float mFrameCount;

        public THFireWallProjectile(THCharacter character, THAllegiance allegiance, THWeapon weapon, Vector2 position, float angle, Vector4 tint, bool angleAligned)
            : base(character, allegiance, weapon, position, angle, tint, angleAligned)
        {
        }

        /// <summary>
        /// Removes the spawner from the particle manager when leaving the room, but only if a burst
        /// created one.
        /// </summary>
        public override void OnRoomExit()
        {
            base.OnRoomExit();

            if (mCentralSpawner != null)
            {
                THParticleManager manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                manager.RemoveSpawner(mCentralSpawner);
            }
        }

        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);

            if (!mIsAlive)
            {
                return;
            }

            // Flight phase: the projectile moves and is tested against the tile map and characters
            // until one of them triggers a burst.
            if (!mBurst)
            {
                // effectively, move along the wall at the correct velocity
                bool keepSearching = !mRenderedOnce;
                THCollisionResults collisionResults = new
                    THCollisionResults(mPosition, mVelocity, elapsedFrames, THCollisionDirs.None);
                // keepSearching is true only until the projectile has been rendered once. The
                // weapon's damage type mask is passed to the collision test.
                bool hitWall = THPhysics.ComputeMovingPointCollision(mPosition, mVelocity, elapsedFrames,
                    THGame.GetGameplay().GetCurrentTileMap(), keepSearching, true, true,
                    mWeapon.GetDamageTypeMask(), out collisionResults);
                // On a wall hit the projectile stops and snaps to the collision point, and gravity
                // is not applied that frame.
                if (hitWall)
                {
                    mVelocity = Vector2.Zero;
                    mBurst = true;
                    mPosition = collisionResults.mCollisionPos;
                }
                else
                {
                    mPosition = collisionResults.mNewPosition;

                    // Gravity is added after the move, then the speed is clamped while the
                    // direction is kept. For example, (3, 4) has speed 5, and with a maximum of
                    // 2.5 it becomes (1.5, 2).
                    float delta = mWeapon.mWeaponData.mGravity * elapsedFrames;
                    mVelocity.Y += delta;
                    float speed = mVelocity.Length();
                    if (speed != 0 && speed > mWeapon.mWeaponData.mMaxProjectileSpeed)
                    {
                        Vector2 direction = mVelocity / speed;

                        speed = mWeapon.mWeaponData.mMaxProjectileSpeed;
                        mVelocity = direction * speed;
                    }
                }

                THCollisionResults collisionResults2 = new THCollisionResults();
                // A character hit also triggers the burst, checked on the same frame as the wall
                // test, so either one can cause it.
                if (mWeapon.ComputeCharacterCollisionAndDamage(mCharacter, mAllegiance, mSprite.GetWorldCollisionBounds(),
                    ref collisionResults2))
                {
                    mBurst = true;
                }


                // This setup runs once, on the frame mBurst first turns true, because later frames
                // take the burn branch.
                if (mBurst)
                {
                    THGame.mGame.mAudio.mFireWallSound.Play();

                    mSprite.SetVisible(false);
                    mFrameCount = BURN_FRAMES;

                    THParticleManager manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                    mCentralSpawner = manager.AllocateSpawner(THGame.GetGameplay().GetContent(), manager.GetSpawnerData("FireWall"), THGame.mGame.GetSpriteEffect());

                    // The cast assumes the owning weapon is a THFireWall. Each burst replaces the
                    // buffer the weapon tracks.
                    THFireWall fireWall = (THFireWall)mWeapon;
                    fireWall.SetParticleBuffer(mCentralSpawner.GetBuffer());
                    mCentralSpawner.SetPosition(mPosition);
                    mCentralSpawner.SetRotation(-MathHelper.PiOver2);
                    // Emission starts at zero, and the burn branch then ramps it along a sine
                    // curve.
                    mCentralSpawner.SetEmissionScale(0.0f);
                    mCentralSpawner.SetAdditionalMaxAge(mWeapon.GetParticleAdditionalLifeSpan());
                    mCentralSpawner.SetAdditionalScale(mWeapon.GetParticleAdditionalScale());
                }
            }
            else
            {
                mFrameCount -= elapsedFrames;

                if (mFrameCount <= 0.0f)
                {
                    // Once the burn time runs out, the projectile dies and removes its spawner in
                    // the same step.
                    Die();
                    THParticleManager manager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                    manager.RemoveSpawner(mCentralSpawner);
                }
                else
                {
                    // As mFrameCount falls from 10 to 0, scalar falls from π to 0. The emission
                    // therefore follows sin, which is about 0.71 at 7.5 frames, peaks at 1 at 5
                    // frames and drops back toward 0.
                    float scalar = mFrameCount / BURN_FRAMES;
                    scalar *= (float)Math.PI;

                    mCentralSpawner.SetEmissionScale((float)Math.Sin(scalar));
                }
            }
        }
    }

    [THFactory(typeof(THFireWall))]
    class THFireWall : THWeapon
    {
        THParticleBuffer mParticleBuffer;

        public static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("FireWall", THFireWall.Create);
        }

        public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THFireWall(content, weaponData, spriteData, texture);
        }

        public THFireWall(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
        }

        /// <summary>
        /// Only the latest buffer is kept, so earlier bursts no longer drive RequiresUpdate or
        /// damage here.
        /// </summary>
        internal void SetParticleBuffer(THParticleBuffer buffer)
        {
            mParticleBuffer = buffer;
        }

        public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            return new THFireWallProjectile(character, allegiance, this, position, angle, GetProjectileTint(), mWeaponData.mAngleAligned);
        }

        // the order of these tests is important so don't collapse it!
        public override bool RequiresUpdate()
        {
            // Keeps updating after unequip for as long as the latest burst's particles are alive,
            // so their damage still applies.
            if (IsEquipped())
            {
                return true;
            }

            if (mParticleBuffer != null && mParticleBuffer.GetAliveCount() > 0)
            {
                return true;
            }

            return false;
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity,
            float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            bool active = false;

            // Damage comes only from the live particle buffer, with a factor of 0.90, and the
            // return value reports particle activity rather than input.
            if (mParticleBuffer != null)
            {
                if (mParticleBuffer.GetAliveCount() > 0)
                {
                     mParticleBuffer.ComputeDamage(character, this, 0.90f);
                     active = true;
                }
            }

            return active;
        }
    }
}
