/*
 * Implements a weapon that launches the drone as a projectile, flies it under gravity with the
 * camera following, and then tries to deploy the drone where it stops. THDroneGun decides when
 * firing is allowed and creates a new THDroneGunProjectile for each shot. The projectile pauses
 * Trace's input while it flies. Each Update it moves, then ends on a terrain hit or a Drone action
 * press, and either deploys the drone at its bottom centre or returns the camera and input to
 * Trace. When the projectile dies it calls OnProjectileDeath, which clears mLastProjectile so the
 * gun can fire and be unequipped again.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THDroneGunProjectile : THProjectile
    {
        /// <summary>
        /// When set, Update skips movement and Draw hides the sprite. Fire resets it to false.
        /// </summary>
        bool mSwallowed;
        /// <summary>
        /// Keeps a held Drone action from ending the flight on the first Update. It is cleared at
        /// the end of the first Update that runs the flight logic.
        /// </summary>
        bool mIsFirstFrame = true;

        public THDroneGunProjectile(THWeapon weapon)
            : base(weapon)
        {
        }

        public override void Fire(THCharacter character, THAllegiance allegiance, Vector2 position, float angle)
        {
            base.Fire(character, allegiance, position, angle);
            // Both flags are reset on every Fire, not only by their initialisers.
            mIsFirstFrame = true;
            mSwallowed = false;
            THGame.GetGameplay().GetDrone().GetSprite().PlayAnimation("Emerge", true);
            // The camera tracks the projectile with smoothing 30. Trace's input is cleared and
            // paused for the flight; the failed-deploy branch of Update is where this code
            // unpauses it.
            THGame.GetGameplay().GetCamera().SetPositionSmoothing(30.0f);
            THGame.GetGameplay().GetCamera().Follow(mSprite);
            THGame.GetGameplay().GetTrace().mInput.Clear();
            THGame.GetGameplay().GetTrace().SetInputPaused(true);
        }

        /// <summary>
        /// Passing true keeps input paused and raises the force shield. Passing false only clears
        /// the flag and leaves input and shield unchanged.
        /// </summary>
        internal void SetSwallowed(bool onoff)
        {
            mSwallowed = onoff;
            if (onoff)
            {
                THGame.GetGameplay().GetTrace().SetInputPaused(true);                       
                THGame.GetGameplay().GetTrace().ActivateForceShield(true);
            }
        }

        public override void Die()
        {
            base.Die();
            // Clearing mLastProjectile through the weapon lets CanFire, Fire and CanUnequip
            // succeed again.
            THGame.GetGameplay().GetTrace().SetDroneFiring(false);
            ((THDroneGun)mWeapon).OnProjectileDeath();
        }

        public override void Update(float elapsedFrames)
        {
            base.Update(elapsedFrames);

            THTrace Trace = THGame.GetGameplay().GetTrace();
            // If Trace dies mid-flight, the camera returns to Trace, the shield drops at once, and
            // the projectile dies without deploying the drone.
            if (!Trace.IsAlive())
            {
                THGame.GetGameplay().GetCamera().SetPositionSmoothing(30.0f);
                THGame.GetGameplay().GetCamera().Follow(THGame.GetGameplay().GetTrace().GetSprite());
                THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);
                if (THGame.GetGameplay().GetTrace().ForceShieldActive())
                {
                    THGame.GetGameplay().GetTrace().DisableForceShieldImmediate();
                }
                Die();
                return;
            }

            // Mirrors the projectile's alive state onto Trace every frame.
            Trace.SetDroneFiring(mIsAlive);

            if (mIsAlive && !mSwallowed)
            {
                THDrone Drone = THGame.GetGameplay().GetDrone();

                bool IsCollision = false;

                THCollisionResults results;

                bool MovingCollision = false;

                // Before the first render, movement is tested as a point against the tile map.
                // After that it is tested as a rectangle against the room, using the drone's
                // collision rules and the projectile sprite's bounds. Either test fills results,
                // whose new position and velocity are applied below.
                if (!mRenderedOnce)
                {
                    bool FirstFrame = true;
                    results = new THCollisionResults(mPosition, mVelocity, elapsedFrames, THCollisionDirs.None);
                    MovingCollision = THPhysics.ComputeMovingPointCollision(mPosition, mVelocity, elapsedFrames,
                                                                        THGame.GetGameplay().GetCurrentTileMap(),
                                                                        FirstFrame, true, true, mWeapon.GetDamageTypeMask(), out results);
                }
                else
                {
                    MovingCollision = THRectanglePhysics.ComputeCharacterVersusRoomCollision(Drone, THGame.GetGameplay().GetCurrentRoom(),
                                                                        mPosition, mSprite.GetLocalCollisionBounds(),
                                                                        mVelocity, elapsedFrames, false, out results);
                }

                mPosition = results.mNewPosition;
                mVelocity = results.mNewVelocity;

                mSprite.SetPosition(mPosition);
                
                // Taken after the move and before any velocity change. It is the candidate point
                // where the drone will be deployed.
                Vector2 BottomCenter = mSprite.GetWorldCollisionBounds().CreateBoundingRect().GetBottomCenter();

                THGame.GetGameplay().GetCurrentRoom().UpdateCameraBoundsAgainst(mSprite);

                bool ForcedUp = false;
                // There are three outcomes. A terrain hit stops the projectile and triggers
                // deployment. A Drone action press after the first frame triggers deployment in
                // mid-air. Otherwise gravity is applied and the speed is clamped.
                if (MovingCollision)
                {
                    mVelocity = Vector2.Zero;
                    IsCollision = true;
                }
                else if (!mIsFirstFrame && THGame.mGame.mInput.ActionDepressed(THInputActions.Drone))
                {
                    IsCollision = true;
                }
                else
                {
                    // Example: with gravity 0.2 and elapsedFrames 1, Y velocity grows by 0.2. With
                    // velocity (6,8), whose length is 10, and a maximum speed of 5, the vector is
                    // rescaled to (3,4). The non-zero test keeps the division safe from a zero
                    // length.
                    float Gravity = mWeapon.mWeaponData.mGravity * elapsedFrames;
                    mVelocity.Y += Gravity;
                    float VelLength = mVelocity.Length();
                    
                    if(VelLength != 0 && (VelLength > mWeapon.mWeaponData.mMaxProjectileSpeed))
                    {
                        Vector2 temp = mVelocity / VelLength;
                        VelLength = mWeapon.mWeaponData.mMaxProjectileSpeed;
                        mVelocity = temp * VelLength;
                    }
                    
                }

                THCollisionResults EnemyResult = new THCollisionResults();
                // Enemy collision and damage are checked every frame the projectile flies, whether
                // or not it collided.
                mWeapon.ComputeCharacterCollisionAndDamage(mCharacter, mAllegiance, mSprite.GetWorldCollisionBounds(), ref EnemyResult);
                if (IsCollision)
                {
                    Drone.GetSprite().PlayAnimation("Emerge", true);
                    results = new THCollisionResults();
                    // Tests the drone's own bounds at BottomCenter with zero velocity. No contact
                    // means the spot is valid. On contact, the pushed-out position is accepted
                    // only if it is within 8 units and a second test there finds no contact. For
                    // example, a push of 5 is retried, while a push of 12 is rejected.
                    THRectanglePhysics.ComputeCharacterVersusRoomCollision(Drone, THGame.GetGameplay().GetCurrentRoom(),
                                                                        BottomCenter, Drone.GetSprite().GetLocalCollisionBounds(),
                                                                        Vector2.Zero, elapsedFrames, false, out results);
                    bool Valid = false;
                    if (results.mCollisionDirs != THCollisionDirs.None)
                    {
                        float Dist = (BottomCenter - results.mNewPosition).Length();

                        if (Dist <= 8.0f)
                        {
                            BottomCenter = results.mNewPosition;
                            THRectanglePhysics.ComputeCharacterVersusRoomCollision(Drone, THGame.GetGameplay().GetCurrentRoom(),
                                                                        BottomCenter, Drone.GetSprite().GetLocalCollisionBounds(),
                                                                        Vector2.Zero, elapsedFrames, false, out results);
                            if (results.mCollisionDirs == THCollisionDirs.None)
                                Valid = true;
                        }
                    }
                    else
                    {
                        Valid = true;
                    }

                    if (Valid)
                    {
                        int YAdjustment;
                        // ElevateToTerrain returning false marks the deploy as forced up, and that
                        // flag is passed to Deploy.
                        if (!THRectanglePhysics.ElevateToTerrain(THGame.GetGameplay().GetCurrentRoom(), ref BottomCenter, Drone.mSprite.GetLocalCollisionBounds().CreateBoundingRect(), true, true, out YAdjustment, Drone))
                        {
                            ForcedUp = true;
                        }

                        // Input stays paused and the shield stays up while the drone deploys.
                        Trace.SetInputPaused(true);
                        if (!Trace.ForceShieldActive())
                        {
                            Trace.ActivateForceShield(true);
                        }
                        Drone.Deploy(BottomCenter, ForcedUp);
                    }
                    else
                    {
                        // Deployment failed: a ping plays, the camera returns to Trace, and input
                        // and shield are restored.
                        THGame.mGame.mAudio.mMetallicPingSound.Play();
                        THGame.GetGameplay().GetCamera().SetPositionSmoothing(30.0f);
                        THGame.GetGameplay().GetCamera().Follow(THGame.GetGameplay().GetTrace().GetSprite());
                        THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);
                        if (THGame.GetGameplay().GetTrace().GetInputPaused())
                        {
                            THGame.GetGameplay().GetTrace().SetInputPaused(false);
                        }

                        if (THGame.GetGameplay().GetTrace().ForceShieldActive())
                        {
                            THGame.GetGameplay().GetTrace().ActivateForceShield(false);
                        }
                    }
                    // Dies in both branches, so each shot gets exactly one deployment attempt.
                    Die();
                }

                mIsFirstFrame = false;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn while swallowed.
            if (!mSwallowed)
                base.Draw(spriteBatch);
        }
    }

    [THFactoryAttribute(typeof(THDroneGun))]
    class THDroneGun : THWeapon
    {
        /// <summary>
        /// Measured in the same units as the elapsedFrames value that Update subtracts.
        /// </summary>
        const float TELEPORT_COOLDOWN_TICKS = 75.0f;

        /// <summary>
        /// Zero means no cooldown is running. Equip and Unequip reset it to zero.
        /// </summary>
        float mCoolDown;

        public static void AddToFactory()
        {
            // The weapon factory finds this weapon under the "DroneGun" key.
            THWeaponFactory.AddDelegate("DroneGun", Create);
        }

        public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THDroneGun(content, weaponData, spriteData, texture);
        }

        public THDroneGun(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
        }

        public override bool CanFire()
        {
            // Normal rule: firing needs no cooldown, no live projectile, the drone not acting as
            // the active hero, and mBiofluxVisions off.
            bool CanFire = mCoolDown == 0.0f && mLastProjectile == null && !THGame.GetGameplay().GetDrone().GetIsActiveHero() && !THGame.mGame.GetCurrentSave().mBiofluxVisions;

            // In a randomizer save with mBiofluxVisions on, outside "Area6", this forces true.
            // That overrides the cooldown and live-projectile checks above.
            if (THGame.mGame.GetCurrentSave().mIsRandomizer && THGame.mGame.GetCurrentSave().mBiofluxVisions && THGame.GetGameplay().GetCurrentArea().GetName() != "Area6")
            {
                CanFire = true;
            }

            bool bossDead = false;
            if (CanFire)
            {
                // In a Boss room, firing is allowed only once the boss is dead or absent. In a
                // FinalBoss room it is never allowed.
                THRoomType RoomType = THGame.GetGameplay().GetCurrentRoom().GetRoomType();
                if (RoomType == THRoomType.Boss)
                {
                    THBoss CurrentBoss = THGame.GetGameplay().GetCurrentRoom().GetBoss();
                    if (CurrentBoss != null)
                    {
                        bossDead = !CurrentBoss.IsAlive();
                    }
                    else
                    {
                        bossDead = true;
                    }
                    CanFire = bossDead;
                }
                else if (RoomType == THRoomType.FinalBoss)
                {
                    CanFire = false;
                }
            }

            return CanFire;
        }

        internal void OnTeleport()
        {
            // Starts the cooldown that Update counts down and that blocks CanFire until it reaches
            // zero.
            mCoolDown = TELEPORT_COOLDOWN_TICKS;
        }

        internal void OnProjectileDeath()
        {
            // Called from the projectile's Die.
            mLastProjectile = null;
        }

        public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            // A new projectile object is created for every shot.
            THProjectile projectile = new THDroneGunProjectile(this);
            projectile.Fire(character, allegiance, position, angle);
            return projectile;
        }

        public override void Fire(THCharacter character, THBaseSprite weaponSprite, Vector2 position, string muzzleName, THAllegiance allegiance, float angle)
        {
            // Ignores fire requests while a projectile is still alive.
            if (mLastProjectile == null)
            {
                base.Fire(character, weaponSprite, position, muzzleName, allegiance, angle);
            }
        }

        public override bool RequiresUpdate()
        {
            // The weapon updates only while equipped, so the cooldown does not tick while it is
            // unequipped.
            return IsEquipped();
        }

        public override void Equip()
        {
            mCoolDown = 0.0f;
            base.Equip();
        }

        public override void Unequip()
        {
            mCoolDown = 0.0f;
            base.Unequip();
        }

        public override bool CanUnequip()
        {
            // The gun cannot be unequipped while the drone is in flight.
            if (mLastProjectile != null)
                return false;

            return base.CanUnequip();
        }

        public override float GetProjectileSpeed()
        {
            // Example: enhanced launch gives 6. With a cheat multiplier of 1.5 the result is 9;
            // without enhanced launch it is 3 × 1.5 = 4.5.
            float ProjectileSpeed = (THGame.mGame.GetCurrentSave().GetEnhancedLaunch()) ? 6.0f : 3.0f;
            return ProjectileSpeed * THGame.mGame.GetCurrentSave().GetCheatValues().mDroneLaunchSpeed;
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            if (mCoolDown > 0.0f)
            {
                // Example: a cooldown of 0.5 with elapsedFrames 2 drops to -1.5. It is then
                // clamped to 0 and the cool-off sound plays once.
                mCoolDown -= elapsedFrames;
                if (mCoolDown <= 0.0f)
                {
                    THGame.mGame.mAudio.mOverclockCooloffSound.Play();
                    mCoolDown = 0.0f;
                }
            }

            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            // Returns false whatever the base Update returned.
            return false;
        }
    }
}
