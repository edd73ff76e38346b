/*
 * Treats a row of sprites as one chain hung from this sprite's position and moves them together as
 * a single sprite. Every link index must be filled through SetSprite before Update, Draw or the
 * pass-through setters run, because they read each link. A unidirectional chain drags each link
 * after the one before it. A bidirectional chain runs a Verlet step and then five passes of
 * distance constraints from the root outward. Both gather the links' world collisions into one
 * multi-part collidable. Flip, time stretch, lock-to-beat and collision flags set on the chain
 * pass to every link.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    class THSpriteChain : THBaseSprite
    {
        // We could do more or less constraint iterations, but this seems good for now.
        private const float NUM_CONSTRAINT_ITERATIONS = 5;

        /// <summary>
        /// One link per slot, ordered from the root outward; the constructor fixes the count.
        /// </summary>
        private THSpriteChainLink[] mLinks;
        private THSpriteChainType mChainType = THSpriteChainType.UNIDIRECTIONAL;

        /// <summary>
        /// Holds one child collision per link at the same index, refreshed by
        /// UpdateCollisionBounds.
        /// </summary>
        private THCollidable mWorldCollisionBounds = null;

        private float mGravity = .75f;
        private float mDrag = 1;
        
        public THSpriteChain(Vector2 rootPos, 
                             THSpriteChainType chainType,
                             int numLinks)
        {
            mPosition = rootPos;
            mLinks = new THSpriteChainLink[numLinks];
            mChainType = chainType;
            mWorldCollisionBounds = new THCollidable(THCollidableType.MULTI, numLinks); 
        }

        /// <summary>
        /// The link's rest distance is the length of the offset, so (3, 4) gives 5. Index 0 is
        /// placed at the root plus the offset, and any later index at the previous link's position
        /// plus the offset, so links must be set in increasing order; index 2 needs link 1 already
        /// in place.
        /// </summary>
        public THSpriteChainLink SetSprite(THBaseSprite sprite, Microsoft.Xna.Framework.Vector2 linkOffset, int index)
        {
            THSpriteChainLink newLink = new THSpriteChainLink(this, sprite, linkOffset.Length());

            if (index >= 1)
            {
                Vector2 prevLinkPos = mLinks[index - 1].mSprite.GetPosition();
                Vector2 spriteLinkPos = prevLinkPos + linkOffset;
                sprite.SetPosition(spriteLinkPos);
            }
            else
            {
                // Set the initial position of the sprite.
                Vector2 newPos = mPosition + linkOffset;
                sprite.SetPosition(newPos);
            }

            mLinks[index] = newLink;
            return newLink;
        }

        public override void SetSpriteCollisionFlags(THSpriteCollisionFlags flags)
        {
            for (int i = 0; i < mLinks.Length; i++)
                mLinks[i].mSprite.SetSpriteCollisionFlags(flags);

            base.SetSpriteCollisionFlags(flags);
        }

        #region Collidable
        
        internal void UpdateCollisionBounds()
        {
            for (int i = 0; i < mLinks.Length; ++i)
                mWorldCollisionBounds.SetChildCollision(i, mLinks[i].mSprite.GetWorldCollisionBounds());
        }

        public override THCollidable GetWorldCollisionBounds()
        {
            return mWorldCollisionBounds;
        }

        /// <summary>
        /// Builds a fresh copy of the world bounds shifted by minus the chain position, leaving the
        /// stored world bounds untouched. A part at (110, 50) on a chain at (100, 40), for example,
        /// becomes (10, 10).
        /// </summary>
        public override THCollidable GetLocalCollisionBounds()
        {
            THCollidable localCollisions = new THCollidable(THCollidableType.MULTI);
            localCollisions.CopyFrom(mWorldCollisionBounds);
            localCollisions.Translate(mPosition * -1);

            return localCollisions;
        }
        #endregion
        
        /// <summary>
        /// Each link is placed one rest distance further along straightenVec than the last. With
        /// distances 5 and 5 and a vector of (1, 0), links land at root + (5, 0) and root + (10,
        /// 0); a non-unit vector scales every gap by its length.
        /// </summary>
        internal void  Straighten(Vector2 straightenVec)
        {
            Vector2 newLinkPos = mPosition;

            for (int i = 0; i < mLinks.Length; ++i)
            {
                newLinkPos += straightenVec * mLinks[i].mDistanceFromParent;
                mLinks[i].mSprite.SetPosition(newLinkPos);
            }

            UpdateCollisionBounds();
        }

        internal void SetGravity(float gravity)
        {
            mGravity = gravity;
        }

        public float GetGravity()
        {
            return mGravity;
        }

        internal void SetDrag(float drag)
        {
            mDrag = drag;
        }

        public float GetDrag()
        {
            return mDrag;
        }

        public int GetSpriteCount()
        {
            return mLinks.Length;
        }

        public THBaseSprite GetSprite(int index)
        {
            return mLinks[index].mSprite;
        }

        public THSpriteChainLink GetLink(int index)
        {
            return mLinks[index];
        }

        public override void SetTimeStretch(float stretch)
        {
            base.SetTimeStretch(stretch);
            foreach (THSpriteChainLink link in mLinks)
                link.mSprite.SetTimeStretch(stretch);
        }

        public override void SetFlip(SpriteEffects flip)
        {
            base.SetFlip(flip);
            foreach (THSpriteChainLink link in mLinks)
                link.mSprite.SetFlip(flip);
        }

        public override void SetLockToBeat(bool onoff)
        {
            base.SetLockToBeat(onoff);
            foreach (THSpriteChainLink link in mLinks)
                link.mSprite.SetLockToBeat(onoff);
        }

        /// <summary>
        /// Returns the visual bounds of this sprite in world coordinates.
        /// </summary>
        public override RectangleF GetVisualBounds()
        {
            // Starts from the first link's bounds and grows the union from there, so this needs at
            // least one link.
            RectangleF bounds = mLinks[0].mSprite.GetVisualBounds();
            for (int i = 1; i < mLinks.Length; ++i)
                bounds = RectangleF.Union(mLinks[i].mSprite.GetVisualBounds(), bounds);

            return bounds;
        }

        #region Updating

        /// <summary>
        /// Updates the chain, the start sprite will be fashioned after the 
        /// given root postion. Each additional sprite will find their offset from
        /// the previous sprite.
        /// </summary>
        private void UpdateUnidirectional(Vector2 newRootPos, float elapsedFrames)
        {
            THSpriteChainLink prevLink = mLinks[0];
            prevLink.UpdateUnidirectional(newRootPos, elapsedFrames);

            for (int i = 1; i < mLinks.Length; ++i)
            {
                THSpriteChainLink link = mLinks[i];
                link.UpdateUnidirectional(prevLink.mSprite.GetPosition(), elapsedFrames);

                prevLink = link;
            }
        }

        /// <summary>
        /// Verlet moves every link first. Each constraint pass then pulls links back toward their
        /// rest distances, starting at the root and working out to the tip. Repeating the pass five
        /// times lets each correction spread along the whole chain.
        /// </summary>
        private void UpdateBidirectional(Vector2 newRootPos, float elapsedFrames)
        {
            for (int i = 0; i < mLinks.Length; ++i)
                mLinks[i].Verlet(elapsedFrames);

            for (int j = 0; j < NUM_CONSTRAINT_ITERATIONS; ++j)
            {
                THSpriteChainLink prevLink = mLinks[0];
                THSpriteChainLink.Constrain(newRootPos, prevLink);

                for (int i = 1; i < mLinks.Length; ++i)
                {
                    THSpriteChainLink link = mLinks[i];
                    THSpriteChainLink.Constrain(prevLink, link);

                    prevLink = link;
                }
            }

            // Sprites are moved only after all passes, so they take the final constrained
            // positions.
            for (int i = 0; i < mLinks.Length; ++i)
                mLinks[i].UpdateSprite(elapsedFrames);
        }

        public override void Update(float elapsedFrames)
        {
            // An empty chain skips movement but still refreshes its collision and runs the base
            // update.
            if (mLinks.Length > 0)
            {
                switch (mChainType)
                {
                    case THSpriteChainType.UNIDIRECTIONAL:
                        UpdateUnidirectional(mPosition, elapsedFrames);
                        break;
                    case THSpriteChainType.BIDIRECTIONAL:
                        UpdateBidirectional(mPosition, elapsedFrames);
                        break;
                }
            }

            // Collision is gathered after movement, so it matches this frame's link positions.
            UpdateCollisionBounds();
            base.Update(elapsedFrames);
        }
        #endregion

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Links are drawn root to tip, and only while the chain itself is visible.
            if (mVisible)
            {
                foreach (THSpriteChainLink link in mLinks)
                {
                    link.mSprite.Draw(spriteBatch);
                }
            }

            base.Draw(spriteBatch);
        }
    }
}
