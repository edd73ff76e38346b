/*
 * Drives a projectile that flies until it strikes tile geometry, then sticks to the surface and
 * crawls along it. It turns at inside corners and wraps round outside ones. UpdateWallTrace moves
 * the logical position with tile collision and picks each new direction through
 * HandlePerpendicularCollision or HandleAngledCollision, keeping mAttachedNormal as the current
 * surface normal. Update then eases a separate follow sprite toward that position, pushed off the
 * wall along a smoothed normal, and detonates on character hits. The base sprite is hidden at
 * Fire, so the follow sprite is what shows, and THWallTrace creates and fires each projectile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
namespace WelveRex
{
    class THWallTraceProjectile : THProjectile
    {
        /// <summary>
        /// True once the projectile has touched a tile; from then on it keeps a fixed speed and
        /// steers along surfaces instead of flying freely.
        /// </summary>
        private bool mAttached;

        private THSprite mFollowSprite;

        /// <summary>
        /// Surface normal of the wall being followed; only meaningful while mAttached is true.
        /// </summary>
        private Vector2 mAttachedNormal = Vector2.UnitY;

        /// <summary>
        /// Length of the probe cast from the new position back against the normal to check the
        /// projectile is still on a surface after moving.
        /// </summary>
        private const float ATTACH_RADIUS = 0.5f;
        /// <summary>
        /// Each frame the follow sprite moves elapsedFrames / lag of the way to its target, so at
        /// one elapsed frame position closes 1/4 of the gap and direction and normal close 1/2.
        /// </summary>
        private const float POSITION_LAG_FRAMES = 4.0f;
        private const float ROTATION_LAG_FRAMES = 2.0f;
        private const float WHEEL_SPEED = 3.0f;

        /// <summary>
        /// Collision radius of the follow sprite's current animation; the sprite is placed this far
        /// out along the smoothed normal so it sits on the surface rather than inside it.
        /// </summary>
        private float mOffset;

        private Vector2 mSmoothedVelocity = Vector2.Zero;
        /// <summary>
        /// mSmoothedNormal starts at zero, so the first blend after attaching gives exactly the
        /// wall normal: 0.5 * n + 0.5 * 0, renormalised.
        /// </summary>
        private Vector2 mSmoothedNormal = Vector2.Zero;

        public THWallTraceProjectile(THWeapon weapon)
            : base(weapon)
        {
            mFollowSprite = mSprite.ShallowClone();
        }

        public override void Fire(THCharacter character, THAllegiance allegiance, Vector2 position, float angle)
        {
            base.Fire(character, allegiance, position, angle);

            mSmoothedVelocity = mVelocity;
            mAttached = false;
            mAttachedNormal = Vector2.UnitY;
            mSmoothedNormal = Vector2.Zero;

            // In flight the flight animation plays and mOffset takes its radius; both are swapped
            // on first attach.
            mFollowSprite.PlayAnimation("WallTraceProj", true);
            mOffset = mFollowSprite.GetCurrentAnimation().GetLocalCollisionBounds().GetRadius();
            mSprite.SetVisible(false);
            mFollowSprite.SetVisible(true);
        }
        public override void Update(float elapsedFrames)
        {

            base.Update(elapsedFrames);
            if (mIsAlive)
            {
                bool wasAttached = mAttached;
                UpdateWallTrace(elapsedFrames);
                // Runs once per firing, on the contact frame, since mAttached only resets in Fire:
                // switch to the crawling animation and its radius, spawn the impact effect and
                // play the attach sound.
                if (mAttached && !wasAttached)
                {
                    mFollowSprite.PlayAnimation("WallTrace", true);
                    mOffset = mFollowSprite.GetCurrentAnimation().GetLocalCollisionBounds().GetRadius();
                    THGame.GetGameplay().GetEffectsManager().StartExplosion(mWeapon.GetImpactName(), mPosition, mWeapon, mCharacter);
                    THGame.mGame.mAudio.mWallTraceSound.Play();
                }

                // Smoothing runs from the second attached frame on; on the contact frame and in
                // free flight the follow sprite snaps to mPosition in the else branch.
                if (mAttached && wasAttached)
                {
                    Vector2 oldFollowPos = mFollowSprite.GetPosition();
                    float oldFollowAngle = mFollowSprite.GetAngle();

                    Vector2 newFollowPos = mPosition;

                    Vector2 newVelocity = mVelocity;
                    Vector2 newNormal = mAttachedNormal;
                    float ratio = 1.0f;
                    ratio = 1.0f / ROTATION_LAG_FRAMES;
                    ratio = elapsedFrames * ratio;

                    mSmoothedNormal = ratio * newNormal + (1.0f - ratio) * mSmoothedNormal;
                    mSmoothedNormal.Normalize();
                    newFollowPos += mSmoothedNormal * mOffset;

                    ratio = 1.0f / POSITION_LAG_FRAMES;
                    ratio = elapsedFrames * ratio;
                    // Eases from the previous sprite position toward the offset target; e.g.
                    // previous x 0, target x 8, ratio 0.25 gives x 2.
                    Vector2 interpolatedPos = ratio * newFollowPos + (1.0f - ratio) * oldFollowPos;

                    ratio = 1.0f / ROTATION_LAG_FRAMES;
                    ratio = elapsedFrames * ratio;
                    mSmoothedVelocity = ratio * newVelocity + (1.0f - ratio) * mSmoothedVelocity;


                    Vector2 smoothedDir = Vector2.Normalize(mSmoothedVelocity);

                    float newAngle = THUtil.GetAngleFromVector(smoothedDir);
                    // perp is the smoothed normal turned a quarter turn; with normal (0,-1) perp
                    // is (1,0), so travel toward +X is drawn unflipped and travel toward -X is
                    // mirrored.
                    Vector2 perp = new Vector2(-mSmoothedNormal.Y, mSmoothedNormal.X);
                    if (Vector2.Dot(smoothedDir, perp) > 0)
                    {
                        mFollowSprite.SetFlip(SpriteEffects.None);
                    }
                    else
                    {
                        mFollowSprite.SetFlip(SpriteEffects.FlipHorizontally);
                    }

                    mFollowSprite.SetPosition(interpolatedPos);

                }
                else
                {
                    mFollowSprite.SetPosition(mPosition);
                }
                mFollowSprite.Update(elapsedFrames);
                THCollisionResults results = new THCollisionResults();
                if (mWeapon.ComputeCharacterCollisionAndDamage(mCharacter, mAllegiance, mSprite.GetWorldCollisionBounds(),ref results))
                {
                    THCollisionDirs dirs = results.mCollisionDirs;
                    // The detonation point starts at the centre of the follow sprite's rectangle
                    // and moves to the edge on each reported side; Right wins over Left and Bottom
                    // over Top when both are set.
                    RectangleF bRect = mFollowSprite.GetWorldCollisionBounds().CreateBoundingRect();
                    Vector2 detonatePos = bRect.Center;
                    if ((dirs & THCollisionDirs.Right) != 0)
                    {
                        detonatePos.X = bRect.Right;
                    }
                    else if ((dirs & THCollisionDirs.Left) != 0)
                    {
                        detonatePos.X = bRect.Left;
                    }
                    if ((dirs & THCollisionDirs.Bottom) != 0)
                    {
                        detonatePos.Y = bRect.Bottom;
                    }
                    else if ((dirs & THCollisionDirs.Top) != 0)
                    {
                        detonatePos.Y = bRect.Top;
                    }
                    Detonate(detonatePos);
                }
            }
            else
            {
                mFollowSprite.SetVisible(false);
                mSmoothedVelocity = mVelocity;
                mSmoothedNormal = Vector2.Normalize(mVelocity);
            }
        }

        internal void UpdateWallTrace(float elapsedFrames)
        {
            // Direction is taken before moving; mVelocity is only rewritten while attached, so
            // free flight keeps its speed until first contact.
            Vector2 projVelocity = Vector2.Normalize(mVelocity);
            bool doPointCollision = !mRenderedOnce;
            THCollisionResults results = new THCollisionResults(mPosition, mVelocity, elapsedFrames);
            bool collides = THPhysics.ComputeMovingPointCollision(mPosition, mVelocity, elapsedFrames,
                THGame.GetGameplay().GetCurrentTileMap(), doPointCollision, true, false, mWeapon.GetDamageTypeMask(), out results);
            Vector2 newPos = results.mNewPosition;
            if (collides)
            {
                newPos = results.mCollisionPos;

                // A dot of -1 means travel is exactly against the normal, where neither tangent is
                // closer than the other, so a separate rule chooses.
                if (THUtil.IsEqualFloat(Vector2.Dot(results.mNormal, projVelocity), -1.0f))
                {
                    projVelocity = HandlePerpendicularCollision(ref results);
                }
                else
                {
                    projVelocity = HandleAngledCollision(ref results);

                }
                mAttachedNormal = results.mNormal;
                mAttached = true;
            }
            else if (mAttached)
            {
                // No tile hit this step: probe ATTACH_RADIUS into where the wall should be. A hit
                // means the surface continues, so the projectile snaps to it and takes the tangent
                // nearest its heading; a miss means it passed an outside corner.
                Vector2 invNormal = -mAttachedNormal;
                Vector2 newAttachedPoint = newPos;
                Vector2 newBackPoint = newPos + invNormal * ATTACH_RADIUS;

                THRay lineProbe = new THRay(newAttachedPoint, newBackPoint);
                THCollisionResults newResults = new THCollisionResults(mPosition, mVelocity, elapsedFrames);

                if (THRectanglePhysics.ComputeDeepestRayIntersection(ref lineProbe, THGame.GetGameplay().GetCurrentTileMap(), false, true, false, 0, ref newResults))
                {
                    newPos = newResults.mCollisionPos;
                    Vector2 newNormal = newResults.mNormal;
                    Vector2 leftPerp = new Vector2(-newNormal.Y, newNormal.X);
                    Vector2 rightPerp = new Vector2(newNormal.Y, -newNormal.X);
                    if (Vector2.Dot(projVelocity, leftPerp) > Vector2.Dot(projVelocity, rightPerp))
                    {
                        projVelocity = leftPerp;
                    }
                    else
                    {
                        projVelocity = rightPerp;
                    }
                    mAttachedNormal = newResults.mNormal;
                }
                else
                {
                    // Wrapping the corner: crawling (1,0) on a floor with normal (0,-1), the new
                    // normal becomes (1,0) and travel becomes (0,1), down the far face.
                    mAttachedNormal = projVelocity;
                    projVelocity = invNormal;
                }
            }

            if (mAttached)
            {
                // Speed is forced to WHEEL_SPEED every attached step, whatever the incoming speed.
                mVelocity = projVelocity * WHEEL_SPEED;
            }
            mPosition = newPos;
        }

        /// <summary>
        /// Chooses a direction after a head-on hit, as a tangent of the new normal or, when already
        /// attached, the old one.
        /// </summary>
        public Vector2 HandlePerpendicularCollision(ref THCollisionResults results)
        {
            Vector2 newNormal = results.mNormal;
            Vector2 projVelocity = Vector2.Normalize(mVelocity);
            if(!mAttached)
            {
                // Horizontal approach: the sign of X picks the turn, e.g. moving right into normal
                // (-1,0) gives (-n.Y, n.X) = (0,-1); vertical approaches use the character's
                // facing instead.
                if (Math.Abs(projVelocity.X) > Math.Abs(projVelocity.Y))
                {
                    if (projVelocity.X > 0)
                    {
                        projVelocity.X = -newNormal.Y;
                        projVelocity.Y = newNormal.X;
                    }
                    else if (projVelocity.X < 0)
                    {
                        projVelocity.X = newNormal.Y;
                        projVelocity.Y = -newNormal.X;
                    }
                }
                else if(projVelocity.Y < 0)
                {
                    if(mCharacter.GetFacing() == THFacingDirs.Left)
                    {
                        projVelocity.X = -newNormal.Y;
                        projVelocity.Y = newNormal.X;
                    }
                    else
                    {
                        projVelocity.X = newNormal.Y;
                        projVelocity.Y = -newNormal.X;
                    }
                    
                }
                else if(projVelocity.Y > 0)
                {
                    if(mCharacter.GetFacing() == THFacingDirs.Left)
                    {
                        projVelocity.X = newNormal.Y;
                        projVelocity.Y = -newNormal.X;
                    }
                    else
                    {
                        projVelocity.X = -newNormal.Y;
                        projVelocity.Y = newNormal.X;
                    }
                }

                // DoAlternate flips a flag held on the weapon, so every projectile from that
                // weapon shares it and alternate first contacts are reversed, starting with the
                // first.
                if (((THWallTrace)mWeapon).DoAlternate())
                {
                    projVelocity = -projVelocity;
                }
            }
            else
            {
                // Hitting a wall head-on while crawling: the old normal becomes the heading, e.g.
                // running right along a floor with normal (0,-1) into a wall turns it to (0,-1),
                // up the wall.
                projVelocity = mAttachedNormal;
            }
           
            return projVelocity;
        }

        /// <summary>
        /// Picks one of the two tangents of the new normal: the one closer to the current heading,
        /// except when attached and the new normal opposes the old one (dot below zero), where the
        /// farther one is taken.
        /// </summary>
        public Vector2 HandleAngledCollision(ref THCollisionResults results)
        {
            Vector2 newNormal = results.mNormal;
            Vector2 projVelocity = Vector2.Normalize(mVelocity);
            if (!mAttached)
            {
                Vector2 leftPerp = new Vector2(-newNormal.Y, newNormal.X);
                Vector2 rightPerp = new Vector2(newNormal.Y, -newNormal.X);
                if (Vector2.Dot(projVelocity, leftPerp) > Vector2.Dot(projVelocity, rightPerp))
                {
                    projVelocity = leftPerp;
                }
                else
                {
                    projVelocity = rightPerp;
                }
            }
            else
            {
                Vector2 leftPerp = new Vector2(-newNormal.Y, newNormal.X);
                Vector2 rightPerp = new Vector2(newNormal.Y, -newNormal.X);
                if(Vector2.Dot(newNormal,mAttachedNormal) < 0)
                {
                    if(Vector2.Dot(projVelocity,leftPerp) > Vector2.Dot(projVelocity,rightPerp))
                    {
                        projVelocity = rightPerp;
                    }
                    else
                    {
                        projVelocity = leftPerp;
                    }
                }
                else if (Vector2.Dot(projVelocity, leftPerp) > Vector2.Dot(projVelocity, rightPerp))
                    {
                        projVelocity = leftPerp;
                    }
                    else
                    {
                        projVelocity = rightPerp;
                    }
            }
            return projVelocity;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            mFollowSprite.Draw(spriteBatch);
        }
    }

    class THWallTrace : THWeapon
    {
        bool mAlternate = false;
        public THWallTrace(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) :
            base(content, weaponData, spriteData, texture)
        {

        }

        /// <summary>
        /// Toggles, then returns the new value, so the first call returns true.
        /// </summary>
        public bool DoAlternate()
        {
            mAlternate = !mAlternate;
            return mAlternate;
        }

        public override THProjectile CreateProjectile(THCharacter character, Vector2 position, THAllegiance allegiance, float angle)
        {
            THProjectile projectile = new THWallTraceProjectile(this);
            projectile.Fire(character, allegiance, position, angle);
            return projectile;
        }
    }
}
