using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// The explosion a damageable tile plays when it is rebuilt; explosion data of type REBIRTH
    /// fills its cache with these.
    /// </summary>
    internal class THDamageableRebirthExplosion : THSpriteExplosion
    {
        public THDamageableRebirthExplosion(THSpriteExplosionData explosionData, THSpriteData spriteData, Texture2D texture, Effect effect)
            : base(explosionData, spriteData, texture, effect)
        {
        }
    }
}
