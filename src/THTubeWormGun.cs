using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace WelveRex
{
    ///<summary>
    ///Tube worm gun.
    ///Just a sneaky derivation of swim to change it enough to fit the tube worm.
    ///DISCLAIMER:  There's lots of blatant ripping off of working code.
    ///Swim is shooty.  This is not.
    ///</summary>
    [THFactory(typeof(THTubeWormGun))]
    class THTubeWormGun : THSwim
    {
        /// <summary>
        /// adds the Init + Create functions to an internal data structure... while this was a weird decision, it will be super handy for designer script.
        /// </summary>
        public new static void AddToFactory()
        {
            THWeaponFactory.AddDelegate("TubeWormGun", Create);
            // One class is registered under two names, so both data entries build this weapon.
            THWeaponFactory.AddDelegate("SentinelSwim", Create);            
        }

        /// <summary>
        /// intended to return a more fully-realized derived class from THWeapon than THWeapon...
        /// As per the existing code base, the interface is intended to return the constructor, with some parameters generally representing base class members.
        /// </summary>
        public new static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THTubeWormGun(content, weaponData, spriteData, texture);
        }

        /// <summary>
        /// specifically, this constructor does not do more like query backwards into factories to make projectiles.
        /// This makes the system stand alone better as compared to the original weapons.
        /// It does however change exactly how we list the datastructure.
        /// </summary>
        public THTubeWormGun(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture)
        {
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            // Re-enables the enemy fire path that THSwim disables, routing it to the sprite-muzzle
            // overload.
            Fire(character, character.GetSprite(), muzzleName, allegiance, angle);
        }

        public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            // Same as THSwim apart from the final projectile argument, 0.6 instead of 1.0.
            return new THSwimProjectile(character, allegiance, this, position, angle, GetProjectileTint(), mWeaponData.mAngleAligned, 0.6f);
        }

        public override int GetShotCount()
        {
            // Always reports one shot, since this weapon has no trigger-driven shot counting.
            return 1;
        }

        /// <summary>
        /// Update of a sort.  Handles the current fire status - however this varies from the original intended implementation.
        /// Always on and never fires projectiles.
        /// </summary>
        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            // Replaces THSwim's input-driven firing completely. Only the skewer list is updated,
            // and no shot is ever fired from here.
            mSkewerList.Update(elapsedFrames);

            return false;
        }
    }
}
