/*
 * Represents one tileset tile: its bounds in the tileset, its properties, its collision shape and,
 * for tiles with collision objects, a sloped line segment with a normal and anchor sides in 16×16
 * local pixel space. Flipped variants copy the tile and mirror its segment and anchors.
 * GenerateFlippedVariants must run before the flipped-variant getters, which otherwise return
 * null.
 */
namespace WelveRex {
internal class THTileSetTile {
    #region Flipped H/V

    /// <summary>
    /// Only PIXEL tiles get distinct mirrored copies. Every other shape looks the same when
    /// flipped, so all three variants refer back to this instance.
    /// </summary>
    internal void GenerateFlippedVariants() {
        if (this.mCollisionShape == THTileCollisionShape.PIXEL) {
            this.mFlippedHVariant = new THTileSetTile(this, true, false);
            this.mFlippedVVariant = new THTileSetTile(this, false, true);
            this.mFlippedHVVariant = new THTileSetTile(this, true, true);
        }
        else {
            this.mFlippedHVariant = this;
            this.mFlippedVVariant = this;
            this.mFlippedHVVariant = this;
        }
    }

    public THTileSetTile GetFlippedHVariant() {
        return this.mFlippedHVariant;
    }

    public THTileSetTile GetFlippedVVariant() {
        return this.mFlippedVVariant;
    }

    public THTileSetTile GetFlippedHVVariant() {
        return this.mFlippedHVVariant;
    }
    #endregion


