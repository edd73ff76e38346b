/*
 * Represents a 2D collision shape as a value type that is a rectangle, a rotated rectangle, a
 * circle, or a group of child shapes. Every kind is stored as a center plus a full width and
 * height, so the bounds code works the same for each. Shapes are built from rectangles, circles or
 * sprite collision data, then placed with LocalRotateAndScale, LocalScale and Translate; a group
 * transforms each child and recomputes its enclosing box from them. ComputeIntersection dispatches
 * on both shapes' types to a pairwise test that also returns a push-back vector for moving this
 * shape out of the other. The AOE and Deepest methods build on that test, either appending every
 * hit to a list or keeping only the deepest or nearest hit in one results record.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex
{
    /// <summary>
    /// A value type, so plain assignment copies the fields but leaves both copies sharing one
    /// mChildCollidables array. The copy constructor and CopyFrom give a copy of a MULTI its own
    /// array holding copies of each child.
    /// </summary>
    struct THCollidable
    {
        /// <summary>
        /// Sets every field to a neutral value: RECTANGLE type, zero geometry, no flags and no
        /// children. Every other constructor chains here first, so any field it does not set, such
        /// as mAngle or mName, keeps these values.
        /// </summary>
        public THCollidable(THDummyEnum dummy)
        {
            mType = THCollidableType.RECTANGLE;
            mCollisionFlags = 0;
            mRadius = 0.0f;
            mAngle = 0.0f;
            mName = null;
            mCenter = Vector2.Zero;
            mExtents = Vector2.Zero;
            mChildCollidables = null;
        }

        /// <summary>
        /// Stores the rectangle's center and its full width and height through InitFromRectangle;
        /// GetBoundingRect performs the reverse conversion.
        /// </summary>
        public THCollidable(RectangleF bounds)
            : this(THDummyEnum.DUMMY)
        {
            InitFromRectangle(bounds);
        }

        /// <summary>
        /// InitFromCircle also sets the extents to the diameter.
        /// </summary>
        public THCollidable(Vector2 center, float radius)
            : this(THDummyEnum.DUMMY)
        {
            InitFromCircle(center, radius);
        }

        /// <summary>
        /// Sets only the type and leaves the geometry at zero. A MULTI needs its child array sized
        /// up front, so asking for one here throws and the count overload has to be used instead.
        /// </summary>
        public THCollidable(THCollidableType type)
            : this(THDummyEnum.DUMMY)
        {
            this.mType = type;
            switch( type )
            {
            case THCollidableType.MULTI:
                throw new Exception("Must specify a count when creating multicollidables.");
            }
        }

        /// <summary>
        /// For MULTI, allocates numChildren default slots meant to be filled with SetChild, and the
        /// bounds stay zero until then. For any other type the count is ignored.
        /// </summary>
        public THCollidable(THCollidableType type, int numChildren)
            : this(THDummyEnum.DUMMY)
        {
            this.mType = type;
            switch (type)
            {
            case THCollidableType.MULTI:
                mChildCollidables = new THCollidable[numChildren];
                break;
            }
        }

        /// <summary>
        /// Takes a full width and height, not half-sizes.
        /// </summary>
        public THCollidable(Vector2 center, Vector2 extents)
            : this(THDummyEnum.DUMMY)
        {
            mType = THCollidableType.RECTANGLE;
            mCenter = center;
            mExtents = extents;
        }

        public THCollidable(THCollidable other)
            : this(THDummyEnum.DUMMY)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// mX and mY are the top-left corner for a RECTANGLE but the center for a CIRCLE. Any other
        /// type keeps the copied type and flags with zero geometry.
        /// </summary>
        public THCollidable(THSpriteCollisionData colData)
            : this(THDummyEnum.DUMMY)
        {
            mType = colData.mType;
            mCollisionFlags = colData.mCollisionFlags;

            if (colData.mType == THCollidableType.RECTANGLE)
            {
                Rectangle rectangle = new Rectangle();
                rectangle.X = colData.mX;
                rectangle.Y = colData.mY;
                rectangle.Width = colData.mWidth;
                rectangle.Height = colData.mHeight;

                InitFromRectangle(rectangle);
            }
            else if (colData.mType == THCollidableType.CIRCLE)
            {
                InitFromCircle(new Vector2(colData.mX, colData.mY), colData.mRadius);
            }
        }

        /// <summary>
        /// Copies center, size and radius as given, without deriving anything from the type. A
        /// CIRCLE built this way keeps whatever width and height the data holds rather than the
        /// diameter.
        /// </summary>
        public THCollidable(THMSCollisionData colData)
            : this(THDummyEnum.DUMMY)
        {
            this.mType = colData.mType;
            this.mCollisionFlags = colData.mCollisionFlags;
            this.mCenter.X = colData.mCenterX;
            this.mCenter.Y = colData.mCenterY;
            this.mExtents.X = colData.mWidth;
            this.mExtents.Y = colData.mHeight;
            this.mRadius = colData.mRadius;
        }

        /// <summary>
        /// Changes only type, center and extents; mRadius, mAngle, flags and children keep their
        /// previous values.
        /// </summary>
        internal void InitFromRectangle( RectangleF bounds )
        {
            this.mType = THCollidableType.RECTANGLE;
            this.mCenter = bounds.Center;
            this.mExtents.X = bounds.Width;
            this.mExtents.Y = bounds.Height;
        }

        /// <summary>
        /// Extents are kept at the diameter so GetLeft, CreateBoundingRect and the rectangle tests
        /// treat a circle as its enclosing square. Example: radius 3 at (10, 0) gives extents (6,
        /// 6) and GetLeft 7.
        /// </summary>
        internal void InitFromCircle( Vector2 center, float radius )
        {
            mType = THCollidableType.CIRCLE;
            mRadius = radius;
            mCenter = center;
            mExtents.X = radius * 2;
            mExtents.Y = radius * 2;
        }

        /// <summary>
        /// mName is not copied, and for a non-MULTI source this collidable's own child array is
        /// left in place.
        /// </summary>
        internal void CopyFrom( THCollidable other )
        {
            this.mType = other.mType;
            this.mCollisionFlags = other.mCollisionFlags;
            this.mExtents = other.mExtents;
            this.mRadius = other.mRadius;
            this.mCenter = other.mCenter;
            this.mAngle = other.mAngle;

            if (other.mType == THCollidableType.MULTI)
            {
                // The existing array is reused when its length already matches, so repeated copies
                // between groups of the same size do not allocate. A MULTI source needs a non-null
                // child array here.
                if (mChildCollidables == null ||
                    mChildCollidables.Length != other.mChildCollidables.Length)
                {
                    mChildCollidables = new THCollidable[other.mChildCollidables.Length];
                }

                // Each child goes through the copy constructor, so nested groups are copied all
                // the way down instead of sharing arrays with the source.
                for( int i = 0; i < mChildCollidables.Length; ++i )
                    mChildCollidables[i] = new THCollidable(other.mChildCollidables[i]);

                // Rebuilds center and extents from the copied children, replacing the values
                // copied above.
                UpdateMultiCollidableBounds();
            }
            else
            {
                mType = other.mType;
            }
        }

        public uint GetCollisionFlags()
        {
            return mCollisionFlags;
        }

        /// <summary>
        /// Moves only this shape's own center. For a MULTI the children keep their positions,
        /// whereas Translate moves them as well.
        /// </summary>
        internal void SetCenter( Vector2 center )
        {
            mCenter = center;
        }

        public Vector2 GetCenter()
        {
            return mCenter;
        }

        /// <summary>
        /// Only a RECTANGLE accepts new extents and other types ignore the call, so a circle's
        /// extents stay tied to its radius.
        /// </summary>
        internal void SetExtents( Vector2 extents )
        {
            switch (mType)
            {
            case THCollidableType.RECTANGLE:
                mExtents = extents;
                break;
            }
        }

        public Vector2 GetExtents()
        {
            return mExtents;
        }

        public float GetWidth()
        {
            return mExtents.X;
        }

        public float GetHeight()
        {
            return mExtents.Y;
        }

        /// <summary>
        /// Keeps the extents at the diameter, matching InitFromCircle; circle scaling goes through
        /// here.
        /// </summary>
        internal void SetRadius( float radius )
        {
            mRadius = radius;
            mExtents.X = radius * 2;
            mExtents.Y = radius * 2;
        }

        public float GetRadius()
        {
            return mRadius;
        }

        /// <summary>
        /// Extents are full sizes, so each edge is the center plus or minus half of them. Example:
        /// center (5, 5) with extents (6, 2) gives left 2, right 8, top 4 and bottom 6.
        /// </summary>
        public float GetLeft()
        {
            return mCenter.X - mExtents.X * 0.5f;
        }

        public float GetRight()
        {
            return mCenter.X + mExtents.X * 0.5f;
        }

        public float GetTop()
        {
            return mCenter.Y - mExtents.Y * 0.5f;
        }

        public float GetBottom()
        {
            return mCenter.Y + mExtents.Y * 0.5f;
        }

        /// <summary>
        /// Same computation as CreateOrthogonalBoundingRect, also ignoring mAngle, but written into
        /// a rectangle the caller supplies.
        /// </summary>
        static public void GetBoundingRect( THCollidable inputBounds, ref RectangleF outputRect )
        {
            outputRect.X = inputBounds.mCenter.X - inputBounds.mExtents.X * 0.5f;
            outputRect.Y = inputBounds.mCenter.Y - inputBounds.mExtents.Y * 0.5f;
            outputRect.Width = inputBounds.mExtents.X;
            outputRect.Height = inputBounds.mExtents.Y;
        }

        // Doesn't take rotation into account
        private RectangleF CreateOrthogonalBoundingRect()
        {
            // For an oriented rectangle this is the unrotated box around its center, which
            // CircleOrientedRectangleIntersection relies on.
            RectangleF boundingRect = new RectangleF();
            boundingRect.X = mCenter.X - mExtents.X * 0.5f;
            boundingRect.Y = mCenter.Y - mExtents.Y * 0.5f;
            boundingRect.Width = mExtents.X;
            boundingRect.Height = mExtents.Y;

            return boundingRect;
        }

        // Takes rotation into account
        public RectangleF CreateBoundingRect()
        {
            // Only an ORIENTEDRECTANGLE with a non-zero angle is widened. Everything else,
            // including a MULTI with its stored group box, uses the box as stored.
            if( (mType == THCollidableType.ORIENTEDRECTANGLE) && (mAngle != 0) )
            {
                Matrix rotation = Matrix.CreateRotationZ(mAngle);
                // The box is symmetric about its center, so the other two corners are the
                // negatives of these two. The largest absolute rotated coordinates of just these
                // two therefore give the half-size of the enclosing box.
                Vector2 topRight = mExtents * 0.5f;
                Vector2 bottomLeft = new Vector2(-topRight.X, topRight.Y);
                // Example: extents (4, 2) at angle π/2 give corners (2, 1) and (-2, 1), which
                // rotate to (-1, 2) and (-1, -2). The half-size is (1, 2), so the box is 2 wide
                // and 4 high.
                topRight = Vector2.Transform(topRight, rotation);
                bottomLeft = Vector2.Transform(bottomLeft, rotation);

                Vector2 finalExtents = new Vector2();
                finalExtents.X = Math.Max(Math.Abs(topRight.X), Math.Abs(bottomLeft.X));
                finalExtents.Y = Math.Max(Math.Abs(topRight.Y), Math.Abs(bottomLeft.Y));
                // Doubled back to a full width and height to match mExtents.
                finalExtents *= 2;

                RectangleF boundingRect = new RectangleF();
                boundingRect.X = mCenter.X - finalExtents.X * 0.5f;
                boundingRect.Y = mCenter.Y - finalExtents.Y * 0.5f;
                boundingRect.Width = finalExtents.X;
                boundingRect.Height = finalExtents.Y;

                return boundingRect;
            }
            else
            {
                return CreateOrthogonalBoundingRect();
            }
        }

        // Takes rotation into account
        public THCollidable CreateBoundingCollidable()
        {
            // The result is a plain RECTANGLE with zero angle and no collision flags, because the
            // rectangle constructor starts from the neutral values.
            RectangleF rect = CreateBoundingRect();
            return new THCollidable(rect);
        }

        /// <summary>
        /// Center handling is the same for every type other than MULTI: flip the local offset, scale
        /// it, then rotate it about the origin. mCenter is therefore read as an offset from the owner.
        /// A MULTI takes its center from its already transformed children.
        /// </summary>
        internal void LocalRotateAndScale(float angle, Vector2 scale, SpriteEffects flip)
        {
            // Each case first updates size and orientation. Every type except MULTI then falls
            // through to the shared center transform below the switch.
            switch (mType)
            {
            case THCollidableType.RECTANGLE:
                Vector2 customScale = mExtents * scale;

                // The parameter itself is shifted by one turn, which brings angles in [-2π, 0) to
                // a non-negative value. The center rotation below then uses the shifted angle,
                // which describes the same rotation.
                if (angle < 0)
                    angle += 2 * (float)Math.PI;
                float angleToUse = angle % ( 2 * (float)Math.PI);

                // Uses exact float equality, so only angles that land exactly on these values stay
                // axis-aligned. At 0 or π the box looks the same, so its size is only scaled.
                if( angleToUse == 0 || angleToUse == (float)Math.PI )
                {
                    // Don't add an oriented rectangle - they are expensive.
                }
                else if(angleToUse == (float)Math.PI / 2 || angleToUse == 3 * (float)Math.PI / 2)
                {
                    // A quarter or three-quarter turn swaps width and height and keeps the shape
                    // axis-aligned. Example: extents (4, 2) with scale (1, 1) and angle π/2 become
                    // extents (2, 4) at angle 0.
                    customScale = new Vector2(customScale.Y, customScale.X);
                    mAngle = 0;
                }
                else
                {
                    // Any other angle turns the shape into an ORIENTEDRECTANGLE. Later calls then
                    // take the next case and add to mAngle instead of checking for right angles.
                    mType = THCollidableType.ORIENTEDRECTANGLE;
                    mAngle = angleToUse;
                }

                mExtents = customScale;
                
                break;

            case THCollidableType.ORIENTEDRECTANGLE:
                mExtents *= scale;
                // The new rotation is added to the stored one and brought back into one turn in
                // the same way as above. The scale applies to the unrotated size.
                float totalAngle = angle + mAngle;

                if (totalAngle < 0)
                    totalAngle += 2 * (float)Math.PI;
                float targetAngle = totalAngle % (2 * (float)Math.PI);
                mAngle = targetAngle;

                break;

            case THCollidableType.CIRCLE:
                // Only scale.X is used, so a circle stays a circle under non-uniform scaling.
                SetRadius(mRadius * scale.X);
                break;

            case THCollidableType.MULTI:
                // Each child is copied out, transformed with the same angle, scale and flip, and
                // written back. Children keep their own centers and are not offset by the group's
                // center.
                for (int i = 0; i < mChildCollidables.Length; ++i )
                {
                    THCollidable newCollidable = new THCollidable(mChildCollidables[i]);
                    newCollidable.LocalRotateAndScale(angle, scale, flip);
                    mChildCollidables[i] = newCollidable;
                }
                
                // Update the bounds of the multi-collidable
                UpdateMultiCollidableBounds();
                // Returns early so the group's center is not transformed a second time;
                // UpdateMultiCollidableBounds has already set it from the transformed children.
                return;
            }

            // Order is flip, then scale, then rotate. The flip mirrors only the center offset, not
            // mAngle or the extents. Example: center (2, 1) with FlipHorizontally, scale (2, 2)
            // and angle 0 gives (-4, 2).
            Vector2 flippedCenter = mCenter;

            if ((flip & SpriteEffects.FlipHorizontally) != 0)
                flippedCenter.X = -flippedCenter.X;
            if ((flip & SpriteEffects.FlipVertically) != 0)
                flippedCenter.Y = -flippedCenter.Y;

            Vector2 scaled = flippedCenter * scale;

            // A zero angle skips building the rotation matrix.
            if (angle == 0)
            {
                mCenter = scaled;
            }
            else
            {
                Matrix rotationMatrix = Matrix.CreateRotationZ(angle);
                mCenter = Vector2.Transform(scaled, rotationMatrix);
            }
        }

        /// <summary>
        /// Scales without flipping or rotating. The center is scaled for every type, but a MULTI's
        /// own extents are not recomputed from its scaled children.
        /// </summary>
        internal void LocalScale(Vector2 scale)
        {
            mCenter *= scale;

            switch (mType)
            {
                case THCollidableType.RECTANGLE:
                    mExtents *= scale;
                    break;

                case THCollidableType.ORIENTEDRECTANGLE:
                    mExtents *= scale;
                    break;

                case THCollidableType.CIRCLE:
                    SetRadius(mRadius * scale.X);
                    break;

                case THCollidableType.MULTI:
                    for (int i = 0; i < mChildCollidables.Length; ++i)
                    {
                        THCollidable newCollidable = new THCollidable(mChildCollidables[i]);
                        newCollidable.LocalScale(scale);
                        mChildCollidables[i] = newCollidable;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shifts the center and, for a MULTI, every child and nested child by the same delta, so
        /// the group box stays in step with its children without being recomputed.
        /// </summary>
        internal void Translate(Vector2 delta)
        {
            mCenter += delta;

            if (mType == THCollidableType.MULTI)
            {
                for (int i = 0; i < mChildCollidables.Length; ++i)
                {
                    THCollidable newCollidable = new THCollidable(mChildCollidables[i]);
                    newCollidable.Translate(delta);
                    mChildCollidables[i] = newCollidable;
                }
            }
        }
        
        /// <summary>
        /// Builds a group's bounds one child at a time: index 0 resets the box to that child, and
        /// any other index grows the current box to include the child. Filling the slots in
        /// ascending order from 0 leaves a box around all children. A slot overwritten later does
        /// not shrink the box, and mRadius follows child 0 only.
        /// </summary>
        internal void SetChild( THCollidable collidable, int index )
        {
            mChildCollidables[index] = collidable;

            // If we're setting index 0, then also reset the center
            // and size
            if (index == 0)
            {
                this.mCenter = collidable.mCenter;
                this.mExtents = collidable.GetExtents();
                this.mRadius = collidable.GetRadius();
            }
            else
            {
                // Recalculate our extents
                RectangleF myBounds = CreateBoundingRect();
                // Example: child 0 at (0, 0) and child 1 at (3, 0), both with extents (2, 2), span
                // x from -1 to 1 and from 2 to 4. Their union gives center (1.5, 0) and extents
                // (5, 2).
                RectangleF otherBounds = collidable.CreateBoundingRect();
                myBounds = Microsoft.Xna.Framework.Rectangle.Union(myBounds, otherBounds);

                this.mCenter = myBounds.Center;
                this.mExtents.X = myBounds.Width;
                this.mExtents.Y = myBounds.Height;
            }
        }

        /// <summary>
        /// Valid only while the child array exists, which is for a MULTI made with a count or
        /// copied from one.
        /// </summary>
        public int GetChildCollisionCount()
        {
            return mChildCollidables.Length;
        }

        public THCollidable GetChildCollision(int index)
        {
            return mChildCollidables[index];
        }

        /// <summary>
        /// Unlike SetChild, replaces the slot without touching the group's center or extents;
        /// UpdateMultiCollidableBounds recomputes those from all children.
        /// </summary>
        internal void SetChildCollision( int index, THCollidable collidable )
        {
            this.mChildCollidables[index] = collidable;
        }

        public uint GetChildCollisionFlags( int index )
        {
            return mChildCollidables[index].mCollisionFlags;
        }

        /// <summary>
        /// Returns the array itself, so writes into it change this collidable's children directly.
        /// </summary>
        public THCollidable[] GetChildCollidables()
        {
            return mChildCollidables;
        }

        /// <summary>
        /// Recomputes the group box as the union of each child's rotation-aware bounding box, and a
        /// null or empty array leaves the previous values. Center and extents are seeded from child
        /// 0 and then overwritten by the union, so only mRadius keeps child 0's value.
        /// </summary>
        internal void UpdateMultiCollidableBounds()
        {
            if (this.mChildCollidables != null && this.mChildCollidables.Length > 0)
            {
                this.mCenter = this.mChildCollidables[0].mCenter;
                this.mExtents = this.mChildCollidables[0].GetExtents();
                this.mRadius = this.mChildCollidables[0].GetRadius();
                RectangleF boundingRect = this.mChildCollidables[0].CreateBoundingRect();

                for (int i = 1; i < this.mChildCollidables.Length; ++i)
                {
                    THCollidable collidable = this.mChildCollidables[i];
                    RectangleF rect = collidable.CreateBoundingRect();

                    boundingRect = Microsoft.Xna.Framework.Rectangle.Union(boundingRect, rect);
                }

                this.mCenter = boundingRect.Center;
                this.mExtents.X = boundingRect.Width;
                this.mExtents.Y = boundingRect.Height;
            }
        }

        /// <summary>
        /// Discards the push-back vector.
        /// </summary>
        public bool ComputeIntersection( RectangleF rectangle )
        {
            Vector2 pushBack = Vector2.Zero;
            return ComputeIntersection(rectangle, ref pushBack);
        }

        public bool ComputeIntersection(RectangleF rectangle, ref Vector2 pushBack)
        {
            // Wraps the rectangle as an axis-aligned RECTANGLE so the general dispatch handles it.
            THCollidable collidable = new THCollidable(rectangle);
            return ComputeIntersection(collidable, ref pushBack);
        }

        private bool CircleIntersection(THCollidable other, ref Vector2 pushBack)
        {
            // Compares squared lengths to avoid a square root, and uses a strict test, so touching
            // circles do not count. Example: radii 2 and 2 at (0, 0) and (3, 0) overlap, and the
            // push-back is (-1, 0).
            Vector2 diff = this.mCenter - other.mCenter;
            float radius = this.mRadius + other.mRadius;

            if (diff.LengthSquared() < radius * radius)
            {
                pushBack = GetIntersectionDepth(other);
                return true;
            }

            return false;
        }

        private bool CircleRectangleIntersection(THCollidable other, ref Vector2 pushBack)
        {
            // Find the closest point to the circle
            Vector2 closest = new Vector2(MathHelper.Clamp(this.mCenter.X, other.GetLeft(), other.GetRight()),
                MathHelper.Clamp(this.mCenter.Y, other.GetTop(), other.GetBottom()));

            // The test is strict, so a circle that only touches an edge is not a hit. A center
            // inside the rectangle clamps to itself, which gives distance zero and a hit.
            if ((this.mCenter - closest).LengthSquared() < this.mRadius * this.mRadius)
            {
                pushBack = GetIntersectionDepth(other);
                return true;
            }

            return false;
        }

        private bool CircleOrientedRectangleIntersection(THCollidable other, ref Vector2 pushBack)
        {
            // The circle is tested against the rectangle's unrotated box around the same center,
            // not against its rotated outline or its enlarged bounding box.
            RectangleF orthoRect = other.CreateOrthogonalBoundingRect();
            THCollidable tempCollidable = new THCollidable(orthoRect);

            return CircleRectangleIntersection(tempCollidable, ref pushBack);
        }

        private bool RectangleIntersection(THCollidable other, ref Vector2 pushBack)
        {
            // The comparisons are inclusive, so rectangles that share an edge intersect, and their
            // push-back then has zero length.
            if (other.GetLeft() <= this.GetRight() &&
                this.GetLeft() <= other.GetRight() &&
                other.GetTop() <= this.GetBottom() &&
                this.GetTop() <= other.GetBottom())
            {
                pushBack = GetIntersectionDepth( other );
                return true;
            }

            return false;
        }

        private bool OrientedRectangleIntersection(THCollidable other, ref Vector2 pushBack)
        {
            // Separating-axis test on four axes: this shape's two and the other's two. The other
            // shape is copied into this shape's frame, where this shape's axes are unit X and unit
            // Y. On a hit, pushBack is the smallest overlap, pointing away from the other. On a
            // miss, pushBack may already hold a value from an axis checked before the separating
            // one.
            THCollidable transformedOther = new THCollidable();
            transformedOther.CopyFrom(other);
            // Makes the other center relative to this center, so both boxes are handled around the
            // origin.
            transformedOther.mCenter = transformedOther.mCenter - mCenter;

            // If we're rotated, we must derotate the other rectangle instead
            // of rotating ourselves
            Matrix rotation, invRotation;
            if( (mType == THCollidableType.ORIENTEDRECTANGLE) && (mAngle != 0) )
            {
                rotation = Matrix.CreateRotationZ(mAngle);
                invRotation = Matrix.Invert(rotation);

                // Rotate the other rectangle's center around the shared center
                transformedOther.mCenter = Vector2.Transform(transformedOther.mCenter, invRotation);

                // Rotate the other's angle
                transformedOther.mAngle = transformedOther.mAngle - mAngle;
            }

            // Derotate the other rectangle
            Matrix otherRotation = Matrix.CreateRotationZ(transformedOther.mAngle);

            // In this frame this shape's axes stay unit X and Y, while the other's axes are turned
            // by the relative angle.
            Vector2 axisX = Vector2.UnitX;
            Vector2 axisY = Vector2.UnitY;
            Vector2 otherAxisX = Vector2.UnitX;
            Vector2 otherAxisY = Vector2.UnitY;

            // Don't rotate the orthogonal axes
            otherAxisX = Vector2.Transform(otherAxisX, otherRotation);
            otherAxisY = Vector2.Transform(otherAxisY, otherRotation);
                        
            float right = mExtents.X * 0.5f;
            float bottom = mExtents.Y * 0.5f;
            float otherRight = transformedOther.mExtents.X * 0.5f;
            float otherBottom = transformedOther.mExtents.Y * 0.5f;
            Vector2 centerDistance = transformedOther.mCenter;
            float minDistance = float.MaxValue;

            // Overlap along this X axis is this half-width plus the other's half-extents projected
            // onto the axis, minus the projected distance between the centers. A negative value
            // means a gap, so the shapes cannot intersect.
            float distanceX = right + Math.Abs(Vector2.Dot(otherAxisX * otherRight, axisX)) +
                Math.Abs(Vector2.Dot(otherAxisY * otherBottom, axisX)) - Math.Abs(Vector2.Dot(centerDistance, axisX));

            if (distanceX < 0.0f)
                return false;

            if (distanceX < minDistance)
            {
                minDistance = distanceX;

                // The push is made negative when the other center lies on the positive side, so
                // pushBack moves this shape away from the other.
                if (Vector2.Dot(centerDistance, axisX) > 0)
                    distanceX = -distanceX;

                pushBack = axisX * distanceX;
            }

            // Only a strictly smaller overlap replaces the push-back, so on a tie the earlier axis
            // wins.
            float distanceY = bottom + Math.Abs(Vector2.Dot(otherAxisX * otherRight, axisY)) +
                Math.Abs(Vector2.Dot(otherAxisY * otherBottom, axisY)) - Math.Abs(Vector2.Dot(centerDistance, axisY));

            if (distanceY < 0.0f)
                return false;

            if (distanceY < minDistance)
            {
                minDistance = distanceY;

                if (Vector2.Dot(centerDistance, axisY) > 0)
                    distanceY = -distanceY;

                pushBack = axisY * distanceY;
            }
            
            // Now the same thing, with the other axes.
            float distanceOtherX = Math.Abs(Vector2.Dot(axisX * right, otherAxisX)) + Math.Abs(Vector2.Dot(axisY * bottom, otherAxisX))
                + otherRight - Math.Abs(Vector2.Dot(centerDistance, otherAxisX));

            // On the other shape's axes the roles swap: this shape's half-extents are projected,
            // and the other's are used directly.
            if (distanceOtherX < 0.0f)
                return false;

            if (distanceOtherX < minDistance)
            {
                minDistance = distanceOtherX;

                if (Vector2.Dot(centerDistance, otherAxisX) > 0)
                    distanceOtherX = -distanceOtherX;

                pushBack = otherAxisX * distanceOtherX;
            }

            float distanceOtherY = Math.Abs(Vector2.Dot(axisX * right, otherAxisY)) + Math.Abs(Vector2.Dot(axisY * bottom, otherAxisY))
                + otherBottom - Math.Abs(Vector2.Dot(centerDistance, otherAxisY));

            if (distanceOtherY < 0.0f)
                return false;

            if (distanceOtherY < minDistance)
            {
                minDistance = distanceOtherY;

                if (Vector2.Dot(centerDistance, otherAxisY) > 0)
                    distanceOtherY = -distanceOtherY;

                pushBack = otherAxisY * distanceOtherY;
            }

            // Rotate the pushback to match the scale and orientation
            if( (mType == THCollidableType.ORIENTEDRECTANGLE) && (mAngle != 0) )
            {
                // The push-back was found in this shape's frame, so it is turned back by this
                // shape's angle into world axes.
                Matrix myRotation = Matrix.CreateRotationZ(mAngle);

                pushBack = Vector2.Transform(pushBack, myRotation);
            }

            // Example with no rotation: this at (0, 0) and the other at (3, 1), both with extents
            // (4, 4). The X overlap is 2 + 2 - 3 = 1 and the Y overlap is 3, so pushBack is (-1,
            // 0), which matches GetIntersectionDepth for two rectangles.
            return true;
        }

        private bool MultiCollidableIntersection( THCollidable other, ref Vector2 pushBack )
        {
            // Tests children in array order and stops at the first one that intersects. pushBack
            // is that child's vector out of other, and later children are not examined.
            float maxDistanceSquared = float.MinValue;

            foreach( THCollidable collidable in mChildCollidables )
            {
                Vector2 internalPushBack = new Vector2();
                if( collidable.ComputeIntersection(other, ref internalPushBack) )
                {
                    float distanceSquared = internalPushBack.LengthSquared();
                    if (distanceSquared > maxDistanceSquared)
                    {
                        maxDistanceSquared = distanceSquared;
                        pushBack = internalPushBack;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches on both types, and every coded pair reports pushBack as the move that takes
        /// this shape out of other. Where a test exists only from the other shape's side, it runs
        /// there and its vector is negated. Pairs without a test return false.
        /// </summary>
        public bool ComputeIntersection(THCollidable other, ref Vector2 pushBack)
        {
            switch (mType)
            {
            case THCollidableType.RECTANGLE:
            {
                if (other.mType == THCollidableType.RECTANGLE)
                {
                    return RectangleIntersection(other, ref pushBack);
                }
                else if (other.mType == THCollidableType.ORIENTEDRECTANGLE)
                {
                    // This shape is not oriented, so the oriented test skips its own rotation and
                    // works in world axes.
                    return OrientedRectangleIntersection(other, ref pushBack);
                }
                else if (other.mType == THCollidableType.CIRCLE)
                {
                    // Only the circle has a circle-rectangle test, so it runs with the roles
                    // swapped, and the negation turns the circle's push out of this shape into
                    // this shape's push out of the circle.
                    if (other.CircleRectangleIntersection(this, ref pushBack))
                    {
                        pushBack = -pushBack;
                        return true;
                    }
                }
                else if (other.mType == THCollidableType.MULTI)
                {
                    // The group tests its children against this shape, and the negation turns the
                    // child's push-back into one for this shape.
                    if (other.MultiCollidableIntersection(this, ref pushBack))
                    {
                        pushBack = -pushBack;
                        return true;
                    }
                }
                }
                // A swapped test that misses falls through to the false return below.
                break;

            case THCollidableType.ORIENTEDRECTANGLE:
                {
                    if (other.mType == THCollidableType.RECTANGLE)
                    {
                        // Both oriented cases share one test, which reads rotation from mAngle on
                        // either side.
                        return OrientedRectangleIntersection(other, ref pushBack);
                    }
                else if (other.mType == THCollidableType.ORIENTEDRECTANGLE)
                {
                        return OrientedRectangleIntersection(other, ref pushBack);
                    }
                else if (other.mType == THCollidableType.CIRCLE)
                {
                        if (other.CircleOrientedRectangleIntersection(this, ref pushBack))
                    {
                        pushBack = -pushBack;
                        return true;
                    }
                }
                else if (other.mType == THCollidableType.MULTI)
                {
                    if (other.MultiCollidableIntersection(this, ref pushBack))
                    {
                        pushBack = -pushBack;
                        return true;
                    }
                }
                }
                break;

            case THCollidableType.CIRCLE:
                {
                    if (other.mType == THCollidableType.RECTANGLE)
                    {
                        return CircleRectangleIntersection(other, ref pushBack);
                    }
                    else if (other.mType == THCollidableType.ORIENTEDRECTANGLE)
                    {
                        return CircleOrientedRectangleIntersection(other, ref pushBack);
                    }
                    else if (other.mType == THCollidableType.CIRCLE)
                    {
                        return CircleIntersection(other, ref pushBack);
                    }
                    else if (other.mType == THCollidableType.MULTI)
                    {
                        if (other.MultiCollidableIntersection(this, ref pushBack))
                        {
                            pushBack = -pushBack;
                            return true;
                        }
                    }
                }
                break;

            case THCollidableType.MULTI:
                // The group checks itself against other one child at a time.
                return MultiCollidableIntersection(other, ref pushBack);
            }

            return false;
        }

        /// <summary>
        /// Computes the push-back and discards it.
        /// </summary>
        public bool Intersects(THCollidable other)
        {
            Vector2 dummy = Vector2.Zero;
            return ComputeIntersection(other, ref dummy);
        }

        // Returns the vector required to push this object out of the other
        public Vector2 GetIntersectionDepth(THCollidable other)
        {
            // Only rectangle-rectangle, circle-rectangle and circle-circle are computed here. A
            // rectangle against a circle or group, and a circle against a group, are answered from
            // the other side and negated. Every other pair, including any ORIENTEDRECTANGLE, falls
            // through to zero.
            if (mType == THCollidableType.RECTANGLE)
            {
                if (other.mType == THCollidableType.RECTANGLE)
                {
                    float halfWidthA = mExtents.X / 2.0f;
                    float halfHeightA = mExtents.Y / 2.0f;
                    float halfWidthB = other.mExtents.X / 2.0f;
                    float halfHeightB = other.mExtents.Y / 2.0f;

                    float deltaX = mCenter.X - other.mCenter.X;
                    float deltaY = mCenter.Y - other.mCenter.Y;

                    // Only ever positive
                    float width = halfWidthA + halfWidthB;
                    float height = halfHeightA + halfHeightB;

                    // Returns zero when the boxes are apart on either axis. Touching along an edge
                    // gives zero depth on that axis.
                    if (Math.Abs(deltaX) > width || Math.Abs(deltaY) > height)
                        return Vector2.Zero;

                    // Each depth is the move along one axis that separates the boxes, signed away
                    // from the other center, and the smaller move is returned. Example: A at (0,
                    // 0) and B at (3, 1), both 4 by 4, give depth1 = -4 + 3 = -1 and depth2 = -4 +
                    // 1 = -3, so the result is (-1, 0). A delta of exactly 0 takes the negative
                    // branch.
                    float depth1 = deltaX > 0 ? width - deltaX : -width - deltaX;
                    float depth2 = deltaY > 0 ? height - deltaY : -height - deltaY;

                    if (Math.Abs(depth1) <= Math.Abs(depth2))
                        return new Vector2(depth1, 0);
                    else
                        return new Vector2(0, depth2);
                }
                else if (other.mType == THCollidableType.CIRCLE)
                {
                    return -other.GetIntersectionDepth(this);
                }
                else if (other.mType == THCollidableType.MULTI)
                {
                    return -other.GetIntersectionDepth(this);
                }
            }
            else if (mType == THCollidableType.CIRCLE)
            {
                if (other.mType == THCollidableType.RECTANGLE)
                {
                    // The clamped point is the point of the rectangle nearest the circle center.
                    // Example: radius 2 at (5, 0) against a rectangle at (0, 0) with extents (8,
                    // 4) gives nearest point (4, 0) and distance 1, so the push is (1, 0).
                    Vector2 closest = new Vector2(MathHelper.Clamp(mCenter.X, other.GetLeft(), other.GetRight()),
                        MathHelper.Clamp(mCenter.Y, other.GetTop(), other.GetBottom()));

                    Vector2 direction = mCenter - closest;
                    float distance = direction.Length();

                    if (distance > mRadius)
                        return Vector2.Zero;

                    // A center inside the rectangle clamps to itself and leaves no direction. It
                    // is then pushed away from the rectangle center, or along +X if the two
                    // centers coincide, by the full radius.
                    if (direction == Vector2.Zero)
                    {
                        direction = mCenter - other.GetCenter();
                        if (direction == Vector2.Zero)
                            direction = Vector2.UnitX;
                    }

                    direction.Normalize();

                    float depth = mRadius - distance;

                    return direction * depth;
                }
                else if (other.mType == THCollidableType.CIRCLE)
                {
                    // Pushes this circle away from the other center by the overlap of the two
                    // radii.
                    Vector2 direction = mCenter - other.mCenter;
                    float distance = direction.Length();

                    float totalRadius = mRadius + other.mRadius;

                    if (distance > totalRadius)
                        return Vector2.Zero;

                    // Concentric circles give a zero vector here, which Normalize can't turn into
                    // a direction, so +X is used instead.
                    if (direction == Vector2.Zero)
                        direction = Vector2.UnitX;
                    direction.Normalize();

                    float depth = totalRadius - distance;

                    return direction * depth;
                }
                else if (other.mType == THCollidableType.MULTI)
                {
                    return -other.GetIntersectionDepth(this);
                }
            }

            // Unhandled pairs report no depth.
            return Vector2.Zero;
        }

        public bool ComputeAOECollision( THCollidable other, System.Collections.Generic.List<THCollisionResults> resultsList )
        {
            // A collision-flags value of exactly 8 on either shape rules the pair out before any
            // geometry is tested.
            if ((mCollisionFlags == 8) ||
                (other.mCollisionFlags == 8))
            {
                return false;
            }

            if (mType == THCollidableType.MULTI)
            {
                // A group on this side stops at its first child that reports a hit. A group on the
                // other side has every child checked, and each result is tagged with the child's
                // index.
                return ComputeAOEMultiCollidableToAnyCollision(other, resultsList);
            }
            else if (other.mType == THCollidableType.MULTI)
            {
                return ComputeAOEAnyToMultiCollidableCollision(other, resultsList);
            }
            else
            {
                Vector2 dummy = Vector2.Zero;
                if (ComputeIntersection(other, ref dummy))
                {
                    // Records this shape's center and both flag sets; area hits get no normal or
                    // direction.
                    THCollisionResults results = new THCollisionResults();
                    results.mCollisionPos = GetCenter();
                    results.mSourceFlags = mCollisionFlags;
                    results.mTargetFlags = other.mCollisionFlags;
                    resultsList.Add(results);

                    return true;
                }
            }

            return false;
        }

        public bool ComputeDeepestCollision( THCollidable other, ref float maxDepth, ref THCollisionResults results )
        {
            if ((mCollisionFlags == 8) ||
                (other.mCollisionFlags == 8))
            {
                return false;
            }

            bool foundCollision = false;

            if (mType == THCollidableType.MULTI)
            {
                return ComputeDeepestMultiCollidableToAnyCollision(other, ref maxDepth, ref results);
            }
            else if (other.mType == THCollidableType.MULTI)
            {
                return ComputeDeepestAnyToMultiCollidableCollision(other, ref maxDepth, ref results);
            }
            else
            {
                Vector2 intersectionDepth = Vector2.Zero;
                // A hit with a zero push-back, such as rectangles that only share an edge, is not
                // counted.
                if (ComputeIntersection(other, ref intersectionDepth) && intersectionDepth != Vector2.Zero)
                {
                    float depth = intersectionDepth.Length();

                    // Greater-or-equal, so a later hit of equal depth replaces an earlier one.
                    if (depth >= maxDepth)
                    {
                        results.mCollisionPos = GetCenter();
                        maxDepth = depth;
                        foundCollision = true;

                        results.mSourceFlags = mCollisionFlags;
                        results.mTargetFlags = other.mCollisionFlags;
                        results.mNormal = Vector2.Normalize(intersectionDepth);
                        results.mCollisionDirs = 0;

                        // The contact position moves from the center to the pushed edge, offset by
                        // the depth, and the direction flags name which side of this shape was
                        // hit. Example: a 4 by 4 rectangle at (0, 0) with push-back (-1, 0) has
                        // right edge 2, so contact X is 1 and the side is Right, while Y stays at
                        // the center.
                        if (!THUtil.IsEqualFloat(intersectionDepth.X, 0))
                        {
                            if (intersectionDepth.X < 0)
                            {
                                results.mCollisionPos.X = GetRight() + intersectionDepth.X;
                                results.mCollisionDirs = THCollisionDirs.Right;
                            }
                            else if (intersectionDepth.X > 0)
                            {
                                results.mCollisionPos.X = GetLeft() + intersectionDepth.X;
                                results.mCollisionDirs = THCollisionDirs.Left;
                            }
                        }

                        // The X step assigns mCollisionDirs and the Y step adds to it, so a
                        // diagonal push records both sides.
                        if (!THUtil.IsEqualFloat(intersectionDepth.Y, 0))
                        {
                            if (intersectionDepth.Y < 0)
                            {
                                results.mCollisionPos.Y = GetBottom() + intersectionDepth.Y;
                                results.mCollisionDirs |= THCollisionDirs.Bottom;
                            }
                            else if (intersectionDepth.Y > 0)
                            {
                                results.mCollisionPos.Y = GetTop() + intersectionDepth.Y;
                                results.mCollisionDirs |= THCollisionDirs.Top;
                            }
                        }
                    }
                }
            }

            return foundCollision;
        }

        private bool ComputeAOEMultiCollidableToAnyCollision( THCollidable other, System.Collections.Generic.List<THCollisionResults> resultsList )
        {
            foreach( THCollidable collidable in mChildCollidables )
            {
                if (collidable.ComputeAOECollision(other, resultsList))
                    return true;
            }

            return false;
        }

        private bool ComputeDeepestMultiCollidableToAnyCollision( THCollidable other, ref float maxDepth, ref THCollisionResults results )
        {
            bool foundCollision = false;

            // Every child is tested against the same maxDepth, so after the loop results hold the
            // deepest hit among all children, not the first.
            for (int i = 0; i < mChildCollidables.Length; ++i)
            {
                THCollidable collidable = mChildCollidables[i];

                if (collidable.ComputeDeepestCollision(other, ref maxDepth, ref results))
                    foundCollision = true;
            }

            return foundCollision;
        }

        private bool ComputeAOEAnyToMultiCollidableCollision(THCollidable other, System.Collections.Generic.List<THCollisionResults> resultsList)
        {
            if ((mCollisionFlags == 8) ||
                (other.mCollisionFlags == 8))
            {
                return false;
            }

            bool foundCollision = false;
            THCollidable[] childCollidables = other.GetChildCollidables();

            for (int i = 0; i < childCollidables.Length; ++i)
            {
                THCollidable childCollidable = childCollidables[i];

                // Records where this child's entries start, since a single test can add several
                // entries when shapes nest further, and only those entries get tagged.
                int firstNewResult = resultsList.Count;
                if (ComputeAOECollision(childCollidable, resultsList))
                {
                    // Entries added for this child are stamped with the current child index.
                    for (int j = firstNewResult; j < resultsList.Count; ++j)
                    {
                        THCollisionResults tempResults = resultsList[j];
                        tempResults.mMultiCollidableIndex = i;
                        resultsList[j] = tempResults;
                    }

                    foundCollision = true;
                }
            }

            return foundCollision;
        }

        private bool ComputeDeepestAnyToMultiCollidableCollision(THCollidable other, ref float maxDepth, ref THCollisionResults results )
        {
            // Each child is tested on its own against a starting depth of zero, so any non-zero
            // hit on a child is found whatever the incoming maxDepth. A hit whose target flags
            // lack the 2 bit is taken at once and ends the loop, even if it is shallower than
            // maxDepth. Hits with that bit set must be deeper than maxDepth, and the deepest of
            // them is kept until such a hit ends the loop.
            bool foundCollision = false;
            THCollidable[] childCollidables = other.GetChildCollidables();

            for( int i = 0; i < childCollidables.Length; ++i )
            {
                THCollidable childCollidable = childCollidables[i];
                float depth = 0.0f;
                // Each child works on a copy of the current results, so a hit that does not win
                // leaves the caller's results untouched.
                THCollisionResults childResults = results;

                if (ComputeDeepestCollision(childCollidable, ref depth, ref childResults))
                {
                    if ((childResults.mTargetFlags & 2) == 0)
                    {
                        results = childResults;
                        maxDepth = depth;
                        results.mMultiCollidableIndex = i;
                        foundCollision = true;
                        break;
                    }
                    else if (depth > maxDepth)
                    {
                        results = childResults;
                        maxDepth = depth;
                        results.mMultiCollidableIndex = i;
                        foundCollision = true;
                    }
                }
            }

            return foundCollision;
        }

        /// <summary>
        /// A group collects results from every child the ray crosses. A single shape tests the ray
        /// against its rotation-aware bounding box, and only this shape's flag value 8 is checked.
        /// </summary>
        public bool ComputeAOERayCollision(ref THRay ray, System.Collections.Generic.List<THCollisionResults> resultsList, THCharacter hitCharacter )
        {
            if (mCollisionFlags == 8)
                return false;

            bool foundCollision = false;

            if (mType == THCollidableType.MULTI)
            {
                foreach (THCollidable collidable in mChildCollidables)
                {
                    if (collidable.ComputeAOERayCollision(ref ray, resultsList, hitCharacter))
                        foundCollision = true;
                }
            }
            else
            {
                RectangleF boundingRect = CreateBoundingRect();
                Vector2 nextPos;
                float? result = ray.IntersectsAny(boundingRect, false, out nextPos);
                // A hit needs a result that is present and not negative.
                if (result.HasValue && result.Value >= 0)
                {
                    // Only the position, the supplied character and this shape's flags are set;
                    // the source flags stay at their default.
                    THCollisionResults results = new THCollisionResults();

                    foundCollision = true;
                    results.mCollisionPos = GetCenter();
                    results.mCharacter = hitCharacter;
                    results.mTargetFlags = mCollisionFlags;
                    resultsList.Add(results);
                }
            }

            return foundCollision;
        }

        /// <summary>
        /// results.mIntersectionPoint holds the best distance so far and serves as both the cut-off
        /// and the output, so the caller's starting value limits which hits can be accepted.
        /// </summary>
        public bool ComputeDeepestRayCollision(ref THRay ray, ref THCollisionResults results)
        {
            if (mCollisionFlags == 8)
                return false;

            bool foundCollision = false;

            if( mType == THCollidableType.MULTI )
            {
                for (int i = 0; i < mChildCollidables.Length; ++i)
                {
                    THCollidable collidable = mChildCollidables[i];
                    // Children are tested in order against the shared results. A later child
                    // replaces an earlier one only when it is at least as close, and the index of
                    // the last accepted child is recorded.
                    if (collidable.ComputeDeepestRayCollision(ref ray, ref results))
                    {
                        results.mMultiCollidableIndex = i;
                        foundCollision = true;
                    }
                }
            }
            else
            {
                RectangleF boundingRect = CreateBoundingRect();
                Vector2 nextPos;
                float? result = ray.IntersectsAny(boundingRect, false, out nextPos);
                if (result.HasValue 
                    && result.Value >= 0 )
                {
                    Vector2 intersectionPoint = ray.mStartPoint + ray.mDirection * result.Value;
                    // The stored distance is to the midpoint between the entry point and the shape
                    // center, capped at the ray length, and hits are compared by it.
                    Vector2 midpoint = (intersectionPoint + mCenter) * 0.5f;
                    float distanceToMidpoint = (midpoint - ray.mStartPoint).Length();
                    // Example: a ray from (0, 0) with direction (1, 0) and length 10 that enters
                    // the box at distance 4, with the center at (6, 0), gives midpoint (5, 0) and
                    // endPos 5. A midpoint 12 away would be capped at 10.
                    float endPos = Math.Min(distanceToMidpoint, ray.mLength);

                    // Less-or-equal, so an equally close later hit replaces the earlier one.
                    if (endPos <= results.mIntersectionPoint)
                    {
                        foundCollision = true;
                        results.mIntersectionPoint = endPos;
                        results.mTargetFlags = mCollisionFlags;
                    }
                }
            }

            return foundCollision;
        }

        /// <summary>
        /// Selects which geometry the other fields describe and which branch every test takes.
        /// </summary>
        public THCollidableType mType;
        /// <summary>
        /// Copied into collision results, and the collision methods compare it with 8 and test its
        /// 2 bit.
        /// </summary>
        public uint mCollisionFlags;
        public string mName;
        /// <summary>
        /// mExtents is the full width and height, not half. For a circle it is the diameter, and
        /// for an ORIENTEDRECTANGLE it is the size before rotation.
        /// </summary>
        public Vector2 mCenter, mExtents;
        /// <summary>
        /// Used only by MULTI, and null for the other types as they are constructed.
        /// </summary>
        public THCollidable[] mChildCollidables;
        public float mRadius;
        /// <summary>
        /// Rotation in radians, read only when mType is ORIENTEDRECTANGLE.
        /// </summary>
        public float mAngle;
    }
}
