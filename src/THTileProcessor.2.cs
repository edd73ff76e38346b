/*
 * Fits collision geometry to a pixel-shaped tile from the alpha channel of its tileset texture,
 * unless the tile's line already came from tile data. pixelData is the texture read row by row, so
 * pixel (x, y) sits at y * texture.Width + x. Each tile edge counts as an anchor when every pixel
 * on it is opaque. Three or more anchors, or two opposite ones, turn the tile into a square.
 * Otherwise one branch per anchor pattern (none, one edge, or two adjacent edges) finds where the
 * opaque area meets the tile border, stores those crossings as mLineSegment's two points in tile
 * units, and derives a unit normal that points away from the opaque side.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
    /// <summary>
    /// Holds only the static pass below and keeps no state; everything it changes lives on the tile
    /// passed in and that tile's property set.
    /// </summary>
    class THTileProcessor
    {
        /// <summary>
        /// Runs once per tile with the texture's full pixel array. The bounds must lie inside the
        /// texture, since indices are computed without range checks. The pass resets mAnchorDirs
        /// and may rewrite mCollisionShape, the CollisionShape or Passable property, and
        /// mLineSegment.
        /// </summary>
        internal static void ProcessTileCollision(THTileSetTile tileSetTile, Texture2D texture, Color[] pixelData)
        {
            if (tileSetTile.mCollisionShape == THTileCollisionShape.PIXEL && !tileSetTile.mBypassPixelProcessing)
            {
                // Bounds are in texture pixels with Left and Top inclusive and Right and Bottom
                // exclusive, so the last row and column are Bottom - 1 and Right - 1.
                Rectangle bounds = (Rectangle)tileSetTile.mBounds;

                // Together with mAnchorDirs this count picks the branch below; mAnchorDirs is
                // cleared here so a second run does not keep anchors from an earlier one.
                int collisionDirCount = 0;
                tileSetTile.mAnchorDirs = THCollisionDirs.None;
                bool isSolid = false;
                int columnPixelIndex;

                // check for bottom
                int rowPixelIndex = bounds.Bottom - 1;
                // An edge starts out solid and the first pixel with alpha 0 clears it; any nonzero
                // alpha, however faint, counts as opaque.
                isSolid = true;
                for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                {
                    if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A == 0)
                    {
                        isSolid = false;
                        break;
                    }
                }
                if (isSolid)
                {
                    tileSetTile.mAnchorDirs |= THCollisionDirs.Bottom;
                    collisionDirCount++;
                }

                // check for top
                rowPixelIndex = bounds.Top;
                isSolid = true;
                for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                {
                    if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A == 0)
                    {
                        isSolid = false;
                        break;
                    }
                }
                if (isSolid)
                {
                    tileSetTile.mAnchorDirs |= THCollisionDirs.Top;
                    collisionDirCount++;
                }

                // check for left
                columnPixelIndex = bounds.Left;
                isSolid = true;
                for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                {
                    if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A == 0)
                    {
                        isSolid = false;
                        break;
                    }
                }
                if (isSolid)
                {
                    tileSetTile.mAnchorDirs |= THCollisionDirs.Left;
                    collisionDirCount++;
                }

                //check for right
                columnPixelIndex = bounds.Right - 1;
                isSolid = true;
                for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                {
                    if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A == 0)
                    {
                        isSolid = false;
                        break;
                    }
                }
                if (isSolid)
                {
                    tileSetTile.mAnchorDirs |= THCollisionDirs.Right;
                    collisionDirCount++;
                }

                // Three or four anchors, e.g. opaque bottom, left and right edges. The property
                // write keeps the tile's CollisionShape property in step with the field.
                if (collisionDirCount > 2)
                {
                    // it has to be solid we should just make it a solid tile so force a collision shape that is different from pixel
                    tileSetTile.SetProperty("CollisionShape", "Square");
                    tileSetTile.mCollisionShape = THTileCollisionShape.SQUARE;
                }
                else if ( // if it has an anchor on two opposite sides we also just make it solid because line has to travel top to bottom or left to right for it to make sense for collision
                         ((tileSetTile.mAnchorDirs & THCollisionDirs.Bottom) != 0 && (tileSetTile.mAnchorDirs & THCollisionDirs.Top) != 0) ||
                         ((tileSetTile.mAnchorDirs & THCollisionDirs.Left) != 0 && (tileSetTile.mAnchorDirs & THCollisionDirs.Right) != 0)
                        )
                {
                    tileSetTile.SetProperty("CollisionShape", "Square");
                    tileSetTile.mCollisionShape = THTileCollisionShape.SQUARE;
                }
                else
                {
                    // Maps a pixel offset inside the tile onto tile units so the last pixel lands
                    // on the far border: offset 15 gives 15 * 16/15 = 16, and offset 7 gives about
                    // 7.47. The mapping fits 16-pixel bounds.
                    float pixelToTileRatio = 16f / 15f;
                    // No edge is fully opaque, so any opaque area is treated as a wedge in one
                    // corner. The corners are tried bottom-right, bottom-left, top-right, then
                    // top-left, and the first opaque one wins.
                    if (collisionDirCount == 0)
                    {
                        // Bottom-right wedge: the line runs from where the bottom row first turns
                        // opaque (scanning from the left) to where the right column first turns
                        // opaque (scanning from the top). Both scans always hit, because each ends
                        // on the opaque corner pixel.
                        if (pixelData[((bounds.Bottom - 1) * texture.Width) + (bounds.Right - 1)].A != 0) // opposite corner is not transparent
                        {
                            // Point 1 is pinned to the bottom border and point 2 to the right
                            // border; the scans fill in the other coordinate of each.
                            tileSetTile.mLineSegment.mPoint1.Y = THConstants.TILE_SIZE; // y
                            tileSetTile.mLineSegment.mPoint2.X = THConstants.TILE_SIZE; // x

                            rowPixelIndex = bounds.Bottom - 1;
                            for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            columnPixelIndex = bounds.Right - 1;
                            for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // The normal is the direction rotated by (d.Y, -d.X). With Y pointing
                            // down, a line from (0,16) to (16,0) gives d ≈ (0.71,-0.71) and a
                            // normal of (-0.71,-0.71), which faces up and left, away from the
                            // solid corner. Points that coincide fall back to that corner diagonal
                            // before Normalize.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            if (d == Vector2.Zero) d = new Vector2(THConstants.TILE_SIZE, -THConstants.TILE_SIZE);
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(d.Y, -d.X);
                        }
                        else if (pixelData[((bounds.Bottom - 1) * texture.Width) + bounds.Left].A != 0)
                        {
                            // Bottom-left wedge: point 1 sits on the left border where the left
                            // column first turns opaque from the top, and point 2 sits on the
                            // bottom border at the rightmost opaque pixel of the bottom row. Both
                            // scans end on the opaque bottom-left pixel, so they always hit.
                            tileSetTile.mLineSegment.mPoint1.X = 0;
                            tileSetTile.mLineSegment.mPoint2.Y = THConstants.TILE_SIZE;


                            columnPixelIndex = bounds.Left;
                            for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            rowPixelIndex = bounds.Bottom - 1;
                            for (columnPixelIndex = bounds.Right - 1; columnPixelIndex >= bounds.Left; columnPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (0,8) to (8,16), d normalizes to (0.71,0.71), and the normal
                            // (d.Y, -d.X) = (0.71,-0.71) points up and right, away from the solid
                            // bottom-left corner. Coincident points fall back to the down-right
                            // diagonal.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            if (d == Vector2.Zero) d = new Vector2(THConstants.TILE_SIZE, THConstants.TILE_SIZE);
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(d.Y, -d.X);
                        }
                        else if (pixelData[bounds.Top * texture.Width + bounds.Right - 1].A != 0)
                        {
                            // Top-right wedge: point 1 lies on the top border at the first opaque
                            // pixel of the top row from the left. Point 2 lies on the right border
                            // at the lowest opaque pixel of the right column. Both scans end on
                            // the opaque top-right pixel.
                            tileSetTile.mLineSegment.mPoint1.Y = 0;
                            tileSetTile.mLineSegment.mPoint2.X = THConstants.TILE_SIZE;

                            rowPixelIndex = bounds.Top;
                            for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            columnPixelIndex = bounds.Right - 1;
                            for (rowPixelIndex = bounds.Bottom - 1; rowPixelIndex >= bounds.Top; rowPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (8,0) to (16,8), d ≈ (0.71,0.71). This branch rotates the other
                            // way, (-d.Y, d.X) = (-0.71,0.71), so the normal points down and left,
                            // away from the solid top-right corner.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            if (d == Vector2.Zero) d = new Vector2(THConstants.TILE_SIZE, THConstants.TILE_SIZE);
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(-d.Y, d.X);
                        }
                        else if (pixelData[bounds.Top * texture.Width + bounds.Left].A != 0)
                        {
                            // Top-left wedge: point 1 is on the left border at the lowest opaque
                            // pixel of the left column, and point 2 is on the top border at the
                            // rightmost opaque pixel of the top row. Both scans end on the opaque
                            // top-left pixel.
                            tileSetTile.mLineSegment.mPoint1.X = 0;
                            tileSetTile.mLineSegment.mPoint2.Y = 0;

                            columnPixelIndex = bounds.Left;
                            for (rowPixelIndex = bounds.Bottom - 1; rowPixelIndex >= bounds.Top; rowPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            rowPixelIndex = bounds.Top;
                            for (columnPixelIndex = bounds.Right - 1; columnPixelIndex >= bounds.Left; columnPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (0,8) to (8,0), d ≈ (0.71,-0.71), and (-d.Y, d.X) = (0.71,0.71)
                            // points down and right, away from the top-left corner.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            if (d == Vector2.Zero) d = new Vector2(THConstants.TILE_SIZE, -THConstants.TILE_SIZE);
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(-d.Y, d.X);
                        }
                        else
                        {
                            // With no opaque corner there is no wedge to fit, so the tile is
                            // marked passable and mLineSegment is left as it was. Only the
                            // property string changes here; THTileProperties derives its flags
                            // only in its constructors and AddProperties.
                            tileSetTile.SetProperty("Passable", "True");
                        }
                    }
                    else if ((tileSetTile.mAnchorDirs & THCollisionDirs.Bottom) != 0)
                    {
                        // Bottom is anchored, and Top cannot be, because opposite pairs were made
                        // square above. With Right also anchored, the empty part is the top-left
                        // corner. The line runs from the left border (first opaque pixel of the
                        // left column from the top) to the top border (first opaque pixel of the
                        // top row from the left).
                        if ((tileSetTile.mAnchorDirs & THCollisionDirs.Right) != 0)
                        {
                            tileSetTile.mLineSegment.mPoint1.X = 0;
                            tileSetTile.mLineSegment.mPoint2.Y = 0;

                            // The left-column scan ends on the bottom-left pixel of the full
                            // bottom row, and the top-row scan ends on the top-right pixel of the
                            // full right column, so both hit.
                            columnPixelIndex = bounds.Left;
                            for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            rowPixelIndex = bounds.Top;
                            for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (0,8) to (8,0), d ≈ (0.71,-0.71), and (d.Y, -d.X) =
                            // (-0.71,-0.71) points up and left into the empty corner.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(d.Y, -d.X);
                        }
                        else if ((tileSetTile.mAnchorDirs & THCollisionDirs.Left) != 0)
                        {
                            // Bottom and Left anchored: the empty part is the top-right corner.
                            // The line runs from the top border (rightmost opaque pixel of the top
                            // row, which the full left column guarantees) to the right border
                            // (first opaque pixel of the right column from the top).
                            tileSetTile.mLineSegment.mPoint1.Y = 0;
                            tileSetTile.mLineSegment.mPoint2.X = THConstants.TILE_SIZE;

                            rowPixelIndex = bounds.Top;
                            for (columnPixelIndex = bounds.Right - 1; columnPixelIndex >= bounds.Left; columnPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            columnPixelIndex = bounds.Right - 1;
                            for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (8,0) to (16,8), d ≈ (0.71,0.71), and (d.Y, -d.X) = (0.71,-0.71)
                            // points up and right.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(d.Y, -d.X);
                        }
                        else // bottom
                        {
                            // Bottom only: the line spans from the left border to the right border
                            // at the first opaque row of each side column, forming a floor slope.
                            // Both scans stop on the full bottom row at the latest.
                            tileSetTile.mLineSegment.mPoint1.X = 0;
                            tileSetTile.mLineSegment.mPoint2.X = THConstants.TILE_SIZE;

                            columnPixelIndex = bounds.Left;
                            for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            columnPixelIndex = bounds.Right - 1;
                            for (rowPixelIndex = bounds.Top; rowPixelIndex < bounds.Bottom; rowPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (0,8) to (16,4), d ≈ (0.97,-0.24), and (d.Y, -d.X) ≈
                            // (-0.24,-0.97) points mostly up, away from the floor.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(d.Y, -d.X);
                        }
                    }
                    else if ((tileSetTile.mAnchorDirs & THCollisionDirs.Top) != 0)
                    {
                        // Top and Right anchored: the empty part is the bottom-left corner. The
                        // line runs from the left border at the lowest opaque pixel of the left
                        // column to the bottom border at the first opaque pixel of the bottom row.
                        // The scans run toward the top-left and bottom-right pixels, which the
                        // full top row and right column make opaque.
                        if ((tileSetTile.mAnchorDirs & THCollisionDirs.Right) != 0)
                        {
                            tileSetTile.mLineSegment.mPoint1.X = 0;
                            tileSetTile.mLineSegment.mPoint2.Y = THConstants.TILE_SIZE;

                            columnPixelIndex = bounds.Left;
                            for (rowPixelIndex = bounds.Bottom - 1; rowPixelIndex >= bounds.Top; rowPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            rowPixelIndex = bounds.Bottom - 1;
                            for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // The Top branches rotate with (-d.Y, d.X). For (0,8) to (8,16), d ≈
                            // (0.71,0.71) gives (-0.71,0.71), down and left, away from the solid
                            // ceiling.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(-d.Y, d.X);
                        }
                        else if ((tileSetTile.mAnchorDirs & THCollisionDirs.Left) != 0)
                        {
                            // Top and Left anchored: the empty part is the bottom-right corner. It
                            // is cut from the bottom border (rightmost opaque pixel of the bottom
                            // row) to the right border (lowest opaque pixel of the right column).
                            tileSetTile.mLineSegment.mPoint1.Y = THConstants.TILE_SIZE;
                            tileSetTile.mLineSegment.mPoint2.X = THConstants.TILE_SIZE;

                            rowPixelIndex = bounds.Bottom - 1;
                            for (columnPixelIndex = bounds.Right - 1; columnPixelIndex >= bounds.Left; columnPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                    break;
                                }
                            }

                            columnPixelIndex = bounds.Right - 1;
                            for (rowPixelIndex = bounds.Bottom - 1; rowPixelIndex >= bounds.Top; rowPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (8,16) to (16,8), d ≈ (0.71,-0.71) gives (0.71,0.71), pointing
                            // down and right.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(-d.Y, d.X);
                        }
                        else // top
                        {
                            // Top only: the line spans left to right at the lowest opaque row of
                            // each side column, forming a ceiling slope. The bottom-up scans stop
                            // on the full top row at the latest.
                            tileSetTile.mLineSegment.mPoint1.X = 0;
                            tileSetTile.mLineSegment.mPoint2.X = THConstants.TILE_SIZE;

                            columnPixelIndex = bounds.Left;
                            for (rowPixelIndex = bounds.Bottom - 1; rowPixelIndex >= bounds.Top; rowPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint1.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            columnPixelIndex = bounds.Right - 1;
                            for (rowPixelIndex = bounds.Bottom - 1; rowPixelIndex >= bounds.Top; rowPixelIndex--)
                            {
                                if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                                {
                                    tileSetTile.mLineSegment.mPoint2.Y = (rowPixelIndex - bounds.Top) * pixelToTileRatio;
                                    break;
                                }
                            }

                            // For (0,8) to (16,8), d = (1,0), and (-d.Y, d.X) = (0,1) points
                            // straight down, away from the ceiling.
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(-d.Y, d.X);
                        }
                    }
                    else if ((tileSetTile.mAnchorDirs & THCollisionDirs.Left) != 0)
                    {
                        // Left only: a wall line runs from the top border to the bottom border at
                        // the rightmost opaque pixel of the top and bottom rows. Both scans stop
                        // on the full left column at the latest.
                        tileSetTile.mLineSegment.mPoint1.Y = 0;
                        tileSetTile.mLineSegment.mPoint2.Y = THConstants.TILE_SIZE;

                        rowPixelIndex = bounds.Top;
                        for (columnPixelIndex = bounds.Right - 1; columnPixelIndex >= bounds.Left; columnPixelIndex--)
                        {
                            if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                            {
                                tileSetTile.mLineSegment.mPoint1.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                break;
                            }
                        }

                        rowPixelIndex = bounds.Bottom - 1;
                        for (columnPixelIndex = bounds.Right - 1; columnPixelIndex >= bounds.Left; columnPixelIndex--)
                        {
                            if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                            {
                                tileSetTile.mLineSegment.mPoint2.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                break;
                            }
                        }

                        // Swapping keeps mPoint1.X no greater than mPoint2.X, and each side uses
                        // the rotation that still faces right, away from the wall. Unswapped,
                        // (4,0) to (8,16) gives d ≈ (0.24,0.97) and (d.Y, -d.X) ≈ (0.97,-0.24).
                        // Swapped, (8,0),(4,16) becomes (4,16),(8,0), giving d ≈ (0.24,-0.97) and
                        // (-d.Y, d.X) ≈ (0.97,0.24).
                        if (tileSetTile.mLineSegment.mPoint1.X > tileSetTile.mLineSegment.mPoint2.X)
                        {
                            // flip for consistency
                            Vector2 pointSwap = tileSetTile.mLineSegment.mPoint1;
                            tileSetTile.mLineSegment.mPoint1 = tileSetTile.mLineSegment.mPoint2;
                            tileSetTile.mLineSegment.mPoint2 = pointSwap;

                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(-d.Y, d.X);
                        }
                        else
                        {
                            Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                            d = Vector2.Normalize(d);
                            tileSetTile.mLineSegment.mNormal = new Vector2(d.Y, -d.X);
                        }
                    }
                    else if ((tileSetTile.mAnchorDirs & THCollisionDirs.Right) != 0)
                    {
                        // Right only: the wall line runs from the top border to the bottom border
                        // at the leftmost opaque pixel of the top and bottom rows. The scans stop
                        // on the full right column at the latest.
                        tileSetTile.mLineSegment.mPoint1.Y = 0;
                        tileSetTile.mLineSegment.mPoint2.Y = THConstants.TILE_SIZE;

                        rowPixelIndex = bounds.Top;
                        for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                        {
                            if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                            {
                                tileSetTile.mLineSegment.mPoint1.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                break;
                            }
                        }

                        rowPixelIndex = bounds.Bottom - 1;
                        for (columnPixelIndex = bounds.Left; columnPixelIndex < bounds.Right; columnPixelIndex++)
                        {
                            if (pixelData[rowPixelIndex * texture.Width + columnPixelIndex].A != 0)
                            {
                                tileSetTile.mLineSegment.mPoint2.X = (columnPixelIndex - bounds.Left) * pixelToTileRatio;
                                break;
                            }
                        }

                        // For (8,0) to (8,16), d = (0,1), and (-d.Y, d.X) = (-1,0) points left,
                        // away from the wall. Points are not reordered in this branch.
                        Vector2 d = tileSetTile.mLineSegment.mPoint2 - tileSetTile.mLineSegment.mPoint1;
                        d = Vector2.Normalize(d);
                        tileSetTile.mLineSegment.mNormal = new Vector2(-d.Y, d.X);
                    }
                }
            }
        }
    }
}
