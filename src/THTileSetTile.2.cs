/*
 * Describes one tileset tile: its bounds, a property set, its collision shape and, for
 * pixel-shaped tiles, one line segment with a normal and the edges it is anchored to. A tile whose
 * data carries a polyline gets its line and anchors here and is marked to skip the texture pass.
 * Other pixel-shaped tiles get theirs from THTileProcessor.ProcessTileCollision, which may also
 * make them square. GenerateFlippedVariants builds mirrored copies from the current shape, so
 * variants built before that pass would miss its changes.
 */
using Microsoft.Xna.Framework;
using System;
using System.Globalization;

namespace WelveRex
{
    class THTileSetTile
    {
        public THTileSetTileData mTileData;
        private THTileProperties mProperties;

        public RectangleF mBounds;
        /// <summary>
        /// Set when tile data supplies a polyline, which makes the pixel pass leave this tile
        /// untouched.
        /// </summary>
        public bool mBypassPixelProcessing;
        public THLineSegment mLineSegment;

        public THCollisionDirs mAnchorDirs;
        public THTileCollisionShape mCollisionShape = THTileCollisionShape.SQUARE;

        /// <summary>
        /// Mirrored copies, null until GenerateFlippedVariants runs.
        /// </summary>
        private THTileSetTile mFlippedHVariant;
        private THTileSetTile mFlippedVVariant;
        private THTileSetTile mFlippedHVVariant;

        public THTileSetTile(THTileSetTileData tileData, ref RectangleF tileBounds)
        {
            mBounds = tileBounds;
            mProperties = new THTileProperties(tileData.mProperties);

            // A missing key keeps the SQUARE default, and the name is matched case-insensitively.
            string collisionShapeString = mProperties.GetProperty("CollisionShape");
            if (!string.IsNullOrEmpty(collisionShapeString))
            {
                mCollisionShape = (THTileCollisionShape)Enum.Parse(typeof(THTileCollisionShape), collisionShapeString, true);
            }

            // process collision
            if (tileData.mCollisionGroup != null && tileData.mCollisionGroup.mCollisionObjects != null)
            {
                // Default origin for orienting the normal is the bottom-centre of the tile, used
                // when no ellipse object is present.
                Vector2 ellipseOriginPixel = new Vector2(THConstants.TILE_WIDTH / 2, THConstants.TILE_HEIGHT);

                Vector2 offsetPixels = new Vector2();
                // If several objects of one kind are present, the last one's values are used.
                foreach (THTileCollisionObject collisionObject in tileData.mCollisionGroup.mCollisionObjects)
                {
                    offsetPixels = new Vector2(collisionObject.mXPixels, collisionObject.mYPixels);
                    if (collisionObject.mPolyLine != null)
                    {                        
                        string points = collisionObject.mPolyLine.mPoints;
                        // Expects at least two space-separated "x,y" pairs and reads only the
                        // first two. The invariant culture makes '.' the decimal separator on
                        // every locale. Points are relative to the object, so its pixel offset is
                        // added below.
                        string[] pointList = points.Split(' ');
                        string[] coordPoint1 = pointList[0].Split(',');
                        string[] coordPoint2 = pointList[1].Split(',');
                        mLineSegment.mPoint1 = new Vector2(float.Parse(coordPoint1[0], CultureInfo.InvariantCulture), float.Parse(coordPoint1[1], CultureInfo.InvariantCulture));
                        mLineSegment.mPoint2 = new Vector2(float.Parse(coordPoint2[0], CultureInfo.InvariantCulture), float.Parse(coordPoint2[1], CultureInfo.InvariantCulture));
                        
                        mLineSegment.mPoint1 += offsetPixels;
                        mLineSegment.mPoint2 += offsetPixels;
                        mBypassPixelProcessing = true;
                    }
                    else if (collisionObject.mEllipse != null)
                    {
                        // An ellipse only marks the point the normal is oriented from; its
                        // position is all that is used.
                        ellipseOriginPixel = offsetPixels;
                    }
                }

                if (mBypassPixelProcessing)
                {
                    // our line segments are setup such that the normal faces up, we need the normal to face in the local direction relative to the tile
                    // calculate a vector from the line segment to the ellipse origin
                    // we can do this because our tilesets only have single line segment defined by ellipse
                    Vector2 point = THPhysics.ComputeClosestPoint(ellipseOriginPixel, ref mLineSegment);
                    // delta runs from the ellipse origin to the closest point on the segment, and
                    // normalizing it gives the stored normal.
                    Vector2 delta = point - ellipseOriginPixel;
                    delta.Normalize();
                    mLineSegment.mNormal = delta;

                    // Each tile corner is tested against the line, and an edge is anchored when
                    // both of its end corners pass; for example, (0,0) and (TILE_WIDTH,0) together
                    // give Top.
                    bool isAnchoredFromPoint1ToPoint2 = THPhysics.IsOnOrBelowLine(new Vector2(0, 0), ref mLineSegment);
                    bool isAnchoredFromTopRightToPoint2 = THPhysics.IsOnOrBelowLine(new Vector2(THConstants.TILE_WIDTH, 0), ref mLineSegment);
                    bool isAnchoredFromTopLeftToPoint1 = THPhysics.IsOnOrBelowLine(new Vector2(0, THConstants.TILE_HEIGHT), ref mLineSegment);
                    bool isAnchoredFromBottomRightToPoint1Point2 = THPhysics.IsOnOrBelowLine(new Vector2(THConstants.TILE_WIDTH, THConstants.TILE_HEIGHT), ref mLineSegment);

                    if (isAnchoredFromPoint1ToPoint2 && isAnchoredFromTopRightToPoint2)
                    {
                        mAnchorDirs |= THCollisionDirs.Top;
                    }

                    if (isAnchoredFromPoint1ToPoint2 && isAnchoredFromTopLeftToPoint1)
                    {
                        mAnchorDirs |= THCollisionDirs.Left;
                    }

                    if (isAnchoredFromTopLeftToPoint1 && isAnchoredFromBottomRightToPoint1Point2)
                    {
                        mAnchorDirs |= THCollisionDirs.Bottom;
                    }

                    if (isAnchoredFromTopRightToPoint2 && isAnchoredFromBottomRightToPoint1Point2)
                    {
                        mAnchorDirs |= THCollisionDirs.Right;
                    }

                    // Marks the tile pixel-shaped so flipping treats it as a line tile, while
                    // mBypassPixelProcessing keeps the texture pass from overwriting it.
                    mCollisionShape = THTileCollisionShape.PIXEL;
                }
            }
        }

