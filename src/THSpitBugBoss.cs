/*
 * Runs a hovering boss that keeps a randomly chosen distance from the hero while bobbing in a
 * wave, and switches between idle movement, spitting, spawning minions, stinging and a wound
 * reaction. Every state change goes through a SwitchTo method that sets the body animation, the
 * melee damage and the mouth. Opening or closing the mouth toggles which head collision shapes
 * hurt, block or are disabled. UpdateInternal counts down timers that speed up as the boss takes
 * damage, picks the next attack while idle in a fixed priority order, and returns to idle when
 * each attack animation finishes. Wounding hits build up toward a sting, and Draw tints the sprite
 * with a beat-synced colour pulse and passes damage values to the shader.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    [THFactory(typeof(THSpitBugBoss))]
    internal class THSpitBugBoss : THBoss
    {
        /// <summary>
        /// Melee damage outside a sting; every SwitchTo method except the sting resets the melee
        /// weapon to this.
        /// </summary>
        public const float BASE_DAMAGE = 100;
        public const float STING_DAMAGE = 500;
        /// <summary>
        /// At the maximum damage amount, countdowns, the wave clock and idle acceleration run 1.5
        /// times as fast.
        /// </summary>
        private static float MAX_ADRENALINE_FACTOR = 1.5f;
        private const float SLOWDOWN_DRAG = 0.95f;
        private const float WAVE_AMPLITUDE_Y = 10f;
        private const float WAVE_PER_BEAT_Y = 1f;
        private const float WAVE_AMPLITUDE_X = 10f;
        private const float WAVE_PER_BEAT_X = 0.5f;
        /// <summary>
        /// Frames the hero must stay on the other side before the boss turns, so brief crossings
        /// don't make it flicker.
        /// </summary>
        private const float MIN_FLIP_FRAMES = 30;
        private const float MAX_FIRING_ROF = 90f;
        private const float MIN_FIRING_ROF = 45f;
        private const float MAX_ANIMATION_SPEED = 2f;
        private const float MIN_ANIMATION_SPEED = 1f;
        /// <summary>
        /// Dead zones around the preferred horizontal gap and hover height; inside them, velocity
        /// decays by SLOWDOWN_DRAG instead of accelerating.
        /// </summary>
        private const float LENGTH_THRESHOLD = 16f;
        private const float HEIGHT_THRESHOLD = 8f;

        private const float ARM_MUZZLE_INTERVAL = 30f;
        private const float CROUCH_FRAMES = 240f;

        private const float MIN_FIRE_COUNTDOWN = 120f;
        private const float MAX_FIRE_COUNTDOWN = 240f;
        private const float MIN_POSITION_COUNTDOWN = 60f;
        private const float MAX_POSITION_COUNTDOWN = 120f;
        private const float ANIMATION_BLEND_FRAMES = 15f;
        /// <summary>
        /// Amount of wounding damage that triggers a sting on the next idle update.
        /// </summary>
        private const int DAMAGE_BEFORE_STING = 250;

        private const float TIME_TO_LAUNCH_FIGHTERS = 720f;

        /// <summary>
        /// Within this many pixels of the room's left or right edge, the anchor counts as cornered.
        /// </summary>
        private const float ROOM_BOUNDS_INSET = 192f;

        private enum THSpitBugBossState
        {
            IDLE,
            FIRE,
            WOUND,
            STING,
            LAUNCH_FIGHTERS,
        }
        private Vector2 MAX_IDLE_VELOCITY = new Vector2(1.75f, 1.75f);
        private Vector2 IDLE_ACCELERATION = new Vector2(0.1f, 0.1f);
        //the distance to attempt to maintain away from the target
        private float mPositionCountDown = MAX_POSITION_COUNTDOWN;
        /// <summary>
        /// X is the horizontal gap to keep from the hero, and Y is the height to hover above the
        /// floor found by the downward ray; UpdatePreferredDistance re-rolls both within these
        /// ranges.
        /// </summary>
        private Vector2 MAX_PREFERRED_DISTANCE = new Vector2(288.0f, 144.0f);
        private Vector2 MIN_PREFERRED_DISTANCE = new Vector2(160.0f, 104.0f);
        public float mElapsedFrames = 0f;
        private THSpitBugBoss.THSpitBugBossState mState;
        private THMultiSprite mMultiSprite;
        private THMSHierarchyLayer mBodyGroup;
        private THMSHierarchyLayer mHeadLayer;
        private THMSCollisionData mMouthCollision;
        private THMSCollisionData mOpenBeakCollision1;
        private THMSCollisionData mOpenBeakCollision2;
        private THMSCollisionData mBeakClosedCollision;
        private int mHeadCollisionIndex;
        private Vector2 mPreferredDistance;
        /// <summary>
        /// Frames the hero has stayed continuously on the opposite side of the general position.
        /// </summary>
        private float mFlipFrames = 0;
        //for confinement purposes
        private RectangleF mRoomBounds;
        /// <summary>
        /// Smooth anchor moved by velocity; mPosition is this plus the wave offset, and facing and
        /// the height ray are measured from it.
        /// </summary>
        private Vector2 mGeneralPosition;
        //damage accumulated before stinging
        private int mToStingDamage = 0;
        /// <summary>
        /// Idle frames left before spitting; set randomly each time the boss returns to idle.
        /// </summary>
        private float mFireCountDown = 0;

        /// <summary>
        /// Starts equal to TIME_TO_LAUNCH_FIGHTERS, so the first launch can come about 720 frames
        /// in; it counts down in every state.
        /// </summary>
        private float mLaunchFighterCountDown = 720;

        /// <summary>
        /// Set when the anchor reaches a room edge inset; while set, horizontal steering uses the
        /// branch that lets the boss move off that wall.
        /// </summary>
        private bool mCorneredOnLeft = false;
        private bool mCorneredOnRight = false;
        private THWeapon mSpitWeapon;
        private bool mMouthOpen = false;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SpitBugBoss", new THCreatureCreationDelegate(THSpitBugBoss.Create));
        }
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            // Once the save marks this boss completed, no creature is made and the factory
            // receives null.
            if (!THGame.mGame.GetCurrentSave().IsCompleted("SpitBugBoss"))
            {
                return new THSpitBugBoss(content, creatureData, position, flipH);
            }
            return null;
        }

        public THSpitBugBoss(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH) : base(content, creatureData, position)
        {
            // Shrinks the room rectangle by 112 pixels horizontally and 64 (192/3) vertically on
            // each side.
            mRoomBounds = (RectangleF)THGame.GetGameplay().GetCurrentRoom().GetPixelBounds();
            mRoomBounds.Inflate(-112f, -ROOM_BOUNDS_INSET / 3.0f);
            mGeneralPosition = position;
            mPreferredDistance = MAX_PREFERRED_DISTANCE;

            mMultiSprite = (THMultiSprite)mSprite;
            mMultiSprite.SetPosition(position);
            mBodyGroup = mMultiSprite.GetLayer("SpitBugBossGroup");
            if (flipH)
            {
                mFacing = THFacingDirs.Right;
                mMultiSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                mFacing = THFacingDirs.Left;
                mSprite.SetFlip(SpriteEffects.None);
            }
            mSpitWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SpitBugBossProj");
            mMeleeWeapon.mWeaponData.mDamage = BASE_DAMAGE;

            mMouthCollision = mMultiSprite.GetCollision("COL_InvulnerableMouth");
            mOpenBeakCollision1 = mMultiSprite.GetCollision("COL_InvulnerableBeakOpen1");
            mOpenBeakCollision2 = mMultiSprite.GetCollision("COL_InvulnerableBeakOpen2");
            mBeakClosedCollision = mMultiSprite.GetCollision("COL_InvulnerableBeakClosed");
            // Index of the mouth shape in the sprite's collision list, compared against hits in
            // TakeDamage.
            mHeadCollisionIndex = mMultiSprite.GetCollisionIndex("COL_InvulnerableMouth");

            mHeadLayer = mMultiSprite.GetProxyLayer("SpitBugBossHead");
            // Manual control lets the head layer run its own animations apart from the body
            // animation.
            mHeadLayer.SetManualSpriteControl(true);
            // Idle setup closes the mouth, which starts the head's Close animation, so the head
            // idle animation is started afterwards to replace it.
            this.SwitchToIdleState(0.0f);
            mHeadLayer.mSprite.PlayAnimation("SpitBugBossHeadIdle", true);
        }

        internal void OpenMouth(bool withTongue)
        {
            // withTongue only picks the head animation; either way, the mouth shape then deals
            // damage and the open-beak shapes become solid surfaces.
            this.GetAdditionalSound("Roar2").Play();
            if (withTongue)
                mHeadLayer.mSprite.PlayAnimation("SpitBugBossHeadTongue", true);
            else
                this.mHeadLayer.mSprite.PlayAnimation("SpitBugBossHeadAttack", true);
            mMouthCollision.mCollisionFlags = (uint)THSpriteCollisionFlags.CAUSES_DAMAGE;
            mBeakClosedCollision.mCollisionFlags = (uint)THSpriteCollisionFlags.DISABLED;
            mOpenBeakCollision1.mCollisionFlags = (uint)THSpriteCollisionFlags.SOLID_SURFACE;
            mOpenBeakCollision2.mCollisionFlags = (uint)THSpriteCollisionFlags.SOLID_SURFACE;
            mMouthOpen = true;
        }

        internal void CloseMouth()
        {
            mHeadLayer.mSprite.PlayAnimation("SpitBugBossHeadClose", true);
            // With the mouth closed, the mouth and closed beak act as solid surfaces and the
            // open-beak shapes are disabled.
            mMouthCollision.mCollisionFlags = (uint)THSpriteCollisionFlags.SOLID_SURFACE;
            mBeakClosedCollision.mCollisionFlags = (uint)THSpriteCollisionFlags.SOLID_SURFACE;
            mOpenBeakCollision1.mCollisionFlags = (uint)THSpriteCollisionFlags.DISABLED;
            mOpenBeakCollision2.mCollisionFlags = (uint)THSpriteCollisionFlags.DISABLED;
            mMouthOpen = false;
        }

        internal void SwitchToIdleState(float blendFrames)
        {
            mState = THSpitBugBossState.IDLE;
            mMultiSprite.PlayAnimation("SpitBugBossIdle", true, blendFrames);
            mMultiSprite.SetLooping(true);
            // Random countdown between 120 and 240 frames, which adrenaline shortens in practice.
            mFireCountDown = mRandom.Next((int)MIN_FIRE_COUNTDOWN, (int)MAX_FIRE_COUNTDOWN);
            mMeleeWeapon.mWeaponData.mDamage = BASE_DAMAGE;
            this.CloseMouth();
        }

        internal void SwitchToFiringState()
        {
            mState = THSpitBugBossState.FIRE;
            mMultiSprite.PlayAnimation("SpitBugBossSpit", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);
            mMeleeWeapon.mWeaponData.mDamage = BASE_DAMAGE;
            this.OpenMouth(false);
        }
        internal void SwitchToLaunchFightersState()
        {
            mState = THSpitBugBossState.LAUNCH_FIGHTERS;
            mMultiSprite.PlayAnimation("SpitBugBossLaunchFighters", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);
            mMeleeWeapon.mWeaponData.mDamage = BASE_DAMAGE;
            this.OpenMouth(true);
        }

        internal void SwitchToStingState()
        {
            this.GetAdditionalSound("Roar3").Play();
            mState = THSpitBugBossState.STING;
            // Coin flip: 1 plays the claw animation and 0 the sting; both use STING_DAMAGE.
            byte clawOrSting = (byte)mRandom.Next(0, 2);
            //play either the sting or the claw
            if (clawOrSting == 1)
                mMultiSprite.PlayAnimation("SpitBugBossClaw", true, ANIMATION_BLEND_FRAMES);
            else
                mMultiSprite.PlayAnimation("SpitBugBossSting", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);
            mMeleeWeapon.mWeaponData.mDamage = STING_DAMAGE;
            this.OpenMouth(true);
        }

        internal void SwitchToWoundState()
        {
            mState = THSpitBugBossState.WOUND;
            this.GetAdditionalSound("Roar4").Play();
            mMultiSprite.PlayAnimation("SpitBugBossWound", true, ANIMATION_BLEND_FRAMES);
            mMultiSprite.SetLooping(false);
            mMeleeWeapon.mWeaponData.mDamage = BASE_DAMAGE;
            this.OpenMouth(true);
        }
        public bool SpawnSpitBug(int index)
        {
            // index selects the body attachment point the spawn appears at; the launch state
            // passes 1 to 3.
            Vector2 pos = mMultiSprite.GetAttachmentPoint(index);
            THCreature c = (THSpitBugBossSpawn)THGame.GetGameplay().GetCreatureFactory().Create(THGame.GetGameplay().GetContent(), null, "SpitBugBossSpawn", pos, false, false);
            THGame.GetGameplay().GetCurrentRoom().AddCreature(c);
            this.GetAdditionalSound("Spawn").Play();
            // Always reports true.
            return true;
        }
        internal void UpdatePreferredDistance()
        {
            // Re-rolled after each attack ends and whenever the idle position timer runs out.
            mPreferredDistance.X = mRandom.NextFloat(MIN_PREFERRED_DISTANCE.X,
                                                     MAX_PREFERRED_DISTANCE.X);
            mPreferredDistance.Y = mRandom.NextFloat(MIN_PREFERRED_DISTANCE.Y,
                                                     MAX_PREFERRED_DISTANCE.Y);
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            // Only hits the base reports as WOUNDED count toward the sting, whether they land on
            // the mouth shape or elsewhere; e.g. three 100-damage hits reach 300, and the next
            // idle update starts a sting and resets the total to 0.
            THDamageResult ret = base.TakeDamage(weapon, attacker, ref collisionResults);
            //find out what body part was hit
            if (ret == THDamageResult.WOUNDED)
            {
                if (collisionResults.mMultiCollidableIndex == mHeadCollisionIndex)
                {
                    mToStingDamage += weapon.GetDamage();
                    if (mIsAlive && !mIsDying)
                    {
                    }
                }
                else
                {
                    mToStingDamage += weapon.GetDamage();
                }
            }
            return ret;
        }
        public override float GetSpeedFactor()
        {
            // On HARD, the creature data speed factor is raised by 5%; otherwise the base class
            // decides.
            if (THGame.mGame.GetCurrentSave().mDifficulty == THDifficultySetting.HARD)
            {
                return mCreatureData.mSpeedFactor * 1.05f;
            }
            return base.GetSpeedFactor();
        }
        protected override void UpdateInternal(float elapsedFrames)
        {
            // Nothing moves or changes state while the boss is dying or dead; only the base update
            // runs.
            if (mIsAlive && !mIsDying)
            {
                THHero hero = THGame.GetGameplay().GetHero();
                Vector2 heroDist = hero.GetPosition() - mPosition;
                float damage = GetDamageAmount();
                // GetDamageAmount serves as a lerp weight: at 0 both factors are 1, and at 1 speed
                // is 2 and adrenaline 1.5, raising idle acceleration from 0.1 to 0.15 per frame.
                float speedFactor = MathHelper.Lerp(1f, 2f, damage);
                float adrenalineFactor = MathHelper.Lerp(1f, MAX_ADRENALINE_FACTOR, damage);
                Vector2 idleAcceleration = IDLE_ACCELERATION * adrenalineFactor;
                RectangleF levelBounds = (RectangleF)THGame.GetGameplay().GetCurrentRoom().GetPixelBounds();
                //set the cooldown
                mLaunchFighterCountDown -= elapsedFrames;
                //figure out facing
                if (mFacing == THFacingDirs.Left)
                {
                    // Facing compares against the general position rather than the waved
                    // mPosition, so the wave alone never causes a turn; the counter resets
                    // whenever the hero comes back in front.
                    if (THGame.GetGameplay().GetHero().mPosition.X > mGeneralPosition.X)
                    {
                        mFlipFrames += elapsedFrames;
                        if (mFlipFrames >= MIN_FLIP_FRAMES)
                        {
                            mFacing = THFacingDirs.Right;
                            mFlipFrames = 0;
                        }
                    }
                    else
                    {
                        mFlipFrames = 0;
                    }
                }
                else if (mFacing == THFacingDirs.Right)
                {
                    if (THGame.GetGameplay().GetHero().mPosition.X < mGeneralPosition.X)
                    {
                        mFlipFrames += elapsedFrames;
                        if (mFlipFrames >= MIN_FLIP_FRAMES)
                        {
                            mFacing = THFacingDirs.Left;
                            mFlipFrames = 0;
                        }
                    }
                    else
                    {
                        mFlipFrames = 0;
                    }
                }
                switch (mState)
                {
                    case THSpitBugBossState.IDLE:
                        // Time stretch is 1/speedFactor, e.g. 0.5 at the maximum damage amount.
                        mSprite.SetTimeStretch(1.0f / speedFactor);
                        //spin the wheels
                        mFireCountDown -= elapsedFrames * adrenalineFactor;
                        // Every 60 to 120 adrenaline-scaled frames the preferred distances are
                        // re-rolled, so the boss drifts.
                        mPositionCountDown -= elapsedFrames * adrenalineFactor;
                        if (mPositionCountDown <= 0)
                        {
                            UpdatePreferredDistance();
                            mPositionCountDown = mRandom.NextFloat(MIN_POSITION_COUNTDOWN,
                                                                   MAX_POSITION_COUNTDOWN);
                        }
                        // Attack priority is sting first, then fighters (only while the room holds
                        // fewer than 50 creatures), then spit; movement runs only on frames with
                        // no state change, so mPosition holds still during attacks.
                        if (mToStingDamage >= DAMAGE_BEFORE_STING)
                        {
                            mToStingDamage = 0;
                            SwitchToStingState();
                        }
                        else if (mLaunchFighterCountDown <= 0 && THGame.GetGameplay().GetCurrentRoom().GetCreatures().Count < 50)
                        {
                            SwitchToLaunchFightersState();
                        }
                        else if (mFireCountDown <= 0)
                        {
                            SwitchToFiringState();
                        }
                        else
                        {
                            Vector2 acceleration = Vector2.Zero;
                            //move relative to the hero
                            if (!mCorneredOnLeft && (mFacing == THFacingDirs.Right || mCorneredOnRight))
                            {
                                // Example: a preferred X of 200 gives a band of 184 to 216; a hero
                                // 250 to the right makes the boss accelerate toward them, 150 away
                                // from them, and anything in between lets speed decay. When
                                // cornered on the right, this branch runs whatever the facing, and
                                // a hero on the left (a negative distance) pushes the boss left,
                                // off the wall.
                                if (heroDist.X > mPreferredDistance.X + LENGTH_THRESHOLD)
                                {
                                    mCorneredOnRight = false;
                                    acceleration.X = idleAcceleration.X;
                                }
                                else if (heroDist.X < mPreferredDistance.X - LENGTH_THRESHOLD)
                                {
                                    acceleration.X = -idleAcceleration.X;
                                }
                                else
                                {
                                    mCorneredOnRight = false;
                                    mVelocity.X *= SLOWDOWN_DRAG;
                                }
                            }
                            else if (!mCorneredOnRight)
                            {
                                if (mFacing == THFacingDirs.Left || mCorneredOnLeft)
                                {
                                    // Mirror of the right-hand case with a negative band; when
                                    // cornered on the left with the hero to the right, the
                                    // distance exceeds the band and pushes the boss right.
                                    if (heroDist.X < -(mPreferredDistance.X + LENGTH_THRESHOLD))
                                    {
                                        mCorneredOnLeft = false;
                                        acceleration.X = -idleAcceleration.X;
                                    }
                                    else if (heroDist.X > -(mPreferredDistance.X - LENGTH_THRESHOLD))
                                    {
                                        acceleration.X = idleAcceleration.X;
                                    }
                                    else
                                    {
                                        mCorneredOnLeft = false;
                                        mVelocity.X *= SLOWDOWN_DRAG;
                                    }

                                }
                            }
                            //do some ray casting for general height control
                            float newHeight = 0;
                            // Casts 1024 pixels straight down from the anchor into the tile map to
                            // find the floor; with no hit, the floor is taken as Y 0.
                            Vector2 rayCastOrigin = mGeneralPosition;
                            Vector2 rayCastDest = new Vector2(mGeneralPosition.X, mGeneralPosition.Y + 1024f);
                            THRay castRay = new THRay(rayCastOrigin, rayCastDest);
                            THCollisionResults castResults = new THCollisionResults(mPosition, mVelocity, elapsedFrames, THCollisionDirs.None);
                            if (THRectanglePhysics.ComputeDeepestRayIntersection(ref castRay, THGame.GetGameplay().GetCurrentTileMap(), true, true,
                                                                                 false, 0, ref castResults))
                            {
                                newHeight = castResults.mCollisionPos.Y;
                            }
                            // Example: a floor at 600 and a preferred Y of 120 give a target of
                            // 480; at Y 500 (past 488) the boss accelerates upward, and at 470
                            // (above 472) downward.
                            float preferredHeight = newHeight - mPreferredDistance.Y;
                            if (mPosition.Y > preferredHeight + HEIGHT_THRESHOLD)
                            {
                                acceleration.Y = -idleAcceleration.Y;
                            }
                            else if (mPosition.Y < preferredHeight - HEIGHT_THRESHOLD)
                            {
                                acceleration.Y = idleAcceleration.Y;
                            }
                            else
                            {
                                mVelocity.Y *= SLOWDOWN_DRAG;
                            }
                            // Velocity is integrated, then clamped to 1.75 per axis before it
                            // moves the anchor.
                            mVelocity += acceleration * elapsedFrames;
                            mVelocity.X = MathHelper.Clamp(mVelocity.X, -MAX_IDLE_VELOCITY.X, MAX_IDLE_VELOCITY.X);
                            mVelocity.Y = MathHelper.Clamp(mVelocity.Y, -MAX_IDLE_VELOCITY.Y, MAX_IDLE_VELOCITY.Y);
                            mGeneralPosition += mVelocity * elapsedFrames;
                            // The wave clock runs faster with adrenaline, which quickens the bob.
                            mElapsedFrames += elapsedFrames * adrenalineFactor;

                            //handle the cornered stuff
                            if (mGeneralPosition.X <= levelBounds.X + ROOM_BOUNDS_INSET)
                            {
                                // Reaching an edge inset sets that side's flag and clears the
                                // other; the steering code clears it again once the hero is within
                                // or beyond the band on that side.
                                mCorneredOnRight = false;
                                mCorneredOnLeft = true;
                            }
                            else if (mGeneralPosition.X >= levelBounds.Right - ROOM_BOUNDS_INSET)
                            {
                                mCorneredOnLeft = false;
                                mCorneredOnRight = true;
                            }
                            //set the actual position
                            mPosition = mGeneralPosition + THGameObject.ComputeWaveMotion(mElapsedFrames, 0.0f, WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_Y, WAVE_AMPLITUDE_X);
                        }
                        break;
                    case THSpitBugBossState.WOUND:
                        // The mouth closes as soon as the head animation finishes, while the body
                        // wound animation may still be running.
                        if (mHeadLayer.mSprite.IsFinished() && mMouthOpen)
                        {
                            CloseMouth();
                        }
                        if (mSprite.IsFinished())
                        {
                            UpdatePreferredDistance();
                            SwitchToIdleState(ANIMATION_BLEND_FRAMES);
                        }
                        break;

                    case THSpitBugBossState.STING:
                        if (mSprite.IsFinished())
                        {
                            UpdatePreferredDistance();
                            SwitchToIdleState(ANIMATION_BLEND_FRAMES);
                        }
                        break;

                    case THSpitBugBossState.FIRE:
                        // Each shot fires only on the update where the animation crosses frame 12
                        // or 43, checked against the previous frame so a shot isn't repeated while
                        // the frame number stays past the mark.
                        if (mMultiSprite.GetCurrentFrame() >= 12.0f && mMultiSprite.GetPreviousFrame() < 12.0f)
                        {
                            mSpitWeapon.Fire(this, "MUZ_Head", mAllegiance, mMultiSprite.GetMuzzle("MUZ_Head").mAngle);
                        }
                        else if (mMultiSprite.GetCurrentFrame() >= 43.0f && mMultiSprite.GetPreviousFrame() < 43.0f)
                        {
                            mSpitWeapon.Fire(this, "MUZ_Head", mAllegiance, mMultiSprite.GetMuzzle("MUZ_Head").mAngle);
                        }
                        if (mSprite.IsFinished())
                        {
                            UpdatePreferredDistance();
                            SwitchToIdleState(ANIMATION_BLEND_FRAMES);
                        }
                        break;
                    case THSpitBugBossState.LAUNCH_FIGHTERS:
                        // Three minions appear at frames 42, 105 and 168, each from its own
                        // attachment point.
                        if (mMultiSprite.GetCurrentFrame() >= 42.0f && mMultiSprite.GetPreviousFrame() < 42.0f)
                        {
                            SpawnSpitBug(1);
                        }
                        else if (mMultiSprite.GetCurrentFrame() >= 105.0f && mMultiSprite.GetPreviousFrame() < 105.0f)
                        {
                            SpawnSpitBug(2);
                        }
                        else if (mMultiSprite.GetCurrentFrame() >= 168.0f && mMultiSprite.GetPreviousFrame() < 168.0f)
                        {
                            SpawnSpitBug(3);
                        }
                        if (mSprite.IsFinished())
                        {
                            // The cooldown restarts only after the launch animation has fully
                            // played.
                            mLaunchFighterCountDown = TIME_TO_LAUNCH_FIGHTERS;
                            UpdatePreferredDistance();
                            SwitchToIdleState(ANIMATION_BLEND_FRAMES);
                        }
                        break;
                }
                //these flip the entire sprite
                if (mFacing == THFacingDirs.Right)
                {
                    // Flips the whole multi-sprite every frame, overriding the flip set in the
                    // constructor.
                    mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                }
                else
                {
                    mSprite.SetFlip(SpriteEffects.None);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        public override void BeginDeath()
        {
            base.BeginDeath();
            // The trophy unlock is skipped if it is already unlocked.
            if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Ukhu))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Ukhu);
            }
        }

        public override void Die()
        {
            base.Die();
            // Records a speedrun checkpoint under the creature's name after the base death
            // handling.
            THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);
        }
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            // Nothing is drawn once the boss is dead, and base Draw is not called.
            if (mIsAlive)
            {
                float nonSyncBeatCounter = THGame.mGame.mAudio.GetNonSyncedBeatCount();
                Vector4 pulseColor;
                // Cycles over four beats: red, dark red, red, then white on the fourth.
                float rem = nonSyncBeatCounter % 4;
                float flashLerp;
                if (rem < 1)
                {
                    //red pulse
                    pulseColor = ((Color)Color.Red).ToVector4();
                }
                else if (rem < 2)
                {
                    //dark red pulse
                    pulseColor = ((Color)Color.DarkRed).ToVector4();
                }
                else if (rem < 3)
                {
                    //red pulse
                    pulseColor = ((Color)Color.Red).ToVector4();
                }
                else
                {
                    pulseColor = Color.White.ToVector4();
                }
                //create a cyclic lerp between 0 and 1 based on the count
                nonSyncBeatCounter *= MathHelper.Pi;
                // sin(x + pi/2) equals cos(x), so at beat 0 flashLerp starts at 1; scaling by 1.5
                // and clamping makes it hold at full or zero near the peaks before it is mapped to
                // 0..1.
                nonSyncBeatCounter *= mCreatureData.mPulseRate;
                nonSyncBeatCounter += MathHelper.PiOver2;
                flashLerp = (float)Math.Sin(nonSyncBeatCounter);
                flashLerp *= 1.5f;
                flashLerp = MathHelper.Clamp(flashLerp, -1, 1);
                flashLerp = (flashLerp + 1) * 0.5f;
                //now lerp the color back to black
                pulseColor *= flashLerp;
                // Fraction of health lost, e.g. 0.5 at half hit points, clamped to 0..1.
                float damageLerp = (1.0f - (float)mHitPoints / mMaxHitPoints);
                damageLerp = MathHelper.Clamp(damageLerp, 0.0f, 1.0f);

                if (mDamageFlashFrames > 0)
                {
                    // While a damage flash is active, the shader's damage technique replaces the
                    // default one.
                    effect.CurrentTechnique = effect.Techniques["DamageTechnique"];
                }
                else
                {
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                }
                // Example: 20 flash frames give 0.75, shrinking to 0 as the flash runs out; the
                // value is sent together with the damage fraction in one vector.
                float flashLength = (mDamageFlashFrames * 0.75f) / 20.0f;
                THGraphics.SetEffectParameter(effect, "Static_Heat_Glitch_W", new Vector4(flashLength, damageLerp, 0, 0));
                THGraphics.SetEffectParameter(effect, "PulseColor", pulseColor);
                mMultiSprite.Draw(spriteBatch);
            }
        }
    }
}
