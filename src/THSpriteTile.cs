/*
 * A background sprite that animates like any THSprite but also carries a flag for whether the
 * world should keep updating it while in the world. CreateSpriteTile builds one from tile data by
 * loading the sheet with the colour scheme and copying in the position, beat lock, randomize
 * setting, time stretch and auto-update flag. It then starts the named animation.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    // This class is made exclusively for backgrounds.
    class THSpriteTile : THSprite
    {
        // This determines whether or not the sprite is updated
        // while in the world.
        bool mAutoUpdate = true;

        public THSpriteTile(ContentManager content, string xmlFile, string colorScheme)
            : base(content, xmlFile, colorScheme)
        {
        }

        public bool GetAutoUpdate()
        {
            return mAutoUpdate;
        }

        internal void SetAutoUpdate(bool onoff)
        {
            mAutoUpdate = onoff;
        }

        /// <summary>
        /// Position, beat lock, randomize and time stretch are applied before PlayAnimation. The
        /// auto-update flag is set last and does not change how the sprite is built.
        /// </summary>
        public static THSpriteTile CreateSpriteTile(THSpriteTileData spriteTileData, ContentManager content, string spriteSheet, string colorScheme)
        {
            THSpriteTile sprite = new THSpriteTile(content, spriteSheet, colorScheme);
            sprite.SetPosition(spriteTileData.mPosition);
            sprite.SetLockToBeat(spriteTileData.mLockToBeat);
            sprite.SetRandomize(spriteTileData.mRandomize);
            sprite.SetTimeStretch(spriteTileData.mTimeStretch);
            sprite.PlayAnimation(spriteTileData.mAnimationName, true);
            sprite.SetAutoUpdate(spriteTileData.mAutoUpdate);

            return sprite;
        }
    }
}
