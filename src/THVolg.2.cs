/*
 * Runs a stationary enemy that opens with a roar when the hero comes within ATTACK_DISTANCE. It
 * closes again only after the hero has been away long enough. A single cooldown field serves both
 * states: it delays re-opening after a close, and counts the hero's absence while open. All
 * behaviour pauses while the Volg is damage-stunned.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    [THFactory(typeof(THVolg))]
    class THVolg : THCreature
    {
        private enum THVolgState
        {
            CLOSE = 0,
            OPEN
        }

        const float ATTACK_DISTANCE = 64f;
        const float IDLE_COOLDOWN_TICKS = 30f;
        const float ATTACK_COOLDOWN_TICKS = 240f;

        private THVolgState mState;
        private Vector2 mStartingPosition;
        /// <summary>
        /// The cooldown starts at 0, so the first check happens on the first unstunned frame.
        /// </summary>
        private float mCoolDownTicks;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Volg",
                Create);
        }

        public static THCreature Create(
            ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position,
            bool flipH, bool flipV)
        {
            return new THVolg(content, creatureData, position, mapObject);
        }


        public THVolg(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject) : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("VolgCloseIdle");
            // The placed position is raised 16 units before being stored and applied to the
            // sprite.
            position.Y -= 16;
            mPosition = position;
            mStartingPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            // Damage stun freezes the state machine, including both cooldowns. The base update
            // still runs.
            if (mIsAlive && !mPaused && mDamageStunFrames == 0)
            {
                switch (mState)
                {
                    case THVolgState.CLOSE:
                        // The cooldown is clamped to 0 once expired, so the distance check runs
                        // every frame after that until the hero is close.
                        mCoolDownTicks -= elapsedFrames;
                        if (mCoolDownTicks <= 0)
                        {
                            mCoolDownTicks = 0;
                            // The distance is measured to the gameplay hero directly, not through
                            // GetTargetOpponent.
                            Vector2 difference = THGame.GetGameplay().GetHero().mPosition - mPosition;
                            if (difference.Length() <= ATTACK_DISTANCE)
                            {
                                mSprite.PlayAnimation("VolgOpen");
                                mSprite.QueueAnimation("VolgOpenIdle");
                                GetAdditionalSound("Roar1").Play();
                                // After opening, the Volg needs 240 frames with the hero outside
                                // range before it closes.
                                mCoolDownTicks = ATTACK_COOLDOWN_TICKS;
                                mState = THVolgState.OPEN;
                            }
                        }
                        break;
                    case THVolgState.OPEN:
                        Vector2 difference2 = THGame.GetGameplay().GetHero().mPosition - mPosition;
                        // The countdown only ticks while the hero is out of range and is not reset
                        // when the hero returns. For example, 200 frames away, a return, then 40
                        // more frames away will close it.
                        if (difference2.Length() > ATTACK_DISTANCE)
                        {
                            mCoolDownTicks -= elapsedFrames;
                            if (mCoolDownTicks <= 0)
                            {
                                // After closing, 30 frames must pass before the distance check can
                                // reopen it.
                                mCoolDownTicks = IDLE_COOLDOWN_TICKS;
                                mSprite.PlayAnimation("VolgClose");
                                mSprite.QueueAnimation("VolgCloseIdle");
                                GetAdditionalSound("Roar1").Play();
                                mState = THVolgState.CLOSE;
                            }
                        }
                        break;
                }

            }
            base.UpdateInternal(elapsedFrames);
        }

    }

}
