/*
 * Drives a crawler that paces along a ledge, grabs the hero when most of the hero's box overlaps
 * it, pulls the hero in during its attack animation, and then drains health in fixed periods
 * before dying. UpdateInternal runs a three-state machine, IDLE → ATTACK → LEECH, which shares
 * mSwallowedOpponent and mOpponentPos. The hero is paused on the grab and is unpaused again only
 * in BeginDeath, which also runs when the hero dies while held. The body is drawn only in the
 * front pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THHugger))]
    class THHugger : THCreature
    {
        /// <summary>
        /// States only advance forward. IDLE moves to ATTACK on a grab, ATTACK moves to LEECH on
        /// animation frame 2, and LEECH ends in BeginDeath.
        /// </summary>
        enum HuggerState
        {
            IDLE,
            ATTACK,
            LEECH
        }

        /// <summary>
        /// Damage lands every 30 frames, and the hugger dies after the 8th period, which is 240
        /// frames of leeching.
        /// </summary>
        const float LEECH_PERIOD = 30;
        const int LEECH_PERIODS = 8;

        const float SPEED = 0.25f;

        HuggerState mState;

        float mLeechFrames;
        float mAttackFrames;
        int mLeechPeriods;

        /// <summary>
        /// Set when the hero is grabbed and read by every later state. BeginDeath uses it to
        /// release the hero.
        /// </summary>
        THHero mSwallowedOpponent;
        /// <summary>
        /// Records where the hero stood at the moment of the grab, and is used as the start point
        /// for the pull-in lerp.
        /// </summary>
        Vector2 mOpponentPos;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Hugger", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            THHugger snapper = new THHugger(content, creatureData, position, flipH);

            return snapper;
        }

        public THHugger(ContentManager content, THCreatureData creatureData, Vector2 position, bool flipH)
            : base(content, creatureData, position)
        {
            // flipH chooses the initial patrol direction. The sprite art faces left, so only a
            // rightward start flips it.
            if (flipH == true)
            {
                mFacing = THFacingDirs.Right;
                mVelocity = new Vector2(SPEED, 0);
                mSprite.SetFlip(SpriteEffects.FlipHorizontally);
            }
            else
            {
                mFacing = THFacingDirs.Left;
                mVelocity = new Vector2(-SPEED, 0);
            }

            mSprite.PlayAnimation("HuggerIdle", true);
            mSprite.SetPosition(position);
        }

        public override void BeginDeath()
        {
            GetAdditionalSound("Roar2").Play();
            mSprite.PlayAnimation("HuggerDeath", true);

            // Undoes the pause and the swallow link set during the grab, so the hero can move
            // again when the hugger dies.
            if (mSwallowedOpponent != null)
            {
                mSwallowedOpponent.SetPaused(false);
                mSwallowedOpponent.SetSwallowCreature(null);
            }
            base.BeginDeath();
        }

        public override void OnHeroDied()
        {
            base.OnHeroDied();

            // When the hero dies while held, the hugger dies too, which also releases the hero.
            if (mSwallowedOpponent != null)
            {
                BeginDeath();    
            }
        }
        
        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive == true && mIsDying == false && mPaused == false && mDamageStunFrames == 0)
            {
                switch (mState)
                {
                    case HuggerState.IDLE:

                        // SPEED is in units per frame, so at 1 frame per tick the hugger moves
                        // 0.25 units each tick.
                        mPosition = mPosition + mVelocity * elapsedFrames;
                        RectangleF bounds = GetVisualBounds();

                        // Turns around when the point just above its feet at the leading edge is
                        // solid, which means a wall, or when the point just below it is open,
                        // which means the ledge ends.
                        if (mFacing == THFacingDirs.Right)
                        {
                            if (THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(bounds.Right, mPosition.Y - 1)) == false
                                || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(bounds.Right, mPosition.Y + 1)) == true)
                            {
                                mVelocity.X *= -1;
                                mFacing = THFacingDirs.Left;
                            }
                        }
                        else if (mFacing == THFacingDirs.Left)
                        {
                            if (THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(bounds.Left, mPosition.Y - 1)) == false
                                || THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(new Vector2(bounds.Left, mPosition.Y + 1)) == true)
                            {
                                mVelocity.X *= -1;
                                mFacing = THFacingDirs.Right;
                            }
                        }

                        mSprite.SetPosition(mPosition);

                        // Widens the grab area by 24 units on each side. For example, a 32-wide
                        // body grabs across 80 units.
                        bounds = GetVisualBounds();
                        bounds.X = bounds.X - 24;
                        bounds.Width = bounds.Width + 48;

                        THCharacter opponent = GetTargetOpponent();

                        THHero hero = opponent as THHero;

                        if (hero != null)
                        {
                            RectangleF testOpponentBounds = opponent.GetWorldCollisionBounds().CreateBoundingRect();
                            RectangleF collisionRect = (RectangleF)Rectangle.Intersect((Rectangle)testOpponentBounds, (Rectangle)bounds);
                            
                            float ogSize = testOpponentBounds.Width * testOpponentBounds.Height;
                            float newSize = collisionRect.Width * collisionRect.Height;

                            // This is the share of the hero's box covered by the grab area. For
                            // example, a 16×24 hero box (384) overlapped by 16×18 (288) gives
                            // 0.75, which is enough to grab. A zero-area box gives NaN, and NaN
                            // fails the test.
                            float collisionRatio = newSize / ogSize;

                            if (collisionRatio >= 0.75)
                            {
                                mSwallowedOpponent = hero;
                                mOpponentPos = hero.GetPosition();

                                // Faces the grabbed hero, and the flip below is applied in the
                                // same tick.
                                if (mOpponentPos.X < mPosition.X)
                                {
                                    mFacing = THFacingDirs.Left;
                                }
                                else
                                {
                                    mFacing = THFacingDirs.Right;
                                }

                                hero.SetPaused(true);
                                GetAdditionalSound("Roar3").Play();
                                mSprite.PlayAnimation("HuggerAttack", true);
                                mState = HuggerState.ATTACK;
                            }
                        }

                        // Flip is reapplied from mFacing on every IDLE tick, which covers both a
                        // patrol turnaround and a grab.
                        if (mFacing == THFacingDirs.Left)
                        {
                            mSprite.SetFlip(SpriteEffects.None);
                        }
                        else
                        {
                            mSprite.SetFlip(SpriteEffects.FlipHorizontally);
                        }
                        break;

                    case HuggerState.ATTACK:

                        // Frame 2 of the attack animation is the moment the hero is fully
                        // swallowed. The hero snaps onto the hugger and the swallow link is set.
                        if (mSprite.GetFrameIndex() == 2)
                        {
                            mSprite.QueueAnimation("HuggerMunch", 0);
                            mSwallowedOpponent.SetPosition(mPosition);
                            mSwallowedOpponent.SetSwallowCreature(this);
                            mState = HuggerState.LEECH;
                        }
                        else
                        {
                            mAttackFrames += elapsedFrames;

                            // The hero travels only half the distance during the pull-in before
                            // the snap. For example, 10 frames into a 20-frame animation gives t =
                            // 0.5, so the hero is 25% of the way in.
                            float t = mAttackFrames / mSprite.GetDuration();
                            mSwallowedOpponent.SetPosition(Vector2.Lerp(mOpponentPos, mPosition, t * 0.5f));
                        }
                        break;

                    case HuggerState.LEECH:

                        // Subtracting the period, rather than resetting to 0, keeps the leftover
                        // frames, so periods stay 30 frames apart even when ticks are uneven.
                        mLeechFrames += elapsedFrames;

                        if (mLeechFrames >= LEECH_PERIOD)
                        {
                            mLeechPeriods++;
                            mLeechFrames -= LEECH_PERIOD;

                            // BeginDeath does not stop the rest of this tick, so the 8th period
                            // still applies its damage.
                            if (mLeechPeriods >= LEECH_PERIODS)
                            {
                                BeginDeath();
                            }

                            // Damage is taken from the current hero rather than from
                            // mSwallowedOpponent, truncated to an int from the melee weapon's
                            // damage.
                            THDamageResult dmgResult = THGame.GetGameplay().GetHero().LeechDamage((int)mCreatureData.mMeleeWeapon.mDamage);

                            if (dmgResult != THDamageResult.NONE)
                            {
                                GetAdditionalSound("Roar1").Play();
                            }
                        }
                        break;
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// Left empty so the normal pass draws nothing. DrawFront below draws the body instead.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
        }

        public override void DrawFront(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            base.Draw(spriteBatch, camera, effect);
        }
    }
}
