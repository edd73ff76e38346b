/*
 * A ground creature that patrols a platform, pausing at edges and walls, and shoots a projectile
 * toward the hero when the hero is close enough. Its update runs a WALK/IDLE/ATTACK state machine.
 * WALK and IDLE both call TryToEnterAggro, which starts an attack once the cooldown has run out
 * and the hero's collision centre is in range. Entering aggro raises a speed multiplier that
 * scales walking speed, idle time and animation timing. From then on the sprite faces the hero
 * instead of the walking direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THScorpiant : THCreature
    {
        private enum ScorpiantState
        {
            WALK,
            IDLE,
            ATTACK
        }

        private const float ATTACK_RANGE = 192.0f;
        private const float WALK_SPEED = 1.0f;
        /// <summary>
        /// Frames between one attack start and the next, counted only on ticks spent in WALK or
        /// IDLE.
        /// </summary>
        private const float ATTACK_PERIOD = 24.0f;
        private const float IDLE_FRAMES = 64.0f; // frames
        private const float AGGRO_SPEED_MULTIPLIER = 1.5f;
        private const float VERTICAL_ATTACK_RANGE = 80.0f;

        private const int FIRE_FRAME = 3;

        ScorpiantState mState;
        THWeapon mWeapon;
        float mIdleFrames;
        float mCooldownFrames;
        bool mIsAggro;

        public ScorpiantMovingDirs mMovingDir = ScorpiantMovingDirs.Left;
        private float mSpeedMultiplier = 1.0f;
        public THScorpiant(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("ScorpiantWalk");
            mMovingDir = ScorpiantMovingDirs.Left;
            mVelocity.X = -WALK_SPEED;

            mSprite.SetPosition(position);

            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("ScorpiantProj");
        }

        /// <summary>
        /// Distances are measured between collision-box centres. An attack starts only if the
        /// cooldown has expired, the full distance is within 192 pixels and the vertical part
        /// within 80. For example, a hero 150 px across and 100 px above is 180 px away, in range,
        /// but fails the vertical limit. A failed attempt ticks the cooldown down, so the cooldown
        /// only advances on ticks that call this.
        /// </summary>
        private bool TryToEnterAggro(float elapsedFrames)
        {
            Vector2 distance;
            THCollidable target = THGame.GetGameplay().GetHero().GetWorldCollisionBounds();
            distance = target.GetCenter() - GetWorldCollisionBounds().GetCenter();
            if (mCooldownFrames <= 0.0f && distance.Length() <= ATTACK_RANGE && Math.Abs(distance.Y) <= VERTICAL_ATTACK_RANGE)
            {
                mCooldownFrames = ATTACK_PERIOD;
                mSprite.PlayAnimation("ScorpiantAttack");
                mState = ScorpiantState.ATTACK;
                // Nothing here lowers the multiplier or clears mIsAggro, so both stay set. The
                // time stretch passed to the sprite is the multiplier's inverse, about 0.667.
                mSpeedMultiplier = AGGRO_SPEED_MULTIPLIER;
                mSprite.SetTimeStretch(1.0f / mSpeedMultiplier);
                mIsAggro = true;
                return true;
            }
            else
            {
                mCooldownFrames -= elapsedFrames;
                return false;
            }
        }

        public override float GetHealthDropChance()
        {
            // An ADDRESS-glitched Scorpiant reports a health drop chance of 1.
            if (IsGlitched(THGlitchType.ADDRESS))
                return 1.0f;

            return base.GetHealthDropChance();
        }

        public override void Glitch(THGlitchType glitchType)
        {
            base.Glitch(glitchType);

            // Any glitch type, not only ADDRESS, swaps the projectile weapon.
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("SpitBugProj");
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                // Horizontal velocity is rebuilt every tick from the direction and the multiplier:
                // 1 px/frame normally, 1.5 once aggro. Only WALK applies it to the position.
                if (mMovingDir == ScorpiantMovingDirs.Right)
                    mVelocity.X =  WALK_SPEED * mSpeedMultiplier;
                else
                    mVelocity.X = -WALK_SPEED * mSpeedMultiplier;

                switch (mState)
                {
                    case ScorpiantState.WALK:
                        mPosition += mVelocity * elapsedFrames;
                        if (!TryToEnterAggro(elapsedFrames))
                        {
                            RectangleF boundingBox = GetWorldCollisionBounds().CreateBoundingRect();

                            if (mMovingDir == ScorpiantMovingDirs.Right)
                            {
                                // This test fires on the failing case. If the point above
                                // mPosition.Y at the leading edge is blocked (a wall), or the
                                // point below is open (a drop), the walk stops and IDLE begins.
                                // The Left branch tests the left edge the same way.
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Right, mPosition.Y - 1.0f)) || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Right, mPosition.Y + 1.0f)))
                                {
                                    mState = ScorpiantState.IDLE;
                                    mSprite.PlayAnimation("ScorpiantIdle");
                                }
                            }
                            else if (mMovingDir == ScorpiantMovingDirs.Left)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Left, mPosition.Y - 1.0f)) || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(boundingBox.Left, mPosition.Y + 1.0f)))
                                {
                                    mState = ScorpiantState.IDLE;
                                    mSprite.PlayAnimation("ScorpiantIdle");
                                }
                            }
                        }
                        break;

                    case ScorpiantState.IDLE:
                        if (!TryToEnterAggro(elapsedFrames))
                        {
                            mIdleFrames += elapsedFrames;
                            // Idle time is scaled by the multiplier, so the pause lasts 64 frames
                            // normally and 64 / 1.5 ≈ 43 frames once aggro. The creature then
                            // walks off the other way.
                            if (mIdleFrames * mSpeedMultiplier >= IDLE_FRAMES)
                            {
                                mIdleFrames = 0.0f;
                                mState = ScorpiantState.WALK;
                                if (mMovingDir == ScorpiantMovingDirs.Right)
                                    mMovingDir = ScorpiantMovingDirs.Left;
                                else
                                    mMovingDir = ScorpiantMovingDirs.Right;
                                mSprite.PlayAnimation("ScorpiantWalk");
                            }
                        }
                        break;

                    case ScorpiantState.ATTACK:
                        // Fires once per attack animation, on the tick the sprite first reaches
                        // frame 3. Comparing with the previous frame index stops a frame that
                        // lasts several ticks from firing again.
                        if (mSprite.GetFrameIndex() == FIRE_FRAME && mSprite.GetPreviousFrameIndex() != FIRE_FRAME)
                        {
                            // Aim is 0 radians (rightward) when the hero is level with or right of
                            // this creature, otherwise 180 degrees.
                            if (THGame.GetGameplay().GetHero().mPosition.X >= mPosition.X)
                                mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(0.0f));
                            else
                                mWeapon.Fire(this, "Muzzle0", mAllegiance, MathHelper.ToRadians(180.0f));
                        }

                        // After the animation ends the creature walks on in its previous
                        // direction; it does not pause in IDLE.
                        if (mSprite.IsFinished())
                        {
                            mSprite.PlayAnimation("ScorpiantWalk");
                            mState = ScorpiantState.WALK;
                        }
                        break;
                }

                // Once aggro, the sprite faces the hero rather than the walking direction.
                if (mIsAggro)
                {
                    if (THGame.GetGameplay().GetHero().mPosition.X < mPosition.X)
                        mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    else
                        mSprite.SetFlip(SpriteEffects.None);
                }
                else
                {
                    if (mMovingDir == ScorpiantMovingDirs.Left)
                        mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    else
                        mSprite.SetFlip(SpriteEffects.None);
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
