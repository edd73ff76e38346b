/*
 * A small ground creature that walks back and forth on a ledge, leaps at the hero when in range,
 * and, if it touches the hero during the leap, attaches and drains health. UpdateInternal runs a
 * three-state machine in mState: IDLE walks and turns at walls and drops, JUMP integrates a fixed
 * arc and tests for contact with the hero, and LEECH pins the position to the hero and deals
 * damage on a fixed period. OnRoomExit is the only way out of LEECH, throwing the creature off
 * toward the room centre. It draws in the front pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
    [THFactory(typeof(THFurglot))]
    class THFurglot : THCreature
    {
        /// <summary>
        /// IDLE is the default value, so a new instance starts idle even though the constructor
        /// never sets mState.
        /// </summary>
        private enum FurglotState
        {
            IDLE,
            JUMP,
            LEECH
        }

        const float ATTACK_RANGE = 96f;
        const float IDLE_SPEED = 1f;
        const float JUMPING_SPEED = 4f;
        /// <summary>
        /// JUMP_HEIGHT and JUMP_TIME define the arc: a rise of 32 pixels peaking after 12 frames.
        /// </summary>
        const float JUMP_HEIGHT = 32f;
        const float JUMP_TIME = 12f;
        const float MAX_FALL_SPEED = 5f;
        const float LEECH_RADIUS = 7f;
        /// <summary>
        /// Damage is applied once per LEECH_PERIOD frames; LEECH_RADIUS is the distance kept from
        /// the hero's collision centre.
        /// </summary>
        const float LEECH_PERIOD = 5f;
        
        public FurglotMovingDirs mMovingDir = FurglotMovingDirs.Left;
        private FurglotState mState;
        bool mRising;
        /// <summary>
        /// Cleared when the creature is thrown off on room exit so that jump cannot re-attach, and
        /// set again at each new leap.
        /// </summary>
        private bool mTryToLeech = true;
        private float mJumpVelocity;
        private float mGravity;
        private Vector2 mLeechOffset;
        private float mLeechFrames;

        /// <summary>
        /// Registers Create under "Furglot"; Create ignores the map object and the flip flags.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Furglot", new THCreatureCreationDelegate(Create));
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            return new THFurglot(content, creatureData, position);
        }

        public THFurglot(
            ContentManager content,
             THCreatureData creatureData,
             Vector2 position) :
            base(content, creatureData, position)
        {
            mSprite.PlayAnimation("FurglotIdle", true);
            mMovingDir = FurglotMovingDirs.Right;
            mVelocity.X = IDLE_SPEED;
            mSprite.SetPosition(position);

            // Initial velocity and gravity for the arc: -2·32/12 ≈ -5.33 per frame and 2·32/144 ≈
            // 0.44 per frame². Then v·t - g·t²/2 at t = 12 gives 64 - 32 = 32 pixels. The first
            // walk is to the right at 1 pixel per frame.
            mJumpVelocity = (-2f * JUMP_HEIGHT / JUMP_TIME);
            mGravity = 2f * JUMP_HEIGHT / (JUMP_TIME * JUMP_TIME);
        }

        public override void OnRoomExit(THRoom room)
        {
            // If we're leeching and the player leaves, make us jump off
            if (mState == FurglotState.LEECH)
            {
                // Undoes the rotation applied on attach, then starts the same arc as a normal
                // leap.
                mSprite.SetAngle(0);
                mState = FurglotState.JUMP;
                mRising = true;
                mVelocity.Y = mJumpVelocity;
                mVelocity.Y = mJumpVelocity;
                mSprite.PlayAnimation("FurglotJump", true);
                GetAdditionalSound("Roar2").Play();

                Point center = room.GetPixelBounds().Center;

                // Jump left or right based on where the room center is
                if (center.X > mPosition.X)
                {
                    mVelocity.X = JUMPING_SPEED;
                    mMovingDir = FurglotMovingDirs.Right;
                }
                else
                {
                    mVelocity.X = -JUMPING_SPEED;
                    mMovingDir = FurglotMovingDirs.Left;
                }
                // Keeps this jump from latching back onto the hero.
                mTryToLeech = false;
            }

            base.OnRoomExit(room);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused && (mDamageStunFrames == 0))
            {
                switch(mState)
                {
                    case FurglotState.IDLE:
                        // IDLE moves by velocity directly, without tile collision; the probe below
                        // only flips its direction.
                        mPosition += (mVelocity * elapsedFrames);

                        Vector2 diff = THGame.GetGameplay().GetHero().mPosition - mPosition;
                        // The range test uses the distance between the hero's position and this
                        // creature's, at most 96 pixels. Leaving IDLE breaks out before the edge
                        // probe.
                        if(diff.Length() <= ATTACK_RANGE)
                        {
                            // jump the player
                            if(THGame.GetGameplay().GetHero().mPosition.X < mPosition.X)
                            {
                                mVelocity.X = -JUMPING_SPEED;
                                mMovingDir = FurglotMovingDirs.Left;
                            }
                            else
                            {
                                mVelocity.X = JUMPING_SPEED;
                                mMovingDir = FurglotMovingDirs.Right;
                            }

                            mVelocity.Y = mJumpVelocity;
                            mSprite.PlayAnimation("FurglotJump", true);
                            GetAdditionalSound("Roar2").Play();

                            mState = FurglotState.JUMP;
                            mTryToLeech = true;
                            mRising = true;
                            break;
                        }
                        else
                        {
                            // A wall-or-drop test on the full box: the creature turns if the point
                            // one pixel above the feet at the leading edge is blocked, or the
                            // point one pixel below is open.
                            THCollidable spriteCollidable = GetWorldCollisionBounds();
                            RectangleF spriteCollidableAABB = spriteCollidable.CreateBoundingRect();

                            if (mMovingDir == FurglotMovingDirs.Right)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                    new Vector2(spriteCollidableAABB.Right, mPosition.Y - 1)) ||
                                    THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                    new Vector2(spriteCollidableAABB.Right, mPosition.Y + 1)))
                                {
                                    mVelocity.X = -IDLE_SPEED;
                                    mMovingDir = FurglotMovingDirs.Left;
                                }
                            }
                            else if (mMovingDir == FurglotMovingDirs.Left)
                            {
                                if (!THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                    new Vector2(spriteCollidableAABB.Left, mPosition.Y - 1)) ||
                                    THGame.GetGameplay().GetCurrentTileMap().GetPointPassable(
                                    new Vector2(spriteCollidableAABB.Left, mPosition.Y + 1)))
                                {
                                    mVelocity.X = IDLE_SPEED;
                                    mMovingDir = FurglotMovingDirs.Right;
                                }
                            }
                        }
                        break;

                    case FurglotState.JUMP:
                        // At the apex, when the Y velocity first turns positive, it is zeroed so
                        // the descent starts from rest, and the fall animation starts.
                        if (mRising && mVelocity.Y > 0)
                        {
                            mRising = false;
                            mVelocity.Y = 0;

                            if (!mSprite.IsPlaying("FurglotFall"))
                            {
                                // Only want to play it once
                                mSprite.PlayAnimation("FurglotFall", true);
                            }
                        }

                        mVelocity.Y += (mGravity * elapsedFrames);

                        if (mVelocity.Y > MAX_FALL_SPEED)
                        {
                            mVelocity.Y = MAX_FALL_SPEED;
                        }

                        // The horizontal speed is reasserted each frame, overwriting whatever the
                        // previous collision returned.
                        if (mMovingDir == FurglotMovingDirs.Right)
                        {
                            mVelocity.X = JUMPING_SPEED;
                        }
                        else
                        {
                            mVelocity.X = -JUMPING_SPEED;
                        }

                        THCollisionResults collisionResults;

                        // Move the sprite so it hits the edge of the bounding box
                        THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(),
                            mPosition,
                            mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                            mVelocity, elapsedFrames, false, out collisionResults);

                        mPosition = collisionResults.mNewPosition;
                        mVelocity = collisionResults.mNewVelocity;

                        // Landing returns to IDLE, but the leech test below still runs on this
                        // frame, so touching the hero on landing still attaches.
                        if ((collisionResults.mCollisionDirs & THCollisionDirs.Bottom) != 0)
                        {
                            mSprite.PlayAnimation("FurglotIdle", true);
                            mState = FurglotState.IDLE;
                        }

                        // Try to leech
                        if (mTryToLeech)
                        {
                            // ComputeDeepestCollision returning false means no overlap, and the
                            // break leaves the JUMP case.
                            float tDeepest = 0.0f;
                            THCollisionResults tCollisionResults = new THCollisionResults();

                            // See if we're close 
                            if (THGame.GetGameplay().GetHero().GetWorldCollisionBounds().ComputeDeepestCollision(
                                mSprite.GetWorldCollisionBounds(),
                                ref tDeepest, ref tCollisionResults) == false)
                            {
                                break;
                            }

                            mSprite.PlayAnimation("FurglotLeech", true);
                            mState = FurglotState.LEECH;

                            // Find offsets and points around the circle on which to leech
                            mLeechOffset = mPosition - THGame.GetGameplay().GetHero().GetWorldCollisionBounds().mCenter;
                            mLeechOffset.Normalize();
                            float rot = (float)Math.Atan2(mLeechOffset.X, -mLeechOffset.Y);
                            mSprite.SetAngle(rot);

                            mLeechOffset *= LEECH_RADIUS;
                            mPosition = THGame.GetGameplay().GetHero().GetWorldCollisionBounds().mCenter + mLeechOffset;
                            mVelocity = Vector2.Zero;
                        }
                        break;

                    case FurglotState.LEECH:
                        // Follows the hero each frame at the fixed offset.
                        mPosition = THGame.GetGameplay().GetHero().GetWorldCollisionBounds().mCenter + mLeechOffset;
                        mLeechFrames += elapsedFrames;

                        // Subtracting the period keeps the remainder, so damage timing does not
                        // drift: after 6 frames it deals one hit and carries 1 into the next
                        // period.
                        if (mLeechFrames >= LEECH_PERIOD)
                        {
                            mLeechFrames -= LEECH_PERIOD;

                            // Damage is the melee weapon's damage truncated to int; the roar plays
                            // unless the result is NIL.
                            THDamageResult dr = THGame.GetGameplay().GetHero().LeechDamage((int)mCreatureData.mMeleeWeapon.mDamage);

                            if (dr != THDamageResult.NIL)
                            {
                                GetAdditionalSound("Roar1").Play();
                            }
                        }
                        break;
                }
            }

            base.UpdateInternal(elapsedFrames);
        }

        public override void Draw(
            SpriteBatch spriteBatch,
            THCamera camera,
            Effect effect)
        {
            // Don't draw, we'll draw after the weapons to make it go in front
            // (Don't do base.Draw either)
        }

        /// <summary>
        /// Calls THCreature's Draw directly, bypassing the empty override above.
        /// </summary>
        public override void DrawFront(SpriteBatch spriteBatch, THCamera camera, Effect effect)
        {
            base.Draw(spriteBatch, camera, effect);
        }
    }

}
