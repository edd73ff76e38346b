/*
 * Runs a ground creature through a five-state machine: it idles, turns around, patrols in the new
 * direction, and goes back to idle at a wall, at a drop, or when the patrol timer ends. When the
 * hero is close and in front, or a wound lands from the front, it turns to face away and hides,
 * venting gas from three particle spawners placed at sprite attachment points. The constructor
 * allocates the spawners once. Each update runs a damage pass on them with the DrometonGas weapon,
 * and they are handed back to the particle manager on death or room deactivation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveRex
{
    [THFactory(typeof(THDrometon))]
    class THDrometon : THCreature
    {
        /// <summary>
        /// Hide trigger box around the center offset: |dx| ≤ 128 and |dy| ≤ 48 are tested
        /// separately, so a hero 100 px ahead and 50 px up does not trigger it.
        /// </summary>
        private const float AGGRO_RANGE_X = 128f;
        private const float AGGRO_RANGE_Y = 48f;
        /// <summary>
        /// Pixels per frame; multiplied by elapsedFrames when the run step is applied.
        /// </summary>
        private const float RUN_SPEED = 1.5f;
        private const float ATTACK_PERIOD = 24f;
        private const float IDLE_FRAMES = 64f;
        private const float COOLDOWN_FRAMES = 40f;
        /// <summary>
        /// Patrol lasts 120 frames and a hide lasts 180 frames.
        /// </summary>
        private const float PATROL_TICKS = 2 * 60;
        private const float HIDE_TICKS = 3 * 60;
        /// <summary>
        /// The hide loop and ExitHide index mSpawners by this constant, and the three fan-out
        /// rotations assume exactly three entries.
        /// </summary>
        private const int NUM_SPAWNERS = 3;

        /// <summary>
        /// The constructor overwrites this initializer, so every instance starts in IDLE.
        /// </summary>
        THDrometonState mState = THDrometonState.RUN;
        float mPatrolFrames;
        float mIdleFrames;
        /// <summary>
        /// Starts at 0, so a new Drometon can hide on its first update; only TryToEnterHide
        /// decrements it, so it runs down only in IDLE and RUN.
        /// </summary>
        float mCooldownFrames;

        float mHideFrames;
        List<THParticleSpawner> mSpawners;
        THWeapon mWeapon;
        THSoundEffect mSteamSound;
        THSoundEffect mGallopSound;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Drometon", THDrometon.Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THDrometon(content, creatureData, position, mapObject);
        }

        public THDrometon(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            : base(content, creatureData, position)
        {
            // mIdleFrames is still 0 here, so the first idle update turns around at once unless a
            // hide starts.
            this.mState = THDrometonState.IDLE;
            this.mSprite.PlayAnimation("DrometonIdle", true);

            // A missing map object, or one without a horizontal flip, leaves the creature facing
            // left.
            if (mapObject != null && mapObject.mFlipH)
            {
                this.mFacing = THFacingDirs.Right;
            }
            else
            {
                this.mFacing = THFacingDirs.Left;
            }
            this.mSprite.SetPosition(position);

            this.mSpawners = new List<THParticleSpawner>();
            THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            for (int i = 0; i < NUM_SPAWNERS; i++)
            {
                // Emission scale starts at 0 so no gas shows until the HIDE case raises it.
                THParticleSpawner spawner = particleManager.AllocateSpawner(content, particleManager.GetSpawnerData("DrometonGas"), THGame.mGame.GetSpriteEffect());
                mSpawners.Add(spawner);
                spawner.SetEmissionScale(0f);
            }

            this.mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("DrometonGas");

            this.mSteamSound = this.GetAdditionalSound("Steam");
            this.mGallopSound = this.GetAdditionalSound("Gallop");
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            THDamageResult result = base.TakeDamage(weapon, attacker, ref collisionResults);

            // A wound taken while already hiding or turning to hide does not restart the turn.
            if (result == THDamageResult.WOUNDED && this.mState != THDrometonState.HIDE && this.mState != THDrometonState.TURNTOHIDE)
            {
                THCollidable worldCollisionBounds = THGame.GetGameplay().GetHero().GetWorldCollisionBounds();
                Vector2 enemyDistance = worldCollisionBounds.GetCenter() - this.GetWorldCollisionBounds().GetCenter();
                // Positive X means the hero is to the right, so this passes only when the creature
                // faces the hero; the turn then flips it to face away.
                if ((enemyDistance.X > 0 && this.mFacing == THFacingDirs.Right) ||
                    (enemyDistance.X < 0 && this.mFacing == THFacingDirs.Left))
                {
                    // take cover behind our shield when hurt
                    this.EnterTurnToHide();
                }
            }
            return result;
        }

        public override void Die()
        {
            THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            for (int i = 0; i < this.mSpawners.Count; i++)
            {
                particleManager.RemoveSpawner(this.mSpawners[i]);
            }
            base.Die();
        }

        public override void OnRoomDeactivate()
        {
            base.OnRoomDeactivate();

            THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            for (int i = 0; i < this.mSpawners.Count; i++)
            {
                particleManager.RemoveSpawner(this.mSpawners[i]);
            }
        }

        private void EnterIdle(float frames)
        {
            this.mSprite.PlayAnimation("DrometonIdle", true);
            this.mState = THDrometonState.IDLE;
            this.mIdleFrames = frames;
        }

        private void EnterTurn()
        {
            this.mSprite.PlayAnimation("DrometonTurn", true);
            this.mState = THDrometonState.TURN;
        }

        private void EnterTurnToHide()
        {
            this.mState = THDrometonState.TURNTOHIDE;
            this.mSprite.PlayAnimation("DrometonTurn", true);
        }

        private void EnterHide()
        {
            // The HIDE case counts this down, and the steam sound plays until ExitHide stops it.
            this.mHideFrames = HIDE_TICKS;
            this.mState = THDrometonState.HIDE;
            this.mSprite.PlayAnimation("DrometonHide", true);
            this.mSteamSound.Play();
        }

        private void ExitHide()
        {
            // Sets IDLE directly instead of through EnterIdle so the unhide animation plays first
            // with idle queued after it; the 40-frame cooldown blocks an instant re-hide, and the
            // 64 idle frames then lead to a turn.
            this.mSprite.PlayAnimation("DrometonUnhide", true);
            this.mSprite.QueueAnimation("DrometonIdle", 0);
            this.mCooldownFrames = COOLDOWN_FRAMES;
            this.mState = THDrometonState.IDLE;
            this.mIdleFrames = IDLE_FRAMES;
            this.mSteamSound.Stop();
            for (int i = 0; i < NUM_SPAWNERS; i++)
            {
                this.mSpawners[i].SetEmissionScale(0f);
            }
        }

        private void EnterRun()
        {
            this.mState = THDrometonState.RUN;
            // Each run restarts the patrol timer, so every patrol lasts at most 120 frames.
            this.mPatrolFrames = PATROL_TICKS;
            this.mSprite.PlayAnimation("DrometonCharge", true);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);
        }

        public override int GetHardness()
        {
            // The ADDRESS glitch type, matched by exact equality, drops hardness to 0 and speeds
            // the creature up by 25% in GetSpeedFactor.
            if (this.mGlitchTypes == THGlitchType.ADDRESS)
            {
                return 0;
            }
            return base.GetHardness();
        }

        public override float GetSpeedFactor()
        {
            if (this.mGlitchTypes == THGlitchType.ADDRESS)
            {
                return base.GetSpeedFactor() * 1.25f;
            }
            return base.GetSpeedFactor();
        }

        private bool TryToEnterHide(float elapsedFrames, Vector2 enemyDistance)
        {
            // The cooldown runs down on every call, even out of range, and keeps falling below
            // zero with no clamp.
            this.mCooldownFrames -= elapsedFrames;

            // If we are in range and cooled down, try to enter hide state
            if (this.mCooldownFrames <= 0f &&
                Math.Abs(enemyDistance.X) <= AGGRO_RANGE_X &&
                Math.Abs(enemyDistance.Y) <= AGGRO_RANGE_Y)
            {
                // only take cover if we are facing the enemy (it isn't behind us)
                if ((enemyDistance.X > 0 && this.mFacing == THFacingDirs.Right) ||
                    (enemyDistance.X < 0 && this.mFacing == THFacingDirs.Left))
                {
                    // Returning true makes the IDLE or RUN case skip its own logic for this
                    // update.
                    this.EnterTurnToHide();
                    return true;
                }
            }
            return false;
        }

        override protected void UpdateInternal(float elapsedFrames)
        {
            // The state machine and sprite flip are skipped while dead, paused or stunned;
            // mDamageStunFrames must be exactly 0.
            if (this.mIsAlive && !this.mPaused && this.mDamageStunFrames == 0)
            {
                THCollidable worldCollisionBounds = THGame.GetGameplay().GetHero().GetWorldCollisionBounds();
                // Hero center minus own center: positive X is to the right, and Y grows downward
                // in XNA screen coordinates.
                Vector2 enemyDistance = worldCollisionBounds.GetCenter() - this.GetWorldCollisionBounds().GetCenter();

                switch (this.mState)
                {
                    case THDrometonState.HIDE:
                        {
                            this.mHideFrames -= elapsedFrames;
                            if (this.mHideFrames <= 0)
                            {
                                // Spawners are placed and rotated only while the hide timer still
                                // runs; ExitHide turns their emission off.
                                this.ExitHide();
                            }
                            else
                            {
                                for (int i = 0; i < NUM_SPAWNERS; i++)
                                {
                                    // Spawner i follows attachment point i of the current sprite,
                                    // so points 0 to 2 are used.
                                    Vector2 up = this.mSprite.GetAttachmentPoint(i);
                                    this.mSpawners[i].SetPosition(up);
                                    this.mSpawners[i].SetEmissionScale(1f);
                                }

                                // Fan out the propulsion a bit
                                if (this.mFacing == THFacingDirs.Right)
                                {
                                    // Angles are fractions of a full turn times 2π: −0.275, −0.375
                                    // and −0.4375 turn, about −99°, −135° and −157.5°.
                                    this.mSpawners[0].SetRotation(-0.275f * 2 * (float)Math.PI);
                                    this.mSpawners[1].SetRotation(-.375f * 2 * (float)Math.PI);
                                    this.mSpawners[2].SetRotation(-.4375f * 2 * (float)Math.PI);
                                }
                                else
                                {
                                    // Facing left mirrors each angle about −0.25 turn: −(0.5 −
                                    // 0.275) = −0.225 turn, about −81°, and likewise −45° and
                                    // −22.5°.
                                    this.mSpawners[0].SetRotation(-(.5f - .275f) * 2 * (float)Math.PI);
                                    this.mSpawners[1].SetRotation(-(.5f - .375f) * 2 * (float)Math.PI);
                                    this.mSpawners[2].SetRotation(-(.5f - .4375f) * 2 * (float)Math.PI);
                                }
                            }
                            break;
                        }

                    case THDrometonState.IDLE:
                        {
                            // try to find and hide from nearby enemies
                            if (!TryToEnterHide(elapsedFrames, enemyDistance))
                            {
                                // countdown to start patrolling
                                this.mIdleFrames -= elapsedFrames;
                                if (this.mIdleFrames <= 0f)
                                {
                                    // Clamps the timer and presets the patrol length, which
                                    // EnterRun sets again when the turn finishes; every idle
                                    // period ends in a direction reversal.
                                    this.mIdleFrames = 0f;
                                    this.mPatrolFrames = PATROL_TICKS;
                                    this.EnterTurn();
                                }
                            }
                            break;
                        }

                    case THDrometonState.RUN:
                        {
                            // try to find and hide from nearby enemies
                            if (!TryToEnterHide(elapsedFrames, enemyDistance))
                            {
                                // move
                                if (this.mFacing == THFacingDirs.Right)
                                {
                                    this.mVelocity.X = RUN_SPEED;
                                }
                                else
                                {
                                    this.mVelocity.X = -RUN_SPEED;
                                }

                                // The sprite moves to the candidate position first; mPosition
                                // takes it only if no wall or drop is found below.
                                Vector2 temp = this.mPosition + (this.mVelocity * elapsedFrames);
                                this.mSprite.SetPosition(temp);

                                // check not to run into a wall or off the map
                                RectangleF box = this.GetWorldCollisionBounds().CreateBoundingRect();

                                bool atWallOrCliff = false;
                                // Probes one velocity step past the leading edge of the bounds. A
                                // blocked point at Y−1 counts as a wall and a passable point at
                                // Y+1 means no ground, and either one sends the creature to IDLE
                                // for 64 frames. For example, facing right with box.Right 200 and
                                // Y 100, it checks (201.5, 99) and (201.5, 101).
                                if (this.mFacing == THFacingDirs.Right)
                                {
                                    // check not at end of map
                                    if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(box.Right + this.mVelocity.X, this.mPosition.Y - 1)) ||
                                        THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(box.Right + this.mVelocity.X, this.mPosition.Y + 1)))
                                    {
                                        atWallOrCliff = true;
                                        this.EnterIdle(IDLE_FRAMES);
                                    }
                                }
                                else if (this.mFacing == THFacingDirs.Left)
                                {
                                    // check not at end of map
                                    if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(box.Left + this.mVelocity.X, this.mPosition.Y - 1)) ||
                                        THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(box.Left + this.mVelocity.X, this.mPosition.Y + 1)))
                                    {
                                        atWallOrCliff = true;
                                        this.EnterIdle(IDLE_FRAMES);
                                    }
                                }

                                if (!atWallOrCliff)
                                {
                                    this.mPosition = temp;
                                }

                                // countdown to stop patrolling, even if we hit a wall, so as not to run forever
                                this.mPatrolFrames -= elapsedFrames;
                                if (this.mPatrolFrames <= 0f)
                                {
                                    this.mPatrolFrames = 0f;
                                    this.EnterIdle(IDLE_FRAMES);
                                }

                                // The gallop plays only within 480 px of the hero and only on the
                                // update where the animation has just reached frame 0 or 2, so it
                                // sounds once per such frame.
                                if (enemyDistance.Length() < 480f && this.mSprite.GetFrameIndex() != this.mSprite.GetPreviousFrameIndex())
                                {
                                    if (this.mSprite.GetFrameIndex() == 0 || this.mSprite.GetFrameIndex() == 2)
                                    {
                                        this.mGallopSound.Play();
                                    }
                                }
                            }
                            break;
                        }

                    case THDrometonState.TURN:
                        {
                            // Facing flips only once the turn animation has finished, and EnterRun
                            // then runs in the new direction.
                            if (this.mSprite.IsFinished())
                            {
                                if (this.mFacing == THFacingDirs.Right)
                                {
                                    this.mFacing = THFacingDirs.Left;
                                }
                                else
                                {
                                    this.mFacing = THFacingDirs.Right;
                                }

                                this.EnterRun();
                            }
                            break;
                        }

                    case THDrometonState.TURNTOHIDE:
                        {
                            // Same flip as TURN but it ends in HIDE; since the turn starts while
                            // facing the hero, the creature hides facing away from it.
                            if (this.mSprite.IsFinished())
                            {
                                if (this.mFacing == THFacingDirs.Right)
                                {
                                    this.mFacing = THFacingDirs.Left;
                                }
                                else
                                {
                                    this.mFacing = THFacingDirs.Right;
                                }

                                this.EnterHide();
                            }
                            break;
                        }
                }

                // update the sprite flip
                if (this.mFacing == THFacingDirs.Right)
                {
                    // Facing right draws the sprite mirrored, and facing left draws it unmirrored.
                    this.mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
                else
                {
                    this.mSprite.SetFlip(SpriteEffects.None);
                }
            }

            // update the steam spawners
            for (int i = 0; i < NUM_SPAWNERS; i++)
            {
                // This sits outside the alive, paused and stun test, so each spawner buffer gets a
                // damage pass against foes with the DrometonGas weapon on every update, even when
                // not hiding.
                this.mSpawners[i].GetBuffer().ComputeDamage(this, THAllegiance.FOE, this.mWeapon, 0.85f);
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
