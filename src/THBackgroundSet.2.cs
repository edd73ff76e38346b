/*
 * Builds and drives one named group of background layers. Create turns each THBackgroundData into
 * the concrete class for its mType and then reverses the list. Update, Shutdown, SetAlpha and
 * DrawCellularAutomata forward to every layer. Draw forwards only to layers on the requested
 * render layer, so the caller draws each layer group in its own pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace WelveRex
{
    internal class THBackgroundSet
    {
        public THBackgroundSetData mBackgroundSetData;
        public List<THBackground> mBackgrounds;

        public THBackgroundSet(THBackgroundSetData data)
        {
            mBackgroundSetData = data;
            mBackgrounds = new List<THBackground>();
        }

        public static THBackgroundSet Create(ContentManager content, THBackgroundSetData backgroundSetData)
        {
            THBackgroundSet backgroundSet = new THBackgroundSet(backgroundSetData);
            foreach (THBackgroundData backgroundData in backgroundSetData.mBackgrounds)
            {
                // A type with no case here is skipped without error.
                switch (backgroundData.mType)
                {
                    case THBackgroundType.BITMAP:
                        backgroundSet.mBackgrounds.Add(new THBitmapBackground(content, backgroundData));
                        break;
                    case THBackgroundType.SPRITE:
                        backgroundSet.mBackgrounds.Add(new THSpriteBackground(content, backgroundData));
                        break;
                    case THBackgroundType.GRADIENT:
                        backgroundSet.mBackgrounds.Add(new THGradientBackground(content, backgroundData));
                        break;
                    case THBackgroundType.BREACH:
                        backgroundSet.mBackgrounds.Add(new THBreachBackground(content, backgroundData));
                        break;
                    case THBackgroundType.PARTICLE:
                        backgroundSet.mBackgrounds.Add(new THParticleBackground(content, backgroundData));
                        break;
                }
            }
            // After the reverse, entries that come later in the data are updated and drawn first.
            backgroundSet.mBackgrounds.Reverse();
            return backgroundSet;
        }

        internal void SetAlpha(float alpha)
        {
            foreach (THBackground background in this.mBackgrounds)
                background.SetAlpha(alpha);
        }

        internal void Shutdown()
        {
            foreach (THBackground background in this.mBackgrounds)
                background.Shutdown();
        }

        internal void Update(float elapsedFrames, THCamera camera)
        {
            foreach (THBackground background in this.mBackgrounds)
                background.Update(elapsedFrames, camera);
        }

        public virtual void DrawCellularAutomata(SpriteBatch spriteBatch)
        {
            foreach (THBackground background in this.mBackgrounds)
                background.DrawCellularAutomata(spriteBatch);
        }

        /// <summary>
        /// Call once per render layer; layers not matching are skipped, and each shown subclass
        /// runs its own Begin and End.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness, THRenderLayer layer)
        {
            foreach (THBackground background in this.mBackgrounds)
            {
                if (background.GetLayer() == layer)
                    background.Draw(spriteBatch, camera, roomPos, brightness);
            }
        }
    }
}