    public THTileSetTile(THTileSetTileData tileData, ref RectangleF tileBounds) {
        this.mBounds = tileBounds;
        this.mProperties = new THTileProperties(tileData.mProperties);

        // CollisionShape is parsed ignoring case. Any collision group with objects later forces
        // the shape to PIXEL, whatever this property says.
        string collisionShapeProp = this.mProperties.GetProperty("CollisionShape");
        if (!string.IsNullOrEmpty(collisionShapeProp)) {
            this.mCollisionShape = (THTileCollisionShape)System.Enum.Parse(typeof(THTileCollisionShape), collisionShapeProp, true);
        }

        if (tileData.mCollisionGroup != null && tileData.mCollisionGroup.mCollisionObjects != null) {
            // default to full size ellipse
            Microsoft.Xna.Framework.Vector2 ellipseOrigin = new Microsoft.Xna.Framework.Vector2(8, 16);

            // A polyline object overwrites the segment, so the last polyline wins. An ellipse
            // object only moves the reference origin, which otherwise stays at (8,16).
            foreach (THTileCollisionObject obj in tileData.mCollisionGroup.mCollisionObjects) {
                Microsoft.Xna.Framework.Vector2 objOrigin = new Microsoft.Xna.Framework.Vector2(obj.mXPixels, obj.mYPixels);

                if (obj.mPolyLine != null) {
                    // Only the first two points of the polyline are read, as "x,y x,y" offsets
                    // from the object's position. Fewer than two points throws
                    // IndexOutOfRangeException. The numbers are parsed with the invariant culture,
                    // so '.' is the decimal separator.
                    string[] pointStrings = obj.mPolyLine.mPoints.Split(new char[] { ' ' });
                    string[] point1 = pointStrings[0].Split(new char[] { ',' });
                    string[] point2 = pointStrings[1].Split(new char[] { ',' });


                    this.mLineSegment.mPoint1 = new Microsoft.Xna.Framework.Vector2(float.Parse(point1[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(point1[1], System.Globalization.CultureInfo.InvariantCulture));
                    this.mLineSegment.mPoint2 = new Microsoft.Xna.Framework.Vector2(float.Parse(point2[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(point2[1], System.Globalization.CultureInfo.InvariantCulture));
                    this.mLineSegment.mPoint1 += objOrigin;
                    this.mLineSegment.mPoint2 += objOrigin;
                }
                else if (obj.mEllipse != null) {
                    ellipseOrigin = objOrigin;
                }
            }


            {
                // The normal is the unit vector from the reference origin toward the nearest point
                // on the segment.
                Microsoft.Xna.Framework.Vector2 closestPointToOrigin = THPhysics.ComputeClosestPoint(ellipseOrigin, ref this.mLineSegment) - ellipseOrigin;
                closestPointToOrigin.Normalize();
                this.mLineSegment.mNormal = closestPointToOrigin;

                // Each corner of the 16×16 tile is tested against the line. A side becomes an
                // anchor direction when both of its corners are on or below the line.
                bool topLeft = THPhysics.IsOnOrBelowLine(new Microsoft.Xna.Framework.Vector2(0, 0), ref this.mLineSegment);
                bool topRight = THPhysics.IsOnOrBelowLine(new Microsoft.Xna.Framework.Vector2(16, 0), ref this.mLineSegment);
                bool bottomLeft = THPhysics.IsOnOrBelowLine(new Microsoft.Xna.Framework.Vector2(0, 16), ref this.mLineSegment);
                bool bottomRight = THPhysics.IsOnOrBelowLine(new Microsoft.Xna.Framework.Vector2(16, 16), ref this.mLineSegment);
                if (topLeft && topRight) {
                    this.mAnchorDirs |= THCollisionDirs.Top;
                }

                if (topLeft && bottomLeft) {
                    this.mAnchorDirs |= THCollisionDirs.Left;
                }

                if (bottomLeft && bottomRight) {
                    this.mAnchorDirs |= THCollisionDirs.Bottom;
                }

                if (topRight && bottomRight) {
                    this.mAnchorDirs |= THCollisionDirs.Right;
                }

                this.mCollisionShape = THTileCollisionShape.PIXEL;
            }
        }
    }

    /// <summary>
    /// A flipped copy shares the same properties object as the source, so a property set on either
    /// tile is seen by all of its variants.
    /// </summary>
    public THTileSetTile(THTileSetTile other, bool flipH, bool flipV) {
        this.mAnchorDirs = other.mAnchorDirs;
        this.mBounds = other.mBounds;
        this.mLineSegment = other.mLineSegment;
        this.mProperties = other.mProperties;
        this.mCollisionShape = other.mCollisionShape;
        if (this.mCollisionShape == THTileCollisionShape.PIXEL) {
            // Anchors are rebuilt from the source. A mirrored axis swaps its pair of sides, and an
            // unmirrored axis copies its pair unchanged.
            this.mAnchorDirs = THCollisionDirs.None;
            if (flipH) {
                if ((other.mAnchorDirs & THCollisionDirs.Left) != 0) {
                    this.mAnchorDirs |= THCollisionDirs.Right;
                }

                if ((other.mAnchorDirs & THCollisionDirs.Right) != 0) {
                    this.mAnchorDirs |= THCollisionDirs.Left;
                }

                // A horizontal flip maps x to 16 − x and negates the normal's X, then swaps the
                // endpoints. For example, (0,4)–(16,12) becomes (16,4)–(0,12), and after the swap
                // (0,12)–(16,4), so point1 keeps the same x as before the flip.
                this.mLineSegment.mNormal.X = -this.mLineSegment.mNormal.X;
                this.mLineSegment.mPoint1.X = 16 - this.mLineSegment.mPoint1.X;
                this.mLineSegment.mPoint2.X = 16 - this.mLineSegment.mPoint2.X;
                Microsoft.Xna.Framework.Vector2 temp = this.mLineSegment.mPoint1;
                this.mLineSegment.mPoint1 = this.mLineSegment.mPoint2;
                this.mLineSegment.mPoint2 = temp;
            }
            else {
                this.mAnchorDirs |= (other.mAnchorDirs & THCollisionDirs.Left) | (other.mAnchorDirs & THCollisionDirs.Right);
            }

            if (flipV) {
                if ((other.mAnchorDirs & THCollisionDirs.Top) != 0) {
                    this.mAnchorDirs |= THCollisionDirs.Bottom;
                }

                if ((other.mAnchorDirs & THCollisionDirs.Bottom) != 0) {
                    this.mAnchorDirs |= THCollisionDirs.Top;
                }

                // A vertical flip maps y to 16 − y and negates the normal's Y without swapping the
                // endpoints, because point order along x is unchanged.
                this.mLineSegment.mNormal.Y = -this.mLineSegment.mNormal.Y;
                this.mLineSegment.mPoint1.Y = 16 - this.mLineSegment.mPoint1.Y;
                this.mLineSegment.mPoint2.Y = 16 - this.mLineSegment.mPoint2.Y;
            }
            else {
                this.mAnchorDirs |= (other.mAnchorDirs & THCollisionDirs.Top) | (other.mAnchorDirs & THCollisionDirs.Bottom);
            }
        }
    }

    /// <summary>
    /// Writes to the shared properties object, affecting the flipped variants too. The flags are
    /// not recomputed.
    /// </summary>
    public string SetProperty(string key, string value) {
        return this.mProperties.SetProperty(key, value);
    }

    public THTileProperties GetProperties() {
        return this.mProperties;
    }
    public THTileSetTileData mTileData;
    private THTileProperties mProperties;
    public RectangleF mBounds;
    public THLineSegment mLineSegment;
    private THTileSetTile mFlippedHVariant;
    private THTileSetTile mFlippedVVariant;
    private THTileSetTile mFlippedHVVariant;
    public THCollisionDirs mAnchorDirs;
    public THTileCollisionShape mCollisionShape = THTileCollisionShape.SQUARE;
}
}
