/*
 * Registers the creature with the creature factory under the name "Athetos" and builds it with one
 * of two idle animations, chosen by the save's mJustinBailey flag. Its death unlocks its trophy,
 * and Die records a speedrun checkpoint under the creature's data name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THAthetos))]
    class THAthetos : THCreature
    {
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Athetos", new THCreatureCreationDelegate(Create));
        }

        /// <summary>
        /// Factory delegate. The map object and both flip flags are not passed on, so only content,
        /// data and position reach the constructor.
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THAthetos(content, creatureData, position);
        }

        public THAthetos(ContentManager content, THCreatureData creatureData, Vector2 position) :
            base(content, creatureData, position)
        {
            if (THGame.mGame.GetCurrentSave().mJustinBailey)
            {
                mSprite.PlayAnimation("AthetosIdleLeotard", true);
            }
            else
            {
                mSprite.PlayAnimation("AthetosIdle", true);
            }

            mPosition = position;
            mSprite.SetPosition(position);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            float newElapsedFrames = elapsedFrames;

            base.UpdateInternal(newElapsedFrames);
        }

        public override void BeginDeath()
        {
            base.BeginDeath();

            // The trophy manager is asked first, so Unlock is only called while the trophy is
            // still locked.
            if (!THGame.mGame.GetTrophyManager().IsUnlocked(THTrophies.Athetos))
            {
                THGame.mGame.GetTrophyManager().Unlock(THTrophies.Athetos);
            }
        }

        public override void Die()
        {
            base.Die();
            THGame.mGame.GetCurrentSave().AddSpeedrunCheckpoint(mCreatureData.mName);
        }
    }
}