        /// <summary>
        /// Builds a mirrored copy. The property set is shared by reference with the source, so
        /// SetProperty on either tile is seen by both. Only pixel-shaped tiles have their anchors
        /// and line mirrored.
        /// </summary>
        public THTileSetTile(THTileSetTile other, bool flipH, bool flipV)
        {
            mAnchorDirs = other.mAnchorDirs;
            mBounds = other.mBounds;
            mLineSegment = other.mLineSegment;
            mProperties = other.mProperties;
            mCollisionShape = other.mCollisionShape;

            if (mCollisionShape == THTileCollisionShape.PIXEL)
            {
                mAnchorDirs = THCollisionDirs.None;
                if (flipH)
                {
                    if ((other.mAnchorDirs & THCollisionDirs.Left) != 0)
                    {
                        mAnchorDirs |= THCollisionDirs.Right;
                    }
                    if ((other.mAnchorDirs & THCollisionDirs.Right) != 0)
                    {
                        mAnchorDirs |= THCollisionDirs.Left;
                    }

                    // Horizontal mirror: x becomes TILE_WIDTH - x and the normal's x flips. The
                    // two points then swap so the point that was first along x stays first. With a
                    // width of 16, (0,8),(16,4) mirrors to (16,8),(0,4) and swaps to (0,4),(16,8).
                    mLineSegment.mNormal.X = -mLineSegment.mNormal.X;
                    mLineSegment.mPoint1.X = THConstants.TILE_WIDTH - mLineSegment.mPoint1.X;
                    mLineSegment.mPoint2.X = THConstants.TILE_WIDTH - mLineSegment.mPoint2.X;
                    Vector2 swap = mLineSegment.mPoint1;
                    mLineSegment.mPoint1 = mLineSegment.mPoint2;
                    mLineSegment.mPoint2 = swap;
                }
                else
                {
                    // Anchors were cleared above so each axis is rebuilt on its own; without a
                    // horizontal flip, Left and Right carry over unchanged.
                    mAnchorDirs |= (other.mAnchorDirs & THCollisionDirs.Left) | (other.mAnchorDirs & THCollisionDirs.Right);
                }

                if (flipV)
                {
                    if ((other.mAnchorDirs & THCollisionDirs.Top) != 0)
                    {
                        mAnchorDirs |= THCollisionDirs.Bottom;
                    }
                    if ((other.mAnchorDirs & THCollisionDirs.Bottom) != 0)
                    {
                        mAnchorDirs |= THCollisionDirs.Top;
                    }
                    // Vertical mirror: y becomes TILE_HEIGHT - y and the normal's y flips. Point
                    // order is kept, because order along x does not change.
                    mLineSegment.mNormal.Y = -mLineSegment.mNormal.Y;
                    mLineSegment.mPoint1.Y = THConstants.TILE_HEIGHT - mLineSegment.mPoint1.Y;
                    mLineSegment.mPoint2.Y = THConstants.TILE_HEIGHT - mLineSegment.mPoint2.Y;
                }
                else
                {
                    mAnchorDirs |= (other.mAnchorDirs & THCollisionDirs.Top) | (other.mAnchorDirs & THCollisionDirs.Bottom);
                }
            }
        }

        public string SetProperty(string key, string value) { return mProperties.SetProperty(key, value); }

        public THTileProperties GetProperties() { return mProperties; }

        /// <summary>
        /// Pixel-shaped tiles get three new mirrored tiles; any other shape returns this same
        /// instance for every flip.
        /// </summary>
        internal void GenerateFlippedVariants()
        {
            if (mCollisionShape == THTileCollisionShape.PIXEL)
            {
                mFlippedHVariant = new THTileSetTile(this, true, false);
                mFlippedVVariant = new THTileSetTile(this, false, true);
                mFlippedHVVariant = new THTileSetTile(this, true, true);
            }
            else
            {
                mFlippedHVariant = this;
                mFlippedVVariant = this;
                mFlippedHVVariant = this;
            }
        }

        /// <summary>
        /// These return null until GenerateFlippedVariants has been called.
        /// </summary>
        public THTileSetTile GetFlippedHVariant() { return mFlippedHVariant; }
        public THTileSetTile GetFlippedVVariant() { return mFlippedVVariant; }
        public THTileSetTile GetFlippedHVVariant() { return mFlippedHVVariant; }
    }
}
