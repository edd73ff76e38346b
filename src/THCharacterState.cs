/*
 * Default character state that stays put: Init binds the character and returns itself so callers
 * can return state.Init(...), Update returns itself, firing is allowed and the aiming override is
 * INVALID.
 */
namespace WelveRex
{
    class THCharacterState
    {
        public THCharacter mCharacter;

        public virtual THCharacterState Init(THCharacter character)
        {
            mCharacter = character;
            return this;
        }

        public virtual bool CanFire()
        {
            return true;
        }

        public virtual THAimingDirs GetAimingDirOverride()
        {
            return THAimingDirs.INVALID;
        }

        public virtual THCharacterState Update(float elapsedFrames)
        {
            return this;
        }

        public virtual void DebugDraw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, THCamera camera)
        {
        }
    }
}
