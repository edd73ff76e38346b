using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// Missile that turns toward the target taken at launch, by at most the weapon's projectile
    /// angular velocity (degrees per frame). Once the target is dying or dead it flies straight.
    /// </summary>
    class THHeatSeekerProjectile : THProjectile
    {
        THCharacter mTarget;
        bool mAngleAligned;

        public THHeatSeekerProjectile(THCharacter character, THAllegiance allegiance, THHeatSeeker weapon, Vector2 position, float angle, Vector4 tint, bool angleAligned, THCharacter target)
            : base(character, allegiance, weapon, position, angle, tint, angleAligned)
        {
            mTarget = target;
            mAngleAligned = angleAligned;
        }

        public override void Update(float elapsedFrames)
        {
            if (mIsAlive && mTarget != null && !mTarget.IsDyingOrDead() && mVelocity != Vector2.Zero)
            {
                Vector2 toTarget = mTarget.GetWorldCollisionBounds().mCenter - mPosition;
                float turn = MathHelper.WrapAngle(THUtil.GetAngleFromVector(toTarget) - THUtil.GetAngleFromVector(mVelocity));
                float maxTurn = MathHelper.ToRadians(mWeapon.GetProjectileAngularVelocity()) * elapsedFrames;
                turn = MathHelper.Clamp(turn, -maxTurn, maxTurn);
                mVelocity = Vector2.Transform(mVelocity, Matrix.CreateRotationZ(turn));
                if (mAngleAligned)
                {
                    mAngle = THUtil.GetAngleFromVector(mVelocity);
                    mSprite.SetAngle(mAngle);
                }
            }

            base.Update(elapsedFrames);
        }
    }
}
