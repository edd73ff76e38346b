/*
 * Runs the hook as a small state machine driven by Fire, Update and outside calls. Fire moves it
 * from BASE to EXTENDING, and each Update advances the hook against the current tile map until it
 * hits a tile or exceeds GetLength. A hit records the latch point and tile and calls GrappleLatch
 * on the firing character, which is cast to THTrace, so only a THTrace may fire it. Detach or a
 * miss switches to RETRACTING until the hook reaches the muzzle. The rope laser is restretched
 * from muzzle to hook each Update and drawn under the hook by DrawBack.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Grappling hook tool. Firing throws the hook along the aim at the projectile speed; the first
    /// solid tile it meets within GetLength latches it and hands Trace to the grapple states, which
    /// then drive it. A hook that meets nothing, or is detached, flies back to the muzzle.
    /// </summary>
    class THGrapple : THWeapon
    {
        /// <summary>
        /// Update treats LATCHED and SWINGING alike, pinning the hook at the latch point; only
        /// EnterSwing sets SWINGING.
        /// </summary>
        enum THGrappleState
        {
            BASE,
            EXTENDING,
            LATCHED,
            SWINGING,
            RETRACTING
        }

        THGrappleState mState = THGrappleState.BASE;
        THSprite mHookSprite;
        THLaser mRope;
        THSoundEffect mDetachSound;
        /// <summary>
        /// Refreshed on every Update, so a retracting hook chases the muzzle as the character
        /// moves.
        /// </summary>
        Vector2 mMuzzlePosition;
        Vector2 mHookPosition;
        /// <summary>
        /// Unit vector from the firing angle, fixed for the whole throw.
        /// </summary>
        Vector2 mDirection;
        /// <summary>
        /// Distance flown so far, summed as speed times elapsed frames, and compared against
        /// GetLength.
        /// </summary>
        float mExtendedLength;
        Vector2 mLatchPosition;
        /// <summary>
        /// -1 whenever nothing is held; Detach and RevertToBaseState both reset it.
        /// </summary>
        int mLatchTile = -1;

        public THGrapple(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
            : base(content, weaponData, spriteData, texture)
        {
            mDetachSound = THGame.mGame.mAudio.CreateSoundEffect("GrappleDetach", 2);

            // Shares the weapon's sprite data and loops the projectile animation; stays hidden
            // until the hook is active.
            mHookSprite = new THSprite(mSpriteData, mSpriteTexture);
            mHookSprite.PlayAnimation(GetProjectileAnimation(), true);
            mHookSprite.SetVisible(false);

            // The rope is a tether: it neither stops at tiles nor deals damage.
            Texture2D ropeTexture = content.Load<Texture2D>("Art/Textures/Effects/" + GetLaserTexture());
            mRope = new THLaser(this, content, ropeTexture, 1, mSpriteData, mSpriteTexture, null);
            mRope.EnableCollision(false);
            mRope.ToggleDamage(false);
            mRope.ShowImpact(false);
            mRope.SetVisible(false);
            mRope.SetRenderType(THRenderType.Alpha);
        }

        /// <summary>
        /// The rope is owned by this weapon, so it is shut down here too.
        /// </summary>
        public override void Shutdown()
        {
            mRope.Shutdown();
            base.Shutdown();
        }

        public THSoundEffect GetDetachSound()
        {
            return mDetachSound;
        }

        public Vector2 GetLatchPosition()
        {
            return mLatchPosition;
        }

        /// <summary>
        /// Index in the current tile map of the tile the hook holds, or -1.
        /// </summary>
        public int GetLatchTile()
        {
            return mLatchTile;
        }

        /// <summary>
        /// True from the throw until the hook is back at the muzzle.
        /// </summary>
        public bool IsActive()
        {
            return mState != THGrappleState.BASE;
        }

        /// <summary>
        /// Lets go of the wall; the hook flies back to the muzzle.
        /// </summary>
        public void Detach()
        {
            // Clears the latch tile at once, so GetLatchTile returns -1 while the hook is still
            // flying back.
            if (mState != THGrappleState.BASE)
            {
                mState = THGrappleState.RETRACTING;
                mLatchTile = -1;
            }
        }

        public void EnterSwing()
        {
            // Sets SWINGING whatever the current state is.
            mState = THGrappleState.SWINGING;
        }

        /// <summary>
        /// Drops the hook at once, with nothing left to draw.
        /// </summary>
        public void RevertToBaseState()
        {
            mState = THGrappleState.BASE;
            mLatchTile = -1;
            mHookSprite.SetVisible(false);
            mRope.SetVisible(false);
        }

        public override bool CanFire()
        {
            return mState == THGrappleState.BASE;
        }

        public override bool RequiresUpdate()
        {
            // Keeps updating while the hook is out even after unequipping, so it can still fly
            // back.
            return IsEquipped() || IsActive();
        }

        public override void Fire(THCharacter character, THBaseSprite weaponSprite, Vector2 position, string muzzleName, THAllegiance allegiance, float angle)
        {
            // A second Fire during a throw does nothing.
            if (mState != THGrappleState.BASE)
            {
                return;
            }

            if (mFireSoundEffect != null)
            {
                mFireSoundEffect.Play();
            }

            // Muzzle and hook start at the same point, so the rope stays hidden until the hook has
            // moved.
            mMuzzlePosition = position;
            mHookPosition = position;
            mDirection = THUtil.GetVectorFromAngle(angle);
            mExtendedLength = 0.0f;
            mHookSprite.SetAngle(angle);
            mState = THGrappleState.EXTENDING;
        }

        public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
        {
            // The base weapon updates first, and mIsFiring is then overwritten at the end.
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            mMuzzlePosition = position;
            // Speed is per frame, so each step moves speed times elapsedFrames.
            float speed = GetProjectileSpeed();

            if (mState == THGrappleState.EXTENDING)
            {
                THCollisionResults results;
                // Moves the hook by mDirection times speed over elapsedFrames and stops at the
                // first collision.
                if (THPhysics.ComputeMovingPointCollision(mHookPosition, mDirection * speed, elapsedFrames, THGame.GetGameplay().GetCurrentTileMap(), false, true, false, 0, out results))
                {
                    mHookPosition = results.mCollisionPos;
                    mLatchPosition = results.mCollisionPos;
                    mLatchTile = results.mTileIndex;
                    mState = THGrappleState.LATCHED;
                    THGame.GetGameplay().GetEffectsManager().StartExplosion(GetImpactName(), mLatchPosition, this, character);
                    ((THTrace)character).GrappleLatch();
                }
                else
                {
                    mHookPosition = results.mNewPosition;
                    // Checked after moving, so the hook can pass the length by up to one step: at
                    // speed 8 and length 100 it turns back after 13 frames, at 104.
                    mExtendedLength += speed * elapsedFrames;
                    if (mExtendedLength >= GetLength())
                    {
                        mState = THGrappleState.RETRACTING;
                    }
                }
            }
            else if (mState == THGrappleState.RETRACTING)
            {
                Vector2 toMuzzle = mMuzzlePosition - mHookPosition;
                float distance = toMuzzle.Length();
                // Within one step of the muzzle the hook ends the throw instead of overshooting:
                // with speed 8, elapsed 1 and distance 5 it returns to BASE.
                if (distance <= speed * elapsedFrames)
                {
                    RevertToBaseState();
                }
                else
                {
                    // Reached only when distance exceeds speed times elapsedFrames, so distance is
                    // above zero and the division is defined.
                    mHookPosition += toMuzzle / distance * speed * elapsedFrames;
                }
            }
            else if (mState == THGrappleState.LATCHED || mState == THGrappleState.SWINGING)
            {
                mHookPosition = mLatchPosition;
            }

            // A hook sitting exactly at the muzzle shows no rope.
            bool showRope = IsActive() && mHookPosition != mMuzzlePosition;
            mHookSprite.SetVisible(IsActive());
            mHookSprite.SetPosition(mHookPosition);
            mHookSprite.Update(elapsedFrames);
            mRope.SetVisible(showRope);
            if (showRope)
            {
                mRope.SetStartPos(mMuzzlePosition);
                mRope.SetEndPos(mHookPosition);
                mRope.Update(elapsedFrames, character);
            }

            // Only a hook in flight counts as firing.
            mIsFiring = mState == THGrappleState.EXTENDING;
            return mIsFiring;
        }

        public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
        {
            if (!IsActive())
            {
                return;
            }

            mRope.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);

            // The hook is drawn in its own batch after the rope, so it appears on top of the
            // rope's end.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());
            mHookSprite.Draw(spriteBatch);
            spriteBatch.End();
        }
    }
}
