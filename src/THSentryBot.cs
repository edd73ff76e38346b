/*
 * Drives three flying turret creatures, SentryBot, SentryBot_Meta and Hoverbug, which share one
 * class and differ in animations, projectile, aggro range and firing rate. The factory maps each
 * name to Create, which picks those parameters, and the constructor builds an optional dangling
 * tail chain plus two turret sprites on the body's attachment points. Each frame UpdateInternal
 * picks a target and switches from IDLE to ATTRACT once the target is close or the bot is hit. In
 * ATTRACT it steers toward a swaying point above the target, collides with the tile map, turns the
 * turrets through UpdateTurrets and fires both on a timer. Glitch and Die add type-specific
 * effects, adding and removing the Meta variant's follower registration in step with its ADDRESS
 * glitch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    [THFactory(typeof(THSentryBot))]
    class THSentryBot : THCreature
    {
        /// <summary>
        /// IDLE waits for the target to come in range; ATTRACT moves, aims and fires, and no code
        /// path leaves it once entered.
        /// </summary>
        enum THSentryBotState
        {
            IDLE,
            ATTRACT
        };

        /// <summary>
        /// Member names must match the creature data names, because the constructor parses the name
        /// into this enum.
        /// </summary>
        enum THSentryBotType
        {
            SentryBot,
            SentryBot_Meta,
            Hoverbug
        };

        const float MAX_SPEED = 2.0f;
        const float ACCELERATION = 0.075f;
        const float BOUNCE_SPEED = 3.0f;
        /// <summary>
        /// Distance on Y between the target and the bot's hover point.
        /// </summary>
        const float MIN_DISTANCE = 96.0f;
        const int NUM_TAIL_SEGS = 6;
        /// <summary>
        /// Turret turn rate in degrees per frame.
        /// </summary>
        const float TURRET_SPEED = 5.0f;

        const float FIRING_RANGE = 256.0f;
        /// <summary>
        /// Frames between volleys for the plain SentryBot.
        /// </summary>
        const float FIRING_RATE = 60.0f;

        /// <summary>
        /// The hover point sways up to 48 units to either side of the target over a 120-frame
        /// cycle.
        /// </summary>
        const float STRAFE_RANGE = 48.0f;
        const float STRAFE_RATE = 120.0f;
 
        THWeapon mWeapon;
        /// <summary>
        /// Starts at 60, so the first volley comes 60 frames into ATTRACT whatever the variant's
        /// firing rate.
        /// </summary>
        float mROFCounter = 60.0f;
        float mAggroRange = 128.0f;
        float mFiringRate = 60f;
        THSentryBotState mState;

        THSpriteChain mTail;
        THSprite mLeftTurret;
        THSprite mRightTurret;
        int mLeftTurretIndex;
        int mRightTurretIndex;

        /// <summary>
        /// Frames spent in ATTRACT; sets the sway phase.
        /// </summary>
        float mStrafeTicks = 0f;

        THSentryBotType mSentryBotType;
        
        /// <summary>
        /// All three names share Create, which tells them apart by mName.
        /// </summary>
        public static void AddToFactory()
        {
            THCreatureFactory.AddDelegate("SentryBot", Create);
            THCreatureFactory.AddDelegate("SentryBot_Meta", Create);
            THCreatureFactory.AddDelegate("Hoverbug", Create);
        }

        public static THCreature Create(ContentManager content,
            THMapObject mapObject,
            THCreatureData creatureData, 
            Vector2 position,
            bool flipH,
            bool flipV)
        {
            // Hoverbug uses range 240 and a volley every 30 frames, SentryBot_Meta uses range 160
            // and every 15 frames, and any other name gets the SentryBot setup of range 128 and
            // every 60 frames.
            if (creatureData.mName == "Hoverbug")
            {
                return new THSentryBot(content, creatureData, position, "HoverbugIdle", "HoverbugProj", "HoverBugTurret", 240f, 30f);
            }
            else if (creatureData.mName == "SentryBot_Meta")
            {
                return new THSentryBot(content, creatureData, position, "SentryBotIdle", "SentryBot_MetaProj", "SentryBotTurret", 160f, 15f);
            }
            return new THSentryBot(content, creatureData, position, "SentryBotIdle", "SentryBotProj", "SentryBotTurret", 128f, FIRING_RATE);
        }

        public THSentryBot(ContentManager content,
            THCreatureData creatureData,
            Vector2 position,
            string idleAnim,
            string projName,
            string turretAnim,
            float aggroRange,
            float firingRate) : base(content, creatureData, position)
        {
            // Enum.Parse ignores case here but throws for a name that is not one of the three
            // members.
            mSentryBotType = (THSentryBotType)Enum.Parse(typeof(THSentryBotType), creatureData.mName, true);

            mSprite.PlayAnimation(idleAnim, true);
            mPosition = position;
            mSprite.SetPosition(position);
            mState = THSentryBotState.IDLE;
            mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon(projName);
            mAggroRange = aggroRange;
            mFiringRate = firingRate;

            int attachmentIndex = mSprite.GetAttachmentIndex("Tail0");

            // The tail is built only when the sprite has a Tail0 attachment; an index of -1 skips
            // it.
            if (attachmentIndex != -1)
            {
                Vector2 position1 = mSprite.GetAttachmentPoint(attachmentIndex);
                // A one-way chain of six segments anchored at the Tail0 point, each segment
                // reusing the body's sprite data and texture.
                mTail = new THSpriteChain(
                    position1,
                    THSpriteChainType.UNIDIRECTIONAL,
                    NUM_TAIL_SEGS);
                mTail.SetGravity(1.5f);
                mTail.SetDrag(0.0f);

                for (int i = 0; i < NUM_TAIL_SEGS; i++)
                {
                    THSprite seg = new THSprite(((THSprite)mSprite).GetSpriteData(),
                        ((THSprite)mSprite).GetTexture());
                    seg.PlayAnimation("SentryBotTailSeg", true);
                    float height = seg.GetVisualBounds().Height;

                    // The first link's offset is half a segment's height and later links use the
                    // full height, e.g. a 10-high segment gives offsets 5, 10, 10, 10, 10, 10.
                    if (i == 0)
                    {
                        height *= 0.5f;
                    }
                    mTail.SetSprite(seg, new Vector2(0, height), i);
                }

                // The chain is laid out straight along +Y before it is attached to the body at
                // Tail0.
                mTail.Straighten(Vector2.UnitY);
                ((THSprite)mSprite).AttachSprite(mTail, attachmentIndex);
            }

            // Muzzle1 and Muzzle2 anchor the left and right turrets, which start at 135 and 45
            // degrees.
            mLeftTurretIndex = mSprite.GetAttachmentIndex("Muzzle1");
            mRightTurretIndex = mSprite.GetAttachmentIndex("Muzzle2");

            mLeftTurret = new THSprite(((THSprite)mSprite).GetSpriteData(), ((THSprite)mSprite).GetTexture());
            mLeftTurret.PlayAnimation(turretAnim, true);
            mLeftTurret.SetAngle(THUtil.DegreesToRadians(135));

            mRightTurret = new THSprite(((THSprite)mSprite).GetSpriteData(), ((THSprite)mSprite).GetTexture());
            mRightTurret.PlayAnimation(turretAnim, true);
            mRightTurret.SetAngle(THUtil.DegreesToRadians(45));

            ((THSprite)mSprite).AttachSprite(mLeftTurret, mLeftTurretIndex);
            ((THSprite)mSprite).AttachSprite(mRightTurret, mRightTurretIndex);
        }

        public override THDamageResult TakeDamage(THWeapon weapon, THCharacter attacker,
            ref THCollisionResults collisionResults)
        {
            // Any hit switches to ATTRACT at once, whatever the range or stun, before the base
            // damage runs.
            mState = THSentryBotState.ATTRACT;
            return base.TakeDamage(weapon, attacker, ref collisionResults);
        }

        public override void Glitch(THGlitchType glitchType)
        {
            // Glitching the plain SentryBot swaps it to the Missingno animation, hides tail and
            // turrets and starts the trace's missingno glitch; an ADDRESS glitch on SentryBot_Meta
            // registers it as a glitched follower.
            base.Glitch(glitchType);

            // The SentryBot in the first room glitches into a missingno creature
            if (mSentryBotType == THSentryBotType.SentryBot)
            {
                mSprite.PlayAnimation("Missingno", true);
                mTail.SetVisible(false);
                mLeftTurret.SetVisible(false);
                mRightTurret.SetVisible(false);

                THGame.GetGameplay().GetTrace().DoMissingNoGlitch();
            }

            if (mSentryBotType == THSentryBotType.SentryBot_Meta && glitchType == THGlitchType.ADDRESS)
            {
                THGame.GetGameplay().GetTrace().AddGlitchedFollower(this);
            }
        }

        public override void Die()
        {
            base.Die();

            // A dying SentryBot_Meta that still carries the ADDRESS glitch is removed from the
            // glitched followers, undoing the registration made in Glitch.
            if (mSentryBotType == THSentryBotType.SentryBot_Meta)
            {
                if (IsGlitched(THGlitchType.ADDRESS))
                {
                    THGame.GetGameplay().GetTrace().RemoveGlitchedFollower(this);
                }
            }
        }

        protected override void UpdateInternal(float elapsedFrames)
        {
            if (mIsAlive && !mPaused)
            {
                THGameObject finalThreat = null;

                // Hoverbug with ADDRESS glitch
                if (mSentryBotType == THSentryBotType.Hoverbug && IsGlitched(THGlitchType.ADDRESS))
                {
                    // An ADDRESS-glitched Hoverbug stays in ATTRACT and chases the nearest item in
                    // the room, or the usual opponent when the room has no items.
                    mState = THSentryBotState.ATTRACT;

                    // Find nearest item (glitch. if no item, go after player)
                    THRoom currentRoom = THGame.GetGameplay().GetCurrentRoom();
                    List<THGameObject> items = currentRoom.GetItems();
                    if (items.Count == 0)
                    {
                        finalThreat = GetTargetOpponent();
                    }
                    else
                    {
                        THGameObject nearestObject = items[0];
                        // Squared lengths rank the same as real lengths and skip the square root;
                        // on a tie the earlier item is kept.
                        float dist = (mPosition - nearestObject.GetPosition()).LengthSquared();

                        for (int i = 1; i < items.Count; i++)
                        {
                            float tempDist = (mPosition - items[i].GetPosition()).LengthSquared();
                            if (tempDist < dist)
                            {
                                nearestObject = items[i];
                                dist = tempDist;
                            }
                        }

                        finalThreat = nearestObject;
                    }
                }
                else
                {
                    finalThreat = GetTargetOpponent();
                }
                        

                Vector2 enemyPosition = finalThreat.GetPosition();
                // This distance is taken before this frame's movement and is used both for the
                // aggro check and for the firing range.
                Vector2 distance =  enemyPosition - mPosition;

                // Ready to attract? switch state
                if (mState == THSentryBotState.IDLE)
                {
                    // A stunned bot cannot aggro by proximity, though a hit still switches it
                    // through TakeDamage.
                    if (mDamageStunFrames == 0)
                    {
                        if (distance.Length() < mAggroRange)
                        {
                            mState = THSentryBotState.ATTRACT;
                        }
                    }
                }

                // Vector adjustment loop
                if (mState == THSentryBotState.ATTRACT)
                {
                    mStrafeTicks += elapsedFrames;

                    // Keep sentrybot 96px above hero (or other macguffin) and move left/right of it
                    Vector2 normDistance = -distance;
                    normDistance.Normalize();
                    float angle = THUtil.GetAngleFromVector(normDistance);
                    angle = THUtil.RadiansToDegrees(angle);
                    angle = MathHelper.Clamp(angle, 225, 315);
                    angle = THUtil.DegreesToRadians(angle);

                    normDistance = THUtil.GetVectorFromAngle(angle);
                    normDistance *= MIN_DISTANCE;
                    Vector2 strafePosition = enemyPosition;
                    strafePosition.Y -= MIN_DISTANCE;

                    // Derive sine from strafe ticks, update position difference
                    float tempTicks = mStrafeTicks % STRAFE_RATE;
                    tempTicks /= STRAFE_RATE;
                    tempTicks *= (float)Math.PI;
                    tempTicks = (float)Math.Sin(tempTicks);
                    strafePosition.X += MathHelper.Lerp(0 - STRAFE_RANGE, STRAFE_RANGE, tempTicks);

                    Vector2 positionDifference = strafePosition - mPosition;

                    if (positionDifference != Vector2.Zero)
                    {
                        // Boid movement
                        Vector2 normPositionDifference = positionDifference;
                        normPositionDifference.Normalize();

                        // Apply boid movement, apply this velocity
                        Vector2 acceleration = normPositionDifference * ACCELERATION * elapsedFrames;
                        mVelocity += acceleration;
                        float length = MathHelper.Min(MAX_SPEED, mVelocity.Length());

                        // Normalize velocity for max speed
                        if (length != 0)
                        {
                            Vector2 normVelocity = Vector2.Normalize(mVelocity);
                            mVelocity = normVelocity * length;
                        }
                    }
                    else
                    {
                        // A bot exactly on the goal point stops dead.
                        mVelocity = Vector2.Zero;
                    }

                    // Collision vs map
                    THCollisionResults results;
                    // Movement is resolved against the tile map, and the adjusted position and
                    // velocity replace the steered ones.
                    THRectanglePhysics.ComputeCollision(
                            THGame.GetGameplay().GetCurrentTileMap(),
                            mPosition,
                            mSprite.GetLocalCollisionBounds().CreateBoundingRect(),
                            mVelocity,
                            elapsedFrames,
                            false,
                            out results);
                    mPosition = results.mNewPosition;
                    mVelocity = results.mNewVelocity;

                    mSprite.SetPosition(mPosition);

                    // Turrets aim at the target's position, even when the target is an item.
                    UpdateTurrets(enemyPosition, elapsedFrames);

                    // We're aggroed & cooled down: fire weapon
                    mROFCounter -= elapsedFrames;
                    // Once below zero the counter is held at 0 while the target is beyond 256
                    // units, so a volley follows on the next frame the target is in range.
                    if (mROFCounter < 0)
                    {
                        mROFCounter = 0f;

                        if (distance.Length() <= FIRING_RANGE)
                        {
                            // Each turret fires from its own Muzzle0 attachment along its current
                            // angle, then the counter restarts at the variant's firing rate.
                            mWeapon.Fire(this, mLeftTurret, "Muzzle0", mAllegiance, mLeftTurret.GetAngle());
                            mWeapon.Fire(this, mRightTurret, "Muzzle0", mAllegiance, mRightTurret.GetAngle());
                            mROFCounter = mFiringRate;
                        }// End firing
                    }// End firing
                }// End attraction state vector adjustments
            }

            base.UpdateInternal(elapsedFrames);
        }

        /// <summary>
        /// Turns each turret toward enemyPosition, measured from the turret's attachment point, at
        /// up to 5 degrees per frame, with aims limited to 30 to 150 degrees; angles are compared
        /// in degrees and stored in radians.
        /// </summary>
        internal void UpdateTurrets(Vector2 enemyPosition, float elapsedFrames)
        {
            Vector2 leftTurretPos = ((THSprite)mSprite).GetAttachmentPoint(mLeftTurretIndex);
            Vector2 rightTurretPos = ((THSprite)mSprite).GetAttachmentPoint(mRightTurretIndex);

            Vector2 leftDirection = Vector2.Normalize(enemyPosition - leftTurretPos);
            Vector2 rightDirection = Vector2.Normalize(enemyPosition - rightTurretPos);

            float leftAngle = THUtil.RadiansToDegrees(THUtil.GetAngleFromVector(leftDirection));
            float rightAngle = THUtil.RadiansToDegrees(THUtil.GetAngleFromVector(rightDirection));

            // A target direction outside the range is pinned to its edge, e.g. 10 degrees becomes
            // 30.
            leftAngle = MathHelper.Clamp(leftAngle, 30, 150);
            rightAngle = MathHelper.Clamp(rightAngle, 30, 150);

            float currentLeftAngle = THUtil.RadiansToDegrees(mLeftTurret.GetAngle());
            float currentRightAngle = THUtil.RadiansToDegrees(mRightTurret.GetAngle());

            // Within 5.5 degrees the turret snaps onto the aim; otherwise it steps 5 *
            // elapsedFrames toward it, e.g. from 45 toward 120 at one frame per update it reads
            // 50, 55 and so on until it snaps.
            if (!THUtil.IsEqualFloat(currentLeftAngle, leftAngle, TURRET_SPEED * 1.1f))
            {
                if (currentLeftAngle < leftAngle)
                {
                    currentLeftAngle += elapsedFrames * TURRET_SPEED;
                }
                else
                {
                    currentLeftAngle -= elapsedFrames * TURRET_SPEED;
                }
            }
            else
            {
                currentLeftAngle = leftAngle;
            }

            mLeftTurret.SetAngle(THUtil.DegreesToRadians(currentLeftAngle));

            // The right turret follows the same rule as the left.
            if (!THUtil.IsEqualFloat(currentRightAngle, rightAngle, TURRET_SPEED * 1.1f))
            {
                if (currentRightAngle < rightAngle)
                {
                    currentRightAngle += elapsedFrames * TURRET_SPEED;
                }
                else
                {
                    currentRightAngle -= elapsedFrames * TURRET_SPEED;
                }
            }
            else
            {
                currentRightAngle = rightAngle;
            }

            mRightTurret.SetAngle(THUtil.DegreesToRadians(currentRightAngle));
        }
    }
}
