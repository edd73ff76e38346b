using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// A Game of Life on a wrapping width x height grid, stepped on the CPU and handed to the
    /// shaders as a texture (CellularAutomataTexture, sized CellularAutomataSize): live cells white,
    /// dead cells black. stepRate is generations per frame (1/11 steps every 11 frames); density is
    /// the share of cells seeded alive on a reset.
    /// </summary>
    class THCellularAutomataRenderer
    {
        int mWidth;
        int mHeight;
        float mStepRate;
        float mDensity;
        float mStepFrames;
        bool[] mCells;
        bool[] mNextCells;
        Color[] mPixels;
        Texture2D mTexture;
        bool mResetScheduled;
        bool mDirty;
        THFastRandom mRandom = new THFastRandom();

        public THCellularAutomataRenderer(GraphicsDeviceManager deviceManager, ContentManager content, int width, int height, float stepRate, float density)
        {
            mWidth = width;
            mHeight = height;
            mStepRate = stepRate;
            mDensity = density;
            mCells = new bool[width * height];
            mNextCells = new bool[width * height];
            mPixels = new Color[width * height];
            mTexture = new Texture2D(deviceManager.GraphicsDevice, width, height, false, SurfaceFormat.Color);
            Reset();
        }

        public int GetWidth()
        {
            return mWidth;
        }

        public int GetHeight()
        {
            return mHeight;
        }

        public Texture2D GetTexture()
        {
            return mTexture;
        }

        /// <summary>
        /// The grid is reseeded on the next Update, so a room entered mid-frame starts fresh.
        /// </summary>
        internal void ScheduleReset()
        {
            mResetScheduled = true;
        }

        void Reset()
        {
            for (int i = 0; i < mCells.Length; i++)
            {
                mCells[i] = mRandom.NextDouble() < mDensity;
            }
            mStepFrames = 0;
            mDirty = true;
        }

        public void Update(float elapsedFrames)
        {
            if (mResetScheduled)
            {
                mResetScheduled = false;
                Reset();
            }

            mStepFrames += elapsedFrames * mStepRate;
            while (mStepFrames >= 1.0f)
            {
                mStepFrames -= 1.0f;
                Step();
            }
        }

        /// <summary>
        /// One generation: a live cell with 2 or 3 live neighbours lives on, a dead one with exactly
        /// 3 comes alive. The edges wrap.
        /// </summary>
        void Step()
        {
            for (int y = 0; y < mHeight; y++)
            {
                for (int x = 0; x < mWidth; x++)
                {
                    int neighbours = 0;
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int ny = (y + dy + mHeight) % mHeight;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            if ((dx != 0 || dy != 0) && mCells[ny * mWidth + (x + dx + mWidth) % mWidth])
                            {
                                neighbours++;
                            }
                        }
                    }
                    int i = y * mWidth + x;
                    mNextCells[i] = neighbours == 3 || (neighbours == 2 && mCells[i]);
                }
            }

            bool[] swap = mCells;
            mCells = mNextCells;
            mNextCells = swap;
            mDirty = true;
        }

        /// <summary>
        /// Uploads the grid when it changed. It runs before the frame's drawing, so the shaders read
        /// the current generation.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (mDirty)
            {
                for (int i = 0; i < mCells.Length; i++)
                {
                    mPixels[i] = mCells[i] ? Color.White : Color.Black;
                }
                mTexture.SetData(mPixels);
                mDirty = false;
            }
        }

        internal void Shutdown()
        {
            mTexture.Dispose();
        }
    }
}
