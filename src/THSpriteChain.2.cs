/*
 * A sprite made of a chain of linked child sprites hanging from a root position. Each frame the
 * links follow the root either one after another (unidirectional) or through Verlet integration
 * plus repeated distance constraints (bidirectional). The chain's world collision is a multi-part
 * collidable with one child per link, refreshed after each move. Visual, flip, beat-lock and
 * time-stretch settings are forwarded to every link sprite. All link slots must be filled through
 * SetSprite before the chain is updated, drawn or given flags.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace WelveRex
{
    internal class THSpriteChain : THBaseSprite
    {
        #region Data Members and Constructor

        private const float NUM_CONSTRAINT_ITERATIONS = 5;

        /// <summary>
        /// Fixed length set by the constructor; slots stay null until SetSprite fills them.
        /// </summary>
        THSpriteChainLink[] mLinks;
        THSpriteChainType mChainType;
        float mGravity = 0.75f;
        float mDrag = 1f;

        //Cache world space collision bounds.
        THCollidable mWorldCollisionBounds;

        public THSpriteChain(Vector2 rootPos, THSpriteChainType chainType, int numLinks)
        {
            mPosition = rootPos;
            mLinks = new THSpriteChainLink[numLinks];
            mChainType = chainType;
            mWorldCollisionBounds = new THCollidable(THCollidableType.MULTI, numLinks);
        }

        #endregion

        #region Link Association

        /// <summary>
        /// The link's rest distance is the length of the offset. For index above 0, the parent slot
        /// must already be filled, because the sprite is placed relative to the parent sprite's
        /// position. For example, root (0,0) with offsets (0,4) and (0,4) places the links at (0,4)
        /// and (0,8).
        /// </summary>
        public THSpriteChainLink SetSprite(THBaseSprite sprite, Vector2 linkOffset, int index)
        {
            THSpriteChainLink link = new THSpriteChainLink(this, sprite, linkOffset.Length());

            //If the sprite is the first in the chain, add the link's offset to the root position.
            if (index == 0)
            {
                Vector2 spritePos = mPosition + linkOffset;
                sprite.SetPosition(spritePos);
            }
            //Otherwise add it to the position of the parent sprite.
            else
            {
                int parentIndex = index - 1;
                Vector2 spritePos = mLinks[parentIndex].mSprite.GetPosition() + linkOffset;
                sprite.SetPosition(spritePos);
            }

            mLinks[index] = link;
            return link;
        }

        #endregion

        #region Flags

        public override void SetSpriteCollisionFlags(THSpriteCollisionFlags flags)
        {
            for (int i = 0; i < mLinks.Length; i++)
            {
                mLinks[i].mSprite.SetSpriteCollisionFlags(flags);
            }

            base.SetSpriteCollisionFlags(flags);
        }

        #endregion

        #region Cache Collision Bounds

        internal void UpdateCollisionBounds()
        {
            for (int i = 0; i < mLinks.Length; i++)
            {
                // Each link's world bounds go into the matching child slot, so slot i always
                // belongs to link i.
                mWorldCollisionBounds.SetChildCollision(i, mLinks[i].mSprite.GetWorldCollisionBounds());
            }
        }

        public override THCollidable GetWorldCollisionBounds()
        {
            return mWorldCollisionBounds;
        }

        public override THCollidable GetLocalCollisionBounds()
        {
            // Works on a copy, so the cached world bounds are not moved by the translation.
            THCollidable collidable = new THCollidable(THCollidableType.MULTI);
            collidable.CopyFrom(mWorldCollisionBounds);

            //Translate the collision based on the inverse of the root position (transform from world to local space)
            collidable.Translate(mPosition * -1);

            return collidable;
        }

        #endregion

        #region Straighten

        /// <summary>
        /// Lays the links out in a straight line from the root, each one its rest distance further
        /// along straightenVec. With a unit vector (1,0) and distances 3 and 5 from root (10,10),
        /// the links go to (13,10) and (18,10). A vector that is not unit length scales the
        /// spacing.
        /// </summary>
        internal void Straighten(Vector2 straightenVec)
        {
            Vector2 originPos = mPosition;

            for (int i = 0; i < mLinks.Length; i++)
            {
                originPos += straightenVec * mLinks[i].mDistanceFromParent;
                mLinks[i].mSprite.SetPosition(originPos);
            }

            UpdateCollisionBounds();
        }

        #endregion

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
            {
                link.mSprite.SetTimeStretch(stretch);
            }
        }

        public override void SetFlip(SpriteEffects flip)
        {
            base.SetFlip(flip);
            foreach (THSpriteChainLink link in mLinks)
            {
                link.mSprite.SetFlip(flip);
            }
        }

        public override void SetLockToBeat(bool onoff)
        {
            base.SetLockToBeat(onoff);
            foreach (THSpriteChainLink link in mLinks)
            {
                link.mSprite.SetLockToBeat(onoff);
            }
        }

        /// <summary>
        /// Merges the bounds of every link, starting from the first, so at least one link is
        /// required.
        /// </summary>
        public override RectangleF GetVisualBounds()
        {
            RectangleF bounds = mLinks[0].mSprite.GetVisualBounds();
            for (int i = 1; i < mLinks.Length; i++)
            {
                bounds = RectangleF.Union(mLinks[i].mSprite.GetVisualBounds(), bounds);
            }

            return bounds;
        }

        #region Update

        /// <summary>
        /// Each link follows the sprite position of the link before it, and the first link follows
        /// the root. Links are updated in order, so each link sees its parent's already-updated
        /// position.
        /// </summary>
        void UpdateUnidirectional(Vector2 newRootPos, float elapsedFrames)
        {
            THSpriteChainLink prevLink = mLinks[0];
            prevLink.UpdateUnidirectional(newRootPos, elapsedFrames);

            for (int i = 1; i < mLinks.Length; i++)
            {
                THSpriteChainLink currLink = mLinks[i];
                currLink.UpdateUnidirectional(prevLink.mSprite.GetPosition(), elapsedFrames);
                prevLink = currLink;
            }
        }

        /// <summary>
        /// Every link is first moved by Verlet integration. Then five passes pull the first link
        /// toward the root and each following link toward its parent, root outward, so the
        /// distances converge. Sprites are updated only after all passes.
        /// </summary>
        void UpdateBidirectional(Vector2 newRootPos, float elapsedFrames)
        {
            for (int i = 0; i < mLinks.Length; i++)
            {
                THSpriteChainLink link = mLinks[i];
                link.Verlet(elapsedFrames);
            }

            for (int i = 0; i < NUM_CONSTRAINT_ITERATIONS; i++)
            {
                THSpriteChainLink prevLink = mLinks[0];

                THSpriteChainLink.Constrain(newRootPos, prevLink);

                for (int j = 1; j < mLinks.Length; j++)
                {
                    THSpriteChainLink currentLink = mLinks[j];
                    THSpriteChainLink.Constrain(prevLink, currentLink);

                    prevLink = currentLink;
                }
            }

            for (int i = 0; i < mLinks.Length; i++)
            {
                mLinks[i].UpdateSprite(elapsedFrames);
            }
        }

        public override void Update(float elapsedFrames)
        {
            // An empty chain skips simulation, but its collision bounds are still refreshed and
            // the base update still runs.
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

            UpdateCollisionBounds();
            base.Update(elapsedFrames);
        }

        #endregion

        #region Draw

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Link sprites are drawn only while the chain is visible, in chain order, so later
            // links are drawn over earlier ones.
            if (mVisible)
            {
                foreach (THSpriteChainLink link in mLinks)
                {
                    link.mSprite.Draw(spriteBatch);
                }
            }

            base.Draw(spriteBatch);
        }

        #endregion
    }
}
