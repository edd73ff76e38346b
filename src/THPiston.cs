/*
 * Animates a background piston locked to the music beat at a doubled time stretch. It stays paused
 * until the save marks FilterRepaired, and Enable restarts it. A static counter numbers pistons in
 * creation order, and only even-numbered ones play the down and up sounds on frames 1 and 5, so
 * half the pistons stay silent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THPiston : THCreature
    {
        /// <summary>
        /// Shared by all pistons and only ever incremented, so each new piston gets the next index.
        /// </summary>
        protected static int mNumPistons = 0;

        THSoundEffect mPistonUpSound;
        THSoundEffect mPistonDownSound;

        int mPistonNum;
        public THPiston(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("Piston", true);
            mSprite.SetLockToBeat(true);
            mSprite.SetTimeStretch(2.0f);
            mPosition = position;
            mSprite.SetPosition(position);
            mPistonNum = mNumPistons;
            ++mNumPistons;

            mPistonUpSound = GetAdditionalSound("PistonUp");
            mPistonDownSound = GetAdditionalSound("PistonDown");

            if (FilterRepaired() == false)
            {
                mSprite.SetPaused(true);
            }
        }

        public bool FilterRepaired()
        {
            return THGame.mGame.GetCurrentSave().IsCompleted("FilterRepaired");
        }

        internal void Enable()
        {
            mSprite.SetPaused(false);
        }

        /// <summary>
        /// Nothing is drawn in the normal pass; DrawBack renders the sprite through the base Draw
        /// so it appears behind other objects.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            // do nothing	
        }

        public override void DrawBack(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            base.Draw(spriteBatch, camera, effect);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            base.UpdateInternal(elapsedFrames);
            if ((mPistonNum & 0x01) == 0)
            {
                if (mSprite.GetPreviousFrameIndex() != mSprite.GetFrameIndex())
                {
                    if (mSprite.GetFrameIndex() == 1)
                    {
                        // The Play argument is random, between −0.5 and 0, so repeated strokes
                        // vary.
                        mPistonDownSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 0.5f - 0.5f);
                    }
                    else if (mSprite.GetFrameIndex() == 5)
                    {
                        mPistonUpSound.Play((float)THGame.mGame.GetDateTimeRandom().NextDouble() * 0.5f - 0.5f);
                    }
                }
            }
        }
    }
}
