/*
 * A particle plugin that makes projectile particles stick into tiles or characters they hit, then
 * carries stuck particles along with the character. Every Update walks either the newly spawned or
 * all alive particles in ring order. Particles not yet recorded get one swept tile test and then
 * one character test. A hit embeds the particle, stops it and restarts its age with mStickFrames
 * as the new lifetime. Recorded particles are repositioned from their stored offsets. Entries are
 * copied into a second dictionary that is swapped in at the end, so particles that are no longer
 * visited drop out automatically.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    //=============================================================================
    // THStickToTargetParticlePlugin
    //=============================================================================
    internal class THStickToTargetParticlePlugin : THParticlePlugin
    {
        /// <summary>
        /// Lifetime given to a particle once it sticks. mEmbedPixels pushes it that far past the
        /// contact point along its travel direction.
        /// </summary>
        public float mStickFrames = 60;
        public float mEmbedPixels = 2;

        private THWeapon mWeapon;
        /// <summary>
        /// Keyed by particle ID. A particle present here has already been handled and is never
        /// tested for collision again.
        /// </summary>
        private Dictionary<uint, THParticleAttachStruct> mAttachDictionary;
        private Dictionary<uint, THParticleAttachStruct> mNewAttachDictionary;

        //-----------------------------------------------------------------------------------
        public THStickToTargetParticlePlugin(THParticleBuffer buffer, THWeapon weapon)
        {
            mWeapon = weapon;
            // Both dictionaries are sized to half the buffer's particle count.
            mAttachDictionary = new Dictionary<uint, THParticleAttachStruct>(buffer.GetParticles().Length / 2);
            mNewAttachDictionary = new Dictionary<uint, THParticleAttachStruct>(buffer.GetParticles().Length / 2);
        }

        //-----------------------------------------------------------------------------------
        public override void Update(float elapsedFrames)
        {
            int count;
            int index;

            // Newly spawned mode visits only this frame's spawn range. Otherwise it visits every
            // alive particle, starting from the oldest.
            if (mNewlySpawnedOnly)
            {
                count = mBuffer.GetSpawnCount();
                index = mBuffer.GetSpawnStart();
            }
            else
            {
                count = mBuffer.GetAliveCount();
                index = mBuffer.GetOldestIndex();
            }

            // With nothing to visit, both maps are emptied, so no stale attachments survive.
            if (count == 0)
            {
                mAttachDictionary.Clear();
                mNewAttachDictionary.Clear();
                return;
            }

            THParticle[] particles = mBuffer.GetParticles();
            THTileMap tileMap = THGame.GetGameplay().GetCurrentRoom().GetAreaMap().GetTileMap();
            bool checkFromBottom = false;
            uint tileSkipBits = 0x03000000;

            for (int i = 0; i < count; ++i)
            {
                uint id = particles[index].mID;
                if (mAttachDictionary.ContainsKey(id))
                {
                    THParticleAttachStruct attach = mAttachDictionary[id];
                    // A null creature marks a particle that hit a tile or that was recorded after
                    // destroying one.
                    if (attach.mAttachCreature != null)
                    {
                        if (attach.mAttachCreature.IsAlive())
                        {
                            THBaseSprite body = attach.mAttachCreature.GetSprite();

                            // A particle stuck to a multi-sprite follows the centre of the child
                            // collision shape it hit, plus the stored offset. Its rotation is left
                            // unchanged.
                            if (body is THMultiSprite && attach.mMultiCollidableIndex != -1)
                            {
                                THCollidable worldCollidable = attach.mAttachCreature.GetWorldCollisionBounds();
                                if (worldCollidable.mType == THCollidableType.MULTI)
                                {
                                    THCollidable childCollidable = worldCollidable.GetChildCollision(attach.mMultiCollidableIndex);
                                    particles[index].mPosition = childCollidable.GetCenter() + attach.mAttachOffset;
                                }

                            }
                            else
                            {
                                SpriteEffects bodyFlip = body.GetFlip();
                                Vector2 curAttachment = attach.mAttachOffset;
                                float curAngle = body.GetAngle() + attach.mAngleOffset;

                                // The offset and angle are mirrored when the body's flip differs
                                // from the flip at attach time. Example: offset (10,0) at angle
                                // 0.3, after a horizontal flip, becomes (-10,0) at π - 0.3.
                                if (bodyFlip != attach.mAttachFlip)
                                {
                                    if (bodyFlip == SpriteEffects.FlipHorizontally || attach.mAttachFlip == SpriteEffects.FlipHorizontally)
                                    {
                                        curAttachment.X = -curAttachment.X;
                                        curAngle = (float)Math.PI - curAngle;
                                    }
                                    else if (bodyFlip == SpriteEffects.FlipVertically || attach.mAttachFlip == SpriteEffects.FlipVertically)
                                    {
                                        curAttachment.Y = -curAttachment.Y;
                                        curAngle = MathHelper.TwoPi - curAngle;
                                    }
                                }

                                // The offset is rotated only by how far the body has turned since
                                // attach. Example: attached at body angle 0.5, now 0.8, gives a
                                // rotation of 0.3 radians.
                                Matrix matrix = Matrix.CreateRotationZ(body.GetAngle() - attach.mSpriteAttachAngle);
                                Vector2 newAttachment = Vector2.Transform(curAttachment, matrix);

                                particles[index].mRotation = curAngle;
                                particles[index].mPosition = body.GetPosition() + newAttachment;
                            }
                            // Carrying the entry forward keeps the particle attached next frame.
                            mNewAttachDictionary[id] = attach;
                        }
                        else
                        {
                            // When the creature has died, the particle's elapsed frames jump to
                            // its max age, and its entry is not carried forward.
                            particles[index].mTotalElapsedFrames = particles[index].mMaxAge;
                        }
                    }
                    else
                    {
                        // Tile entries are carried unchanged, so stuck particles stay put and are
                        // not re-tested.
                        mNewAttachDictionary[id] = attach;
                    }
                }
                else
                {
                    THCollisionResults results = new THCollisionResults();
                    THParticleAttachStruct newAttach = new THParticleAttachStruct();


                    RectangleF bounds = mBuffer.GetScaledLocalBounds(index);
                    Vector2 startPosition = particles[index].mPosition;
                    Vector2 startVelocity = particles[index].mVelocity;

                    // Sweeps the particle's path for this update against the tile map. The result
                    // gives the tile hit and the contact position.
                    if (THPhysics.ComputeMovingLineCollision(startPosition, startVelocity, bounds.X, bounds.Width, elapsedFrames, tileMap, checkFromBottom, true, true, tileSkipBits, out results))
                    {
                        THDamageResult damageResult = THGame.GetGameplay().GetCurrentRoom().DamageTile(results.mTileIndex, mWeapon);

                        // When the tile is destroyed, the particle keeps flying, but it is still
                        // recorded below, so it will not collide again.
                        if (damageResult.HasFlag(THDamageResult.DIED))
                        {
                            // leave it in the air
                        }
                        else
                        {
                            // The particle is embedded a few pixels past the contact point,
                            // stopped, and its age restarted with mStickFrames as the new
                            // lifetime.
                            particles[index].mPosition = results.mNewPosition + Vector2.Normalize(startVelocity) * mEmbedPixels;
                            particles[index].mVelocity = Vector2.Zero;
                            particles[index].mTotalElapsedFrames = 0;
                            particles[index].mAge = 0;
                            particles[index].mMaxAge = mStickFrames;
                        }
                        // Recorded with no creature, so later updates leave this particle where it
                        // is.
                        mNewAttachDictionary[particles[index].mID] = newAttach;
                    }
                    else
                    {
                        THCollidable particleCollidable = mBuffer.GetCollidable(index);
                        results.mMultiCollidableIndex = -1;

                        // The particle's collidable is tested against characters through the
                        // weapon, passing the hero and FRIEND allegiance. Both a hit result and a
                        // non-null character are required to stick.
                        if (mWeapon.ComputeCharacterCollisionAndDamage(THGame.GetGameplay().GetHero(), THAllegiance.FRIEND, particleCollidable, ref results) && results.mCharacter != null)
                        {
                            particles[index].mPosition = results.mNewPosition + Vector2.Normalize(startVelocity) * mEmbedPixels; ;
                            particles[index].mVelocity = Vector2.Zero;
                            particles[index].mTotalElapsedFrames = 0;
                            particles[index].mAge = 0;
                            particles[index].mMaxAge = mStickFrames;

                            newAttach.mAttachCreature = results.mCharacter;
                            newAttach.mMultiCollidableIndex = results.mMultiCollidableIndex;

                            THBaseSprite body = results.mCharacter.GetSprite();

                            // For a multi-sprite hit on a child shape, the offset is measured from
                            // that child's centre. The angle and flip fields keep their defaults.
                            if (body is THMultiSprite && results.mMultiCollidableIndex != -1)
                            {
                                THCollidable worldCollidable = body.GetWorldCollisionBounds();
                                if (worldCollidable.mType == THCollidableType.MULTI)
                                {
                                    THCollidable childCollidable = worldCollidable.GetChildCollision(results.mMultiCollidableIndex);
                                    newAttach.mAttachOffset = particles[index].mPosition - childCollidable.GetCenter();
                                }
                            }
                            else
                            {
                                // Otherwise, the body's offset, relative angle, angle at attach
                                // and flip are stored so the following branch can rotate and
                                // mirror the particle later.
                                newAttach.mAttachOffset = particles[index].mPosition - body.GetPosition();

                                newAttach.mAngleOffset = particles[index].mRotation - body.GetAngle();
                                newAttach.mSpriteAttachAngle = body.GetAngle();

                                newAttach.mAttachFlip = body.GetFlip();
                            }
                            mNewAttachDictionary[particles[index].mID] = newAttach;
                        }
                    }
                }
                // Advances through the ring of particles, wrapping at the array end.
                index = (index + 1) % particles.Length;
            }

            // The old map is cleared and becomes next update's scratch map, and the rebuilt map
            // becomes current. No allocation happens per update.
            mAttachDictionary.Clear();
            Dictionary<uint, THParticleAttachStruct> dummy = mNewAttachDictionary;
            mNewAttachDictionary = mAttachDictionary;
            mAttachDictionary = dummy;

        }
    }
}
