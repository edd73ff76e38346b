/*
 * A hero the player controls alongside the trace, which is fetched from gameplay. The constructor
 * builds its states, sounds and drill weapon, sets hit points from power nodes and starts in idle.
 * Deploy places it in the current room in the emerge state and makes it the gameplay hero.
 * ReturnToTrace, OnTraceDeath and TeleportTrace each deactivate the drill and hand the camera or
 * control back toward the trace. Each frame UpdateInternal copies input, handles the teleport and
 * return buttons, then runs the base update and the weapon. Both it and Draw do nothing while the
 * drone's recorded room differs from the current room.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THDrone : THHero
    {
        // States
        public THDroneEmergeState mEmergeState;
        public THDroneIdleState mIdleState;
        public THDroneRunState mRunState;
        public THDroneJumpState mJumpState;
        public THDroneWoundState mWoundState;
        public THDroneDeathState mDeathState;

        // Sounds
        public THSoundEffect mEmergeSound;
        public THSoundEffect mReturnToTraceSound;
        public THSoundEffect mTeleportSound;
        public THSoundEffect mErrorSound;

        /// <summary>
        /// The current weapon viewed as the drill, kept so the methods that leave the drone can
        /// call Deactivate on it.
        /// </summary>
        private THDroneDrill mDroneDrill;
        /// <summary>
        /// Fractional hit points built up by UpdateHPRegen; each payout leaves it below 1.
        /// </summary>
        private float mRegenCounter;

        public THDrone(ContentManager content, Vector2 position, THSaveData saveData)
            : base(content, position, saveData)
        {
            // Create states
            mEmergeState = new THDroneEmergeState();
            mIdleState = new THDroneIdleState();
            mRunState = new THDroneRunState();
            mJumpState = new THDroneJumpState();
            mWoundState = new THDroneWoundState();
            mDeathState = new THDroneDeathState();

            // Create Sounds
            mEmergeSound = THGame.mGame.mAudio.CreateSoundEffect("SpitbugSpawn", 2);
            mReturnToTraceSound = THGame.mGame.mAudio.CreateSoundEffect("DroneReturnToTrace", 1);
            mTeleportSound = THGame.mGame.mAudio.CreateSoundEffect("DroneTeleport", 1);
            mErrorSound = THGame.mGame.mAudio.CreateSoundEffect("DroneError", 2);
            mJumpSound = THGame.mGame.mAudio.CreateSoundEffect("DroneJump", 4);
            mLandSound = THGame.mGame.mAudio.CreateSoundEffect("DroneLand", 4);
            mWoundSound = THGame.mGame.mAudio.CreateSoundEffect("DroneWound");
            mDeathSound = THGame.mGame.mAudio.CreateSoundEffect("DroneDeath");

            // Max hit points
            mMaxHitPoints = saveData.GetEffectivePowerNodes() * 100;
            // Maximum is effective power nodes times 100, so 3 nodes give 300, and the drone
            // starts at full health.
            mHitPoints = mMaxHitPoints;

            // Sprite
            InitializeSprite(THGame.GetGameplay().GetContent(), "Drone", null);
            mSprite.SetPosition(position);
            mSprite.SetCameraFollowOffset(new Vector2(0, -4));

            // Weapons
            mWeapons = new List<THWeapon>();
            SetCurrentWeapon("DroneDrill");
            // Taken after SetCurrentWeapon, since it reads the weapon that call selected.
            mDroneDrill = mCurrentWeapon as THDroneDrill;
            mWeapons.Add(mCurrentWeapon);

            // Surface Effect
            mDefaultSurfaceEffect = THGame.GetGameplay().GetEffectsManager().GetSurfaceEffect("DroneDefault");
            mCurrentSurfaceEffect = mDefaultSurfaceEffect;

            // Set starting state
            mSprite.PlayAnimation("IdleAggro", true);
            // Set last because idle Init writes velocity through the drone, after the sprite and
            // weapon exist.
            mCurrentState = mIdleState.Init(this);
        }

        /// <summary>
        /// Brings the drone into the current room and hands it control. Without RecordCurrentRoom,
        /// UpdateInternal and Draw would keep returning early, because they compare the recorded
        /// names with the current room.
        /// </summary>
        internal void Deploy(Vector2 position, bool inFlight)
        {
            // Raises hit points to at least 1, so a drone deployed at 0 is not left with none.
            mHitPoints = Math.Max(mHitPoints, 1);
            mIsAlive = true;
            mIsDying = false;
            RecordCurrentRoom(THGame.GetGameplay().GetCurrentRoom().GetName(), THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName());
            SetPosition(position);

            // Emerge Init returns the jump state when inFlight, so the returned value becomes
            // current, not always mEmergeState.
            mCurrentState = mEmergeState.Init(this, inFlight);
            SetPaused(false);

            // Make current character
            THGame.GetGameplay().SetHero(this);

            // Ensure camera doesn't lag
            THGame.GetGameplay().GetCamera().Follow(GetSprite());
            // Following the sprite with gradual smoothing keeps the camera from trailing behind
            // the new position.
            THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);

            // Land effect
            THGame.GetGameplay().GetDrone().mLandSound.Play();
        }

        /// <summary>
        /// Cancels the drone back to the trace. Clearing mIsAlive makes CanFire and LeechDamage
        /// refuse, and the death state takes over. The hero is not switched here.
        /// </summary>
        internal void ReturnToTrace()
        {
            // Disable drill
            mDroneDrill.Deactivate();

            // No longer riding on a copter or anything
            SetGroundCreature(null);

            // Play sound
            mReturnToTraceSound.Play();

            // Pausing character
            mIsAlive = false;
            mSprite.PlayAnimation("ReturnToTrace", true);

            {
                // Both effects are centred on the world collision box rather than the sprite
                // origin.
                Vector2 position = mSprite.GetWorldCollisionBounds().GetCenter();
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("DroneSpriteExplosion", position, null, null, THAllegiance.NONE);
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("StaticDeathSpriteDistortion", position, null, null, THAllegiance.NONE);
            }

            // Death state
            SetState(mDeathState);
        }

        /// <summary>
        /// Like ReturnToTrace, but it pauses input instead of clearing mIsAlive and leaves the
        /// state unchanged. It then moves the camera to the trace with smoothing 30, makes the
        /// trace the hero and drops its force shield at once.
        /// </summary>
        internal void OnTraceDeath()
        {
            // Disable drill
            mDroneDrill.Deactivate();

            // No longer riding on a copter or anything
            SetGroundCreature(null);

            // Play sound
            mReturnToTraceSound.Play();

            // Pausing character
            mInput.SetPaused(true);
            mSprite.PlayAnimation("ReturnToTrace", true);

            {
                Vector2 position = mSprite.GetWorldCollisionBounds().GetCenter();
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("DroneSpriteExplosion", position, null, null, THAllegiance.NONE);
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("StaticDeathSpriteDistortion", position, null, null, THAllegiance.NONE);
            }

            // Ensure camera doesn't lag
            THGame.GetGameplay().GetCamera().SetPositionSmoothing(30.0f);
            THGame.GetGameplay().GetCamera().Follow(THGame.GetGameplay().GetTrace().GetSprite());
            THGame.GetGameplay().GetCamera().SetGradualDisablePositionSmooth(true);

            THGame.GetGameplay().SetHero(THGame.GetGameplay().GetTrace());
            THGame.GetGameplay().GetTrace().DisableForceShieldImmediate();
        }

        /// <summary>
        /// Moves the trace to the drone's spot if the trace's collision box fits there. A
        /// zero-motion collision test at the drone's position decides this. If it overlaps, the
        /// resolved position is accepted only when it is within 8 units and a second test there is
        /// clear. A push-out of 5 units passes the distance check, while 10 units fails and plays
        /// the error sound. The trace's flip is copied first and restored only on failure.
        /// </summary>
        internal void TeleportTrace()
        {
            // Determine whether the character can be placed at the drone's spot without overlapping geometry
            THTrace trace = THGame.GetGameplay().GetTrace();

            // We want the trace's facing to match the drone's, so temporarily set the flip
            Vector2 position = mPosition;
            SpriteEffects oldFlip = trace.mSprite.GetFlip();
            trace.mSprite.SetFlip(mSprite.GetFlip());

            THCollisionResults results = new THCollisionResults();
            THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
            THCollidable localCollisionBounds = trace.GetSprite().GetLocalCollisionBounds();
            THRectanglePhysics.ComputeCharacterVersusRoomCollision(trace, currentRoom, position, localCollisionBounds, Vector2.Zero, 1.0f, false, out results);
            bool allowTeleport = false;
            if (results.mCollisionDirs != THCollisionDirs.None)
            {
                // Try again
                float distance = (position - results.mNewPosition).Length();
                if (distance <= 8.0f)
                {
                    position = results.mNewPosition;
                    THRectanglePhysics.ComputeCharacterVersusRoomCollision(trace, currentRoom, position, localCollisionBounds, Vector2.Zero, 1.0f, false, out results);
                    if (results.mCollisionDirs == THCollisionDirs.None)
                    {
                        allowTeleport = true;
                    }
                }
            }
            else
            {
                // No collision!
                allowTeleport = true;
            }

            if (!allowTeleport)
            {
                // Restore flip and play error sound
                trace.mSprite.SetFlip(oldFlip);
                mErrorSound.Play();
                return;
            }

            // Disable drill
            mDroneDrill.Deactivate();

            // We can do the teleport

            // Effects to cover old drone location
            Vector2 oldDronePosition = trace.GetPosition();
            // oldDronePosition holds the trace's position before this move and is used below for
            // the teleport-out effect.
            trace.SetFacing(mFacing);
            trace.SetPosition(position);

            // No longer riding on a copter or anything
            SetGroundCreature(null);

            // Play sound
            mTeleportSound.Play();

            // Pausing character
            mSprite.PlayAnimation("ReturnToTrace", true);

            // Teleport-in effects use the trace's collision box after it has moved.
            Vector2 effectPosition = trace.GetWorldCollisionBounds().GetCenter();
            THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("DroneTeleportInExplosion", effectPosition, null, null, THAllegiance.NONE);
            THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("DroneTeleportInDistortion", effectPosition, null, null, THAllegiance.NONE);

            // The drone is frozen while riding in trace
            mVelocity = new Vector2(0, 0);
            // The drone stays paused with input paused until something else wakes it, such as
            // Deploy.
            SetPaused(true);
            SetInputPaused(true);

            // Ensure camera doesn't lag
            THGame.GetGameplay().mCamera.SetPositionSmoothing(0.0f);
            THGame.GetGameplay().mCamera.Follow(trace.GetSprite());

            // Trace is current character
            THGame.GetGameplay().SetHero(trace);
            trace.SetInputPaused(false);
            trace.ActivateForceShield(false);

            // Taking of your mount if you have one
            if (trace.GetGroundCreature() != null)
            {
                trace.OnCreatureDismount(trace.GetGroundCreature());
                trace.SetGroundCreature(null);
            }

            // Notify weapon
            THDroneGun droneGun = THGame.GetGameplay().GetWeaponFactory().GetWeapon("DroneGun") as THDroneGun;
            // The weapon factory's drone gun is told about the teleport.
            droneGun.OnTeleport();

            // The trace's recorded room decides the effects. If it matches, effects mark where the
            // trace was; if not, the trace's record is updated to this room.
            if ((trace.GetCurrentRoomName() == currentRoom.GetName()) &&
                (trace.GetCurrentAreaName() == currentRoom.GetAreaMap().GetName()))
            {
                // Still in old room, trace teleported from it
                localCollisionBounds.Translate(oldDronePosition);
                effectPosition = localCollisionBounds.GetCenter();
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("DroneTeleportOutExplosion", effectPosition, null, null, THAllegiance.NONE);
                THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion("DroneTeleportOutDistortion", effectPosition, null, null, THAllegiance.NONE);
            }
            else
            {
                // Moved to new room
                trace.RecordCurrentRoom(currentRoom.GetName(), currentRoom.GetAreaMap().GetName());
            }
        }

        /// <summary>
        /// Acts only on a living drone that is not already dying. It takes away its hit points
        /// through SubtractHitPoints, starts death and cancels back to the trace.
        /// </summary>
        public override void InstaKill()
        {
            if (mIsAlive && !IsDying())
            {
                SubtractHitPoints(mHitPoints);
                BeginDeath();
                ReturnToTrace();
            }
        }

        public override void RebuildInventory()
        {
            // Only the maximum is recomputed; current hit points are left as they are.
            mMaxHitPoints = mSaveData.GetEffectivePowerNodes() * 100;
        }

        public override float GetGravity()
        {
            // Gravity and the jump values below all come from save data, so upgrades change them
            // without touching the drone.
            return mSaveData.GetDroneGravity();
        }

        public override float GetJumpReleaseGravity()
        {
            return mSaveData.GetDroneJumpReleaseGravity();
        }

        public override float GetInitialJumpVelocity()
        {
            return mSaveData.GetDroneJumpVelocity();
        }

        public override void Die()
        {
            // Base class since this drone stuff will duplictae if done here
            base.Die();
        }

        public override bool CanFire()
        {
            // Firing needs all of these: alive, not paused, input not paused, a weapon, no damage
            // stun, and a state that allows it (emerge refuses). The cooldown must also not be
            // above 0.
            if (mIsAlive == false || mPaused == true || GetInputPaused() == true ||
                mCurrentWeapon == null || mDamageStunFrames != 0 || mCurrentState.CanFire() == false)
            {
                return false;
            }

            if (mWeaponCoolDown > 0)
            {
                return false;
            }

            return true;
        }

        public override THDamageResult LeechDamage(int damage)
        {
            // Damage is ignored while dead or invincible; otherwise it goes through the same
            // scaling as SubtractHitPoints.
            if (mIsAlive == false || mInvincibilityFrames > 0)
            {
                return THDamageResult.NONE;
            }

            SubtractHitPoints(damage);

            if (GetHitPoints() <= 0)
            {
                // At zero hit points the wound state starts with no direction and no knockback
                // flag, then death begins.
                mWoundState.Init(this, THCollisionDirs.None, false);
                mCurrentState = mWoundState;
                BeginDeath();
                return THDamageResult.DIED;
            }

            SetDamageFlashFrames(mMaxDamageFlashFrames);
            return THDamageResult.WOUNDED;
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults, THCollisionDirs collisionDir)
        {
            THDamageResult result = THDamageResult.NONE;
            // The drone cannot be hurt while emerging. Any other damage result plays Wound and
            // enters the wound state with the hit direction.
            if (mCurrentState != mEmergeState)
            {
                result = base.TakeDamage(weapon, attacker, ref collisionResults);
                if (result != THDamageResult.NONE)
                {
                    mSprite.PlayAnimation("Wound", true);
                    mWoundState.Init(this, collisionDir, true);
                    mCurrentState = mWoundState;
                }
            }
            return result;
        }
        public override void SubtractHitPoints(int damage)
        {
            // Damage is halved and scaled by difficulty, then truncated: 40 at multiplier 1.5
            // takes 30, and 3 at 1.0 takes 1 (1.5 truncated). Hit points never go below 0.
            mHitPoints -= (int)(damage * 0.5f * THGame.mGame.GetCurrentSave().GetEnemyDamageDifficultyMultiplier());
            if (mHitPoints < 0)
            {
                mHitPoints = 0;
            }
        }

        internal void UpdateHPRegen(float elapsedFrames)
        {
            // Regenerates half a point per frame. A counter of 0.8 after 3 frames becomes 2.3,
            // which adds 2 hit points and keeps 0.3.
            mRegenCounter += elapsedFrames * 0.5f;
            if (mRegenCounter >= 1.0f)
            {
                int count = (int)mRegenCounter;
                mRegenCounter %= 1.0f;
                AddHitPoints(count);
            }
        }

        protected override void UpdateUIInput()
        {
            // Each Menu press pushes a new pause-menu UI state. It is called only when no input
            // override is set.
            if (THGame.mGame.mInput.ActionDepressed(THInputActions.Menu))
            {
                THPauseMenuState pauseMenuState = new THPauseMenuState();
                THGame.mGame.AddUIState(pauseMenuState);
            }
        }

        public override bool TryingToUseTool()
        {
            // The Drone button counts as using a tool, in addition to whatever the base checks.
            if (mInput.ActionDepressed(THInputActions.Drone))
            {
                return true;
            }
            return base.TryingToUseTool();
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // When eaten by a creature, match position
            if (mSwallowCreature != null)
            {
                // While swallowed, the drone rides the creature at a fixed offset and skips input,
                // weapons and firing.
                mPosition = mSwallowCreature.GetPosition() + mSwallowCreatureDelta;
                base.UpdateInternal(elapsedFrames);
                return;
            }

            // Outside its recorded room the drone does nothing, not even the base update.
            if (mCurrentAreaName != THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName() ||
                mCurrentRoomName != THGame.GetGameplay().GetCurrentRoom().GetName())
            {
                // Not paused, just not around. No Inputs.
                return;
            }

            // While paused, input, cooldowns and aiming are skipped, but the sprite is kept
            // visible and the base update still animates it.
            if (mPaused == true)
            {
                // Bah, don't let animations stop
                mSprite.SetVisible(true);
            }
            else
            {
                if (mInput.GetPaused() == false)
                {
                    // An override input replaces the player's input and also skips the UI and the
                    // teleport and return buttons.
                    if (mInputOverride != null)
                    {
                        mInput.CopyStateFrom(mInputOverride);
                    }
                    else
                    {
                        mInput.CopyStateFrom(THGame.mGame.mInput);
                        UpdateUIInput();

                        // Teleport command
                        if (mInput.ActionDepressed(THInputActions.Drone) == true)
                        {
                            // Teleport needs DroneTeleport to be acquired. Because of the else-if,
                            // a Drone press also stops Grapple from being read on that frame, even
                            // when teleport is not yet acquired.
                            if (mSaveData.IsAcquired("DroneTeleport") == true)
                            {
                                TeleportTrace();
                            }
                        }
                        else if (mInput.ActionDepressed(THInputActions.Grapple) == true)
                        {
                            // Cancel back to trace
                            ReturnToTrace();
                        }
                    }
                }

                // Cooldowns, aiming and weapon triggers run only when the drone is not paused,
                // even if its input is paused.
                UpdateCoolDownAndInvincibility(elapsedFrames);

                UpdateAimingAndFacing(elapsedFrames);
                UpdateWeaponInputAndTriggers();
            }

            base.UpdateInternal(elapsedFrames);

            // The weapon updates after the base update, using this frame's CanFire, muzzle and aim
            // values.
            if (mCurrentWeapon.RequiresUpdate() == true)
            {
                mCurrentWeapon.Update(elapsedFrames, CanFire(), this, mMuzzlePos, mSmoothedMuzzlePos, mVelocity, mAimingAngle, mSmoothedAimingAngle, mAimingFlip);
            }

            // Firing happens last and only when neither the drone nor its input is paused.
            if (!mPaused && !mInput.GetPaused() && mFiredWeaponThisFrame)
            {
                FireWeapon();
            }
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            // Nothing is drawn while swallowed or while the drone is outside its recorded room,
            // matching the checks in UpdateInternal.
            if (mSwallowCreature != null)
            {
                return;
            }

            if (mCurrentAreaName != THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetName() ||
                mCurrentRoomName != THGame.GetGameplay().GetCurrentRoom().GetName())
            {
                // Not around
                return;
            }

            // WhiteFade is set on the effect before the batch begins, so the sprite is drawn with
            // the current fade.
            THGraphics.SetEffectParameter(effect, "WhiteFade", mWhiteFade);
            effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
            THGame.mGraphics.SetEffectViewport(effect, camera);
            // Point sampling with non-premultiplied blending is used for the sprite; the batch is
            // ended before the weapon's back layer is drawn.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            mSprite.Draw(spriteBatch);
            spriteBatch.End();

            if (mCurrentWeapon.RequiresUpdate() == true)
            {
                mCurrentWeapon.DrawBack(spriteBatch, camera);
            }
        }
    }
}
