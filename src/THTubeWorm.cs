/*
 * Runs a stationary creature in two variants, chosen by the creature data name. Both wait on a
 * fire-rate countdown and, once the hero is in range, play an attack animation whose frame 4
 * releases the shot. The TubeWorm variant fires its gun once per muzzle, while the TubePuff
 * variant turns on nine gas particle spawners placed at the sprite's attachment points. The
 * spawners are allocated silent in the constructor, and their particles are checked for damage on
 * every update. Die, Glitch and OnRoomDeactivate remove the spawners from the particle manager.
 */
using System;
using System.Collections.Generic;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

namespace WelveRex
{
    // When the hero comes within a certain range, the Tubeworm fires from its muzzles.  The TubePuff variant
    // emits clouds of gas instead, and the hero takes damage on contact with them.
    [THFactory(typeof(THTubeWorm))]
    class THTubeWorm : THCreature
    {
        private enum TubeWormState
        {
            IDLE,
            FIRE,
        };

        /// <summary>
        /// Firing ranges in pixels, measured from the hero to the creature's position: 256 for the
        /// gun variant and 192 for the gas variant.
        /// </summary>
        private const float BASE_FIRING_RANGE = 256.0f;
        private const float META_FIRING_RANGE = 192.0f;
        /// <summary>
        /// Frames to wait after an attack before the next one can start.
        /// </summary>
        private const float FIRING_RATE = 24.0f;

        private const int NUM_SPAWNERS = 9;

        /// <summary>
        /// Both names share one Create, and the constructor uses creatureData.mName to tell the
        /// variants apart.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("TubeWorm", Create);
            THCreatureFactory.AddDelegate("TubePuff", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THTubeWorm(content, creatureData, position);
        }

        private TubeWormState mState = TubeWormState.IDLE;
        private float mROFCounter = FIRING_RATE;

        private float mFiringRange = BASE_FIRING_RANGE;

        private List<THParticleSpawner> mSpawners;

        private THWeapon mWeapon;

        private THSoundEffect mSteamSound;

        public THTubeWorm(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("TubeWormIdle", true);
            mSprite.SetPosition(position);

            // Only TubePuff allocates spawners, so a non-null mSpawners marks the gas variant
            // throughout the class.
            if (creatureData.mName == "TubePuff")
            {
                mSpawners = new List<THParticleSpawner>();

                THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                for (int i = 0; i < NUM_SPAWNERS; ++i)
                {
                    THParticleSpawner spawner = particleManager.AllocateSpawner(content, particleManager.GetSpawnerData("TubePuffGass"), THGame.mGame.GetSpriteEffect());
                    mSpawners.Add(spawner);
                    // Emission scale 0 keeps each spawner silent until frame 4 of an attack sets
                    // it to 1.
                    spawner.SetEmissionScale(0.0f);
                }

                mSteamSound = GetAdditionalSound("Steam");
                mFiringRange = META_FIRING_RANGE;
                mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("TubePuffSteam");
            }
            else
            {
                mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("TubeWormGun");
            }
        }

        /// <summary>
        /// Spawners are returned to the particle manager before the base death handling runs.
        /// </summary>
        public override void Die()
        {
            if (mSpawners != null)
            {
                THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                for (int i = 0; i < mSpawners.Count; ++i)
                {
                    particleManager.RemoveSpawner(mSpawners[i]);
                }
            }

            base.Die();
        }

        public override void Glitch(THGlitchType glitchType)
        {
            if (mSpawners != null)
            {
                THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                for (int i = 0; i < mSpawners.Count; ++i)
                {
                    particleManager.RemoveSpawner(mSpawners[i]);
                }
            }

            // Clearing the list makes later updates skip both the spawner placement and the damage
            // pass.
            mSpawners = null;

            base.Glitch(glitchType);
        }

        public override void OnRoomDeactivate()
        {
            base.OnRoomDeactivate();

            if (mSpawners != null)
            {
                THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
                for (int i = 0; i < mSpawners.Count; ++i)
                {
                    particleManager.RemoveSpawner(mSpawners[i]);
                }
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0)
            {
                switch (mState)
                {
                    case TubeWormState.IDLE:
                        {
                            // The countdown starts at FIRING_RATE. Once it drops below 0 it is
                            // held at 0, so the worm stays ready and fires on the first update the
                            // hero is within range.
                            mROFCounter -= elapsedFrames;

                            // If the worm is ready, and we're close enough then fire a blast of gas.
                            if (mROFCounter < 0.0f)
                            {
                                mROFCounter = 0.0f;

                                if ((THGame.GetGameplay().GetHero().mPosition - mPosition).Length() <= mFiringRange)
                                {
                                    mSprite.PlayAnimation("TubeWormAttack", true);
                                    mState = TubeWormState.FIRE;
                                }
                            }
                        }
                        break;
                    case TubeWormState.FIRE:
                        {
                            if (mSpawners != null)
                            {
                                // The gas branch acts on every update spent on frame 4, moving the
                                // spawners and keeping them at full emission. The sound plays only
                                // on the update that enters that frame.
                                if (mSprite.GetFrameIndex() == 4)
                                {
                                    if (mSprite.GetFrameIndex() != mSprite.GetPreviousFrameIndex())
                                        mSteamSound.Play();

                                    for (int i = 0; i < NUM_SPAWNERS; ++i)
                                    {
                                        Vector2 worldAnchor = mSprite.GetAttachmentPoint(i);

                                        // Each spawner points outward along the line from the
                                        // creature's position to its attachment point.
                                        Vector2 direction = worldAnchor - mPosition;
                                        direction.Normalize();

                                        mSpawners[i].SetPosition(worldAnchor);
                                        mSpawners[i].SetEmissionScale(1.0f);
                                        float rotation = THUtil.GetAngleFromVector(direction);
                                        mSpawners[i].SetRotation(rotation);
                                    }
                                }
                            }
                            else
                            {
                                // The gun branch fires only on the update that enters frame 4,
                                // with one shot for each of the nine attachment points. Each shot
                                // passes the weapon the anchor name Muzzle plus its index and is
                                // aimed outward from the creature's position.
                                if (mSprite.GetFrameIndex() != mSprite.GetPreviousFrameIndex() && mSprite.GetFrameIndex() == 4)
                                {
                                    for (int i = 0; i < NUM_SPAWNERS; ++i)
                                    {
                                        string anchor = "Muzzle" + i;
                                        Vector2 worldAnchor = mSprite.GetAttachmentPoint(i);

                                        Vector2 direction = worldAnchor - mPosition;
                                        direction.Normalize();

                                        float rotation = THUtil.GetAngleFromVector(direction);

                                        mWeapon.Fire(this, anchor, mAllegiance, rotation);
                                    }
                                }
                            }

                            // Ending the attack resets the countdown to FIRING_RATE and silences
                            // every spawner until the next attack.
                            if (mSprite.IsFinished())
                            {
                                mSprite.QueueAnimation("TubeWormIdle");
                                mState = TubeWormState.IDLE;
                                mROFCounter = FIRING_RATE;

                                if (mSpawners != null)
                                {
                                    for (int i = 0; i < mSpawners.Count; ++i)
                                    {
                                        mSpawners[i].SetEmissionScale(0.0f);
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            // This runs outside the alive, paused and stun check. As long as the spawners exist,
            // emitted gas is checked for damage with mWeapon on every update.
            if (mSpawners != null)
            {
                for (int i = 0; i < NUM_SPAWNERS; ++i)
                {
                    mSpawners[i].GetBuffer().ComputeDamage(this, THAllegiance.FOE, mWeapon, 0.85f);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
