/*
 * Base class for drawable sprites. It stores position, angle, flip, tint, scale, visibility,
 * pause, reverse and beat-lock flags, plus the current and queued animation names. Most setters
 * store a field and most getters return one. The virtual members give neutral defaults for derived
 * sprites to override: empty bounds and collidables, no attachment points, zero frames and
 * duration, and no-op Update and Draw. Animation calls here only record names and frame numbers;
 * nothing in this class advances or draws an animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    /// <summary>
    /// Declares no abstract members, so a derived sprite overrides only the virtuals it needs and
    /// inherits the defaults for the rest.
    /// </summary>
    abstract class THBaseSprite
    {
        /// <summary>
        /// Both names start null, so PlayAnimation must set a current name before IsPlaying is
        /// called.
        /// </summary>
        public THBaseSprite()
        {
            mCurrentAnimationName = null;
            mQueuedAnimationName = null;
        }

        public virtual void SetTimeStretch(float stretch) { mTimeStretch = stretch; }
        public bool IsFinished() { return mIsFinished; }

        public virtual Vector2 GetOrigin() { return Vector2.Zero; }

        // camera follow offset, default is none
        public Vector2 GetCameraFollowOffset() { return mCameraFollowOffset; }
        internal void SetCameraFollowOffset(Vector2 offset) { mCameraFollowOffset = offset; }

        /// <summary>
        /// Default bounds are a new RectangleF moved by the sprite position, so they follow
        /// mPosition but ignore the visual offset and scale.
        /// </summary>
        public virtual RectangleF GetVisualBounds()
        {
            RectangleF retVal = new RectangleF();
            retVal.Offset(mPosition.X, mPosition.Y);

            return retVal;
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

        public virtual int GetNumAttachmentPoints() { return 0; }
        public virtual Vector2 GetAttachmentOffset(int index) { return Vector2.Zero; }
        /// <summary>
        /// With no attachment points by default, any index resolves to the sprite's own position.
        /// </summary>
        public virtual Vector2 GetAttachmentPoint(int index) { return mPosition; }
        public virtual int GetAttachmentIndex(string name) { return 0; }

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

        public virtual void SetPosition(Vector2 position) { mPosition = position; }
        public Vector2 GetPosition() { return mPosition; }
        internal void SetVisualOffset(Vector2 visualOffset) { mVisualOffset = visualOffset; }
        /// <summary>
        /// Drawing position is the logical position plus the visual offset, e.g. (100, 50) + (0,
        /// -4) gives (100, 46); collision and attachment defaults use mPosition alone.
        /// </summary>
        public Vector2 GetVisualPosition() { return mPosition + mVisualOffset; }

        public virtual void SetAngle(float radians) { mAngle = radians; }
        public float GetAngle() { return mAngle; }
        public virtual THAimingDirs GetEffectiveAimingDir() { return THAimingDirs.H; }

        public virtual void SetFlip(SpriteEffects flip) { mFlip = flip; }
        public SpriteEffects GetFlip() { return mFlip; }
        /// <summary>
        /// Right means no flip, and every other facing flips horizontally. It goes through the
        /// virtual SetFlip, so a derived override also sees facing changes.
        /// </summary>
        internal void SetFacing(THFacingDirs aFacing) { if (aFacing == THFacingDirs.Right) SetFlip(SpriteEffects.None); else SetFlip(SpriteEffects.FlipHorizontally); }
        public virtual THRenderType GetRenderType() { return THRenderType.Alpha; }
        
        internal void SetVisible(bool visible) { mVisible = visible; }
        public bool GetVisible() { return mVisible; }

        /// <summary>
        /// XNA's Color(Vector4) takes components in the 0 to 1 range, so (1, 0.5, 0.5, 1) gives a
        /// half-strength red tint.
        /// </summary>
        public virtual void SetTint(Vector4 tint) { mTint = new Color(tint); }
        public virtual void SetTint(Color color) { mTint = color; }
        public Color GetTint() { return mTint; }

        public virtual void SetScale(Vector2 scale) { mScale = scale; }
        
        internal void SetPaused(bool onoff) { mPaused = onoff; }
        public bool GetPaused() { return mPaused; }
        public virtual void SetLockToBeat(bool onoff) { mLockToBeat = onoff; }
        public bool GetLockToBeat() { return mLockToBeat; }
        internal void SetBeatOffset(float offset) { mBeatOffset = offset; }
        public string GetCurrentAnimationName() { return mCurrentAnimationName; }
        
        /// <summary>
        /// The base version records only the name, and restart has no effect here.
        /// </summary>
        public virtual void PlayAnimation(string rootName, bool restart) {  mCurrentAnimationName = rootName; }
        public virtual void RestartAnimation() { }
        public virtual int GetFrameIndex() { return 0; }
        public virtual void SetFrameIndex(int index) { }
        public virtual int GetKeyFrameCount() { return 0; }
        public virtual float GetDuration() { return 0.0f; }
        public virtual int GetPreviousFrameIndex() { return 0; }
        
        /// <summary>
        /// Only stores the name and frame for later reading through the getters; it does not change
        /// the current animation.
        /// </summary>
        internal void QueueAnimation(string rootName, int frame)
        {
            mQueuedAnimationName = rootName;
            mQueuedAnimationFrame = frame;
        }

        public string GetQueuedAnimationName() { return mQueuedAnimationName; }
        public int GetQueuedAnimationFrame() { return mQueuedAnimationFrame; }
        internal void SetReverse(bool onoff) { mReverse = onoff; }
        public bool GetReverse() { return mReverse; }

        /// <summary>
        /// string.CompareTo returns 0 only for equal text, and a null argument compares as greater,
        /// so it yields false.
        /// </summary>
        public bool IsPlaying(string name) { return mCurrentAnimationName.CompareTo(name) == 0; }

        public virtual void Update(float elapsedFrames) { }
        public virtual void Draw(SpriteBatch spriteBatch) { }

        protected SpriteEffects mFlip = SpriteEffects.None;
        protected bool mIsFinished = false;
        protected bool mPaused = false;
        protected bool mReverse = false;
        protected bool mLockToBeat = false;
        protected float mBeatOffset = 0.0f;
        /// <summary>
        /// Position, angle and both offsets start at zero, and tint starts White, which leaves
        /// colours unchanged.
        /// </summary>
        protected Vector2 mPosition;
        protected float mAngle;
        protected Vector2 mVisualOffset;
        protected Vector2 mCameraFollowOffset;
        protected Color mTint = Color.White;
        protected string mCurrentAnimationName;
        protected string mQueuedAnimationName;
        protected int mQueuedAnimationFrame;
        protected bool mVisible = true;
        /// <summary>
        /// 1.0 is the unstretched rate and the scale default (1, 1) is unscaled size; derived
        /// sprites may override SetTimeStretch and SetScale.
        /// </summary>
        protected float mTimeStretch = 1.0f;
        protected Vector2 mScale = new Vector2(1, 1);
    }
}
