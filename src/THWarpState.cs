/*
 * Plays the hero's death warp as a small state machine driven by Update. The screen fades to black
 * and holds, then a cloud of red nanogate sprites swirls above the character and streams off
 * toward the warp room, after which Trace is respawned at Area1's save station. CreateNanogates
 * builds the sprites, UpdateNanogates steers them toward a moving target each frame, and
 * ComputeNanogateDestPos supplies where that target heads. mFrameCount is shared across
 * sub-states, and mBrightness carries the fade from Update to Draw. Initialize must run first, as
 * it pauses the source room and sets the starting sub-state.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    class THWarpState : THGameState
    {
        /// <summary>
        /// Durations are in frames, matching the elapsedFrames passed to Update: the fade lasts 30
        /// frames, the hold 60, and each nanogate phase 90.
        /// </summary>
        const float FADE_DURATION = 30.0f;
        const float PAUSE_DURATION1 = 60.0f;
        const float NANOGATES_SWIRL_DURATION = 90.0f;
        const float NANOGATES_LEAVE_DURATION = 90.0f;

        // This has to be an *even* number of Nanogates or something weird seems to happen where the
        // Nanogates stop going long before they actually reach the destination.
        const int NUM_TRACE_NANOGATES = 50;

        const int NUM_DRONE_NANOGATES = 25;

        /// <summary>
        /// Passed as both radii to ComputeWaveMotion, so it sets the size of the offset each
        /// nanogate chases around the shared target.
        /// </summary>
        const float NANOGATE_RADIUS = 8.0f;

        /// <summary>
        /// How far the swirl centre is raised above the spawn point when the swirl begins: 3 × 16 =
        /// 48 units.
        /// </summary>
        const float NANOGATE_HEIGHT = 3.0f * 16.0f;
        const float NANOGATE_FREQUENCY = 1.0f;

        /// <summary>
        /// Used twice while leaving: as every gate's steering acceleration, and as the per-frame
        /// ramp of the moving target's speed, which is capped at TARGET_MAX_SPEED.
        /// </summary>
        const float TARGET_ACCELERATION = 0.5f;
        const float TARGET_MIN_SPEED = 7.0f;
        const float TARGET_MAX_SPEED = 12.0f;
        const float CREATURE_KILL_RADIUS = 272.0f;

        /// <summary>
        /// One particle of the cloud: its sprite plus the velocity, steering acceleration and speed
        /// cap that UpdateNanogates integrates each frame.
        /// </summary>
        class THNanogate
        {
            public THSprite mSprite;
            public Vector2 mVelocity;
            public float mAcceleration;
            public float mSpeed;

            public static float MIN_ACCELERATION = 0.012f;
            public static float MAX_ACCELERATION = 0.04f;
            public static float MIN_SPEED = 1.0f;
            public static float MAX_SPEED = 4.0f;

            /// <summary>
            /// One random draw sets both acceleration and speed, so a gate that accelerates harder
            /// is also faster; a draw of 0.5 gives acceleration 0.026 and speed 2.5.
            /// </summary>
            public THNanogate(THSprite sprite)
            {
                mSprite = sprite;
                float range = MAX_ACCELERATION - MIN_ACCELERATION;
                float src = (float)THGame.mGame.GetDateTimeRandom().NextDouble();
                mAcceleration = MIN_ACCELERATION + range * src;

                range = MAX_SPEED - MIN_SPEED;
                mSpeed = MIN_SPEED + range * src;
            }
        }

        /// <summary>
        /// Sub-states run in declared order, each one after the previous has finished its timer.
        /// </summary>
        enum THWarpSubState
        {
            FADE_OUT,
            PAUSE1,
            NANOGATES_SWIRL,
            NANOGATES_LEAVE
        };

        enum THRoomChangeAction
        {
            FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL
        };

        THRoom mSourceRoom;
        THHero mCharacter;

        THWarpSubState mSubState;
        /// <summary>
        /// Shared timer: it counts up from its starting value during FADE_OUT, then is reloaded
        /// with a duration and counted down in every later sub-state.
        /// </summary>
        float mFrameCount;
        /// <summary>
        /// Running total used as the time input to the wave motion, so the swirl keeps moving
        /// smoothly across sub-state changes.
        /// </summary>
        float mTotalElapsedFrames;

        List<THNanogate> mNanogates = new List<THNanogate>();

        /// <summary>
        /// mNanogateSource is the spawn point, raised by NANOGATE_HEIGHT when the swirl starts;
        /// mNanogateTarget is the point the gates chase, equal to the source during the swirl and
        /// sliding toward the destination while leaving.
        /// </summary>
        Vector2 mNanogateSource;
        Vector2 mNanogateTarget;
        /// <summary>
        /// Starts at zero and ramps up only while leaving, so the target sets off slowly.
        /// </summary>
        float mNanogateTargetSpeed;
        Vector2 TRACE_HEAD_OFFSET = new Vector2(20.0f, -3.0f);

        THRoomChangeAction mRoomChangeAction;
        /// <summary>
        /// Distance the target has travelled from the source while leaving, clamped to the full
        /// distance so the ratio derived from it never exceeds 1.
        /// </summary>
        float mNanogateDistanceCovered;

        public float mFadeDuration = FADE_DURATION;
        /// <summary>
        /// 1 means no fade and 0 means full black; Update writes it and Draw reads it.
        /// </summary>
        public float mBrightness = 1.0f;

        public THWarpState(THRoom sourceRoom, THHero character)
        {
            mSourceRoom = sourceRoom;
            mCharacter = character;
        }

        public override void Initialize()
        {
            mCharacter.GetWorldCollisionBounds().CreateBoundingRect();

            // For the drone this returns before any of the setup below, so its sub-state,
            // brightness and room pause are left as they are.
            if (mCharacter == THGame.GetGameplay().GetDrone())
            {
                return;
            }

            mRoomChangeAction = THRoomChangeAction.FADE_TO_BLACK_BEFORE_NANOGATE_SWIRL;

            // Stop the music right away.
            THGame.mGame.mAudio.SetMusicVolume(0.0f);

            // Tell the room the hero died and pause it fully while this state plays over it.
            mSourceRoom.OnHeroDied();
            mSourceRoom.SetFullyPaused(true);

            mSubState = THWarpSubState.FADE_OUT;
            mBrightness = 1.0f;
            // A fresh list means Draw has no gates to draw until PAUSE1 creates them.
            mNanogates = new List<THNanogate>();

            base.Initialize();
        }

        internal void CreateNanogates()
        {
            // Characters other than Trace and the drone keep this count at zero, so no gates are
            // added.
            int num_nanogates = 0;

            mNanogateSource = Vector2.Zero;

            if (mCharacter == THGame.GetGameplay().GetTrace())
            {
                num_nanogates = NUM_TRACE_NANOGATES;
                // For Trace the cloud starts at the head: the offset is mirrored when facing left,
                // so (20,-3) becomes (-20,-3), and then the character position is added.
                mNanogateSource = TRACE_HEAD_OFFSET;
                if (mCharacter.GetFacing() == THFacingDirs.Left)
                {
                    mNanogateSource.X = -mNanogateSource.X;
                }

                mNanogateSource += mCharacter.GetPosition();
            }
            else if (mCharacter == THGame.GetGameplay().GetDrone())
            {
                num_nanogates = NUM_DRONE_NANOGATES;
                mNanogateSource = THGame.GetGameplay().GetDrone().GetMuzzlePos();
            }

            for (int i = 0; i < num_nanogates; ++i)
            {
                THSprite sprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(), THGame.mGame.GetItemFactory().GetDefaultTexture());
                sprite.PlayAnimation("Nanogate0", true);
                sprite.SetLockToBeat(false);

                // Random start frame per sprite so the gates do not animate in step.
                sprite.SetFrameIndex(THGame.mGame.GetDateTimeRandom().Next(0, sprite.GetKeyFrameCount()));
                // All gates spawn on one point; the swirl target is later set 48 units above it,
                // so they first fly up toward it.
                sprite.SetPosition(mNanogateSource);
                sprite.SetTint(new Color(0xfe, 0x19, 0x19, 0xff));

                mNanogates.Add(new THNanogate(sprite));
            }
        }

        internal void UpdateNanogates(float elapsedFrames, Vector2 target, float distanceLerp)
        {
            for (int i = 0; i < mNanogates.Count; ++i)
            {
                THNanogate nanogate = mNanogates[i];
                // Phase runs from 0 up to just under 2 across the list, so gate 25 of 50 gets 1.0
                // and each gate aims at a different point of the wave around the target.
                float phase = (float)i / mNanogates.Count;
                phase *= 2.0f;
                Vector2 wavePosition = THGameObject.ComputeWaveMotion(
                    -mTotalElapsedFrames, phase, NANOGATE_FREQUENCY, 1.0f, NANOGATE_RADIUS, NANOGATE_RADIUS);

                // Steering: velocity grows by the gap to the gate's wave point, times its
                // acceleration and the elapsed frames, and is then clamped to mSpeed; with
                // acceleration 0.5 and a 10-unit gap over one frame, velocity gains 5.
                Vector2 diff = target + wavePosition - nanogate.mSprite.GetPosition();
                nanogate.mVelocity += diff * nanogate.mAcceleration * elapsedFrames;

                float length = nanogate.mVelocity.Length();
                if (length > nanogate.mSpeed)
                {
                    nanogate.mVelocity /= length;
                    nanogate.mVelocity *= nanogate.mSpeed;
                }
                Vector2 newPos = nanogate.mSprite.GetPosition() + nanogate.mVelocity * elapsedFrames;
                // While leaving, each gate is also pulled toward the target by the
                // covered-distance ratio, so at a ratio of 1 every gate lands exactly on the
                // target whatever its velocity.
                if (distanceLerp > 0.0f)
                {
                    newPos = Vector2.Lerp(newPos, target, distanceLerp);
                }
                nanogate.mSprite.SetPosition(newPos);
                nanogate.mSprite.Update(elapsedFrames);
            }
        }

        /// <summary>
        /// Only Trace gets a real destination; any other character gets Vector2.Zero.
        /// </summary>
        private Vector2 ComputeNanogateDestPos()
        {
            Vector2 dest = Vector2.Zero;

            if (mCharacter == THGame.GetGameplay().GetTrace())
            {
                // The saved warp position is shifted into the hero's current area coordinates by
                // adding Area1's offset and subtracting the current area's; with Area1 at (1000,0)
                // and the current area at (400,200), the destination moves by (600,-200).
                dest = THGame.mGame.GetCurrentSave().mWarpRoomPos;
                var tm_info = THGame.mGame.GetGameConstants().GetAreaInfo("Area1");
                if (tm_info != null)
                {
                    dest.X += tm_info.mX;
                    dest.Y += tm_info.mY;
                }
                tm_info = THGame.mGame.GetGameConstants().GetAreaInfo(mCharacter.GetCurrentAreaName());
                if (tm_info != null)
                {
                    // We want to remove the difference between the hero's current area and area1.
                    // It might END UP the same area, in which case this should do nothing.
                    dest.X -= tm_info.mX;
                    dest.Y -= tm_info.mY;
                }
            }

            return dest;
        }

        public override bool Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // Accumulated in every sub-state, since the wave motion reads it.
            mTotalElapsedFrames += elapsedFrames;

            switch (mSubState)
            {
                case THWarpSubState.FADE_OUT:
                    {
                        mFrameCount += elapsedFrames;

                        // Brightness falls linearly from 1, so at 15 of 30 frames it is 0.5.
                        if (mFrameCount < FADE_DURATION)
                        {
                            float src = mFrameCount / FADE_DURATION;
                            mBrightness = 1.0f - src;
                        }
                        else
                        {
                            mBrightness = 0.0f;
                            // Reload the shared timer for the countdown sub-states that follow.
                            mFrameCount = PAUSE_DURATION1;
                            mSubState = THWarpSubState.PAUSE1;
                        }
                    }
                    break;
                case THWarpSubState.PAUSE1:
                    {
                        mFrameCount -= elapsedFrames;
                        if (mFrameCount <= 0.0f)
                        {
                            CreateNanogates();
                            THGame.mGame.mAudio.mNanogateSwirlSound.Play();
                            // The gates were placed at the old source, so raising the source
                            // before copying it to the target puts the swirl centre
                            // NANOGATE_HEIGHT above them.
                            mNanogateSource.Y -= NANOGATE_HEIGHT;
                            mNanogateTarget = mNanogateSource;

                            mFrameCount = NANOGATES_SWIRL_DURATION;
                            mSubState = THWarpSubState.NANOGATES_SWIRL;
                        }
                    }
                    break;
                case THWarpSubState.NANOGATES_SWIRL:
                    {
                        mFrameCount -= elapsedFrames;
                        UpdateNanogates(elapsedFrames, mNanogateTarget, 0.0f);

                        if (mFrameCount <= 0.0f)
                        {
                            // Each gate gets the same strong acceleration and a speed spread by
                            // index from 7 upward; with 50 gates, gate 0 gets 7, gate 25 gets 9.5
                            // and gate 49 gets 11.9.
                            for (int i = 0; i < mNanogates.Count; ++i)
                            {
                                mNanogates[i].mAcceleration = TARGET_ACCELERATION;
                                float range = TARGET_MAX_SPEED - TARGET_MIN_SPEED;
                                mNanogates[i].mSpeed = (float)i / mNanogates.Count * range + TARGET_MIN_SPEED;
                            }

                            THGame.mGame.mAudio.mNanogateLeaveSound.Play();

                            mFrameCount = NANOGATES_LEAVE_DURATION;
                            mSubState = THWarpSubState.NANOGATES_LEAVE;
                        }
                    }
                    break;
                case THWarpSubState.NANOGATES_LEAVE:
                    {
                        mFrameCount -= elapsedFrames;

                        // Measured from the fixed source each frame, so the target moves in a
                        // straight line toward the destination.
                        Vector2 diff = (ComputeNanogateDestPos() - mNanogateSource);
                        float distance = diff.Length();
                        diff.Normalize();
                        // Target speed ramps by 0.5 per frame from zero, reaching the 12 cap after
                        // 24 frames.
                        mNanogateTargetSpeed += TARGET_ACCELERATION * elapsedFrames;
                        if (mNanogateTargetSpeed > TARGET_MAX_SPEED)
                        {
                            mNanogateTargetSpeed = TARGET_MAX_SPEED;
                        }

                        mNanogateDistanceCovered += mNanogateTargetSpeed * elapsedFrames;
                        if (mNanogateDistanceCovered > distance)
                        {
                            mNanogateDistanceCovered = distance;
                        }

                        // Fraction of the journey done; it both places the target and sets how
                        // strongly UpdateNanogates snaps the gates onto it.
                        float distanceRatio = mNanogateDistanceCovered / distance;

                        mNanogateTarget = mNanogateSource + diff * mNanogateDistanceCovered;
                        UpdateNanogates(elapsedFrames, mNanogateTarget, distanceRatio);

                        // Leaving ends when 90 frames pass or the target arrives, whichever comes
                        // first.
                        if (mFrameCount <= 0.0f || distanceRatio >= 1.0f)
                        {
                            mBrightness = 0.0f;

                            THGame.mGraphics.SetRenderTargetScale(1.0f);
                            THGame.GetGameplay().mCamera.SetScreenScale(1.0f);

                            mCharacter.SetGroundCreature(null);

                            if (mCharacter == THGame.GetGameplay().GetTrace())
                            {
                                // Trace respawns on the bottom centre of Area1's save station with
                                // hit points restored and music back on, and is paused while a
                                // save station load state is pushed.
                                THRoom room = THGame.GetGameplay().LoadArea(mCharacter, "Area1", "SaveRoom1");
                                Vector2 dest = room.GetSaveStation().GetPosition();
                                THGame.mGame.mAudio.SetMusicVolume(1.0f);

                                RectangleF dest_station = room.GetSaveStation().GetWorldCollisionBounds().CreateBoundingRect();
                                Vector2 dest_pos = dest_station.GetBottomCenter();
                                mCharacter.SetPosition(dest_pos);

                                THGame.mGame.GetCurrentSave().RestoreHitPoints();
                                THGame.mGame.AddUIState(new THSaveStationLoadState(mCharacter, null, true));
                                mCharacter.SetPaused(true);
                                mCharacter.SetInputPaused(true);
                                // Update returns false only here and true on every other path,
                                // just as THZoomState returns false once its zoom is done.
                                return false;
                            }
                        }
                    }
                    break;
            }

            return true;
        }

        public override RenderTarget2D Draw(SpriteBatch spriteBatch)
        {
            Rectangle fullRect =
                new Rectangle(0, 0, THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight());

            // The overlay goes from transparent at brightness 1 to opaque black at 0, and it is
            // drawn before the gates and the character so both stay visible over the black.
            if (mBrightness < 1.0f)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                Color fadeColor = Color.Lerp(Color.Black, Color.Transparent, mBrightness);
                spriteBatch.Draw(THGame.mGraphics.GetBlankTexture(), fullRect, fadeColor);
                spriteBatch.End();
            }

            var cam = THGame.GetGameplay().GetCamera();

            var effect = THGame.mGame.GetSpriteEffect();
            effect.CurrentTechnique = effect.Techniques["TintedAdditiveTechnique"];
            THGame.mGraphics.SetEffectViewport(effect, cam);

            // Additive blending with the tinted technique draws the red gates so they add light
            // onto whatever lies beneath them.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            foreach (THNanogate nanogate in mNanogates)
            {
                nanogate.mSprite.Draw(spriteBatch);
            }
            spriteBatch.End();

            mCharacter.Draw(spriteBatch, cam, THGame.GetGameplay().GetTraceEffect());

            return base.Draw(spriteBatch);
        }
    }
}
