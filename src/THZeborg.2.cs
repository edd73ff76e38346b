/*
 * Drives a stationary creature that sleeps until its target comes near in height, then fires
 * single shots left or right on a cooldown. UpdateInternal compares the centres of the target's
 * and its own collision bounds each frame and runs a three-state machine: SLEEP waits to wake,
 * IDLE counts down the cooldown and checks range, and ATTACK fires on one animation frame and
 * returns to IDLE. A target opponent must exist on every update, since its bounds are read
 * unconditionally.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    [THFactory(typeof(THZeborg))]
    class THZeborg : THCreature
    {
        /// <summary>
        /// SLEEP is left only once; afterwards the creature cycles between IDLE and ATTACK.
        /// </summary>
        private enum ZeborgState
        {
            SLEEP,
            IDLE,
            ATTACK,
        }

        private ZeborgState mState = ZeborgState.SLEEP;

        /// <summary>
        /// Ranges are measured between collision-bound centres; the attack range is tested on the
        /// full distance, not only the horizontal part.
        /// </summary>
        private const float VERTICAL_WAKEUP_RANGE = 96f;
        private const float HORIZONTAL_ATTACK_RANGE = 480f;
        private const float VERTICAL_ATTACK_RANGE = 64f;
        private const float ATTACK_PERIOD = 144f;
        /// <summary>
        /// Animation frame of the attack on which the shot is fired.
        /// </summary>
        private const int FIRE_FRAME = 2;

        private THWeapon mWeapon;

        private float mIdleFrames = 0f;
        private float mCooldownFrames = 0f;
        private bool mIsAggro = false;
        private float mSpeedMultiplier = 1f;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Zeborg", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THZeborg(content, creatureData, position, flipH);
        }

        /// <summary>
        /// A flipped creature moves 8 pixels left and faces Right; otherwise it moves 8 pixels
        /// right and keeps the facing set by the base.
        /// </summary>
        public THZeborg(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH)
            : base(content, creatureData, position)
        {
            if(flipH)
            {
                position.X -= 8f;
                mFacing = THFacingDirs.Right;
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                position.X += 8f;
            }

            mPosition = position;

            mSprite.PlayAnimation("ZeborgSleep", true);
            mSprite.SetPosition(position);

            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("ZeborgProj");
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                if (mDamageStunFrames == 0)
                {
                    // Every branch below uses this vector from this creature's centre to the
                    // opponent's centre.
                    THCharacter opponent = GetTargetOpponent();

                    Vector2 normalToOpponent;

                    THCollidable oppCollidable = opponent.GetWorldCollisionBounds();
                    normalToOpponent = oppCollidable.GetCenter() - GetWorldCollisionBounds().GetCenter();

                    switch (mState)
                    {
                        case ZeborgState.SLEEP:
                            // Waking needs only a vertical distance of 96 pixels or less, whatever
                            // the horizontal distance.
                            if (Math.Abs(normalToOpponent.Y) <= VERTICAL_WAKEUP_RANGE)
                            {
                                // The cooldown is filled on waking, so the first shot comes at
                                // least 144 frames later.
                                mCooldownFrames = ATTACK_PERIOD;
                                mSprite.PlayAnimation("ZeborgWake", true);
                                // The idle animation is queued to follow the wake animation.
                                mSprite.QueueAnimation("ZeborgIdle", 0);
                                GetAdditionalSound("Wake").Play();
                                
                                mState = ZeborgState.IDLE;
                                mIsAggro = true;
                            }
                            break;
                        case ZeborgState.IDLE:
                            // Example: a target 300 pixels away and 40 pixels higher is in range;
                            // one 300 pixels away and 80 pixels higher is not.
                            if(mCooldownFrames <= 0f && normalToOpponent.Length() <= HORIZONTAL_ATTACK_RANGE &&
                                Math.Abs(normalToOpponent.Y) <= VERTICAL_ATTACK_RANGE)
                            {
                                mCooldownFrames = ATTACK_PERIOD;
                                GetAdditionalSound("Fire").Play();
                                mSprite.PlayAnimation("ZeborgAttack", true);

                                mState = ZeborgState.ATTACK;
                                mIsAggro = true;
                            }
                            else
                            {
                                // The cooldown counts down only while in IDLE, and only on frames
                                // where no attack starts.
                                mCooldownFrames -= elapsedFrames;
                            }
                            break;
                        case ZeborgState.ATTACK:
                            // Fires once when the animation first reaches FIRE_FRAME, not on every
                            // update spent on that frame.
                            if(mSprite.GetFrameIndex() == FIRE_FRAME &&
                                mSprite.GetPreviousFrameIndex() != FIRE_FRAME)
                            {
                                // Shots go straight right (0 degrees) or straight left (180
                                // degrees) from the "Muzzle0" point.
                                if (mFacing == THFacingDirs.Right)
                                {
                                    mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(0));
                                }
                                else
                                {
                                    mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(180));
                                }
                            }

                            // The attack lasts until its animation finishes, after which the
                            // cooldown resumes in IDLE.
                            if (mSprite.IsFinished())
                            {
                                mSprite.PlayAnimation("ZeborgIdle", true);
                                mState = ZeborgState.IDLE;
                            }
                            break;
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
