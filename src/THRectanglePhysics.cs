/*
 * Resolves an axis-aligned rectangle moving through a tile map and among room creatures over one
 * time step, and answers overlap and ray queries against the same tiles. The movement entry points
 * place the rectangle at its end-of-step position, test it against obstacles, and pass each
 * overlap to ApplyPushbackX or ApplyPushbackY. Those two methods back the position out and
 * estimate when contact happened. A single THCollisionResults travels by ref through these calls,
 * and its position, velocity and time are replaced only by a contact whose time is not later than
 * its current mDeltaT. Sloped PIXEL tiles go through four side probes built on GetMinY, GetMaxY,
 * GetMinX and GetMaxX, while SQUARE tiles use plain rectangle overlap; ground snapping and the two
 * ray walks reuse these tile helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    /// <summary>
    /// Holds no fields. Every method is static, takes its state through parameters, and returns
    /// results through ref and out arguments.
    /// </summary>
    class THRectanglePhysics : THPhysics
    {
        /// <summary>
        /// Tests one character's move against the hero, then the room's creatures, then the tile
        /// map. Every obstacle test gets the original velocity and the same end-of-step rectangle.
        /// A later test therefore replaces an earlier contact only when its contact time is not
        /// later, and mCharacter names the creature of the last accepted creature hit. Returns true
        /// when any of the three phases accepted a contact.
        /// </summary>
        public static bool ComputeCharacterVersusRoomCollision(THCharacter character, THRoom room, Vector2 position, THCollidable localBounds, 
            Vector2 velocity, float timeInFrames, bool isGrounded, out THCollisionResults earliestResults)
        {
            // End-of-step position assuming nothing is in the way: position (100, 50), velocity
            // (2, 3) and timeInFrames 1.5 give (103, 54.5).
            Vector2 newPosition = position + velocity * timeInFrames;
            Vector2 newVelocity = velocity;
            // The bounds are relative to the character's position. This un-offset copy is kept for
            // the tile phase, which offsets it itself. movingRect is moved to the end position and
            // used for the creature tests.
            RectangleF movingRectOffset = localBounds.CreateBoundingRect();

            RectangleF movingRect = movingRectOffset;
            movingRect.Offset(newPosition);

            // Starts as the no-collision answer, a full move over the full time, so any accepted
            // contact must have a time no later than timeInFrames.
            earliestResults = new THCollisionResults();
            earliestResults.mNewPosition = newPosition;
            earliestResults.mNewVelocity = newVelocity;
            earliestResults.mDeltaT = timeInFrames;

            bool result = false;

            // Only a mover whose own bounds carry bit 4u in mCollisionFlags is tested against the
            // hero.
            if ((localBounds.mCollisionFlags & 4u) != 0)
            {
                THHero hero = THGame.GetGameplay().GetHero();

                if (character != hero)
                {
                    // Any character other than the hero is cast to THCreature. A different
                    // THCharacter subclass would throw InvalidCastException here.
                    THCreature creature = (THCreature)character;
                    List<THHero> mountedHeroes = creature.GetMountedHeroes();

                    // A creature whose mounted list contains the hero does not collide with that
                    // hero. A null list counts as nothing mounted.
                    if (mountedHeroes == null || !mountedHeroes.Contains(hero))
                    {
                        THCollidable collidable = hero.GetSprite().GetWorldCollisionBounds();
                        RectangleF staticRect = collidable.CreateBoundingRect();
                        if (ComputeMovingRectToRectCollision(ref movingRect, newPosition, velocity, timeInFrames, ref staticRect, ref earliestResults))
                        {
                            result = true;
                            // For a hit on the hero, mCharacter is set to the moving character,
                            // not to the hero.
                            earliestResults.mCharacter = character;
                        }
                    }
                }
            }

            List<THGameObject> creatures = room.GetCreatures();
            foreach (THGameObject gameObject in creatures)
            {
                // Every room entry is cast to THCreature. The mover itself, dying or dead
                // creatures, and creatures without a sprite are skipped.
                THCreature creature = (THCreature)gameObject;
                if (creature.IsDyingOrDead() || character == creature || creature.GetSprite() == null)
                {
                    continue;
                }

                THCollidable collidable = creature.GetSprite().GetWorldCollisionBounds();
                // A RECTANGLE creature is tested as one box, and a MULTI creature contributes only
                // its RECTANGLE children. Any other collidable type is ignored. In both cases the
                // obstacle must carry bit 4u.
                if (collidable.mType == THCollidableType.RECTANGLE)
                {
                    if ((collidable.mCollisionFlags & 4u) != 0)
                    {
                        RectangleF staticRect = collidable.CreateBoundingRect();
                        if (ComputeMovingRectToRectCollision(ref movingRect, newPosition, velocity, timeInFrames, ref staticRect, ref earliestResults))
                        {
                            result = true;
                            earliestResults.mCharacter = creature;
                        }
                    }
                }
                else if (collidable.mType == THCollidableType.MULTI)
                {
                    foreach (THCollidable childCollidable in collidable.GetChildCollidables())
                    {
                        if (childCollidable.mType == THCollidableType.RECTANGLE && ((childCollidable.mCollisionFlags & 4u) != 0))
                        {
                            RectangleF staticRect = childCollidable.CreateBoundingRect();
                            if (ComputeMovingRectToRectCollision(ref movingRect, newPosition, velocity, timeInFrames, ref staticRect, ref earliestResults))
                            {
                                result = true;
                                earliestResults.mCharacter = creature;
                            }
                        }
                    }
                }
            }

            // The tile phase runs last with the un-offset bounds and shares earliestResults. A
            // tile contact can therefore replace the position chosen for a creature while
            // mCharacter still names that creature.
            if (ComputeMovingRectToTileMultipleCollision(room.GetTileMap(), newPosition, ref movingRectOffset, velocity, isGrounded, ref earliestResults))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Tile-only version of the character test. It seeds the same no-collision result and hands
        /// the un-offset rectangle straight to the multi-pass tile resolver.
        /// </summary>
        public static bool ComputeCollision(THTileMap tileMap, Vector2 position, RectangleF collisionOffsetF, Vector2 velocity, float timeInFrames, 
            bool isGrounded, out THCollisionResults earliestResults)
        {
            Vector2 newPosition = position + velocity * timeInFrames;
            Vector2 newVelocity = velocity;

            earliestResults = new THCollisionResults();
            earliestResults.mNewPosition = newPosition;
            earliestResults.mNewVelocity = newVelocity;
            earliestResults.mDeltaT = timeInFrames;
            return ComputeMovingRectToTileMultipleCollision(tileMap, newPosition, ref collisionOffsetF, velocity, isGrounded, ref earliestResults);
        }
        
        /// <summary>
        /// Resolves tile contacts in up to 10 passes, each starting from the position the previous
        /// pass produced. A pass that finds a contact subtracts its contact time from the time
        /// still to spend. The next pass re-tests overlap at the corrected position with the
        /// possibly zeroed velocity, without moving the rectangle forward again. Example: over 1.0
        /// frames, a hit at time 0.75 leaves 0.25, and the second pass runs with mDeltaT 0.25. The
        /// loop ends on a pass with no contact, when no time remains, or at the pass limit.
        /// </summary>
        public static bool ComputeMovingRectToTileMultipleCollision(THTileMap tileMap, Vector2 originalPosition, ref RectangleF collisionOffsetF, Vector2 originalVelocity, bool isGrounded, ref THCollisionResults earliestResults)
        {
            // Pass limit. Reaching it zeroes the velocity in the result.
            int iterations = 10;
            float remainingTime = earliestResults.mDeltaT;
            bool result = false;
            bool didElevate = false;
            THCollisionDirs lastCollisionDir = THCollisionDirs.None;

            // -1 means no ground tile. When ElevateToTerrain reports one, the pixel probes skip
            // that tile and vertical pixel pushback is not applied for the whole step.
            int groundTile = -1;

            RectangleF worldBounds = collisionOffsetF;
            worldBounds.Offset(originalPosition);

            // A grounded mover is first snapped onto the terrain surface if that surface is within
            // 4 units up or down. On success the snapped position becomes the starting point for
            // every pass.
            if (isGrounded)
            {
                didElevate = ElevateToTerrain(ref earliestResults.mNewPosition, ref collisionOffsetF, tileMap, true, false, out groundTile);
                if (didElevate)
                {
                    originalPosition = earliestResults.mNewPosition;
                    worldBounds = collisionOffsetF;
                    worldBounds.Offset(originalPosition);
                }
            }

            while (remainingTime > 0)
            {
                bool hasCollision = false;

                if (remainingTime > 0 && 
                    ComputeMovingRectToTileCollision(ref earliestResults, ref worldBounds, originalPosition, originalVelocity, remainingTime, groundTile, tileMap))
                {
                    hasCollision = true;
                }

                if (hasCollision)
                {
                    result = true;

                    // Each accepted pushback assigns a single direction to mCollisionDirs. OR-ing
                    // in the earlier passes keeps every side touched during the step, so Bottom
                    // then Right gives Bottom | Right.
                    earliestResults.mCollisionDirs |= lastCollisionDir;
                    lastCollisionDir = earliestResults.mCollisionDirs;

                    // The single-pass test clamps mDeltaT to 0. A contact with a negative
                    // estimated time therefore leaves remainingTime unchanged, and only the pass
                    // limit ends a run of such passes.
                    remainingTime -= earliestResults.mDeltaT;

                    iterations--;
                    if (iterations <= 0)
                    {
                        earliestResults.mNewVelocity = new Vector2(0, 0);
                        break;
                    }

                    // Reseeds the shared result for the next pass. The remaining time becomes the
                    // bound later contacts must not exceed, and the corrected position and
                    // velocity become the new start.
                    if (remainingTime > 0)
                    {
                        earliestResults.mDeltaT = remainingTime;
                        worldBounds = collisionOffsetF;
                        worldBounds.Offset(earliestResults.mNewPosition);
                        originalPosition = earliestResults.mNewPosition;
                        originalVelocity = earliestResults.mNewVelocity;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs one pass against the tiles near worldBounds: sloped PIXEL tiles first through the
        /// side probes, then every blocked SQUARE tile in the extended range through rectangle
        /// overlap. Both parts read the same uncorrected worldBounds and write into the same
        /// result. A square contact whose time is not later than the pixel one therefore replaces
        /// it.
        /// </summary>
        public static bool ComputeMovingRectToTileCollision(ref THCollisionResults earliestResults, ref RectangleF worldBounds, Vector2 originalPosition, Vector2 originalVelocity, float elapsedTime, int groundTile, THTileMap tileMap)
        {
            bool hasCollision = false;

            {
                if (ComputeMovingRectToPixelTileCollision(ref earliestResults, ref worldBounds, originalPosition, originalVelocity, elapsedTime, groundTile, tileMap))
                {
                    hasCollision = true;
                }
            }

            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;

            int minTileX, maxTileX, minTileY, maxTileY;
            
            // Square tiles use GetTileRangeExtended. The pixel probes use GetTileRange and add
            // their own neighbouring row or column.
            tileMap.GetTileRangeExtended(worldBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    // Tiles are stored row by row, so column 3 of row 2 in a 20-wide map is index
                    // 43.
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (!tiles[tileIndex].GetPassable() && tiles[tileIndex].mCollisionShape == THTileCollisionShape.SQUARE &&
                        ComputeMovingRectToRectCollision(ref worldBounds, originalPosition, originalVelocity, elapsedTime, ref tiles[tileIndex].mBounds, ref earliestResults))
                    {
                        hasCollision = true;
                        // Records the tile of the latest accepted square contact; the pixel path
                        // sets mTileIndex itself.
                        earliestResults.mTileIndex = tileIndex;
                    }
                }
            }

            // The contact-time estimate goes negative when backing out needs more time than the
            // step had. For example, elapsedTime 0.25 with a pushback of 2 at speed 4 gives 0.25 -
            // 0.5 = -0.25, which is stored as 0.
            earliestResults.mDeltaT = Math.Max(0, earliestResults.mDeltaT);

            return hasCollision;
        }

        /// <summary>
        /// Resolves the rectangle against PIXEL tiles by probing its left, right, bottom and top
        /// sides. Only pushbacks that point away from the probed side are kept, and the larger of
        /// each opposite pair is taken per axis. Components pushing along the direction of motion
        /// are dropped, and motion along a single axis keeps only that axis. The smaller remaining
        /// correction is applied, and the tile's line-segment normal then replaces the axis normal
        /// that ApplyPushbackX or ApplyPushbackY wrote. Returns false with the result untouched
        /// when nothing survives.
        /// </summary>
        public static bool ComputeMovingRectToPixelTileCollision(ref THCollisionResults earliestResults, ref RectangleF worldBounds, Vector2 originalPosition, Vector2 originalVelocity, float elapsedTime, int groundTile, THTileMap tileMap)
        {
            bool hasCollision = false;
            bool foundPushbackX = false;
            bool foundPushbackY = false;

            THTilePushbackResults results = new THTilePushbackResults(-1);
            // The left probe counts only when it pushes toward +X. Any other value is zeroed so it
            // cannot win the magnitude comparison below.
            if (GetPixelIntersectionDepthLeft(ref worldBounds, tileMap, groundTile, ref results))
            {
                if (results.mPushBack.X > 0)
                {
                    foundPushbackX = true;
                }
                else
                {
                    results.mPushBack.X = 0;
                }
            }

            THTilePushbackResults results2 = new THTilePushbackResults(-1);
            // The right probe counts only when it pushes toward -X.
            if (GetPixelIntersectionDepthRight(ref worldBounds, tileMap, groundTile, ref results2))
            {
                if (results2.mPushBack.X < 0)
                {
                    foundPushbackX = true;
                }
                else
                {
                    results2.mPushBack.X = 0;
                }
            }

            THTilePushbackResults results3 = new THTilePushbackResults(-1);
            // The bottom probe measures from the rectangle's bottom edge and counts only when it
            // pushes toward -Y.
            if (GetPixelIntersectionDepthBottom(ref worldBounds, tileMap, groundTile, ref results3))
            {
                if (results3.mPushBack.Y < 0)
                {
                    foundPushbackY = true;
                }
                else
                {
                    results3.mPushBack.Y = 0;
                }
            }

            THTilePushbackResults results4 = new THTilePushbackResults(-1);
            // The top probe counts only when it pushes toward +Y.
            if (GetPixelIntersectionDepthTop(ref worldBounds, tileMap, groundTile, ref results4))
            {
                if (results4.mPushBack.Y > 0)
                {
                    foundPushbackY = true;
                }
                else
                {
                    results4.mPushBack.Y = 0;
                }
            }
            
            THTilePushbackResults bestXPushback;
            // Of the two X candidates the larger magnitude wins, with ties going to the left
            // probe. The same rule picks between bottom and top for Y, with ties going to the
            // bottom probe.
            if (Math.Abs(results.mPushBack.X) >= Math.Abs(results2.mPushBack.X))
            {
                bestXPushback = results;
            }
            else
            {
                bestXPushback = results2;
            }

            THTilePushbackResults bestYPushback;
            if (Math.Abs(results3.mPushBack.Y) >= Math.Abs(results4.mPushBack.Y))
            {
                bestYPushback = results3;
            }
            else
            {
                bestYPushback = results4;
            }

            Vector2 pushBack = new Vector2(bestXPushback.mPushBack.X, bestYPushback.mPushBack.Y);
            if (pushBack != Vector2.Zero)
            {                
                if (pushBack.X != 0)
                {
                    // When an X correction exists, a Y correction with the same sign as the Y
                    // velocity is dropped. For example, velocity Y 3 with pushback Y 2 would only
                    // add to the motion.
                    if (((pushBack.Y < 0) && (originalVelocity.Y < 0)) ||
                        ((pushBack.Y > 0) && (originalVelocity.Y > 0)))
                    {
                        pushBack.Y = 0;
                        foundPushbackY = false;
                    }
                }

                if (pushBack.Y != 0)
                {
                    // The same rule the other way: when a Y correction exists, an X correction in
                    // the direction of the X motion is dropped.
                    if (((pushBack.X < 0) && (originalVelocity.X < 0)) ||
                        ((pushBack.X > 0) && (originalVelocity.X > 0)))
                    {
                        pushBack.X = 0;
                        foundPushbackX = false;
                    }
                }

                // Motion along one axis keeps only that axis's correction. For example, velocity
                // (0, 5) with pushback (1, -3) becomes (0, -3), and the X flag is cleared with it.
                if ((pushBack.Y != 0) && (originalVelocity.Y != 0) && (originalVelocity.X == 0))
                {
                    pushBack.X = 0;
                    foundPushbackX = false;
                }
                else 
                if ((pushBack.X != 0) && (originalVelocity.X != 0) && (originalVelocity.Y == 0))
                {
                    pushBack.Y = 0;
                    foundPushbackY = false;
                }

                if (pushBack == Vector2.Zero)
                {
                    hasCollision = false;
                    return hasCollision;
                }

                THTileMapTile[] tiles = tileMap.GetTiles();

                // X is applied when it is the strictly smaller correction or when there is no Y
                // correction. The method returns right after, so Y is never also applied in the
                // same pass.
                if (foundPushbackX)
                {
                    if ((Math.Abs(pushBack.X) < Math.Abs(pushBack.Y)) || !foundPushbackY)
                    {
                        if (pushBack.X != 0)
                        {
                            hasCollision = ApplyPushbackX(pushBack, originalPosition, originalVelocity, ref worldBounds, elapsedTime, ref earliestResults);
                            if (hasCollision)
                            {
                                THTileSetTile tileSetTile = tiles[bestXPushback.mTileIndex].GetTileSetTile();
                                earliestResults.mTileIndex = bestXPushback.mTileIndex;
                                earliestResults.mNormal = tileSetTile.mLineSegment.mNormal;
                            }
                            return hasCollision;
                        }
                        else
                        {
                            // Each found flag is cleared together with its component above. A
                            // found X paired with a zero X breaks that pairing, and this throws.
                            throw new System.Exception("Attempted to apply an X pushback of 0.");
                        }
                    }
                }

                // Vertical pixel pushback is applied only when there is no ground tile. Once
                // ElevateToTerrain has snapped the mover, a pass whose X correction lost the
                // comparison ends with no collision.
                if (foundPushbackY && (groundTile == -1))            
                {
                    if (pushBack.Y != 0)
                    {
                        hasCollision = ApplyPushbackY(pushBack, originalPosition, originalVelocity, ref worldBounds, elapsedTime, ref earliestResults);
                        if (hasCollision)
                        {
                            THTileSetTile tileSetTile = tiles[bestYPushback.mTileIndex].GetTileSetTile();
                            earliestResults.mTileIndex = bestYPushback.mTileIndex;
                            earliestResults.mNormal = tileSetTile.mLineSegment.mNormal;
                        }
                    }
                    else
                    {
                        throw new System.Exception("Attempted to apply a Y pushback of 0.");
                    }
                }
            }

            return hasCollision;
        }

        /// <summary>
        /// Resolves the moving rectangle against one fixed rectangle, using the same pruning as the
        /// pixel path. A zero vector from GetIntersectionDepth is treated as no contact.
        /// Corrections along the motion are dropped, single-axis motion keeps its own axis, and the
        /// smaller remaining axis is applied. Example: pushback (-2, 5) with velocity (3, 0) is
        /// horizontal-only motion, so Y is zeroed and ApplyPushbackX moves the rectangle 2 units
        /// toward -X.
        /// </summary>
        public static bool ComputeMovingRectToRectCollision(ref RectangleF movingRect, Vector2 originalPosition, Vector2 originalVelocity, float elapsedTime, ref RectangleF staticRect, ref THCollisionResults earliestResults)
        {
            bool result = false;
            Vector2 pushBack = movingRect.GetIntersectionDepth(ref staticRect);
            if (pushBack != Vector2.Zero)
            {
                if (pushBack.X != 0)
                {
                    if (((pushBack.Y < 0) && (originalVelocity.Y < 0)) ||
                        ((pushBack.Y > 0) && (originalVelocity.Y > 0)))
                    {
                        pushBack.Y = 0;
                    }
                }

                if (pushBack.Y != 0)
                {
                    if (((pushBack.X < 0) && (originalVelocity.X < 0)) ||
                        ((pushBack.X > 0) && (originalVelocity.X > 0)))
                    {
                        pushBack.X = 0;
                    }
                }

                if ((pushBack.Y != 0) && (originalVelocity.Y != 0) && (originalVelocity.X == 0))
                {
                    pushBack.X = 0;
                }
                else
                {
                    if ((pushBack.X != 0) && (originalVelocity.X != 0) && (originalVelocity.Y == 0))
                    {
                        pushBack.Y = 0;
                    }
                }

                if (pushBack.X != 0)
                {
                    // Ties go to X here, while the pixel path applies Y on an exact tie.
                    if ((Math.Abs(pushBack.X) <= Math.Abs(pushBack.Y)) || (pushBack.Y == 0))
                    {
                        result = ApplyPushbackX(pushBack, originalPosition, originalVelocity, ref movingRect, elapsedTime, ref earliestResults);
                        return result;
                    }
                }

                if (pushBack.Y != 0)
                {
                    if ((Math.Abs(pushBack.Y) <= Math.Abs(pushBack.X)) || (pushBack.X == 0))
                    {
                        result = ApplyPushbackY(pushBack, originalPosition, originalVelocity, ref movingRect, elapsedTime, ref earliestResults);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Backs the end-of-step position out along X and estimates when contact happened:
        /// elapsedTime minus the time needed to cover the pushback at the X speed. Example:
        /// elapsedTime 1, velocity X 3 and pushback -2 give 1 - 2/3 ≈ 0.33. A contact later than
        /// the current mDeltaT is rejected and the result is left as it was. Otherwise position,
        /// velocity, time, contact point, side and axis normal are all replaced.
        /// </summary>
        public static bool ApplyPushbackX(Vector2 pushBack, Vector2 originalPosition, Vector2 originalVelocity, ref RectangleF worldBounds, float elapsedTime, ref THCollisionResults earliestResults)
        {
            bool result = false;

            // Only the X part is applied; any Y in the vector is discarded.
            pushBack.Y = 0;

            float timeToIntersection;

            // With no X motion there is no speed to divide by. The contact then counts as
            // happening at time 0 and is accepted whenever mDeltaT is not negative.
            if (!THUtil.IsEqualFloat(originalVelocity.X, 0))
            {
                timeToIntersection = Math.Abs(pushBack.X / originalVelocity.X);
                timeToIntersection = elapsedTime - timeToIntersection;
            }
            else
            {
                timeToIntersection = 0;
            }

            if (timeToIntersection > earliestResults.mDeltaT)
            {
                return false;
            }

            result = true;
            
            earliestResults.mNewPosition = originalPosition + pushBack;
            
            // The contact point keeps the uncorrected Y and takes the corrected edge for X.
            earliestResults.mCollisionPos.Y = originalPosition.Y;
            earliestResults.mNewVelocity = originalVelocity;
            earliestResults.mDeltaT = timeToIntersection;

            // A negative pushback is a contact on the rectangle's right side. The contact X is the
            // corrected right edge, and the X velocity is zeroed only if it was still heading
            // toward +X.
            if (pushBack.X < 0)
            {
                earliestResults.mCollisionPos.X = worldBounds.Right + pushBack.X;
                earliestResults.mCollisionDirs = THCollisionDirs.Right;
                earliestResults.mNormal = new Vector2(-1.0f, 0.0f);

                if (originalVelocity.X > 0)
                {
                    earliestResults.mNewVelocity.X = 0;
                }
            }
            else 
            if (pushBack.X > 0)
            {
                // A positive pushback is a contact on the left side. The contact X is the
                // corrected left edge, and only velocity toward -X is zeroed.
                earliestResults.mCollisionPos.X = worldBounds.Left + pushBack.X;
                earliestResults.mCollisionDirs = THCollisionDirs.Left;
                earliestResults.mNormal = new Vector2(1.0f, 0.0f);

                if (originalVelocity.X < 0)
                {
                    earliestResults.mNewVelocity.X = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Y-axis mirror of ApplyPushbackX. The contact time is elapsedTime minus |pushback Y /
        /// velocity Y|, and a contact later than mDeltaT is rejected. Only velocity still heading
        /// into the surface is zeroed.
        /// </summary>
        public static bool ApplyPushbackY(Vector2 pushBack, Vector2 originalPosition, Vector2 originalVelocity, ref RectangleF worldBounds, float elapsedTime, ref THCollisionResults earliestResults)
        {
            bool result = false;

            pushBack.X = 0;

            float timeToIntersection;

            if (!THUtil.IsEqualFloat(originalVelocity.Y, 0))
            {
                timeToIntersection = Math.Abs(pushBack.Y / originalVelocity.Y);
                timeToIntersection = elapsedTime - timeToIntersection;
            }
            else
            {
                timeToIntersection = 0;
            }

            if (timeToIntersection > earliestResults.mDeltaT)
            {
                return false;
            }

            result = true;

            earliestResults.mNewPosition = originalPosition + pushBack;

            earliestResults.mCollisionPos.X = originalPosition.X;
            earliestResults.mNewVelocity = originalVelocity;
            earliestResults.mDeltaT = timeToIntersection;

            // A negative Y pushback is a contact at the bottom edge and is recorded as Bottom with
            // normal (0, -1). Velocity toward +Y is zeroed.
            if (pushBack.Y < 0)
            {
                earliestResults.mCollisionPos.Y = worldBounds.Bottom + pushBack.Y;
                earliestResults.mCollisionDirs = THCollisionDirs.Bottom;
                earliestResults.mNormal = new Vector2(0.0f, -1.0f);

                if (originalVelocity.Y > 0)
                {
                    earliestResults.mNewVelocity.Y = 0;
                }
            }
            else 
            if (pushBack.Y > 0)
            {
                // A positive Y pushback is a contact at the top edge. Velocity toward -Y is
                // zeroed.
                earliestResults.mCollisionPos.Y = worldBounds.Top + pushBack.Y;
                earliestResults.mCollisionDirs = THCollisionDirs.Top;
                earliestResults.mNormal = new Vector2(0.0f, 1.0f);

                if (originalVelocity.Y < 0)
                {
                    earliestResults.mNewVelocity.Y = 0;
                }
            }
           
            return result;
        }

        /// <summary>
        /// Single-pass square-tile test limited to tiles that GetDamageableBy accepts for typeMask.
        /// It ignores PIXEL tiles and passability. It seeds its own no-collision result, and
        /// mTileIndex is written only on an accepted contact.
        /// </summary>
        public static bool ComputeMovingRectToFlaggedTileCollision(THTileMap tileMap, Vector2 position, RectangleF collisionOffsetF, Vector2 velocity, float timeSegment, uint typeMask, out THCollisionResults earliestResults)
        {
            position = position + velocity * timeSegment;
            RectangleF collisionBounds = collisionOffsetF;
            collisionBounds.Offset(position);

            earliestResults = new THCollisionResults();
            earliestResults.mNewPosition = position;
            earliestResults.mNewVelocity = velocity;
            earliestResults.mDeltaT = timeSegment;

            bool hasCollision = false;

            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRangeExtended(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (tileMap.GetDamageableBy(tileIndex, typeMask) && tiles[tileIndex].mCollisionShape == THTileCollisionShape.SQUARE &&
                        ComputeMovingRectToRectCollision(ref collisionBounds, position, velocity, timeSegment, ref tiles[tileIndex].mBounds, ref earliestResults))
                    {
                        hasCollision = true;
                        earliestResults.mTileIndex = tileIndex;
                    }
                }
            }

            // Same negative-time clamp as in ComputeMovingRectToTileCollision.
            earliestResults.mDeltaT = Math.Max(0, earliestResults.mDeltaT);

            return hasCollision;
        }

        /// <summary>
        /// Collects every tile in the extended range that GetDamageableBy accepts for typeFlags and
        /// that the collidable's own shape intersects, whatever the tile's collision shape.
        /// hitTiles is appended to, never cleared, and must be non-null whenever a tile qualifies.
        /// </summary>
        public static bool ComputeStaticCollidableToFlaggedTileCollision(THTileMap tileMap, THCollidable bounds, uint typeFlags, List<int> hitTiles)
        {
            RectangleF collisionBounds = bounds.CreateBoundingRect();

            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            bool hasCollision = false;

            tileMap.GetTileRangeExtended(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (tileMap.GetDamageableBy(tileIndex, typeFlags) &&
                        bounds.ComputeIntersection(tiles[tileIndex].mBounds))
                    {
                        hasCollision = true;
                        hitTiles.Add(tileIndex);
                    }
                }
            }

            return hasCollision;
        }

        /// <summary>
        /// Reports whether the collidable overlaps any blocked tile with a nonzero depth, stopping
        /// at the first one found. A PIXEL tile counts only when the side probes also find a
        /// pushback for the whole bounding rectangle. That pushback may come from any pixel tile
        /// near the rectangle, not just this one.
        /// </summary>
        public static bool ComputeStaticCollidableToTileCollision(THTileMap tileMap, THCollidable bounds)
        {
            RectangleF collisionBounds = bounds.CreateBoundingRect();

            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRangeExtended(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (!tileMap.GetPassable(tileIndex))
                    {
                        Vector2 intersectionDepth = Vector2.Zero;
                        if (bounds.ComputeIntersection(tiles[tileIndex].mBounds, ref intersectionDepth) && intersectionDepth != Vector2.Zero)
                        {
                            if (tiles[tileIndex].mCollisionShape != THTileCollisionShape.PIXEL || ComputeStaticRectToPixelTileCollision(ref collisionBounds, tileMap))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Static overlap test against PIXEL tiles. Returns true as soon as one side probe yields a
        /// pushback pointing away from its side. No ground tile is excluded and nothing is pruned
        /// by velocity.
        /// </summary>
        public static bool ComputeStaticRectToPixelTileCollision(ref RectangleF worldBounds, THTileMap tileMap)
        {
            THTilePushbackResults results = new THTilePushbackResults(-1);
            if (GetPixelIntersectionDepthLeft(ref worldBounds, tileMap, -1, ref results))
            {
                if (results.mPushBack.X > 0)
                {
                    return true;
                }
            }

            THTilePushbackResults results2 = new THTilePushbackResults(-1);
            if (GetPixelIntersectionDepthRight(ref worldBounds, tileMap, -1, ref results2))
            {
                if (results2.mPushBack.X < 0)
                {
                    return true;
                }
            }

            THTilePushbackResults results3 = new THTilePushbackResults(-1);
            if (GetPixelIntersectionDepthBottom(ref worldBounds, tileMap, -1, ref results3))
            {
                if (results3.mPushBack.Y < 0)
                {
                    return true;
                }
            }

            THTilePushbackResults results4 = new THTilePushbackResults(-1);
            if (GetPixelIntersectionDepthTop(ref worldBounds, tileMap, -1, ref results4))
            {
                if (results4.mPushBack.Y > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds a creature the hero can stand on, using a zero-height strip 1 unit below the
        /// rectangle's bottom as the foot probe. The current ground creature is kept when the probe
        /// meets it and the vertical overlap depth is within 4 units. Otherwise the first living
        /// creature qualifies if its RECTANGLE bounds carry bit 4u, meet the probe, and have a top
        /// within 4 units of the rectangle's bottom. Standing on it must also not overlap a blocked
        /// tile. pushBack receives the overlap depth the caller applies.
        /// </summary>
        public static bool UpdateGroundCreature(THRoom room, Vector2 position, RectangleF collisionOffsetF, ref Vector2 pushBack, THHero hero)
        {
            RectangleF collisionBounds = collisionOffsetF;
            collisionBounds.Offset(position);

            List<THGameObject> creatures = room.GetCreatures();

            RectangleF collisionBounds2 = collisionBounds;
            // Example: bounds with Y 80 and height 20 have bottom 100, so the probe sits at Y 101
            // with height 0.
            collisionBounds2.Y = collisionBounds2.Bottom + 1;
            collisionBounds2.Height = 0;

            if (hero.GetGroundCreature() != null)
            {
                THCollidable collidable = hero.GetGroundCreature().GetSprite().GetWorldCollisionBounds();
                RectangleF staticRect = collidable.CreateBoundingRect();
                if (collisionBounds2.IntersectsMore(staticRect))
                {
                    {
                        // ElevateToTerrain adds this depth's Y to the position. Outside ±4 the
                        // creature scan below runs instead.
                        pushBack = collisionBounds.GetIntersectionDepth(ref staticRect);
                        if (pushBack.Y >= -4 && pushBack.Y <= 4)
                        {
                            return true;
                        }
                    }
                }
            }

            foreach (THGameObject gameObject in creatures)
            {
                if (gameObject.IsDyingOrDead() || gameObject.GetSprite() == null)
                {
                    continue;
                }

                THCollidable collidable = gameObject.GetSprite().GetWorldCollisionBounds();
                if (collidable.mType == THCollidableType.RECTANGLE && ((collidable.mCollisionFlags & 4u) != 0))
                {
                    RectangleF staticRect = collidable.CreateBoundingRect();

                    if (collisionBounds2.IntersectsMore(staticRect))
                    {
                        // pushBack is written before the height check. A false return can
                        // therefore leave a depth from a creature that was then rejected.
                        pushBack = collisionBounds.GetIntersectionDepth(ref staticRect);

                        // Gap from the rectangle's bottom to the creature's top. Bottom 100 and
                        // top 102 give -2, which is inside the ±4 window.
                        float h = collisionBounds.Bottom - staticRect.Top;
                        if (h >= -4 && h <= 4)
                        {
                            // Places the rectangle so its bottom rests on the creature's top and
                            // unites it with the creature's box. The stand is rejected if that
                            // union overlaps a blocked tile.
                            RectangleF compoundRect = collisionBounds;
                            compoundRect.Y = staticRect.Y - collisionBounds.Height;
                            compoundRect = RectangleF.Union(compoundRect, staticRect);

                            THCollidable compoundCollidable = new THCollidable(compoundRect);
                            if (!ComputeStaticCollidableToTileCollision(room.GetTileMap(), compoundCollidable))
                            {
                                // The only call in this class that changes the hero's ground
                                // creature; this routine never clears it.
                                hero.SetGroundCreature((THCreature)gameObject);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When a hero is given, snaps onto a creature first, adding the creature's vertical depth
        /// and reporting no ground tile. Otherwise it falls back to the tile-only version.
        /// </summary>
        public static bool ElevateToTerrain(THRoom room, ref Vector2 outPosition, RectangleF collisionOffsetF, 
            bool alreadyGrounded, bool alwaysSnapUpwards, out int groundTile, THHero hero)
        {
            Vector2 pushBack = Vector2.Zero;
            if (hero != null && UpdateGroundCreature(room, outPosition, collisionOffsetF, ref pushBack, hero))
            {
                groundTile = -1;

                outPosition.Y = outPosition.Y + pushBack.Y;
                return true;
            }

            return ElevateToTerrain(ref outPosition, ref collisionOffsetF, room.GetTileMap(), alreadyGrounded, alwaysSnapUpwards, out groundTile);
        }

        /// <summary>
        /// Measures the gap between the bounds' bottom and the highest ground surface with
        /// GetTerrainDelta, then decides whether to snap. If already grounded with
        /// alwaysSnapUpwards set, it snaps for any gap up to +4, so any rise is climbed but a drop
        /// of more than 4 is not. If already grounded otherwise, it snaps within ±4. If not
        /// grounded, it reports ground contact for gaps from -4 to 0 without moving. Any other case
        /// clears groundTile and returns false; with no ground found, the gap is float.MaxValue
        /// minus the bottom and fails every window.
        /// </summary>
        public static bool ElevateToTerrain(ref Vector2 outPosition, ref RectangleF collisionOffsetF, 
            THTileMap tileMap, bool alreadyGrounded, bool alwaysSnapUpwards, out int groundTile)
        {
            RectangleF collisionBounds = collisionOffsetF;
            collisionBounds.Offset(outPosition);

            float pushBackY = 0.0f;
            GetTerrainDelta(ref collisionBounds, tileMap, out groundTile, out pushBackY);

            if (alreadyGrounded)
            {
                if (alwaysSnapUpwards)
                {
                    if (pushBackY <= 4)
                    {
                        pushBackY -= 0;

                        // A gap of -3 moves position.Y from 50 to 47.
                        outPosition.Y = outPosition.Y + pushBackY;
                        return true;
                    }
                }
                else if (pushBackY >= -4.0f && pushBackY <= 4.0f)
                {
                    pushBackY -= 0;

                    outPosition.Y = outPosition.Y + pushBackY;
                    return true;
                }
            }
            else if (pushBackY >= -4.0f && pushBackY <= 0.0f)
            {
                return true;
            }

            groundTile = -1;
            return false;
        }

        /// <summary>
        /// Scans the last row of the bounds' tile range and the row after it, later row first, for
        /// the highest surface among blocked tiles. That surface is a SQUARE tile's top, or the
        /// GetMinY point on a PIXEL tile's line. groundTile names the tile with the smallest Y,
        /// keeping the first found on ties. deltaY is that Y minus the bounds' bottom, negative
        /// when the surface is above the bottom. With no blocked tile, groundTile stays -1 and
        /// deltaY is float.MaxValue minus the bottom.
        /// </summary>
        public static void GetTerrainDelta(ref RectangleF collisionBounds, THTileMap tileMap, out int groundTile, out float deltaY)
        {
            groundTile = -1;
            deltaY = 0;

            float minY = float.MaxValue;
            
            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;
            int tilesHigh = tileMap.mHeightTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRange(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            int minTileY2 = maxTileY;
            // The row after the range goes through THUtil.ClampTile with 0 and tilesHigh - 1
            // before scanning.
            int maxTileY2 = THUtil.ClampTile(maxTileY + 1, 0, tilesHigh - 1);

            for (int tileY = maxTileY2; tileY >= minTileY2; --tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (!tiles[tileIndex].GetPassable())
                    {
                        float tileY2 = float.MaxValue;
                        if (tiles[tileIndex].mCollisionShape == THTileCollisionShape.SQUARE)
                        {
                            tileY2 = (tiles[tileIndex].mBounds.Y);
                        }
                        else if (tiles[tileIndex].mCollisionShape == THTileCollisionShape.PIXEL)
                        {
                            float intersectLeft = Math.Max(collisionBounds.Left, tiles[tileIndex].mBounds.Left);
                            float intersectRight = Math.Min(collisionBounds.Right, tiles[tileIndex].mBounds.Right);

                            float intersectTop = Math.Max(collisionBounds.Top, tiles[tileIndex].mBounds.Top);
                            float intersectBottom = Math.Min(collisionBounds.Bottom, tiles[tileIndex].mBounds.Bottom);
                            tileY2 = (GetMinY(tileIndex, tileMap, intersectLeft, intersectRight, intersectTop, intersectBottom, true));
                        }

                        if (tileY2 < minY)
                        {
                            groundTile = tileIndex;
                            minY = tileY2;
                        }
                    }
                }
            }

            deltaY = minY - collisionBounds.Bottom;
        }

        /// <summary>
        /// Ceiling counterpart of GetTerrainDelta. Over every row of the bounds' tile range it
        /// finds the largest underside Y among blocked tiles: a SQUARE tile's bottom, or GetMaxY on
        /// a PIXEL tile. It returns that Y minus the bounds' top, which is positive when the
        /// ceiling reaches past the top edge. With no blocked tile the result is float.MinValue
        /// minus the top.
        /// </summary>
        public static void GetCeilingDelta(ref RectangleF collisionBounds, THTileMap tileMap, out float deltaY)
        {
            deltaY = 0;

            float maxY = float.MinValue;

            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRange(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (!tiles[tileIndex].GetPassable())
                    {
                        float tileY2 = float.MinValue;
                        if (tiles[tileIndex].mCollisionShape == THTileCollisionShape.SQUARE)
                        {
                            tileY2 = (tiles[tileIndex].mBounds.Bottom);
                        }
                        else if (tiles[tileIndex].mCollisionShape == THTileCollisionShape.PIXEL)
                        {
                            float intersectLeft = Math.Max(collisionBounds.Left, tiles[tileIndex].mBounds.Left);
                            float intersectRight = Math.Min(collisionBounds.Right, tiles[tileIndex].mBounds.Right);

                            float intersectTop = Math.Max(collisionBounds.Top, tiles[tileIndex].mBounds.Top);
                            float intersectBottom = Math.Min(collisionBounds.Bottom, tiles[tileIndex].mBounds.Bottom);
                            tileY2 = (GetMaxY(tileIndex, tileMap, intersectLeft, intersectRight, intersectTop, intersectBottom));
                        }

                        if (tileY2 > maxY)
                        {
                            maxY = tileY2;
                        }
                    }
                }
            }

            deltaY = maxY - collisionBounds.Top;
        }
        /// <summary>
        /// Measures how far PIXEL tile surfaces reach into the rectangle at its bottom edge.
        /// Candidates are blocked PIXEL tiles, other than groundTile, in the last row of the range
        /// and the row after, whose top is not past the rectangle's bottom. The smallest surface Y
        /// wins. The pushback is that Y minus the bottom, negative when the surface lies inside the
        /// rectangle.
        /// </summary>
        public static bool GetPixelIntersectionDepthBottom(ref RectangleF collisionBounds, THTileMap tileMap, int groundTile, 
            ref THTilePushbackResults results)
        {
            results.mPushBack.Y = 0;

            bool foundIntersection = false;
            // The start value is Bottom + 16. If every accepted surface lies at or beyond it, the
            // probe still reports a find but with a pushback of +16, which callers discard because
            // they keep only a negative Y here.
            float minY = collisionBounds.Bottom + 16f;
            
            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;
            int tilesHigh = tileMap.mHeightTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRange(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            int minTileY2 = maxTileY;
            int maxTileY2 = THUtil.ClampTile(maxTileY + 1, 0, tilesHigh - 1);

            for (int tileY = maxTileY2; tileY >= minTileY2; --tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);

                    if (tileIndex == groundTile)
                    {
                        continue;
                    }

                    if (!tiles[tileIndex].GetPassable() && 
                        tiles[tileIndex].mCollisionShape == THTileCollisionShape.PIXEL && tiles[tileIndex].mBounds.Top <= collisionBounds.Bottom)
                    {
                        float intersectLeft = Math.Max(collisionBounds.Left, tiles[tileIndex].mBounds.Left);
                        float intersectRight = Math.Min(collisionBounds.Right, tiles[tileIndex].mBounds.Right);

                        float intersectTop = Math.Max(collisionBounds.Top, tiles[tileIndex].mBounds.Top);
                        float intersectBottom = Math.Min(collisionBounds.Bottom, tiles[tileIndex].mBounds.Bottom);

                        float pixelY = GetMinY(tileIndex, tileMap, intersectLeft, intersectRight, intersectTop, intersectBottom, true);

                        // A surface that fills the tile to its top may continue in the tile above.
                        // The lower loop bound therefore moves up one row, and the scan keeps
                        // extending upward while surfaces keep filling to the top.
                        if (pixelY <= tiles[tileIndex].mBounds.Top)
                        {
                            minTileY2 = tileY - 1;
                            // Extending above row 0 abandons the probe and returns false.
                            if (minTileY2 < 0)
                            {
                                Console.WriteLine("THRectanglePhysics.GetIntersectionDepthBottom: intersection depth continues off the top of the map.");
                                return false;
                            }

                            // A surface strictly above the tile's top is left to the row above and
                            // skipped here; a surface exactly at the top still counts.
                            if (pixelY < tiles[tileIndex].mBounds.Top)
                            {
                                continue;
                            }
                        }
                        else if (pixelY > tiles[tileIndex].mBounds.Bottom)
                        {
                            // A result past the tile's bottom is not a surface in this tile. This
                            // includes the int.MaxValue that GetMinY returns for no contact.
                            continue;
                        }

                        if (pixelY < minY)
                        {
                            minY = pixelY;
                            results.mTileIndex = tileIndex;
                        }

                        foundIntersection = true;
                    }
                }       
            }

            if (foundIntersection)
            {
                results.mPushBack.Y = minY - collisionBounds.Bottom;
                results.mCollisionDirs = THCollisionDirs.Bottom;
            }

            return foundIntersection;
        }

        /// <summary>
        /// Mirror of the bottom probe for ceilings. It scans the first row of the range and the row
        /// before it, excluding groundTile. It takes the largest GetMaxY that lies within its
        /// tile's vertical span, and returns that Y minus the rectangle's top, positive when a
        /// ceiling reaches inside. Top - 16 is the start value.
        /// </summary>
        public static bool GetPixelIntersectionDepthTop(ref RectangleF collisionBounds, THTileMap tileMap, int groundTile, 
            ref THTilePushbackResults results)
        {
            results.mPushBack.Y = 0;
            
            bool foundIntersection = false;
            float maxY = collisionBounds.Top - 16f;

            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;
            int tilesHigh = tileMap.mHeightTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRange(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            int maxTileY2 = minTileY;
            int minTileY2 = THUtil.ClampTile(minTileY - 1, 0, tilesHigh - 1);

            for (int tileY = maxTileY2; tileY >= minTileY2; --tileY)
            {
                for (int tileX = minTileX; tileX <= maxTileX; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (tileIndex == groundTile)
                    {
                        continue;
                    }

                    if (!tiles[tileIndex].GetPassable() && 
                        tiles[tileIndex].mCollisionShape == THTileCollisionShape.PIXEL && tiles[tileIndex].mBounds.Bottom >= collisionBounds.Top)
                    {
                        float intersectLeft = Math.Max(collisionBounds.Left, tiles[tileIndex].mBounds.Left);
                        float intersectRight = Math.Min(collisionBounds.Right, tiles[tileIndex].mBounds.Right);

                        float intersectTop = Math.Max(collisionBounds.Top, tiles[tileIndex].mBounds.Top);
                        float intersectBottom = Math.Min(collisionBounds.Bottom, tiles[tileIndex].mBounds.Bottom);

                        float pixelY = GetMaxY(tileIndex, tileMap, intersectLeft, intersectRight, intersectTop, intersectBottom);

                        if (pixelY <= tiles[tileIndex].mBounds.Bottom && pixelY >= tiles[tileIndex].mBounds.Top)
                        {
                            if (pixelY > maxY)
                            {
                                maxY = pixelY;
                                results.mTileIndex = tileIndex;
                            }

                            foundIntersection = true;
                        }
                    }
                }
            }

            if (foundIntersection)
            {
                results.mPushBack.Y = maxY - collisionBounds.Top;
                results.mCollisionDirs = THCollisionDirs.Top;
            }

            return foundIntersection;
        }
        
        /// <summary>
        /// Wall probe on the right. It scans the last column of the range and the one after, and
        /// takes the smallest GetMinX that lies within its tile's horizontal span. It returns that
        /// X minus the rectangle's right edge, negative when the wall is inside.
        /// </summary>
        public static bool GetPixelIntersectionDepthRight(ref RectangleF collisionBounds, THTileMap tileMap, int groundTile, 
            ref THTilePushbackResults results)
        {
            results.mPushBack.X = 0;

            bool foundIntersection = false;
            float minX = collisionBounds.Right + 16f;

            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;
            int tilesHigh = tileMap.mHeightTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRange(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            int minTileX2 = maxTileX;
            int maxTileX2 = THUtil.ClampTile(maxTileX + 1, 0, tilesWide - 1);

            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = minTileX2; tileX <= maxTileX2; ++tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (tileIndex == groundTile)
                    {
                        continue;
                    }

                    if (!tiles[tileIndex].GetPassable() && 
                        tiles[tileIndex].mCollisionShape == THTileCollisionShape.PIXEL && tiles[tileIndex].mBounds.Left <= collisionBounds.Right)
                    {
                        float intersectLeft = Math.Max(collisionBounds.Left, tiles[tileIndex].mBounds.Left);
                        float intersectRight = Math.Min(collisionBounds.Right, tiles[tileIndex].mBounds.Right);

                        float intersectTop = Math.Max(collisionBounds.Top, tiles[tileIndex].mBounds.Top);
                        float intersectBottom = Math.Min(collisionBounds.Bottom, tiles[tileIndex].mBounds.Bottom);

                        float pixelX = GetMinX(tileIndex, tileMap, intersectLeft, intersectRight, intersectTop, intersectBottom);

                        if (pixelX <= tiles[tileIndex].mBounds.Right && pixelX >= tiles[tileIndex].mBounds.Left)
                        {
                            if (pixelX < minX)
                            {
                                minX = pixelX;
                                results.mTileIndex = tileIndex;
                            }

                            foundIntersection = true;
                        }
                    }
                }
            }

            if (foundIntersection)
            {
                results.mPushBack.X = minX - collisionBounds.Right;
                results.mCollisionDirs = THCollisionDirs.Right;
            }

            return foundIntersection;
        }

        /// <summary>
        /// Left counterpart of the right probe. It scans the first column and the one before it,
        /// keeps the largest GetMaxX within its tile, and returns it minus the left edge, positive
        /// when the wall is inside.
        /// </summary>
        public static bool GetPixelIntersectionDepthLeft(ref RectangleF collisionBounds, THTileMap tileMap, int groundTile, 
            ref THTilePushbackResults results)
        {
            results.mPushBack.X = 0;

            bool foundIntersection = false;
            float maxX = collisionBounds.Left - 16f;
            
            THTileMapTile[] tiles = tileMap.GetTiles();
            int tilesWide = tileMap.mWidthTiles;
            int tilesHigh = tileMap.mHeightTiles;

            int minTileX, maxTileX, minTileY, maxTileY;

            tileMap.GetTileRange(collisionBounds, out minTileX, out maxTileX, out minTileY, out maxTileY);

            int maxTileX2 = minTileX;
            int minTileX2 = THUtil.ClampTile(minTileX - 1, 0, tilesWide - 1);

            for (int tileY = minTileY; tileY <= maxTileY; ++tileY)
            {
                for (int tileX = maxTileX2; tileX >= minTileX2; --tileX)
                {
                    int tileIndex = (int)(tileY * tilesWide + tileX);
                    if (tileIndex == groundTile)
                    {
                        continue;
                    }

                    if (!tiles[tileIndex].GetPassable() && 
                        tiles[tileIndex].mCollisionShape == THTileCollisionShape.PIXEL && tiles[tileIndex].mBounds.Right >= collisionBounds.Left)
                    {
                        float intersectLeft = Math.Max(collisionBounds.Left, tiles[tileIndex].mBounds.Left);
                        float intersectRight = Math.Min(collisionBounds.Right, tiles[tileIndex].mBounds.Right);

                        float intersectTop = Math.Max(collisionBounds.Top, tiles[tileIndex].mBounds.Top);
                        float intersectBottom = Math.Min(collisionBounds.Bottom, tiles[tileIndex].mBounds.Bottom);

                        float pixelX = GetMaxX(tileIndex, tileMap, intersectLeft, intersectRight, intersectTop, intersectBottom);

                        if (pixelX >= tiles[tileIndex].mBounds.Left && pixelX <= tiles[tileIndex].mBounds.Right)
                        {
                            if (pixelX > maxX)
                            {
                                maxX = pixelX;
                                results.mTileIndex = tileIndex;
                            }

                            foundIntersection = true;
                        }
                    }
                }
            }

            if (foundIntersection)
            {
                results.mPushBack.X = maxX - collisionBounds.Left;
                results.mCollisionDirs = THCollisionDirs.Left;
            }

            return foundIntersection;
        }
        
        /// <summary>
        /// Finds where a PIXEL tile's surface line meets the span from left to right, as the
        /// smallest Y. The tile set's segment is local to the tile, so both ends are shifted by the
        /// tile's position; for example, (0, 16) in a tile at (32, 64) becomes (32, 80). If either
        /// top corner passes IsOnOrBelowLine, top is returned. Otherwise the result is the smaller
        /// line Y that ComputeLineSegmentY reports at the two edges, or int.MaxValue when neither
        /// edge gives one.
        /// </summary>
        public static float GetMinY(int index, THTileMap tileMap, float left, float right, float top, float bottom, bool nonInclusive)
        {
            THTileMapTile[] tiles = tileMap.GetTiles();
            THTileSetTile tileSetTile = tiles[index].GetTileSetTile();
            THLineSegment lineSegment = tileSetTile.mLineSegment;

            lineSegment.mPoint1.X = lineSegment.mPoint1.X + tiles[index].mBounds.X;
            lineSegment.mPoint1.Y = lineSegment.mPoint1.Y + tiles[index].mBounds.Y;

            lineSegment.mPoint2.X = lineSegment.mPoint2.X + tiles[index].mBounds.X;
            lineSegment.mPoint2.Y = lineSegment.mPoint2.Y + tiles[index].mBounds.Y;

            // Applies when the span touches the segment's X extent only at its end, with left
            // equal to the larger X or right equal to the smaller X. In that case only the strict
            // IsBelowLine test on the top corners is used, and failing it gives int.MaxValue.
            // Every caller in this class passes true.
            if (nonInclusive)
            {
                float min = Math.Min(lineSegment.mPoint1.X, lineSegment.mPoint2.X);
                float max = Math.Max(lineSegment.mPoint1.X, lineSegment.mPoint2.X);
                if (left == max || right == min)
                {
                    if (THPhysics.IsBelowLine(new Vector2(left, top), ref lineSegment))
                    {
                        return top;
                    }
                    else if (THPhysics.IsBelowLine(new Vector2(right, top), ref lineSegment))
                    {
                        return top;
                    }
                    else
                    {
                        return int.MaxValue;
                    }
                }
            }

            if (THPhysics.IsOnOrBelowLine(new Vector2(left, top), ref lineSegment))
            {
                return top;
            }
            else if (THPhysics.IsOnOrBelowLine(new Vector2(right, top), ref lineSegment))
            {
                return top;
            }

            float finalY = int.MaxValue;
            float tempY = int.MaxValue;

            if (THPhysics.ComputeLineSegmentY(left, ref lineSegment, ref tempY))
            {
                finalY = Math.Min(tempY, finalY);
            }

            if (THPhysics.ComputeLineSegmentY(right, ref lineSegment, ref tempY))
            {
                finalY = Math.Min(tempY, finalY);
            }

            return finalY;
        }

        /// <summary>
        /// Ceiling counterpart for PIXEL tiles. Returns int.MinValue when neither top corner passes
        /// IsOnOrBelowLine, and bottom when a bottom corner does. Otherwise it returns the larger
        /// line Y reported at the left and right edges.
        /// </summary>
        public static float GetMaxY(int index, THTileMap tileMap, float left, float right, float top, float bottom)
        {
            THTileMapTile[] tiles = tileMap.GetTiles();
            THTileSetTile tileSetTile = tiles[index].GetTileSetTile();
            THLineSegment lineSegment = tileSetTile.mLineSegment;

            lineSegment.mPoint1.X = lineSegment.mPoint1.X + tiles[index].mBounds.X;
            lineSegment.mPoint1.Y = lineSegment.mPoint1.Y + tiles[index].mBounds.Y;

            lineSegment.mPoint2.X = lineSegment.mPoint2.X + tiles[index].mBounds.X;
            lineSegment.mPoint2.Y = lineSegment.mPoint2.Y + tiles[index].mBounds.Y;

            float finalY = int.MinValue;

            if (!THPhysics.IsOnOrBelowLine(new Vector2(left, top), ref lineSegment) && !THPhysics.IsOnOrBelowLine(new Vector2(right, top), ref lineSegment))
            {
                return finalY;
            }

            if (THPhysics.IsOnOrBelowLine(new Vector2(left, bottom), ref lineSegment))
            {
                return bottom;
            }
            else if (THPhysics.IsOnOrBelowLine(new Vector2(right, bottom), ref lineSegment))
            {
                return bottom;
            }

            float tempY = int.MinValue;

            if (THPhysics.ComputeLineSegmentY(left, ref lineSegment, ref tempY))
            {
                finalY = Math.Max(tempY, finalY);
            }

            if (THPhysics.ComputeLineSegmentY(right, ref lineSegment, ref tempY))
            {
                finalY = Math.Max(tempY, finalY);
            }

            return finalY;
        }

        /// <summary>
        /// Wall counterpart toward +X. Returns int.MaxValue when neither right corner passes
        /// IsOnOrBelowLine, and left when a left corner does. Otherwise it returns the smaller line
        /// X reported at the top and bottom edges.
        /// </summary>
        public static float GetMinX(int index, THTileMap tileMap, float left, float right, float top, float bottom)
        {
            THTileMapTile[] tiles = tileMap.GetTiles();
            THTileSetTile tileSetTile = tiles[index].GetTileSetTile();
            THLineSegment lineSegment = tileSetTile.mLineSegment;

            lineSegment.mPoint1.X = lineSegment.mPoint1.X + tiles[index].mBounds.X;
            lineSegment.mPoint1.Y = lineSegment.mPoint1.Y + tiles[index].mBounds.Y;

            lineSegment.mPoint2.X = lineSegment.mPoint2.X + tiles[index].mBounds.X;
            lineSegment.mPoint2.Y = lineSegment.mPoint2.Y + tiles[index].mBounds.Y;

            float finalX = int.MaxValue;

            if (!THPhysics.IsOnOrBelowLine(new Vector2(right, top), ref lineSegment) && !THPhysics.IsOnOrBelowLine(new Vector2(right, bottom), ref lineSegment))
            {
                return finalX;
            }

            if (THPhysics.IsOnOrBelowLine(new Vector2(left, top), ref lineSegment))
            {
                return left;
            }
            else if (THPhysics.IsOnOrBelowLine(new Vector2(left, bottom), ref lineSegment))
            {
                return left;
            }

            float tempX = int.MaxValue;

            if (THPhysics.ComputeLineSegmentX(top, ref lineSegment, ref tempX))
            {
                finalX = Math.Min(tempX, finalX);
            }

            if (THPhysics.ComputeLineSegmentX(bottom, ref lineSegment, ref tempX))
            {
                finalX = Math.Min(tempX, finalX);
            }

            return finalX;
        }

        /// <summary>
        /// Mirror toward -X. Returns int.MinValue when neither left corner passes IsOnOrBelowLine,
        /// and right when a right corner does. Otherwise it returns the larger line X at the top
        /// and bottom.
        /// </summary>
        public static float GetMaxX(int index, THTileMap tileMap, float left, float right, float top, float bottom)
        {
            THTileMapTile[] tiles = tileMap.GetTiles();
            THTileSetTile tileSetTile = tiles[index].GetTileSetTile();
            THLineSegment lineSegment = tileSetTile.mLineSegment;

            lineSegment.mPoint1.X = lineSegment.mPoint1.X + tiles[index].mBounds.X;
            lineSegment.mPoint1.Y = lineSegment.mPoint1.Y + tiles[index].mBounds.Y;

            lineSegment.mPoint2.X = lineSegment.mPoint2.X + tiles[index].mBounds.X;
            lineSegment.mPoint2.Y = lineSegment.mPoint2.Y + tiles[index].mBounds.Y;

            float finalX = int.MinValue;

            if (!THPhysics.IsOnOrBelowLine(new Vector2(left, top), ref lineSegment) && !THPhysics.IsOnOrBelowLine(new Vector2(left, bottom), ref lineSegment))
            {
                return finalX;
            }

            if (THPhysics.IsOnOrBelowLine(new Vector2(right, top), ref lineSegment))
            {
                return right;
            }
            else if (THPhysics.IsOnOrBelowLine(new Vector2(right, bottom), ref lineSegment))
            {
                return right;
            }

            float tempX = int.MinValue;

            if (THPhysics.ComputeLineSegmentX(top, ref lineSegment, ref tempX))
            {
                finalX = Math.Max(tempX, finalX);
            }

            if (THPhysics.ComputeLineSegmentX(bottom, ref lineSegment, ref tempX))
            {
                finalX = Math.Max(tempX, finalX);
            }

            return finalX;
        }

        /// <summary>
        /// Returns the distance along the ray to a tile, or null for a miss. A SQUARE tile gets a
        /// plain box test. A PIXEL tile starts from its box hit, then tests the sloped segment and
        /// keeps whichever is nearer, writing the matching normal.
        /// </summary>
        public static float? ComputeRayIntersection(ref THRay ray, THTileMapTile[] tiles, int index, bool checkBehindRay, out Vector2 normal)
        {
            normal = Vector2.Zero;

            if (tiles[index].mCollisionShape == THTileCollisionShape.SQUARE)
            {
                float? result = ray.Intersects(tiles[index].mBounds, false, out normal);
                // A hit at distance 0 is recomputed with the second argument set to true, and that
                // result is returned whatever it is.
                if (result.HasValue && result.Value == 0.0f)
                {
                    return ray.Intersects(tiles[index].mBounds, true, out normal);
                }
                else
                {
                    return result;
                }
            }
            else if (tiles[index].mCollisionShape == THTileCollisionShape.PIXEL)
            {
                float? tempIntersection = ray.IntersectsAny(tiles[index].mBounds, false, out normal);
                // Without a box contact the tile is a miss and the segment is never tested.
                if (!tempIntersection.HasValue)
                {
                    return null;
                }
                else
                {
                    if (tempIntersection.Value == 0.0f)
                    {
                        tempIntersection = ray.Intersects(tiles[index].mBounds, true, out normal);
                    }
                }

                THTileSetTile tileSetTile = tiles[index].GetTileSetTile();
                THLineSegment lineSegment = tileSetTile.mLineSegment;

                lineSegment.mPoint1.X = lineSegment.mPoint1.X + tiles[index].mBounds.X;
                lineSegment.mPoint1.Y = lineSegment.mPoint1.Y + tiles[index].mBounds.Y;

                lineSegment.mPoint2.X = lineSegment.mPoint2.X + tiles[index].mBounds.X;
                lineSegment.mPoint2.Y = lineSegment.mPoint2.Y + tiles[index].mBounds.Y;

                Vector2 rayEndPos = ray.mStartPoint + ray.mDirection * ray.mLength;
                // A ray that starts inside the box and ends outside it loses the box result.
                // Otherwise the hit point must pass IsBelowLine or the box result is dropped. That
                // point is the box hit, or the ray start when the distance is negative and
                // checkBehindRay is false.
                if (tiles[index].mBounds.ContainsMore(ray.mStartPoint.X, ray.mStartPoint.Y) && 
                    !tiles[index].mBounds.ContainsMore(rayEndPos.X, rayEndPos.Y))
                {
                    tempIntersection = null;
                }
                else
                {
                    Vector2 intersectionPos = ray.mStartPoint;
                    if (tempIntersection.Value >= 0 || checkBehindRay)
                    {
                        intersectionPos += ray.mDirection * tempIntersection.Value;
                    }

                    if (!THPhysics.IsBelowLine(intersectionPos, ref lineSegment))
                    {
                        tempIntersection = null;
                    }
                }

                float dot = Vector2.Dot(ray.mDirection, tileSetTile.mLineSegment.mNormal);
                // If the ray direction does not point against the segment normal (dot product zero
                // or more), the segment is not tested and the box-based result stands.
                if (dot >= 0.0f)
                {
                    return tempIntersection;
                }

                float distance;
                float distance2;
                if (ray.Intersects(ref lineSegment, checkBehindRay, out distance, out distance2))
                {
                    // The segment distance is scaled by ray.mLength to match the box distances. It
                    // replaces the box result when there is none or when it is nearer, and the
                    // segment's normal is then reported.
                    float intersectionDepth = distance * ray.mLength;
                    if (!tempIntersection.HasValue)
                    {
                        tempIntersection = intersectionDepth;
                        normal = lineSegment.mNormal;
                    }
                    else
                    {
                        if (intersectionDepth < tempIntersection)
                        {
                            tempIntersection = intersectionDepth;
                            normal = lineSegment.mNormal;
                        }
                    }
                }

                return tempIntersection;
            }

            return null;
        }

        /// <summary>
        /// Collects every tile that GetDamageableBy accepts for typeMask and that the ray actually
        /// intersects. Cell coordinates are the ray's end points divided by 16. The walk steps one
        /// cell at a time along the longer axis, advancing the other axis by an accumulated
        /// fraction and checking three cells across at each step. hitTiles is appended to and never
        /// cleared.
        /// </summary>
        public static bool ComputeAOERayIntersection(ref THRay ray, THTileMap tileMap, bool checkBehindRay, 
            uint typeMask, List<int> hitTiles)
        {
            // A zero-length ray hits nothing.
            if (ray.mLength == 0.0f)
            {
                return false;
            }

            THTileMapTile[] tiles = tileMap.GetTiles();
            Vector2 startPoint = ray.mStartPoint / 16f;
            Vector2 endPoint = (ray.mStartPoint + ray.mDirection * ray.mLength) / 16f;
            int x1 = (int)startPoint.X;
            int y1 = (int)startPoint.Y;
            int x2 = (int)endPoint.X;
            int y2 = (int)endPoint.Y;

            // For a steep ray the axes are swapped so the walk always advances along the longer
            // one. The index computation below swaps back, using x as the row.
            bool isSteep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
            if (isSteep)
            {
                THUtil.Swap(ref x1, ref y1);
                THUtil.Swap(ref x2, ref y2);
            }

            int signX = 1;
            if (x1 > x2)
            {
                signX = -1;
            }

            // One step past x2, so the end cell is included. A ray that starts and ends in the
            // same cell gets exactly one iteration.
            int endX = x2 + signX;

            int signY = 1;
            if (y1 > y2)
            {
                signY = -1;
            }

            int deltaX = Math.Abs(x2 - x1);
            int deltaY = Math.Abs(y2 - y1);
            int ystep = signY;
            int y = y1;
            // Example: from cell (0, 0) to cell (4, 2), dy is 0.5, so the walk moves one row every
            // second column.
            float dy = (float)deltaY / (float)deltaX;
            float step = 0;
            bool foundIntersection = false;
            for (int x = x1; x != endX; x += signX)
            {
                // Checks the row the walk is on and the rows on either side of it.
                for (int y2b = y - 1; y2b < y + 2; ++y2b)
                {
                    int tileIndex = -1;
                    if (isSteep)
                    {
                        tileIndex = x * tileMap.mWidthTiles + y2b;
                    }
                    else
                    {
                        tileIndex = y2b * tileMap.mWidthTiles + x;
                    }

                    if (tileIndex <= 0 || tileIndex >= tiles.Length)
                    {
                        continue;
                    }

                    if (tiles[tileIndex].GetDamageableBy(typeMask))
                    {
                        Vector2 normal;
                        if (ComputeRayIntersection(ref ray, tiles, tileIndex, checkBehindRay, out normal).HasValue)
                        {
                            hitTiles.Add(tileIndex);
                            foundIntersection = true;
                        }
                    }
                }

                // The fractional advance accumulates each column; passing 1 moves one row and
                // keeps the remainder.
                step += dy;
                if (step >= 1.0f)
                {
                    y += ystep;
                    step -= 1.0f;
                }
            }

            return foundIntersection;
        }

        /// <summary>
        /// Walks the same cells as ComputeAOERayIntersection and stops at the first column step
        /// that records a hit. results is filled with the tile, normal, distance and a contact
        /// position just short of the surface. A tile qualifies when checkPassability is set and it
        /// is blocked, or when checkFlags is set and GetDamageableBy accepts typeMask. All three
        /// cells of a step are tested, and nearer hits replace farther ones.
        /// </summary>
        public static bool ComputeDeepestRayIntersection(ref THRay ray, THTileMap tileMap, bool checkBehindRay, bool checkPassability, bool checkFlags, uint typeMask, ref THCollisionResults results)
        {
            if (ray.mLength == 0.0f)
            {
                return false;
            }

            THTileMapTile[] tiles = tileMap.GetTiles();
            Vector2 startPoint = ray.mStartPoint / 16f;
            Vector2 endPoint = (ray.mStartPoint + ray.mDirection * ray.mLength) / 16f;

            // -1 marks a miss. A zero-length ray returns before this line and leaves results as
            // passed in.
            results.mTileIndex = -1;
            int x1 = (int)startPoint.X;
            int y1 = (int)startPoint.Y;
            int x2 = (int)endPoint.X;
            int y2 = (int)endPoint.Y;

            bool isSteep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
            if (isSteep)
            {
                THUtil.Swap(ref x1, ref y1);
                THUtil.Swap(ref x2, ref y2);
            }

            int signX = 1;
            if (x1 > x2)
            {
                signX = -1;
            }

            int endX = x2 + signX;

            int signY = 1;
            if (y1 > y2)
            {
                signY = -1;
            }

            int deltaX = Math.Abs(x2 - x1);
            int deltaY = Math.Abs(y2 - y1);
            int ystep = signY;
            int y = y1;
            float dy = (float)deltaY / (float)deltaX;
            float step = 0;
            
            bool foundIntersection = false;
            bool behindRay = false;
            // Distance of the best hit so far. It starts at the full length, so at first only hits
            // within the ray can be recorded.
            float lastRayLength = ray.mLength;

            for (int x = x1; x != endX; x += signX)
            {
                for (int y2b = y - 1; y2b < y + 2; ++y2b)
                {
                    int tileIndex = -1;
                    if (isSteep)
                    {
                        tileIndex = x * tileMap.mWidthTiles + y2b;
                    }
                    else
                    {
                        tileIndex = y2b * tileMap.mWidthTiles + x;
                    }

                    if (tileIndex < 0 || tileIndex >= tiles.Length)
                    {
                        continue;
                    }

                    if ((checkPassability && !tiles[tileIndex].GetPassable()) || (checkFlags && tiles[tileIndex].GetDamageableBy(typeMask)))
                    {
                        Vector2 normal;
                        float? intersection = ComputeRayIntersection(ref ray, tiles, tileIndex, checkBehindRay, out normal);
                        if (intersection.HasValue)
                        {
                            bool invalidIntersection = false;

                            // A hit no farther than the best so far is recorded when
                            // checkBehindRay is set or no behind-ray hit has been seen. After a
                            // behind-ray hit, it is recorded only if it is also negative.
                            // invalidIntersection set to true marks a hit to record. Example with
                            // checkBehindRay false: hits at 30 then 20 in one step are both
                            // recorded, leaving 20, and a later 40 is not.
                            if (intersection.Value <= lastRayLength)
                            {
                                if (checkBehindRay)
                                {
                                    invalidIntersection = true;
                                }
                                else
                                {
                                    if (behindRay)
                                    {
                                        if (intersection.Value < 0.0f)
                                        {
                                            invalidIntersection = false;
                                        }
                                        else
                                        {
                                            invalidIntersection = true;
                                        }
                                    }
                                    else
                                    {
                                        invalidIntersection = true;
                                    }
                                }
                            }
                            else if (intersection.Value >= 0.0f && intersection.Value <= ray.mLength)
                            {
                                // Once the best hit lies behind the start, a hit ahead of the
                                // start and within the ray is recorded and sets behindRay.
                                if (lastRayLength < 0.0f)
                                {
                                    behindRay = true;
                                    invalidIntersection = true;
                                }
                            }

                            if (invalidIntersection)
                            {
                                foundIntersection = true;
                                results.mTileIndex = tileIndex;
                                results.mNormal = normal;
                                results.mIntersectionPoint = intersection.Value;
                                lastRayLength = intersection.Value;

                                // Backs the reported point off the surface by
                                // COLLISION_SURFACE_OFFSET, or by that constant times ray.mLength
                                // when that is smaller. With a positive constant this happens for
                                // rays shorter than 1 unit.
                                float deltaDistance = Math.Min(COLLISION_SURFACE_OFFSET, ray.mLength * COLLISION_SURFACE_OFFSET);
                                results.mIntersectionPoint = results.mIntersectionPoint - deltaDistance;

                                results.mCollisionPos = ray.mStartPoint + ray.mDirection * results.mIntersectionPoint;
                                results.mNewPosition = results.mCollisionPos;
                            }
                        }
                    }
                }

                // Stops after the first column step with a hit, so cells farther along the ray are
                // never tested.
                if (foundIntersection)
                {
                    return true;
                }

                step += dy;
                if (step >= 1.0f)
                {
                    y += ystep;
                    step -= 1.0f;
                }
            }

            return false;
        }
    }
}
