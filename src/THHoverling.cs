/*
 * Drives a floating creature that bobs around its spawn point until the hero comes within
 * AGGRO_RANGE or it takes damage, then chases a point above the hero while sweeping from side to
 * side. The constructor hangs a chain of tail-segment sprites from the body's Muzzle0 attachment.
 * Glitch turns each tail segment into a pickup item held in mGlitchedTail. While the ADDRESS
 * glitch flag is set, later UpdateInternal calls pin those items to the moving tail segments. The
 * current chase speed also sets the sprite's animation time stretch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    [THFactory(typeof(THHoverling))]
    class THHoverling : THCreature
    {
        /// <summary>
        /// IDLE bobs around mStartingPosition; ATTRACT chases the hero. Nothing in this class ever
        /// sets the state back to IDLE.
        /// </summary>
        enum THHoverlingState
        {
            IDLE,
            ATTRACT
        }

        const float WAVE_PER_BEAT_X = 1.0f;
        const float WAVE_PER_BEAT_Y = 1.0f;
        const float WAVE_AMPLITUDE_X = 10.0f;
        const float WAVE_AMPLITUDE_Y = 10.0f;

        /// <summary>
        /// Time stretch is lerped from the first value at rest to the second at MAX_SPEED, so it
        /// falls from 1.0 to 0.25 as speed rises.
        /// </summary>
        const float MIN_TIMESTRETCH = 1.0f;
        const float MAX_TIMESTRETCH = 0.25f;
        const float MAX_SPEED = 3.0f;
        const float ACCELERATION = 0.075f;
        const float AGGRO_RANGE = 128;

        const float BOUNCE_SPEED = 3.0f;

        const float MIN_DISTANCE = 44.0f;

        const int NUM_TAIL_SEGS = 7;

        /// <summary>
        /// The strafe offset sweeps from -STRAFE_RANGE to +STRAFE_RANGE and back over every
        /// STRAFE_RATE frames.
        /// </summary>
        const float STRAFE_RANGE = 96.0f;
        const float STRAFE_RATE = 120.0f;

        THHoverlingState mState;

        THSpriteChain mTail;

        /// <summary>
        /// Advances only while in ATTRACT, so the side-to-side sweep starts from -STRAFE_RANGE when
        /// the chase begins.
        /// </summary>
        float mStrafeTicks;
        float mElapsedFrames;
        float mBeatOffset;

        Vector2 mStartingPosition;
        /// <summary>
        /// Holds one item per tail segment, in the same index order as the tail. It is null until
        /// Glitch fills it.
        /// </summary>
        List<THConsumableItem> mGlitchedTail;

        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("Hoverling", Create);
        }

        public static THCreature Create(ContentManager content, THMapObject mapObject, THCreatureData creatureData, Vector2 position, bool flipH, bool flipV)
        {
            THHoverling hoverling = new THHoverling(content, creatureData, position);

            return hoverling;
        }

        public THHoverling(ContentManager content, THCreatureData creatureData, Vector2 position)
            : base(content, creatureData, position)
        {
            mSprite.PlayAnimation("HoverlingIdle", true);

            mPosition = position;
            mSprite.SetPosition(position);
            mStartingPosition = position;

            mState = THHoverlingState.IDLE;

            // Gives each hoverling a wave phase half a beat apart per mCreaturesSpawned, so
            // neighbours do not bob in lockstep.
            mBeatOffset = mCreaturesSpawned * 0.5f;

            int attachIndex = mSprite.GetAttachmentIndex("Muzzle0");
            Vector2 tailPos = mSprite.GetAttachmentPoint(attachIndex);

            mTail = new THSpriteChain(tailPos, THSpriteChainType.UNIDIRECTIONAL, NUM_TAIL_SEGS);
            mTail.SetGravity(1.5f);
            mTail.SetDrag(0);

            for (int i = 0; i < NUM_TAIL_SEGS; i++)
            {
                THSprite seg = new THSprite(mSprite.GetSpriteData(), mSprite.GetTexture());
                seg.PlayAnimation("HoverlingTailSeg", true);

                float gapSize = seg.GetVisualBounds().Height;

                // The first segment sits at half the gap, so it starts closer to the body than the
                // rest.
                if (i == 0)
                {
                    gapSize *= 0.5f;
                }

                mTail.SetSprite(seg, new Vector2(0, gapSize), i);
            }

            // Lays the chain out straight downward before its first update, so the tail does not
            // start bunched at one point.
            mTail.Straighten(Vector2.UnitY);

            mSprite.AttachSprite(mTail, attachIndex);
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker, ref THCollisionResults collisionResults)
        {
            // Any hit starts the chase, even when the hero is outside AGGRO_RANGE.
            mState = THHoverlingState.ATTRACT;
            return base.TakeDamage(weapon, attacker, ref collisionResults);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            // Detaching the sprites keeps them in the chain, so the tail still simulates and
            // GetSprite(i) still returns positions for the pinned items.
            mTail.DetachSprites();
            mGlitchedTail = new List<THConsumableItem>(NUM_TAIL_SEGS);

            bool hasGlitchBombs = false;

            // A save with any glitch-bomb capacity gets bomb drops; otherwise every segment
            // becomes a health drop.
            if (THGame.mGame.GetCurrentSave().GetMaxGlitchBombs() != 0)
            {
                hasGlitchBombs = true;
            }

            for (int i = 0; i < NUM_TAIL_SEGS; i++)
            {
                THBaseSprite level = mTail.GetSprite(i);
                level.SetVisible(false);

                Vector2 pos = level.GetPosition();
                THConsumableItem item;

                if (hasGlitchBombs)
                {
                    item = THGame.mGame.GetItemFactory().CreateConsumable("GlitchBombDrop", pos);
                }
                else
                {
                    item = THGame.mGame.GetItemFactory().CreateConsumable("HealthDrop1", pos);
                }

                // Each item is both placed in the room and kept in mGlitchedTail at index i, so
                // UpdateInternal can later move it with segment i.
                THGame.GetGameplay().GetCurrentRoom().AddConsumable(item);
                mGlitchedTail.Add(item);
            }
            base.Glitch(glitchType);
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive == true && mPaused == false)
            {
                mElapsedFrames += elapsedFrames;

                THCharacter target = THGame.GetGameplay().GetHero();
                Vector2 targetPos = target.GetPosition();

                Vector2 offset = targetPos - mPosition;

                // Computed every tick in both states. IDLE adds it to the spawn point, and ATTRACT
                // adds it to the target point, so the bob continues during the chase.
                Vector2 bobDiff = THGameObject.ComputeWaveMotion(mElapsedFrames, mBeatOffset,
                    WAVE_PER_BEAT_X, WAVE_PER_BEAT_Y, WAVE_AMPLITUDE_X, WAVE_AMPLITUDE_Y);

                // While stunned in IDLE, the position is left where it is instead of following the
                // bob.
                if (mState == THHoverlingState.IDLE && mDamageStunFrames == 0)
                {
                    mPosition = mStartingPosition + bobDiff;

                    if (offset.Length() < AGGRO_RANGE)
                    {
                        mState = THHoverlingState.ATTRACT;
                    }
                }

                if (mState == THHoverlingState.ATTRACT)
                {
                    mStrafeTicks += elapsedFrames;

                    Vector2 normOffset = -offset;
                    normOffset.Normalize();

                    // Compute a direction from us to the hero.
                    float angle = THUtil.GetAngleFromVector(normOffset);
                    angle = THUtil.RadiansToDegrees(angle);
                    angle = MathHelper.Clamp(angle, 225, 315);
                    angle = THUtil.DegreesToRadians(angle);

                    normOffset = THUtil.GetVectorFromAngle(angle);

                    // Create an attract pos and move towards it.
                    Vector2 attractPos = normOffset * MIN_DISTANCE;
                    attractPos = targetPos;
                    attractPos.Y -= MIN_DISTANCE;

                    // Maps the strafe ticks to sin(0..π), which rises from 0 to 1 and falls back.
                    // For example, tick 60 gives sin(π/2) = 1, so the X offset is +96, while ticks
                    // 0 and 120 give -96.
                    float strafe = (mStrafeTicks % STRAFE_RATE);
                    strafe /= STRAFE_RATE;
                    strafe *= (float)Math.PI;
                    strafe = (float)Math.Sin(strafe);

                    attractPos += bobDiff;
                    attractPos.X += MathHelper.Lerp(-STRAFE_RANGE, STRAFE_RANGE, strafe);

                    Vector2 posDiff = attractPos - mPosition;

                    // Normalizing a zero vector would produce NaN, so an exact hit on the target
                    // zeros the velocity instead.
                    if (posDiff != Vector2.Zero)
                    {
                        Vector2 normPosDiff = posDiff;
                        normPosDiff.Normalize();
                        // Acceleration scales with elapsed frames. At 1 frame per tick, going from
                        // rest to MAX_SPEED in a straight line takes 3 / 0.075 = 40 ticks.
                        Vector2 velDiff = normPosDiff * ACCELERATION * elapsedFrames;

                        mVelocity += velDiff;

                        // Clamps only the magnitude and keeps the direction. A length of 4 becomes
                        // 3 in the same direction, and a length of 2 is left as it is.
                        float velLength = MathHelper.Min(MAX_SPEED, mVelocity.Length());

                        if (velLength != 0)
                        {
                            Vector2 normV = Vector2.Normalize(mVelocity);
                            mVelocity = normV * velLength;
                        }

                        // For example, a speed of 1.5 gives a ratio of 0.5 and a time stretch of
                        // lerp(1.0, 0.25, 0.5) = 0.625.
                        float speedRatio = velLength / MAX_SPEED;
                        float timeStretch = MathHelper.Lerp(MIN_TIMESTRETCH, MAX_TIMESTRETCH, speedRatio);

                        mSprite.SetTimeStretch(timeStretch);
                    }
                    else
                    {
                        mVelocity = Vector2.Zero;
                    }

                    // Compute character to tile map collision.
                    THCollisionResults collisionResults;

                    // The tile map resolves the move, so the hoverling stops against solid tiles,
                    // and the returned velocity replaces the chase velocity.
                    THRectanglePhysics.ComputeCollision(THGame.GetGameplay().GetCurrentTileMap(), mPosition, mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                        mVelocity, elapsedFrames, false, out collisionResults);


                    mPosition = collisionResults.mNewPosition;
                    mVelocity = collisionResults.mNewVelocity;

                    mSprite.SetPosition(mPosition);
                }

                // Indexes mGlitchedTail for all NUM_TAIL_SEGS segments, so this branch relies on
                // Glitch having filled the list.
                if ((mGlitchTypes & THGlitchType.ADDRESS) != 0)
                {
                    Vector2 attachPoint = mSprite.GetAttachmentPoint(0);

                    mTail.SetPosition(attachPoint);
                    mTail.Update(elapsedFrames);

                    for (int i = 0; i < NUM_TAIL_SEGS; i++)
                    {
                        THConsumableItem glitch = mGlitchedTail[i];
                        THBaseSprite level = mTail.GetSprite(i);

                        // Once an item reports that it is attracted, it is no longer pinned, so
                        // its own motion takes over.
                        if (glitch.IsAttracted() == false)
                        {
                            glitch.SetVelocity(Vector2.Zero);
                            glitch.SetPosition(level.GetPosition());
                        }
                    }
                }
            }

            base.UpdateInternal(elapsedFrames);
        }
    }
}
