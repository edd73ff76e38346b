/*
 * Base for one layer of a room background. It holds the layer's data, a world position starting at
 * the data's offset, a separate screen-space position, and the blend state and alpha used when
 * drawing. Update moves both positions by their velocities per elapsed frame. Subclasses override
 * Draw, Shutdown and DrawCellularAutomata, which do nothing here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace WelveRex
{
	internal class THBackground
	{
		protected THBackgroundData mBackgroundData;
		protected Vector2 mPosition;
		protected Vector2 mScreenPosition;
		protected BlendState mBlendState = BlendState.NonPremultiplied;
		protected float mAlpha = 1f;
		public THBackground(THBackgroundData backgroundData)
		{
			this.mBackgroundData = backgroundData;
			this.mPosition = backgroundData.mOffset;
			this.mScreenPosition = backgroundData.mScreenOffset;
			this.mBlendState = THUtil.GetBlendState(backgroundData.mRenderType);
		}

		public virtual void Shutdown()
		{
		}

		public THBackgroundData GetBackgroundData()
		{
			return this.mBackgroundData;
		}

		public THRenderLayer GetLayer()
		{
			return this.mBackgroundData.mLayer;
		}

		internal void SetAlpha(float alpha)
		{
			this.mAlpha = alpha;
		}

		public Vector2 GetPosition()
		{
			return this.mPosition;
		}

		internal void SetPosition(Vector2 position)
		{
			this.mPosition = position;
		}

		public virtual void Update(float elapsedFrames, THCamera camera)
		{
			// Velocities are per frame, so 2 elapsed frames at velocity (3, 0) move the background
			// 6 pixels right.
			this.mPosition += this.mBackgroundData.mVelocity * elapsedFrames;
			this.mScreenPosition += this.mBackgroundData.mScreenVelocity * elapsedFrames;
			// With bounds on, only the world position is clamped to the min/max range; the screen
			// position moves freely.
			if (this.mBackgroundData.mEnableBounds)
			{
				if (this.mPosition.X < this.mBackgroundData.mMinX)
				{
					this.mPosition.X = this.mBackgroundData.mMinX;
				}
				else
				{
					if (this.mPosition.X > this.mBackgroundData.mMaxX)
					{
						this.mPosition.X = this.mBackgroundData.mMaxX;
					}
				}
				if (this.mPosition.Y < this.mBackgroundData.mMinY)
				{
					this.mPosition.Y = this.mBackgroundData.mMinY;
				}
				else
				{
					if (this.mPosition.Y > this.mBackgroundData.mMaxY)
					{
						this.mPosition.Y = this.mBackgroundData.mMaxY;
					}
				}
			}
		}

		public virtual void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
		{
		}

		public virtual void DrawCellularAutomata(SpriteBatch spriteBatch)
		{
		}
	}
}
