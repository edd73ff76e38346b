/*
 * Holds one tile type's damage settings: hardness, hit points, effect and sound names, and a
 * reconstruct timer, as public fields for XmlSerializer. It also holds three sound objects, which
 * are set through the internal setters and read through the public getters.
 */
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    public class THDamageableTileData
    {        
        /// <summary>
        /// Serialized as an XML attribute named mName; the other public fields use XmlSerializer's
        /// default element form.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="mName")]
        public string mName;
       
        public int mHardness;
        public int mHitPoints;

        public int mMaxHitPoints;

        public string mDestructSpriteExplosion;
        public string mDestructSpriteShatter;
        public string mRebirthExplosion;

        public string mDamageSoundName;
        public string mDestructSoundName;
        public string mRebirthSoundName;

        public float mTimeUntilReconstruct = -1f;

        /// <summary>
        /// XmlSerializer skips these private fields, so they stay null until the matching setter is
        /// called.
        /// </summary>
        private THSoundEffect mDamageSound;
        private THSoundEffect mDestructSound;
        private THSoundEffect mRebirthSound;

        internal void SetDamageSound(THSoundEffect damageSound)
        {
            mDamageSound = damageSound;
        }

        public THSoundEffect GetDamageSound()
        {
            return mDamageSound;
        }

        internal void SetDestructSound(THSoundEffect destructSound)
        {
            mDestructSound = destructSound;
        }

        public THSoundEffect GetDestructSound()
        {
            return mDestructSound;
        }

        internal void SetRebirthSound(THSoundEffect rebirthSound)
        {
            mRebirthSound = rebirthSound;
        }

        public THSoundEffect GetRebirthSound()
        {
            return mRebirthSound;
        }
    }
}
