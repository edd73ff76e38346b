/*
 * Runs a stationary creature that opens its jaws when the hero comes within ATTACK_DISTANCE and
 * closes them after the hero has spent long enough out of range. UpdateInternal switches mState
 * between CLOSE and OPEN using one counter, mCoolDownTicks. In CLOSE, the counter must reach zero
 * before the distance check runs. In OPEN, it counts down only on frames when the hero is beyond
 * range. Each transition plays a transition animation, queues the matching idle loop and plays the
 * "Roar1" sound.
 */
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /**
     *  The Volg creature.
     */
    [THFactoryAttribute(typeof(THVolg))]
    internal class THVolg : THCreature
    {
        // Members
        private const float ATTACK_DISTANCE = 64.0f;       // Pixels
        /// <summary>
        /// Delay after closing before the next distance check, so the jaws cannot reopen for 30
        /// frames.
        /// </summary>
        private const float IDLE_COOLDOWN_TICKS = 30.0f;    // Ticks
        /// <summary>
        /// Out-of-range frames needed before closing; since the counter is not reset when the hero
        /// returns, these frames accumulate rather than needing to be consecutive.
        /// </summary>
        private const float ATTACK_COOLDOWN_TICKS = 240.0f;// Ticks

        private THVolgState mState;
        private Vector2 mStartingPosition;
        /// <summary>
        /// Starts at zero, so the first CLOSE update checks distance immediately.
        /// </summary>
        private float mCoolDownTicks;

        // Methods
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Volg", new THCreatureCreationDelegate(Create));

        }

        public static THCreature Create(Microsoft.Xna.Framework.Content.ContentManager content,
                                        THMapObject mapObject, THCreatureData creatureData,
                                        Vector2 position, bool flipH, bool flipV)
        {
            return new THVolg(content, creatureData, position, mapObject);
        }

        public THVolg(Microsoft.Xna.Framework.Content.ContentManager content,
                                 THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("VolgCloseIdle", true);

            // The spawn point is raised 16 pixels before it is stored and applied.
            position.Y -= 16.0f;
            mPosition = position;
            mStartingPosition = position;
            mSprite.SetPosition(position);

            mVelocity = Vector2.Zero;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                switch (mState)
                {
                    case THVolgState.CLOSE:
                        {
                            mCoolDownTicks -= elapsedFrames;
                            if (mCoolDownTicks <= 0.0f)
                            {
                                // Clamped so the counter stays at zero on frames when the hero is
                                // out of range.
                                mCoolDownTicks = 0.0f;
                                // Distance is measured from the hero directly, not the target
                                // opponent, to mPosition.
                                Vector2 delta = THGame.GetGameplay().GetHero().mPosition - mPosition;

                                // Inclusive: a hero exactly 64 pixels away triggers the opening.
                                if (delta.Length() <= ATTACK_DISTANCE)
                                {
                                    mSprite.PlayAnimation("VolgOpen", true);
                                    mSprite.QueueAnimation("VolgOpenIdle", 0);
                                    GetAdditionalSound("Roar1").Play();
                                    mCoolDownTicks = ATTACK_COOLDOWN_TICKS;

                                    mState = THVolgState.OPEN;
                                }
                            }
                            break;
                           
                        }

                    case THVolgState.OPEN:
                        {
                            Vector2 delta = THGame.GetGameplay().GetHero().mPosition - mPosition;
                            // Strictly beyond 64 pixels counts as out of range.
                            if (delta.Length() > ATTACK_DISTANCE)
                            {
                                mCoolDownTicks -= elapsedFrames;
                                if (mCoolDownTicks <= 0.0f)
                                {
                                    mCoolDownTicks = IDLE_COOLDOWN_TICKS;
                                    mSprite.PlayAnimation("VolgClose", true);
                                    mSprite.QueueAnimation("VolgCloseIdle", 0);
                                    GetAdditionalSound("Roar1").Play();

                                    mState = THVolgState.CLOSE;
                                }
                            }

                            break;
                        }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
