/*
 * Recursive tree of laser segments forming a branching beam. Each node owns one THLaser and, while
 * branchLevel is above zero, numChildren child nodes one level lower. RebuildTree lays out the
 * tree from a root start with randomized branch angles and records each node's distance from the
 * root. Update then reveals the tree like a travelling beam, showing on each segment only the part
 * between startDistance and endDistance, measured along the path from the root.
 * SetVisibleRecursive, SetColor, Draw and Shutdown apply their operation to every node.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THVoranjLaser
    {
        private const float ANGLE_MIN = 0.0f;
        private const float ANGLE_MAX = MathHelper.Pi * 0.125f;

        public const float CHILD_LENGTH = 48;
        public const float ROOT_LENGTH = 16;

        public THLaser mLaser;

        public THVoranjLaser[] mChildren;
        private THVoranjLaser mParent;

        private int mBranchLevel;

        public float mAngle;
        public float mLength;
        public float mAccumulatedLength;

        private Vector2 mStartPos;
        private Vector2 mEndPos;

        public THVoranjLaser(
            THVoranjLaser parent, int branchLevel, int numChildren,
            THWeapon weapon, 
            ContentManager content, 
            Texture2D laserTexture, 
            float width,
            THSpriteData spriteData, 
            Texture2D spriteTexture,
            string impactAnimation)
        {
            mParent = parent;
            mLaser = new THLaser(weapon, content, laserTexture, 5, spriteData, spriteTexture, impactAnimation);

            mLaser.SetImpactColor(new Color(138, 255, 103));
            mLaser.SetRenderType(THRenderType.Alpha);

            mBranchLevel = branchLevel;
            
            if (branchLevel > 0)
            {
                // With branchLevel 2 and 2 children per node, the tree has 1 + 2 + 4 = 7 nodes,
                // each with its own laser.
                mChildren = new THVoranjLaser[numChildren];

                for (int i = 0; i < numChildren; ++i)
                {
                    mChildren[i] = new THVoranjLaser( 
                        this, mBranchLevel - 1, numChildren,
                        weapon, content, laserTexture, width, spriteData, spriteTexture, impactAnimation);
                }
            }
        }

        internal void Shutdown()
        {
            mLaser.Shutdown();

            if (mChildren != null)
            {
                for (int i = 0; i < mChildren.Length ; ++i)
                {
                    mChildren[i].Shutdown();
                }
            }
        }

        internal void RebuildTree(Vector2 startPos, float angle, float length, THCharacter character)
        {
            mAngle = angle;
            mLength = length;
            // Distance from the root start to this node's end. The parent's value is already set,
            // because RebuildTree runs on a parent before recursing into its children.
            mAccumulatedLength = length;

            mStartPos = startPos;
            if (mParent != null)
            {
                mAccumulatedLength += mParent.mAccumulatedLength;
            }

            mEndPos = new Vector2( (float)Math.Cos( angle ) * length, (float)Math.Sin( angle ) * length );
            mEndPos += startPos;

            mLaser.SetStartPos(startPos);
            mLaser.SetEndPos( mEndPos );
            // Layout leaves every laser hidden; Update decides which parts are shown.
            mLaser.SetVisible( false );

            if (mChildren != null)
            {
                bool positive = false;
                foreach (THVoranjLaser child in mChildren)
                {
                   
                    // Each child gets a random offset of 0 to π/8 from this node's angle. The
                    // offset is added for the first child and subtracted for the second,
                    // alternating after that, and the child's length is fixed at CHILD_LENGTH.
                    float angOffset = MathHelper.Lerp(ANGLE_MIN, ANGLE_MAX, (float)character.GetRandom().NextDouble());
                    if (positive)
                    {
                        angOffset = -angOffset;
                    }
                    positive = !positive;

                    angOffset += mAngle;

                    child.RebuildTree(mEndPos, angOffset, CHILD_LENGTH, character);
                }
            }
        }

        internal void SetVisibleRecursive(bool onoff)
        {
            mLaser.SetVisible(onoff);
            if (mChildren != null)
            {
                foreach (THVoranjLaser child in mChildren)
                {
                    child.SetVisibleRecursive(onoff);
                }
            }
        }

        internal void SetColor(Color color)
        {
            mLaser.SetColor(color);
            if (mChildren != null)
            {
                foreach (THVoranjLaser child in mChildren)
                {
                    child.SetColor(color);
                }
            }
        }

        internal void Update(float elapsedFrames, THCharacter character, float startDistance, float endDistance)
        {
            float ascendDistance = 0;
            
            if (mParent != null)
            {
                // Distance from the root start to this node's start.
                ascendDistance = mParent.mAccumulatedLength;
            }
            
            bool skipChildren = false;

            // If the front of the beam has not reached this segment, the segment and its subtree
            // are skipped this frame. Only this node's laser is hidden; the children keep whatever
            // visibility they had.
            if (endDistance > ascendDistance)
            {
                mLaser.SetStartPos(mStartPos);

                float remainingPush = endDistance - ascendDistance;
                remainingPush = Math.Min(remainingPush, mLength);
                
                // The end is pushed to the beam front, capped at the segment length and kept at
                // least 1 long. With ascend 16, length 48 and endDistance 40, the laser runs 24
                // units.
                remainingPush = Math.Max(remainingPush, 1);
                Vector2 newEndPos = mStartPos + new Vector2((float)Math.Cos(mAngle) * remainingPush, (float)Math.Sin(mAngle) * remainingPush);
                mLaser.SetEndPos(newEndPos);
                mLaser.Update(elapsedFrames, character);
                // When the laser reports surface contact, the children are not updated, so
                // branches past a hit do not advance.
                skipChildren = mLaser.GetSurfaceContact();

                if (startDistance <= mAccumulatedLength)
                {
                    // The back of the beam trims the segment start. With ascend 16 and
                    // startDistance 30, the start moves 14 units along the segment; once
                    // startDistance passes this node's end, the segment is hidden.
                    float trouserPull = startDistance - ascendDistance;
                    if (trouserPull > 0 && trouserPull < mLaser.GetLength())
                    {
                        Vector2 newStartPos = mStartPos + new Vector2((float)Math.Cos(mAngle) * trouserPull, (float)Math.Sin(mAngle) * trouserPull);
                        mLaser.SetStartPos(newStartPos);
                        mLaser.SetEndPos(newEndPos);
                    }
                    mLaser.SetVisible(true);
                }
                else
                {
                    mLaser.SetVisible(false);
                }
            }
            else
            {
                mLaser.SetVisible(false);
                return;
            }

            if (mChildren != null && !skipChildren)
            {
                foreach (THVoranjLaser child in mChildren)
                {
                    child.Update(elapsedFrames, character, startDistance, endDistance);
                }
            }
        }

        internal void Draw(SpriteBatch spriteBatch, THCamera camera)
        {
            mLaser.Draw(
                spriteBatch,
                THGame.mGame.GraphicsDevice,
                camera);

            if (mChildren != null)
            {
                foreach (THVoranjLaser child in mChildren)
                {
                    child.Draw(spriteBatch, camera);
                }
            }
        }
    }
}
