/*
 * Runs a boss machine that keeps a power cell creature at its attachment point and reacts to that
 * cell's life cycle. When the tracked cell dies, the machine goes inactive, tells every collected
 * donaught factory it is disabled, starts the elevator scroll and lets the breach gradient recede,
 * calling Emerge1 on Elsenova once the recede finishes. When a cell finishes construction, it
 * re-enables the factories, stops the elevator, calls Return1 and draws the breach back in. Each
 * live update writes mBreachStartY into the breach backgrounds and moves the other back-layer
 * backgrounds to the elevator height. Hits reported by Elsenova raise the damage level, and the
 * third one starts the machine's death and kills the live donaughts and the current cell.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THBreachAttractor))]
    class THBreachAttractor : THCreature
    {
        /// <summary>
        /// Empty until OnRoomActivate fills it from the room's creatures, so before that the cell
        /// callbacks and the update loop reach no factory.
        /// </summary>
        private readonly List<THDonaughtFactory> mDonaughtFactories = new List<THDonaughtFactory>();
        
        private const float SPAWN_INTERVAL = 600f;

        /// <summary>
        /// Elevator travel covered by one full cycle of turbine key frames; with eight key frames
        /// each frame spans 6 units.
        /// </summary>
        private const float DISTANCE_BETWEEN_TEETH = 48f;

        /// <summary>
        /// At 0.02 per frame the elevator needs 150 frames to go from rest to this cap, and as many
        /// to coast back to rest.
        /// </summary>
        private const float MAX_ELEVATOR_SPEED = 3f;

        private const float ELEVATOR_ACCELERATION = 0.02f;

        /// <summary>
        /// Gradient start Y when the breach is fully drawn in; the gradient then spans 816 to 816 +
        /// 544 = 1360.
        /// </summary>
        private const float BREACH_ATTRACT_Y = 816f;

        private const float BREACH_RECEDE_Y = -272f;

        /// <summary>
        /// Draw-in takes 360 frames, while the recede below takes 180, so the breach leaves twice
        /// as fast as it returns.
        /// </summary>
        private const float BREACH_ATTRACT_TICKS = 360f;

        private const float BREACH_RECEDE_TICKS = 180f;

        private const float BREACH_DEPTH = 544f;

        private const int MAX_DAMAGE_LEVEL = 3;

        /// <summary>
        /// Progress of the current breach interpolation, reset to 0 on each cell death or
        /// completion and clamped to the matching duration; starting at 360 keeps an idle percent
        /// of 1, so the breach begins fully drawn in.
        /// </summary>
        private float mBreachAttractTicks = BREACH_ATTRACT_TICKS;

        private float mBreachStartY = BREACH_ATTRACT_Y;

        private const float REPOSITION_TICKS = 240f;

        private const float REPOSITION_DAMAGE_SPEEDUP = 30f;

        /// <summary>
        /// Countdown to the next donaught reposition, consumed only while some factory is active.
        /// </summary>
        private float mRepositionTicks = REPOSITION_TICKS;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("BreachAttractor", Create);
        }
        
        /// <summary>
        /// mapObject, flipH and flipV are not used.
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THBreachAttractor(content, creatureData, position);
        }
        
        private ContentManager mContent;
        
        /// <summary>
        /// The only cell whose death callback has any effect; reports from any other cell are
        /// ignored.
        /// </summary>
        private THBreachAttractorPowerCell mCurrentPowerCell;
        private THElsenova mElsenova;
        private float mSpawnFrames;
        
        /// <summary>
        /// Number of Elsenova hits taken; 0 to 2 select the idle and inactive animations, and
        /// reaching 3 starts death.
        /// </summary>
        private int mDamageLevel;

        private THBreachAttractorStates mState;

        private THSprite mTurbineSprite;

        private THSprite mHatchSprite;
        
        private THBackgroundSet mBackgroundSet;
        
        private THSoundEffect mElevatorClank;
        
        private bool mElevatorActive;
        
        /// <summary>
        /// Current scroll speed in units per frame, kept between 0 and MAX_ELEVATOR_SPEED.
        /// </summary>
        private float mElevatorSpeed;
        
        /// <summary>
        /// Accumulated scroll distance; it only grows, and it sets both the background Y and the
        /// turbine frame.
        /// </summary>
        private float mElevatorHeight;

        /// <summary>
        /// Set once the trace enters; until then the power cell turns away all damage.
        /// </summary>
        private bool mTraceInRoom;

        public THBreachAttractor(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
        {
            mContent = content;
            PlayIdleAnim();
            mSprite.SetPosition(position);
            position = mSprite.GetAttachmentPoint(0);
            // Creates the first cell at attachment point 0 and registers this machine on it, so
            // the cell can report construction and death back here.
            mCurrentPowerCell = (THBreachAttractorPowerCell)THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "BreachAttractorPowerCell", mSprite.GetAttachmentPoint(0));
            THGame.GetGameplay().GetCurrentRoom().AddCreature(mCurrentPowerCell);
            mCurrentPowerCell.SetAttractor(this);
            mTurbineSprite = THGame.GetGameplay().GetCurrentArea().GetSpriteTile("Area9Turbine");
            mHatchSprite = THGame.GetGameplay().GetCurrentArea().GetSpriteTile("Area9Hatch");
            mHatchSprite.PlayAnimation("Area9Hatch", true);
            mBackgroundSet = THGame.GetGameplay().GetCurrentRoom().GetBackgroundSet();
            // Places every breach gradient at the initial start Y before the first update; unlike
            // the update loop, this pass ignores the render layer.
            foreach (THBackground background in mBackgroundSet.mBackgrounds)
            {
                THBackgroundData data = background.GetBackgroundData();
                if (data.mType == THBackgroundType.BREACH)
                {
                    data.mGradientData.mStartY = mBreachStartY;
                    data.mGradientData.mEndY = mBreachStartY + BREACH_DEPTH;
                }
            }
            mElevatorClank = GetAdditionalSound("ElevatorClank");
        }

        public THBreachAttractorStates GetState()
        {
            return mState;
        }

        private int mDonaughtPattern;

        public int NextDonaughtPattern()
        {
            // Post-increment: successive callers receive 0, 1, 2 and so on.
            return mDonaughtPattern++;
        }

        public override void OnRoomActivate()
        {
            base.OnRoomActivate();
            // Collects the donaught factories and the Elsenova instance; the completion handler
            // and the update loop use both.
            List<THGameObject> creatures = THGame.GetGameplay().GetCurrentRoom().GetCreatures();
            for (int i = 0; i < creatures.Count; i++)
            {
                if (creatures[i] is THDonaughtFactory)
                {
                    THDonaughtFactory f = creatures[i] as THDonaughtFactory;
                    if (f != null)
                    {
                        mDonaughtFactories.Add(f);
                    }
                }
                else if (creatures[i] is THElsenova)
                {
                    mElsenova = (THElsenova)creatures[i];
                }
            }
        }

        internal void OnTraceEnteredRoom()
        {
            mHatchSprite.PlayAnimation("Area9HatchClose", true);
            mTraceInRoom = true;
        }

        public bool GetTraceInRoom()
        {
            return mTraceInRoom;
        }

        private void StartElevator()
        {
            mElevatorActive = true;
        }

        private void StopElevator()
        {
            mElevatorActive = false;
        }

        private void PlayIdleAnim()
        {
            // Damage levels outside 0 to 2 match no case and leave the current animation playing;
            // the inactive variant below does the same.
            switch (mDamageLevel)
            {
                default:
                    break;
                case 0:
                    mSprite.PlayAnimation("BreachAttractorFullHealth", true);
                    break;
                case 1:
                    mSprite.PlayAnimation("BreachAttractorDamage1", true);
                    break;
                case 2:
                    mSprite.PlayAnimation("BreachAttractorDamage2", true);
                    break;
            }
        }

        private void PlayInactiveAnim()
        {
            switch (mDamageLevel)
            {
                default:
                    break;
                case 0:
                    mSprite.PlayAnimation("BreachAttractorInactiveFullHealth", true);
                    break;
                case 1:
                    mSprite.PlayAnimation("BreachAttractorInactiveDamage1", true);
                    break;
                case 2:
                    mSprite.PlayAnimation("BreachAttractorInactiveDamage2", true);
                    break;
            }
        }
        
        /// <summary>
        /// Replaces the tracked cell with a new one at attachment point 0 and waits for it; the
        /// result is always true.
        /// </summary>
        public bool SpawnPowerCell()
        {
            Vector2 position = mSprite.GetAttachmentPoint(0);
            mCurrentPowerCell = (THBreachAttractorPowerCell)THGame.GetGameplay().GetCreatureFactory().Create(mContent, null, "BreachAttractorPowerCell", mSprite.GetAttachmentPoint(0));
            THGame.GetGameplay().GetCurrentRoom().AddCreature(mCurrentPowerCell);
            mCurrentPowerCell.SetAttractor(this);
            THSoundEffect sfx = GetAdditionalSound("Spawn");
            sfx.Play();
            mState = THBreachAttractorStates.WAITING_FOR_POWER_CELL;
            return true;
        }
        
        internal void OnBreachAttractorPowerCellDeath(THBreachAttractorPowerCell cell)
        {
            // Comparing against the tracked cell keeps a cell already replaced by SpawnPowerCell
            // from deactivating the machine.
            if (cell == mCurrentPowerCell)
            {
                mCurrentPowerCell = null;
                mSpawnFrames = SPAWN_INTERVAL;
                mState = THBreachAttractorStates.INACTIVE;
                PlayInactiveAnim();
                THSoundEffect sfx = GetAdditionalSound("Deactivate");
                sfx.Play();
                foreach (THDonaughtFactory factory in mDonaughtFactories)
                {
                    factory.OnBreachAttractorDisabled();
                }
                THGame.GetGameplay().mCamera.SetScreenScale(2f, 30f);
                // Starting the elevator and zeroing the ticks make the next updates accelerate the
                // scroll and run the 180-frame recede from the attract position.
                StartElevator();
                mBreachAttractTicks = 0f;
            }
        }
        
        internal void PowerCellComplete()
        {
            // The guard keeps a repeat completion while idle from re-enabling the factories or
            // replaying the sound.
            if (mState != THBreachAttractorStates.IDLE)
            {
                PlayIdleAnim();
                foreach (THDonaughtFactory factory in mDonaughtFactories)
                {
                    factory.OnBreachAttractorEnabled();
                }
                THSoundEffect sfx = GetAdditionalSound("PowerOn");
                sfx.Play();
                StopElevator();
                mElsenova.Return1();
                mState = THBreachAttractorStates.IDLE;
                // Restarts the 360-frame draw-in from the full recede position, whatever point the
                // recede had reached.
                mBreachAttractTicks = 0f;
            }
        }
        
        public THElsenova GetElsenova()
        {
            return mElsenova;
        }

        public int GetDamageLevel()
        {
            return mDamageLevel;
        }

        internal void OnElsenovaHit()
        {
            // Example: the third hit takes the level from 2 to 3, which meets MAX_DAMAGE_LEVEL,
            // while the first two only swap the idle animation.
            mDamageLevel++;
            if (mDamageLevel >= MAX_DAMAGE_LEVEL)
            {
                mState = THBreachAttractorStates.INACTIVE;

                // Death begins before the cell is killed, so the machine already counts as dying
                // when the cell reports back.
                BeginDeath();
                
                foreach (THDonaughtFactory factory in mDonaughtFactories)
                {
                    factory.OnBreachAttractorDisabled();
                    THDonaught donaught = factory.GetCurrentDonaught();
                    if (donaught != null)
                    {
                        if(!donaught.IsDyingOrDead())
                            donaught.Die(false);
                    }
                }
                // A current cell may not exist at this point; the machine is already dying, so
                // the cell's BeginDeath skips calling back into it.
                if (mCurrentPowerCell != null)
                    mCurrentPowerCell.BeginDeath();
            }
            else
            {
                PlayIdleAnim();
            }
        }
        
        public override void BeginDeath()
        {
            base.BeginDeath();
            THGame.mGame.mAudio.SetMusicVolume(0f);
        }

        private bool FactoriesActive()
        {
            // Returns true if at least one factory reports active, and false for an empty list.
            foreach (THDonaughtFactory factory in mDonaughtFactories)
            {
                if (factory.IsActive())
                    return true;
            }
            return false;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Live behaviour runs only when alive, not dying and not paused; a dying machine takes
            // the branch further down, and base.UpdateInternal runs in every case.
            if (mIsAlive && !mIsDying && !mPaused)
            {
                if (mState == THBreachAttractorStates.IDLE)
                {
                    // Example: 180 of 360 frames gives a percent of 0.5, and SmoothStep puts the
                    // start Y at the midpoint, 272.
                    mBreachAttractTicks = MathHelper.Min(BREACH_ATTRACT_TICKS, mBreachAttractTicks + elapsedFrames);
                    float percent = mBreachAttractTicks / BREACH_ATTRACT_TICKS;
                    mBreachStartY = MathHelper.SmoothStep(BREACH_RECEDE_Y, BREACH_ATTRACT_Y, percent);
                }
                else
                {
                    float oldBreachAttractTicks = mBreachAttractTicks;
                    mBreachAttractTicks += elapsedFrames;

                    // Any state other than IDLE recedes; the ticks clamp at 180, so the percent
                    // stops at 1 and the start Y stays at -272.
                    if (mBreachAttractTicks >= BREACH_RECEDE_TICKS)
                    {
                        mBreachAttractTicks = BREACH_RECEDE_TICKS;
                        // One-shot, but guard to prevent calling multiple times.
                        if (oldBreachAttractTicks < BREACH_RECEDE_TICKS)
                        {
                            mElsenova.Emerge1();
                        }
                    }

                    float percent = mBreachAttractTicks / BREACH_RECEDE_TICKS;
                    mBreachStartY = MathHelper.SmoothStep(BREACH_ATTRACT_Y, BREACH_RECEDE_Y, percent);
                }
             
                if (FactoriesActive())
                {
                    // The longer it lasts, the faster it goes. Less penalty if players simply wait it out.
                    mRepositionTicks -= elapsedFrames;
                    if (mRepositionTicks <= 0f)
                    {
                        mRepositionTicks = REPOSITION_TICKS;
                        // Each new cycle length comes from the damage level: 240, 210 or 180
                        // frames at levels 0, 1 and 2. Any overshoot below zero is dropped.
                        mRepositionTicks -= mDamageLevel*REPOSITION_DAMAGE_SPEEDUP;
                        THGame.mGame.mAudio.mBreathMeterSound.Play();
                        foreach (THDonaughtFactory factory in mDonaughtFactories)
                        {
                            THDonaught donaught = factory.GetCurrentDonaught();
                            if (donaught != null)
                            {
                                if(!donaught.IsDyingOrDead())
                                    donaught.Reposition();
                            }
                        }
                    }
                }

                if (mElevatorActive)
                {
                    // Speed ramps up while the elevator is active and down while it is not; the
                    // halt sound plays only on the frame the decrement first dips below zero.
                    mElevatorSpeed += ELEVATOR_ACCELERATION * elapsedFrames;
                    if (mElevatorSpeed > MAX_ELEVATOR_SPEED)
                    {
                        mElevatorSpeed = MAX_ELEVATOR_SPEED;
                    }
                }
                else if (mElevatorSpeed > 0f)
                {
                    mElevatorSpeed -= ELEVATOR_ACCELERATION * elapsedFrames;
                    if (mElevatorSpeed < 0f)
                    {
                        mElevatorSpeed = 0f;
                        THSoundEffect elevatorHalt = GetAdditionalSound("ElevatorHalt");
                        elevatorHalt.Play();
                    }
                }
                // This clamp holds in both branches, so the height grows by at most 3 units per
                // frame and never decreases.
                mElevatorSpeed = MathHelper.Clamp(mElevatorSpeed, 0f, MAX_ELEVATOR_SPEED);
                mElevatorHeight += mElevatorSpeed * elapsedFrames;
                // Only back-layer backgrounds are touched: breach ones get the gradient and all
                // others move vertically to the elevator height.
                foreach (THBackground background in mBackgroundSet.mBackgrounds)
                {
                    if (background.GetLayer() == THRenderLayer.BACK)
                    {
                        Vector2 position = background.GetPosition();
                        THBackgroundData data = background.GetBackgroundData();
                        if (data.mType == THBackgroundType.BREACH)
                        {
                            data.mGradientData.mStartY = mBreachStartY;
                            data.mGradientData.mEndY = mBreachStartY + BREACH_DEPTH;
                        }
                        else
                        {
                            position.Y = mElevatorHeight;
                            background.SetPosition(position);
                        }
                    }
                }
                int keyFrameCount = mTurbineSprite.GetKeyFrameCount();
                // Maps height to a turbine frame: with 8 key frames each frame spans 6 units, so a
                // height of 100 gives frame 16 mod 8 = 0.
                float tilesPerFrame = DISTANCE_BETWEEN_TEETH / (float)keyFrameCount;
                int frameIndex = (int)(mElevatorHeight / tilesPerFrame);
                frameIndex %= keyFrameCount;
                int oldFrameIndex = mTurbineSprite.GetFrameIndex();
                mTurbineSprite.SetFrameIndex(frameIndex);
                // The clank plays each time the frame wraps to 0, which is once per 48 units of
                // travel when the height advances in small steps.
                if (mTurbineSprite.GetFrameIndex() == 0 && oldFrameIndex != 0)
                {
                    mElevatorClank.Play();
                }
                // Updated with zero elapsed time; the frame shown is the one set from the height
                // above.
                mTurbineSprite.Update(0f);
            }
            // while dying, keep breach boss pushed out as much as possible
            else if (mIsDying)
            {
                float percent = (1 - (mDeathTicks/mCreatureData.mDeathDuration));
                // Min lets the start Y move only toward -272 during death, never back down,
                // whatever value the death progress yields.
                mBreachStartY = MathHelper.Min(mBreachStartY, MathHelper.SmoothStep(BREACH_ATTRACT_Y, BREACH_RECEDE_Y, percent));
                
                foreach (THBackground background in mBackgroundSet.mBackgrounds)
                {
                    if (background.GetLayer() == THRenderLayer.BACK)
                    {
                        THBackgroundData data = background.GetBackgroundData();
                        if (data.mType == THBackgroundType.BREACH)
                        {
                            data.mGradientData.mStartY = mBreachStartY;
                            data.mGradientData.mEndY = mBreachStartY + BREACH_DEPTH;
                        }
                    }
                }
            }
            base.UpdateInternal(elapsedFrames);
        }
    }
}
