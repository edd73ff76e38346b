/*
 * Charge weapon that never spawns projectiles: pressing fire pushes a thin laser out from the
 * muzzle with a spinning energy ball at its tip. The ball's collision bounds deal area damage,
 * skewer tiles and pick up consumables. Update runs a small state machine around mLaserLerp, a 0
 * to 1 extension value that grows while expanding and shrinks otherwise. UpdateLaser turns that
 * value into laser length and ball placement. DrawBack renders the laser, then the outer ball,
 * then the center ball.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THTetheredCharge : THWeapon
    {
        private const float ACCELERATION = 0.1f;
        private const float DEELERATION = 0.1f;
        private const float LASER_START_SCROLL_RATE = 4;
        private const float LASER_END_SCROLL_RATE = 4;
        private const float LASER_START_BASE_SCALE = 1; // Base scale unit used in conjuction with lerp scales
        private const float LASER_END_BASE_SCALE = 0.4f; // Base scale unit used in conjuction with lerp scales
        private const float LASER_LERP_POWER = 8;
        private const float PUSHBACK_MULTIPLIER = 0.25f;
        private const float MAX_SCALE = 0.75f;
        private const float MIN_SCALE = 0.25f;
        private const float SCALE_PER_LEVEL = 0.01f;
        private const float RADIANS_PER_FRAME = 0.2f;

        public THSprite mCenterSprite;
        public THSprite mOuterSprite;
        public THLaser mLaser;
        private Vector2 mMuzzlePos = Vector2.Zero;
        /// <summary>
        /// Extension in the range 0..1. At 0.1 per frame, a full extension or retraction takes 10
        /// frames.
        /// </summary>
        private float mLaserLerp;
        private float mPitch;
        private float mRotation;
        /// <summary>
        /// True from the press that starts a shot until the extension reaches 1 or fire is
        /// released. After that the charge only retracts.
        /// </summary>
        private bool mExpanding;

        public THTetheredCharge(
            ContentManager content,
            THWeaponData weaponData,
            THSpriteData spriteData,
            Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            Texture2D laserTexture = content.Load<Texture2D>("Art/Textures/Effects/" + this.GetLaserTexture());

            // The laser is only a visual tether: its damage and impact are off. Hits come from the
            // outer sprite's area in UpdateLaser.
            mLaser = new THLaser(this, content, laserTexture, 1 /* Width */, spriteData, texture, this.GetImpactName());
            mLaser.SetVisible(false);
            mLaser.ShowImpact(false);
            mLaser.ToggleDamage(false);
            mLaser.SetRenderType(THRenderType.Alpha);
            mCenterSprite = new THSprite(spriteData, texture);
            mCenterSprite.PlayAnimation("TetheredChargeCenter", true);
            mCenterSprite.SetTint(new Color(97, 0, 255));
            mCenterSprite.SetVisible(false);
            mCenterSprite.SetScale(new Vector2(0.5f, 0.5f));

            mOuterSprite = new THSprite(spriteData, texture);
            mOuterSprite.PlayAnimation("TetheredChargeOuter", true);
            mOuterSprite.SetTint(new Color(221, 35, 255));
            mOuterSprite.SetVisible(false);
            mOuterSprite.SetScale(new Vector2(0.5f, 0.5f));
        }

        public override void Shutdown()
        {
            mLaser.Shutdown();

            base.Shutdown();
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            // Intentionally doesn't fire
        }

        public override bool RequiresUpdate()
        {
            // Keeps updating after unequip until the charge has fully retracted, so it does not
            // vanish mid-shot.
            return IsEquipped() || mLaserLerp > 0;
        }

        public override void Unequip()
        {
            base.Unequip();
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            THTrace trace = character as THTrace;

            if (mEquipped)
            {
                // mIsFiring stays true through the whole retraction. A press is therefore ignored
                // until mLaserLerp has returned to 0 and the else branch below clears it.
                if (canFire && !mIsFiring)
                {
                    mIsFiring = trace.mInput.ActionDepressed(THInputActions.Fire);

                    if (mIsFiring)
                    {
                        mExpanding = true;

                        mFireSoundEffect.Play();
                    }
                }
            }

            mMuzzlePos = position;

            if (mExpanding)
            {
                // Uses the extension reached last frame, so a charge that hit 1 starts shrinking
                // on this same update. Releasing fire at any point also starts the retraction.
                if (mLaserLerp >= 1 || trace.mInput.ActionUp(THInputActions.Fire))
                {
                    mExpanding = false;
                }
            }

            if (mExpanding)
            {
                mLaserLerp += elapsedFrames * ACCELERATION;
            }
            else
            {
                mLaserLerp -= elapsedFrames * DEELERATION;
            }

            float pushbackDistance = 0;

            mLaserLerp = MathHelper.Clamp(mLaserLerp, 0, 1);
            if (mLaserLerp > 0)
            {
                mLaser.SetVisible(true);
                mCenterSprite.SetVisible(true);
                mOuterSprite.SetVisible(true);

                // Ball size grows with the save's size nodes. With 5 nodes, maxScale is 0.75 +
                // 0.05 = 0.8, and at half extension the scale is lerp(0.25, 0.8, 0.5) = 0.525.
                float maxScale = MAX_SCALE + THGame.mGame.GetCurrentSave().GetNumSizeNodes() * SCALE_PER_LEVEL;

                float scale = MathHelper.Lerp(MIN_SCALE, maxScale, mLaserLerp);
                mCenterSprite.SetScale(new Vector2(scale, scale));
                mOuterSprite.SetScale(new Vector2(scale, scale));

                // The outer sprite spins one way when facing right and the other way otherwise, at
                // 0.2 radians per frame.
                if (character.GetFacing() == THFacingDirs.Right)
                {
                    mRotation += RADIANS_PER_FRAME * elapsedFrames;
                }
                else
                {
                    mRotation -= RADIANS_PER_FRAME * elapsedFrames;
                }

                mOuterSprite.SetAngle(mRotation);

                UpdateLaser(elapsedFrames, smoothedPosition, smoothedAngle + pushbackDistance, character);

                // Sound pitch drops from 0 to -0.5 as the charge extends.
                mPitch = MathHelper.Lerp(0, -0.5f, mLaserLerp);
                mFireSoundEffect.SetPitch(mPitch);
            }
            else
            {
                // Only full retraction ends the shot, which re-arms the press check above.
                mIsFiring = false;

                mLaser.SetVisible(false);
                mCenterSprite.SetVisible(false);
                mOuterSprite.SetVisible(false);
            }

            return mIsFiring;
        }

        public Vector2 GetChargePos()
        {
            return mLaser.GetEndPos();
        }

        /// <summary>
        /// While a shot is active, any consumable whose bounding rectangle overlaps the outer
        /// ball's rectangle is handed to the trace of the current gameplay.
        /// </summary>
        public override void TryToAcquireConsumable(THConsumableItem consumable)
        {
            if (mIsFiring)
            {
                RectangleF consumableBounds = consumable.GetWorldCollisionBounds().CreateBoundingRect();
                RectangleF outerBounds = mOuterSprite.GetWorldCollisionBounds().CreateBoundingRect();

                if (consumableBounds.Intersects(outerBounds))
                {
                    consumable.OnAcquire(THGame.GetGameplay().GetTrace());
                }
            }
        }
        
        internal void UpdateLaser(float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character)
        {
            Matrix angleMat = Matrix.CreateRotationZ(muzzleAngle);

            float t = mLaserLerp;

            float scrollRate = MathHelper.Lerp(LASER_START_SCROLL_RATE, LASER_END_SCROLL_RATE, t);

            // The shortest length is 0.01, so at tiny extensions the tip sits almost on the
            // muzzle. At extension 0.5 the length is halfway between 0.01 and GetLength().
            float minLength = SCALE_PER_LEVEL;
            
            float length = 0;
            if (mLaserLerp > 0)
            {
                length = MathHelper.Lerp(minLength, this.GetLength(), mLaserLerp);
            }
            else
            {
                length = this.GetLength();
            }
            
            Vector2 startPoint = Vector2.Zero;
            Vector2 endPoint = startPoint;

            // The tip is laid out along +X and then rotated by the muzzle angle, so an angle of 0
            // points the laser along the world X axis.
            endPoint.X += length;

            
            mLaser.SetStartPos(muzzlePos);
            mLaser.SetEndPos(muzzlePos + Vector2.Transform(endPoint, angleMat));
            mLaser.SetScrollRate(scrollRate);
            mLaser.SetWidth(1);
            mLaser.Update(elapsedFrames, character);

            // The sprites are placed at the laser end read after the laser's Update. The collision
            // bounds are taken only after that placement, so damage and tile skewering follow this
            // frame's ball position.
            mCenterSprite.Update(elapsedFrames);
            mCenterSprite.SetPosition(mLaser.GetEndPos());
            mOuterSprite.Update(elapsedFrames);
            mOuterSprite.SetPosition(mLaser.GetEndPos());

            THCollidable collidable = mOuterSprite.GetWorldCollisionBounds();

            ComputeAOECharacterCollisionAndDamage(character, character.GetAllegiance(), collidable);
            SkewerTilesInBounds(collidable);
        }

        public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
        {
            mLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);

            // The outer ball is drawn with additive blending under the tinted additive technique.
            // The center is drawn afterwards in a separate batch so it sits on top. The technique
            // is set back to the default at the end.
            THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["TintedAdditiveTechnique"];
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());

            mOuterSprite.Draw(spriteBatch);

            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());

            mCenterSprite.Draw(spriteBatch);

            spriteBatch.End();

            THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["DefaultTechnique"];
        }
    }
}
