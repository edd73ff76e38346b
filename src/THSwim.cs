using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace WelveRex
{
    ///<summary>
    ///This is where the icky begins... you heard a here the story of the mighty swim gun, lover of flowers, fish and fireworks!
    ///</summary>
    [THFactory(typeof(THSwim))]
    class THSwim : THWeapon
    {
        ///<summary>
        /// If this equals zero, fire the weapon.
        ///</summary>
        private float mFrameCount;

        /// <summary>
        /// Reset to 0 whenever the trigger is not held.
        /// </summary>
        private int mShotCount;

        /// <summary>
        /// adds the Init + Create functions to an internal data structure... while this was a weird decision, it will be super handy for designer script.
        /// </summary>
        public static void AddToFactory()
        {
            // The weapon is registered by name so data can select it through the weapon factory.
            THWeaponFactory.AddDelegate("Swim", Create);
        }

        /// <summary>
        /// intended to return a more fully-realized derived class from THWeapon than THWeapon...
        /// As per the existing code base, the interface is intended to return the constructor, with some parameters generally representing base class members.
        /// </summary>
        public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
        {
            return new THSwim(content, weaponData, spriteData, texture);
        }

        /// <summary>
        /// specifically, this constructor does not do more like query backwards into factories to make projectiles.
        /// This makes the system stand alone better as compared to the original weapons.
        /// It does however change exactly how we list the datastructure.
        /// </summary>
        public THSwim(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture)
        {
            // Handled by initialization list, above.
            mFrameCount = 0.0f;
        }

        public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            return new THSwimProjectile(character, allegiance, this, position, angle, GetProjectileTint(), mWeaponData.mAngleAligned, 1.0f);
        }

        /// <summary>
        /// This overload is a no-op, so external fire requests do nothing. Shots come only from
        /// Update, which calls the base version.
        /// </summary>
        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            // Disabled.
        }

        /// <summary>
        /// Number of shots fired since the trigger was last pressed.
        /// </summary>
        public virtual int GetShotCount()
        {
            return mShotCount;
        }

        /// <summary>
        /// Update of a sort.  Handles the current fire status - however this varies from the original intended implementation.
        /// </summary>
        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);
            // This assumes the wielder is a THTrace. When equipped and allowed to fire, a
            // different character type fails with a null reference at the input check.
            THTrace trace = character as THTrace;

            // Firing is re-evaluated every frame from the held Fire input, so unequipping or
            // losing canFire stops the stream at once.
            mIsFiring = false;

            if (mEquipped == true)
            {
                if (canFire == true)
                {
                    mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);
                }
            }

            if (mIsFiring == true)
            {
                //Switch to frame count.
                mFrameCount -= elapsedFrames;
                // The first shot fires on the frame the trigger is pressed, because the counter
                // starts at 0 or below.
                if (mFrameCount <= 0.0f)
                {
                    base.Fire(character, "Muzzle0", character.GetAllegiance(), angle);

                    //framecount expressed relative to change in time.
                    mFrameCount += GetCoolDown();

                    mShotCount++;
                }
            }
            else
            {
                // Releasing the trigger resets the timer and the count, so the next press fires at
                // once.
                mFrameCount = 0.0f;
                mShotCount = 0;
            }
            return mIsFiring;
        }

    }

    
}
