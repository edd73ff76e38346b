/*
 * Builds an animated sprite from serialized tile data by applying the stored position, beat
 * locking, randomization, time stretch, looping animation and auto-update flag. The auto-update
 * flag is only stored and exposed here, for other code to read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Serialization;

namespace WelveRex
{
    //A THSpriteTile is a convenience class that includes creation parameters along with sprite data.
    internal class THSpriteTile : THSprite
    {
        /// <summary>
        /// Defaults to true; CreateSpriteTile overwrites it with the value from the tile data.
        /// </summary>
        private bool mAutoUpdate = true;

        public THSpriteTile(ContentManager content, string xmlFile, string colorScheme)
            : base(content, xmlFile, colorScheme)
        {
        }

        public bool GetAutoUpdate() { return mAutoUpdate; }
        internal void SetAutoUpdate(bool onoff) { mAutoUpdate = onoff; }

        public static THSpriteTile CreateSpriteTile(THSpriteTileData spriteTileData, ContentManager content,
            string spriteSheet, string colorScheme)
        {
            THSpriteTile tile = new THSpriteTile(content, spriteSheet, colorScheme);
            tile.SetPosition(spriteTileData.mPosition);
            tile.SetLockToBeat(spriteTileData.mLockToBeat);
            tile.SetRandomize(spriteTileData.mRandomize);
            tile.SetTimeStretch(spriteTileData.mTimeStretch);
            // The animation starts looping after position, beat lock, randomization and time
            // stretch are set.
            tile.PlayAnimation(spriteTileData.mAnimationName, true);
            tile.SetAutoUpdate(spriteTileData.mAutoUpdate);

            return tile;
        }
    }
}
