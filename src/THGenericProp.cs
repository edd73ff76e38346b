/*
 * A static prop creature that plays the idle animation named in its creature data and draws in the
 * normal creature pass. The factory registers it under "ElevatorEndCap". DrawBack does nothing, so
 * the back pass skips it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    [THFactory(typeof(THGenericProp))]
    class THGenericProp : THCreature
    {
        public static void AddToFactory()
        {
            // Create ignores the map object and the flip flags.
            THCreatureFactory.AddDelegate("ElevatorEndCap", new THCreatureCreationDelegate(Create));
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THGenericProp(content, creatureData, position);
        }
        
        public THGenericProp(
            ContentManager content,
             THCreatureData creatureData,
             Vector2 position) :
            base(content, creatureData, position)
        {
            mSprite.PlayAnimation(creatureData.mIdleAnim, true);
            mPosition = position;
            mSprite.SetPosition(position);
        }

        /// <summary>
        /// Defers entirely to the base implementation.
        /// </summary>
        public override void Draw(
            SpriteBatch spriteBatch,
            THCamera camera,
            Effect effect)
        {
            // Draw this in front of the background. We could make this a foreground tile maybe, or draw both
            base.Draw(spriteBatch, camera, effect);
        }

        public override void DrawBack(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            // This is drawn in THCreature.Draw, so don't do anything here
        }
    }

}
