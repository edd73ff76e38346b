/*
 * Runs a stationary creature that sleeps until the target opponent is vertically close, then wakes
 * and periodically plays an attack animation that fires a projectile horizontally to its facing
 * side. UpdateInternal steps from SLEEP to IDLE and then cycles between IDLE and ATTACK;
 * mCooldownFrames gates each attack, and ATTACK fires once when the animation reaches FIRE_FRAME.
 * The weapon is fetched from the weapon factory on every room entry, so OnRoomEnter must run
 * before the first attack.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// The Zeborg creature.
    /// </summary>
    [THFactoryAttribute(typeof(THZeborg))]
    internal class THZeborg : THCreature
    {
        private enum ZeborgState
        {
            SLEEP,
            IDLE,
            ATTACK,
        };

        private ZeborgState mState;

        private THWeapon mWeapon;

        /// <summary>
        /// Waking depends only on vertical distance; horizontal distance is ignored.
        /// </summary>
        private const float VERTICAL_WAKEUP_RANGE = 96.0f;
        /// <summary>
        /// Compared against the full distance between collision centres, not only the X part.
        /// </summary>
        private const float HORIZONTAL_ATTACK_RANGE = 480.0f;
        private const float VERTICAL_ATTACK_RANGE = 64.0f;
        /// <summary>
        /// Set both on waking and when an attack starts.
        /// </summary>
        private const float ATTACK_PERIOD = 144.0f;  // ticks
        private float mSpeedMultiplier = 1.0f;
        /// <summary>
        /// The animation frame on which the projectile is released.
        /// </summary>
        private const int FIRE_FRAME = 2;

        private float mIdleFrames;
        private float mCooldownFrames;
        private bool mIsAggro;

        // Methods
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Zeborg", new THCreatureCreationDelegate(Create));

        }

        public static THCreature Create(Microsoft.Xna.Framework.Content.ContentManager content,
                                        THMapObject mapObject, THCreatureData creatureData,
                                        Vector2 position, bool flipH, bool flipV)
        {
            return new THZeborg(content, creatureData, position, flipH);
        }

        public THZeborg(Microsoft.Xna.Framework.Content.ContentManager content,
                                 THCreatureData creatureData, Vector2 position, bool flipH)
            : base(content, creatureData, position)
        {
            // A flipped spawn shifts 8 pixels left and faces right; otherwise it shifts 8 pixels
            // right with facing left unchanged.
            if (flipH)
            {
                position.X -= 8;
                mFacing = THFacingDirs.Right;
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                position.X += 8;
            }
            mPosition = position;
            mSprite.PlayAnimation("ZeborgSleep", true);
            mSprite.SetPosition(position);
        }

        public override void OnRoomEnter(THRoom room) {
            base.OnRoomEnter(room);
            // Fetched with GetWeapon rather than created, and replaced on each room entry.
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("ZeborgProj");
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                // Offset between the centres of the two collision bounds, used by every phase.
                Vector2 delta = GetTargetOpponent().GetWorldCollisionBounds().GetCenter() - GetWorldCollisionBounds().GetCenter();
                switch (mState)
                {
                    case ZeborgState.SLEEP:
                        {
                            if (Math.Abs(delta.Y) <= VERTICAL_WAKEUP_RANGE)
                            {
                                // Starting the cooldown here means the first shot comes at least
                                // 144 frames after waking.
                                mCooldownFrames = ATTACK_PERIOD;
                                mSprite.PlayAnimation("ZeborgWake", true);
                                mSprite.QueueAnimation("ZeborgIdle", 0);
                                GetAdditionalSound("Wake").Play();
                                mState = ZeborgState.IDLE;
                                mIsAggro = true;
                            }
                            break;
                        }

                    case ZeborgState.IDLE:
                        {
                            if (mCooldownFrames <= 0.0f &&
                                delta.Length() <= HORIZONTAL_ATTACK_RANGE &&
                                Math.Abs(delta.Y) <= VERTICAL_ATTACK_RANGE)
                            {
                                mCooldownFrames = ATTACK_PERIOD;
                                GetAdditionalSound("Fire").Play();
                                mSprite.PlayAnimation("ZeborgAttack", true);
                                mState = ZeborgState.ATTACK;
                                mIsAggro = true;
                            }
                            else
                            {
                                // The cooldown only counts down on frames when no attack starts;
                                // it can go negative while the target is out of range, so an
                                // attack begins as soon as the target comes into range.
                                mCooldownFrames -= elapsedFrames;
                            }

                            break;
                        }

                    case ZeborgState.ATTACK:
                        {
                            // Fire the weapon on the fire frame of animation
                            if (mSprite.GetFrameIndex() == FIRE_FRAME && mSprite.GetPreviousFrameIndex() != FIRE_FRAME)
                            {
                                // Select the weapon output based on facing.
                                if (mFacing == THFacingDirs.Right)
                                    mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(0.0f));
                                else
                                    mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(180.0f));

                            }

                            // The cooldown is not counted during ATTACK, so the full cycle is the
                            // animation length plus 144 frames.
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
