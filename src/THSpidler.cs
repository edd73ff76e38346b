/*
 * A creature that drops straight down on a thread when the hero passes beneath it, then climbs
 * back to where it was placed. Its update cycles through IDLE, DESCEND and RISE. IDLE waits out a
 * cooldown and checks the hero's position. DESCEND falls with tile collision until it hits
 * something or passes the hero's centre. RISE moves it back up and snaps it home. Draw adds the
 * thread from the starting point to the current position during the two moving states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    [THFactory(typeof(THSpidler))]
    class THSpidler : THCreature
    {
        private const float DIVE_SPEED = 6.0f;
        private const float RISE_SPEED = 2.0f;
        private const float ATTACK_DISTANCE_X = 40.0f;
        private const float ATTACK_DISTANCE_Y = 272.0f;
        private const float COOLDOWN_TICKS = 30.0f;

        THSpidlerState mState;
        Vector2 mStartingPosition;
        float mCoolDownTicks;
        Texture2D mThreadTexture;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Spidler", Create);
        }

        /// <summary>
        /// Registered under "Spidler" by AddToFactory. The flip flags are ignored, and the map
        /// object is passed on to the constructor, which keeps no reference to it.
        /// </summary>
        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THSpidler(content, creatureData, position, mapObject);
        }

        public THSpidler(ContentManager content, THCreatureData creatureData, Vector2 position, THMapObject mapObject)
            : base(content, creatureData, position)
        {
            mThreadTexture = content.Load<Texture2D>("Art/Textures/Effects/SpidlerThread");
            mSprite.PlayAnimation("SpidleIdle");

            mPosition = position;
            mStartingPosition = position;
            mSprite.SetPosition(position);
            mVelocity = Vector2.Zero;
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && mDamageStunFrames == 0.0f)
            {
                switch (mState)
                {
                    case THSpidlerState.IDLE:
                        {
                            // The cooldown starts at zero and is clamped there once expired, so
                            // the trigger test then runs every tick.
                            mCoolDownTicks -= elapsedFrames;
                            if (mCoolDownTicks <= 0.0f)
                            {
                                mCoolDownTicks = 0.0f;
                                Vector2 vectorToHero = THGame.GetGameplay().GetHero().mPosition - mPosition;
                                // The hero must be below (positive Y difference) by at most 272
                                // pixels and within 40 pixels horizontally. A hero 100 px below
                                // and 30 px to the side triggers a dive; one 50 px to the side
                                // does not.
                                if (vectorToHero.Y > 0.0f && vectorToHero.Y <= ATTACK_DISTANCE_Y && Math.Abs(vectorToHero.X) < ATTACK_DISTANCE_X)
                                {
                                    mVelocity = new Vector2(0 , DIVE_SPEED);
                                    mSprite.PlayAnimation("SpidleDescend");
                                    GetAdditionalSound("Roar1").Play();
                                    mState = THSpidlerState.DESCEND;
                                }
                            }
                        }
                        break;

                    case THSpidlerState.DESCEND:
                        {
                            bool collidedOnY = false;
                            THCollisionResults collisionResults;
                            collidedOnY = THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(), mVelocity, elapsedFrames, false, out collisionResults);
                            mPosition = collisionResults.mNewPosition;

                            // The dive continues until the tile collision reports a hit or the
                            // position passes the centre Y of the hero's collision box.
                            if (!collidedOnY && mPosition.Y <= THGame.GetGameplay().GetHero().GetWorldCollisionBounds().mCenter.Y)
                                break;

                            mVelocity = new Vector2(0, RISE_SPEED);
                            mSprite.PlayAnimation("SpidleIdle");
                            mState = THSpidlerState.RISE;
                        }
                        break;

                    case THSpidlerState.RISE:
                        // This difference is how far below the start the creature still is. It
                        // climbs 2 px per frame while more than 2 px remain, then snaps exactly to
                        // the start, returns to IDLE and waits 30 frames. After a 100-pixel dive,
                        // 49 steps leave 2 px and the next tick snaps home.
                        float pixelsAboveStartingPoint = mPosition.Y - mStartingPosition.Y;
                        if (pixelsAboveStartingPoint > RISE_SPEED)
                        {
                            mPosition.Y -= RISE_SPEED * elapsedFrames;
                        }
                        else
                        {
                            mPosition = mStartingPosition;
                            mState = THSpidlerState.IDLE;
                            mCoolDownTicks = COOLDOWN_TICKS;
                        }
                        break;
                }
            }
            base.UpdateInternal(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            // The thread is drawn only while the creature is away from its start. Its height is
            // the current distance below the starting point, so it grows during the dive and
            // shrinks while rising.
            if (mState == THSpidlerState.DESCEND || mState == THSpidlerState.RISE)
            {
                float height = mPosition.Y - mStartingPosition.Y;
                RectangleF destRect = new RectangleF(mStartingPosition.X - 1.0f, mStartingPosition.Y - 1.0f , (float)mThreadTexture.Width, height);
                RectangleF sourceRect = new RectangleF(0.0f, 0.0f, (float)mThreadTexture.Width, (float)mThreadTexture.Height);

                // The thread gets its own Begin/End batch with the passed-in effect, issued before
                // the base draw of the creature.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
                spriteBatch.Draw(mThreadTexture, (Rectangle)destRect, (Rectangle)sourceRect, Color.White);
                spriteBatch.End();
            }

            base.Draw(spriteBatch, camera, effect);
        }
    }
}
