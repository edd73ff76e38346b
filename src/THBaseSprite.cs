using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	/// <summary>
	/// This is a base class for objects that can potentially draw themselves.
	/// </summary>
	abstract class THBaseSprite
	{
		/// <summary>
		/// Both names start null. IsPlaying requires an animation name to have been set first.
		/// </summary>
		public THBaseSprite()
		{
			mCurrentAnimationName = null;
			mQueuedAnimationName = null;
		}

		public virtual void SetTimeStretch(float stretch)
		{
			mTimeStretch = stretch;
		}

		/// <summary>
		/// This function returns whether or not the object is finished with its lifetime.
		/// </summary>
		/// <returns>True if finished, false otherwise.</returns>
		public bool IsFinished()
		{
			return mIsFinished;
		}

		/// <summary>
		/// This function gets the origin of the sprite (where it is centered on the position).
		/// </summary>
		/// <returns></returns>
		public virtual Vector2 GetOrigin()
		{
			return new Vector2(0, 0);
		}

		/// <summary>
		/// This function gets the camera follow offset of the object.
		/// </summary>
		/// <returns></returns>
		public Vector2 GetCameraFollowOffset()
		{
			return mCameraFollowOffset;
		}

		internal void SetCameraFollowOffset(Vector2 offset)
		{
			mCameraFollowOffset = offset;
		}

		/// <summary>
		/// This function returns the bounds representing the object's visual appearance.
		/// </summary>
		/// <returns></returns>
		public virtual RectangleF GetVisualBounds()
		{
			// The base gives an empty rectangle at the position. Sprites with a visual size
			// override this.
			RectangleF bounds = new RectangleF();
			bounds.Offset(mPosition.X, mPosition.Y);
			return bounds;
		}

		public virtual RectangleF GetVisualBoundsOffset()
		{
			return new RectangleF();
		}

		public virtual THCollidable GetWorldCollisionBounds()
		{
			return new THCollidable();
		}

		public virtual THCollidable GetLocalCollisionBounds()
		{
			return new THCollidable();
		}

		public virtual void SetSpriteCollisionFlags(THSpriteCollisionFlags flags)
		{
		}

		public virtual int GetNumAttachmentPoints()
		{
			return 0;
		}

		public virtual Vector2 GetAttachmentOffset(int index)
		{
			return Vector2.Zero;
		}

		public virtual Vector2 GetAttachmentPoint(int index)
		{
			// Every index and name resolves to the sprite position unless a subclass overrides it.
			return mPosition;
		}

		public virtual int GetAttachmentIndex(string name)
		{
			return 0;
		}

		public virtual Vector2 GetAttachmentPoint(string aName)
		{
			return mPosition;
		}

		public virtual int GetNumAttachedSprites()
		{
			return 0;
		}

		public virtual THBaseSprite GetAttachedSprite(int index)
		{
			return null;
		}

		public virtual void DetachSprites()
		{
		}

		/// <summary>
		/// The members below belong to frame-based sprites (THSprite); the base has no frames,
		/// children or texture, so it attaches nothing and returns null.
		/// </summary>
		internal virtual void AttachSprite(THBaseSprite sprite, int index)
		{
		}

		public virtual THSpriteAnimation GetCurrentAnimation()
		{
			return null;
		}

		public virtual THSpriteData GetSpriteData()
		{
			return null;
		}

		public virtual Texture2D GetTexture()
		{
			return null;
		}

		public virtual void SetPosition(Vector2 position)
		{
			mPosition = position;
		}

		/// <summary>
		/// This function gets the position of the object.
		/// </summary>
		/// <returns></returns>
		public Vector2 GetPosition()
		{
			return mPosition;
		}

		internal void SetVisualOffset(Vector2 visualOffset)
		{
			mVisualOffset = visualOffset;
		}

		public Vector2 GetVisualPosition()
		{
			// The visual offset affects only this value. GetPosition and the attachment points
			// ignore it.
			return mPosition + mVisualOffset;
		}

		public virtual void SetAngle(float radians)
		{
			mAngle = radians;
		}

		public float GetAngle()
		{
			return mAngle;
		}

		/// <summary>
		/// Sprites without aiming always report H.
		/// </summary>
		public virtual THAimingDirs GetEffectiveAimingDir()
		{
			return THAimingDirs.H;
		}

		public virtual void SetFlip(SpriteEffects flip)
		{
			mFlip = flip;
		}

		public SpriteEffects GetFlip()
		{
			return mFlip;
		}

		/// <summary>
		/// Only Right is unflipped; every other facing flips horizontally.
		/// </summary>
		internal void SetFacing(THFacingDirs aFacing)
		{
			if (aFacing == THFacingDirs.Right)
				SetFlip(SpriteEffects.None);
			else
				SetFlip(SpriteEffects.FlipHorizontally);
		}

		public virtual THRenderType GetRenderType()
		{
			return THRenderType.Alpha;
		}

		internal void SetVisible(bool visible)
		{
			mVisible = visible;
		}

		public bool GetVisible()
		{
			return mVisible;
		}

		public virtual void SetTint(Vector4 tint)
		{
			// Components are expected in the 0 to 1 range.
			mTint = new Color(tint);
		}

		public virtual void SetTint(Color color)
		{
			mTint = color;
		}

		public Color GetTint()
		{
			return mTint;
		}

		public virtual void SetScale(Vector2 scale)
		{
			mScale = scale;
		}

		internal void SetPaused(bool onoff)
		{
			mPaused = onoff;
		}

		public bool GetPaused()
		{
			return mPaused;
		}

		public virtual void SetLockToBeat(bool onoff)
		{
			mLockToBeat = onoff;
		}

		public bool GetLockToBeat()
		{
			return mLockToBeat;
		}

		internal void SetBeatOffset(float offset)
		{
			mBeatOffset = offset;
		}


		public string GetCurrentAnimationName()
		{
			return mCurrentAnimationName;
		}

		/// <summary>
		/// The base only records the name. THAimingSprite's override throws for unknown roots.
		/// </summary>
		public virtual void PlayAnimation(string rootName, bool restart = true)
		{
			mCurrentAnimationName = rootName;
		}

		public virtual void RestartAnimation()
		{ }

		public virtual int GetFrameIndex()
		{
			return 0;
		}

		public virtual void SetFrameIndex(int index)
		{ }

		public virtual int GetKeyFrameCount()
		{
			return 0;
		}

		public virtual float GetDuration()
		{
			return 0.0f;
		}

		public virtual int GetPreviousFrameIndex()
		{
			return 0;
		}

		/// <summary>
		/// Only records the name and frame; nothing in this class plays them.
		/// </summary>
		internal void QueueAnimation(string rootName, int frame = 0)
		{
			mQueuedAnimationName = rootName;
			mQueuedAnimationFrame = frame;
		}

		public string GetQueuedAnimationName()
		{
			return mQueuedAnimationName;
		}

		public int GetQueuedAnimationFrame()
		{
			return mQueuedAnimationFrame;
		}

		internal void SetReverse(bool onoff)
		{
			mReverse = onoff;
		}

		public bool GetReverse()
		{
			return mReverse;
		}

		public bool IsPlaying(string name)
		{
			// Throws NullReferenceException when no animation name has been set.
			return mCurrentAnimationName.CompareTo(name) == 0;
		}
		/// <summary>
		/// This function updates the object.  When this is called, it should update itself the given 
		/// amount of time to go forward.
		/// </summary>
		/// <param name="elapsedFrames">The amount of frames to go forward.</param>
		public virtual void Update(float elapsedFrames)
		{

		}

		/// <summary>
		/// This function draws the object.  It should draw itself with the given sprite batch at
		/// its position.
		/// </summary>
		/// <param name="spriteBatch"></param>
		public virtual void Draw(SpriteBatch spriteBatch)
		{
		}

		/// <summary>
		/// Defaults: white tint, visible, unit scale, time stretch 1.
		/// </summary>
		protected Color mTint = Color.White;
		protected SpriteEffects mFlip;
		protected bool mVisible = true;
		protected float mTimeStretch = 1f;
		protected bool mIsFinished;
		protected bool mPaused;
		protected bool mReverse;
		protected bool mLockToBeat;
		protected float mBeatOffset;
		protected Vector2 mScale = new Vector2(1f, 1f);
		protected Vector2 mPosition;
		protected float mAngle;
		protected Vector2 mVisualOffset;
		protected Vector2 mCameraFollowOffset;
		protected string mCurrentAnimationName;
		protected string mQueuedAnimationName;
		protected int mQueuedAnimationFrame;
	}
}
