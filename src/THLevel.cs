/*
 * Plays frame-based sprite animations and supplies the keyed data they use. THSprite reads
 * sprite-sheet data from XML, loads the packed texture and keeps its animations in a dictionary by
 * name. Each Update call moves the current key frame forward, either by adding up elapsed frames
 * or by following the audio beat, and hands control to a queued animation when a non-looping one
 * ends. Every change to position, angle, scale or flip rebuilds the collision bounds. Attached
 * sprites follow this sprite's attachment points and are drawn before it. THAimingSprite groups
 * animations by root name and aiming suffix, the channel classes interpolate keyed values, and the
 * rest are XML-mapped data plus a frame counter for multi-sprite animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	internal class THSprite : THBaseSprite
	{

		/// <summary>
		/// Frame index before the most recent change; -1 until a frame is first set or advanced.
		/// </summary>
		protected int mPreviousFrameIndex = -1;
		protected int mFrameIndex;
		/// <summary>
		/// Elapsed frames built up since the current key frame began; Update spends it in steps of
		/// the stretched delay.
		/// </summary>
		protected float mFrameCount;
		/// <summary>
		/// Delay of the current key frame in frames, before mTimeStretch is applied.
		/// </summary>
		protected float mFrameDelay = 1f;
		protected THSpriteData mSpriteData;

		protected bool mRandomize;

		/// <summary>
		/// Animation bounds with scale only; the next two add rotation and flip, then world
		/// translation. UpdateCollisionBounds rebuilds all three.
		/// </summary>
		protected THCollidable mScaledLocalBounds = new THCollidable();
		protected THCollidable mLocalCollisionBounds = new THCollidable();
		protected THCollidable mWorldCollisionBounds = new THCollidable();
		public RectangleF mClipRect = new RectangleF(0, 0, 0, 0);

		private Texture2D mTexture;
	    /// <summary>
	    /// Keyed by the full animation name; a later entry with the same name replaces an earlier
	    /// one.
	    /// </summary>
	    private Dictionary<string, THSpriteAnimation> mAnimationDictionary;
        public THSpriteAnimation mCurrentAnimation;
        /// <summary>
        /// Stays null until the first AttachSprite call, and DetachSprites sets it back to null, so
        /// every reader checks for null.
        /// </summary>
        public List<THAttachedSprite> mAttachedSprites;

		/// <summary>
		/// Builds a sprite from data and a texture already loaded, with no XML or content loading.
		/// </summary>
		public THSprite(THSpriteData spriteData, Texture2D texture)
		{
			mSpriteData = spriteData;
			mTexture = texture;

			mAnimationDictionary = new Dictionary<string, THSpriteAnimation>();

			foreach (THSpriteAnimationData animationData in mSpriteData.mAnimations) {
				THSpriteAnimation animation = new THSpriteAnimation(animationData);
				mAnimationDictionary[animationData.mName] = animation;
			}
		}

		/// <summary>
		/// Passes a null colour scheme, so the texture name is used without a suffix.
		/// </summary>
		public THSprite(ContentManager content, string xmlFile)
			: this(content, xmlFile, null)
		{
		}

		public THSprite(ContentManager content, string xmlFile, string colorScheme)
		{
			THSpriteSheetData spriteSheetData = null;
			Object obj;
			// The cast throws if the XML does not hold a THSpriteSheetData.
			obj = THXMLDataLoader.Deserialize(xmlFile, typeof(THSpriteSheetData));
			spriteSheetData = (THSpriteSheetData)obj;
			mSpriteData = spriteSheetData.mSpriteData;

			// A colour scheme picks a texture variant named with a "_" suffix. If the load fails,
			// the exception is logged and mTexture stays null, so construction still finishes.
			try {
				if (!string.IsNullOrEmpty(colorScheme)) {
					mTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + mSpriteData.mTextureName + "_" + colorScheme);
				} else {
					mTexture = content.Load<Texture2D>("Art/Sprites/Packed/" + mSpriteData.mTextureName);
				}
			} catch (Exception e) {
				THDebug.PrintVerbose(THLogPriority.WARN, "Caught exception " + e.Message);
			}
			mAnimationDictionary = new Dictionary<string, THSpriteAnimation>();

			foreach (THSpriteAnimationData animationData in mSpriteData.mAnimations) {
				THSpriteAnimation animation = new THSpriteAnimation(animationData);
				mAnimationDictionary[animationData.mName] = animation;
			}
		}

		/// <summary>
		/// MemberwiseClone copies only references, so the clone shares the dictionary, the
		/// THCollidable objects, the attached list and the texture with this sprite.
		/// </summary>
		public THSprite ShallowClone()
		{
			return (THSprite)MemberwiseClone();
		}

		internal void AttachSprite(THBaseSprite sprite, int index)
		{
			// THAttachedSprite is a value type here, because its fields are set on a local that
			// was never created with new.
			THAttachedSprite attachedSprite;
			attachedSprite.mSprite = sprite;
			attachedSprite.mIndex = index;

			// Places the child at once so its position is correct before the first Update moves it
			// again.
			Vector2 attachmentPoint = GetAttachmentPoint(index);
			attachedSprite.mSprite.SetPosition(attachmentPoint);

			if (mAttachedSprites == null) {
				mAttachedSprites = new List<THAttachedSprite>();
			}
			mAttachedSprites.Add(attachedSprite);
		}

		public override int GetNumAttachedSprites()
		{
			if (mAttachedSprites == null) {
				return 0;
			}
			return mAttachedSprites.Count;
		}

		public override THBaseSprite GetAttachedSprite(int index)
		{
			if (mAttachedSprites == null) {
				return null;
			}
			// An index outside the list makes the List indexer throw.
			return mAttachedSprites[index].mSprite;
		}

		public override void DetachSprites()
		{
			mAttachedSprites = null;
		}

		public THSpriteData GetSpriteData()
		{
			return mSpriteData;
		}

		/// <summary>
		/// Every animation gets the flags, not only the current one, so switching animations keeps
		/// them. Bounds are rebuilt because the current animation's local bounds may have changed.
		/// </summary>
		public override void SetSpriteCollisionFlags(THSpriteCollisionFlags flags)
		{
			foreach (KeyValuePair<string, THSpriteAnimation> kvp in mAnimationDictionary) {
				kvp.Value.SetCollisionFlags(flags);
			}
			UpdateCollisionBounds();

			base.SetSpriteCollisionFlags(flags);
		}

		public override int GetFrameIndex()
		{
			return mFrameIndex;
		}

		/// <summary>
		/// Resets the built-up count so the new frame waits a full delay. mFrameDelay keeps the old
		/// frame's value.
		/// </summary>
		public override void SetFrameIndex(int index)
		{
			mPreviousFrameIndex = mFrameIndex;
			mFrameIndex = index;
			mFrameCount = 0f;
		}

		/// <summary>
		/// Needs a current animation; with none this dereferences null.
		/// </summary>
		public override int GetKeyFrameCount()
		{
			return mCurrentAnimation.GetKeyFrameCount();
		}

		internal void SetFrameCount(float count)
		{
			mFrameCount = count;
		}

		public override float GetDuration()
		{
			return mCurrentAnimation.GetDuration();
		}

		public override int GetPreviousFrameIndex()
		{
			return mPreviousFrameIndex;
		}

		public THFrameData GetCurrentFrame()
		{
			if (mCurrentAnimation != null) {
				return mCurrentAnimation.GetKeyFrame(GetFrameIndex());
			}
			return null;
		}

		public Texture2D GetTexture()
		{
			return mTexture;
		}

		internal void SetTexture(Texture2D texture)
		{
			mTexture = texture;
		}

		/// <summary>
		/// Returns the pivot relative to the cropped source rectangle. A flip mirrors both crop and
		/// origin within the full frame. Example: width 64, crop 10, UV width 30, origin 20 gives
		/// 10 unflipped. Flipped horizontally, crop becomes 64-(10+30)=24 and origin 44, giving 20,
		/// which is 10 mirrored inside the 30-pixel crop.
		/// </summary>
		public override Vector2 GetOrigin()
		{
			THFrameData frameData = GetCurrentFrame();
			if (frameData != null) {
				float originX;
				float cropX;
				if ((mFlip & SpriteEffects.FlipHorizontally) != 0) {
					cropX = frameData.mWidth - (frameData.mCropX + frameData.mUVWidth);
					originX = frameData.mWidth - (frameData.mOriginX);

				} else {
					cropX = frameData.mCropX;
					originX = frameData.mOriginX;

				}
				float originY;
				float cropY;
				if ((mFlip & SpriteEffects.FlipVertically) != 0) {
					cropY = frameData.mHeight - (frameData.mCropY + frameData.mUVHeight);
					originY = frameData.mHeight - (frameData.mOriginY);
				} else {
					cropY = frameData.mCropY;
					originY = frameData.mOriginY;
				}
				return new Vector2(originX - cropX, originY - cropY);
			}
			return Vector2.Zero;
		}

		/// <summary>
		/// Puts the local box at the sprite's position, then grows it to cover each attached
		/// sprite's bounds. The call is recursive, so attachments of attachments count too.
		/// </summary>
		public override RectangleF GetVisualBounds()
		{
			RectangleF bounds = GetVisualBoundsOffset();
			bounds.Offset(mPosition.X, mPosition.Y);

			if (mAttachedSprites != null) {
				foreach (THAttachedSprite attachedSprite in mAttachedSprites) {
					bounds = RectangleF.Union(attachedSprite.mSprite.GetVisualBounds(),
											  bounds);
				}
			}
			return bounds;
		}

		/// <summary>
		/// The box starts at minus the origin and has the cropped UV size. Without an animation it
		/// falls back to a 2x2 box centred on the sprite.
		/// </summary>
		public override RectangleF GetVisualBoundsOffset()
		{
			RectangleF bounds;

			if (mCurrentAnimation != null) {
				Vector2 origin = -GetOrigin();
				THFrameData keyFrame = mCurrentAnimation.GetKeyFrame(mFrameIndex);
				bounds = new RectangleF(origin.X, origin.Y,
                                        (float)keyFrame.mUVWidth, (float)keyFrame.mUVHeight);
			} else {
				bounds = new RectangleF(-1f, -1f, 2f, 2f);
			}
			return bounds;
		}

		public override THCollidable GetWorldCollisionBounds()
		{
			return mWorldCollisionBounds;
		}

		public override THCollidable GetLocalCollisionBounds()
		{
			return mLocalCollisionBounds;
		}

		public THCollidable GetScaledLocalBounds()
		{
			return mScaledLocalBounds;
		}

		/// <summary>
		/// Needs a current animation and counts the attachment points of the current key frame
		/// only.
		/// </summary>
		public override int GetNumAttachmentPoints()
		{
			THFrameData data = mCurrentAnimation.GetKeyFrame(mFrameIndex);
			return data.mAttachmentPoints.Count;
		}

		/// <summary>
		/// Mirrors the authored offset for the flip, then rotates it by mAngle. An index past the
		/// frame's point count, or no current animation, gives zero. The flip checks use exact
		/// equality on the combined flag value.
		/// </summary>
		public override Vector2 GetAttachmentOffset(int index)
		{
			Vector2 offset = Vector2.Zero;
			if (mCurrentAnimation != null) {
				THFrameData keyFrame = mCurrentAnimation.GetKeyFrame(mFrameIndex);
				if (index < keyFrame.mAttachmentPoints.Count) {
					THAttachmentPointData data = keyFrame.mAttachmentPoints[index];

					if (mFlip == SpriteEffects.FlipHorizontally) {
						offset = new Vector2(-data.mX, data.mY);
					} else if (mFlip == SpriteEffects.FlipVertically) {
						offset = new Vector2(data.mX, -data.mY);
					} else if (mFlip == (SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically)) {
						offset = new Vector2(-data.mX, -data.mY);
					} else {
						offset = new Vector2(data.mX, data.mY);
					}

					if (mAngle != 0.0f) {
						Matrix m = Matrix.CreateRotationZ(mAngle);
						offset = Vector2.Transform(offset, m);
					}
				}
			}
			return offset;
		}

		public override Vector2 GetAttachmentPoint(int index)
		{
			return mPosition + GetAttachmentOffset(index);
		}

		public virtual Vector2 GetAttachmentOffset(string name)
		{
			// A name that is not found gives a zero offset, so GetAttachmentPoint(name) then
			// returns the sprite's own position.
			int index = GetAttachmentIndex(name);
			if (index >= 0) {
				return GetAttachmentOffset(index);
			}
			return Vector2.Zero;
		}

		/// <summary>
		/// Returns the first point with a matching name in the current key frame, or -1. Needs a
		/// current animation.
		/// </summary>
		public override int GetAttachmentIndex(string name)
		{
			THFrameData data = mCurrentAnimation.GetKeyFrame(mFrameIndex);
			for (int i = 0; i < data.mAttachmentPoints.Count; ++i) {
				THAttachmentPointData attachmentData = data.mAttachmentPoints[i];
				if (attachmentData.mName == name) {
					return i;
				}
			}
			return -1;
		}

		public override Vector2 GetAttachmentPoint(string name)
		{
			return mPosition + GetAttachmentOffset(name);
		}

		/// <summary>
		/// The setters below rebuild collision bounds only when the value actually changes, which
		/// skips the rebuild on repeated calls.
		/// </summary>
		public override void SetPosition(Vector2 position)
		{
			if (mPosition != position) {
				mPosition = position;
				UpdateCollisionBounds();
			}
		}

		public override void SetAngle(float radians)
		{
			if (radians != mAngle) {
				mAngle = radians;
				UpdateCollisionBounds();
			}
		}

		public override void SetScale(Vector2 scale)
		{
			if (mScale != scale) {
				base.SetScale(scale);
				UpdateCollisionBounds();
			}
		}

		public override void SetFlip(SpriteEffects flip)
		{
			if (mFlip != flip) {
				mFlip = flip;
				UpdateCollisionBounds();
			}
		}
		public override THRenderType GetRenderType()
		{
			return mCurrentAnimation.mAnimationData.mRenderType;
		}
		#region Property
		internal void SetClipRect(ref RectangleF rect)
		{
			mClipRect = rect;
		}

		internal void SetRandomize(bool onoff)
		{
			mRandomize = onoff;
		}

		public bool GetRandomize()
		{
			return mRandomize;
		}

		public THSpriteAnimation GetCurrentAnimation()
		{
			return mCurrentAnimation;
		}
		#endregion
		#region Animation
		/// <summary>
		/// Does nothing for null or for the animation already playing, so replaying the current
		/// animation never restarts it. Without restart the frame index carries over from the
		/// previous animation. Clears any queued animation name.
		/// </summary>
		internal void PlayAnimation(THSpriteAnimation animation, bool restart)
		{
			if (animation == null || mCurrentAnimation == animation) {
				return;
			}
			mCurrentAnimation = animation;
			if (restart) {
				RestartAnimation();
			}
			mIsFinished = false;
			UpdateCollisionBounds();

			mQueuedAnimationName = null;
		}

		/// <summary>
		/// Throws for an unknown name. mCurrentAnimationName is set before the inner call, which
		/// may return early if that animation is already current.
		/// </summary>
		public override void PlayAnimation(String rootName, bool restart)
		{
			if (mAnimationDictionary.ContainsKey(rootName)) {
				mCurrentAnimationName = rootName;
				THSpriteAnimation animation = mAnimationDictionary[rootName];

				PlayAnimation(animation, restart);
			} else {
				throw new Exception(String.Format("The animation {0} is not found.", rootName));
			}
		}

		public virtual THSpriteAnimation GetAnimation(String rootName)
		{
			if (mAnimationDictionary.ContainsKey(rootName)) {
				return mAnimationDictionary[rootName];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Reverse playback starts at the last key frame. The start frame's delay is loaded so the
		/// first step uses the right timing.
		/// </summary>
		public override void RestartAnimation()
		{
			if (!mReverse) {
				mFrameIndex = 0;
				mPreviousFrameIndex = 0;
			} else {
				mFrameIndex = mCurrentAnimation.GetKeyFrameCount() - 1;
				mPreviousFrameIndex = mFrameIndex;
			}
			THFrameData frameData = mCurrentAnimation.GetKeyFrame(mFrameIndex);
			mFrameDelay = frameData.mDelay;
			mFrameCount = 0f;
			mIsFinished = false;
		}
		#endregion
		/// <summary>
		/// Each bounds object is copied fresh from the animation's unscaled bounds before it is
		/// transformed. This keeps transforms from piling up across calls. World bounds are the
		/// local bounds moved by the position.
		/// </summary>
		internal void UpdateCollisionBounds()
		{
			if (mCurrentAnimation == null) {
				return;
			}
			THCollidable c = mCurrentAnimation.GetLocalCollisionBounds();
			mScaledLocalBounds.CopyFrom(c);
			mLocalCollisionBounds.CopyFrom(c);
			mScaledLocalBounds.LocalScale(mScale);
			mLocalCollisionBounds.LocalRotateAndScale(mAngle, mScale, mFlip);
			mWorldCollisionBounds.CopyFrom(mLocalCollisionBounds);
			mWorldCollisionBounds.Translate(mPosition);
		}

		public override void Update(float elapsedFrames)
		{
			if (mPaused) {
				return;
			}
			if (mCurrentAnimation == null) {
				return;
			}
			// Beat-locked playback sets the frame from the beat phase, not from elapsed time.
			// Example: beat 5.25, offset 0, stretch 2 gives 2.625, phase 0.625, and with duration
			// 40 that is 25 elapsed frames, which is then turned into a key frame.
			if (mLockToBeat) {
				float tic = THGame.mGame.mAudio.GetBeatCount();
				tic -= mBeatOffset;
				tic /= mTimeStretch;
				float t = tic % 1f;
				if (mReverse) {
					t = 1f - t;
					t = MathHelper.Clamp(t, 0, 1);
				}
				float elapsedframes = t * mCurrentAnimation.GetDuration();
				mFrameIndex = mCurrentAnimation.ElapsedFramesToKeyFrame(elapsedframes);
			} else {
				mFrameCount += elapsedFrames;
				mPreviousFrameIndex = mFrameIndex;
				// The stretched delay is worked out once per call, so every step inside this call
				// uses the delay of the frame current at the start.
				float frameDelay = mFrameDelay * mTimeStretch;
				// The test is strictly greater than. Example: delay 4, count 3 plus 6 elapsed is
				// 9, which gives two steps and leaves 1.
				while (mFrameCount > frameDelay) {
					mFrameCount -= frameDelay;

					// Random mode jumps to any key frame and waits a random part, from zero up to
					// but not including the full amount, of that frame's delay.
					if (mRandomize) {
						mFrameIndex = THGame.mGame.GetDateTimeRandom().Next(mCurrentAnimation.GetKeyFrameCount());
						THFrameData frameData = mCurrentAnimation.GetKeyFrame(mFrameIndex);
						mFrameDelay = (float)THGame.mGame.GetDateTimeRandom().NextDouble() * frameData.mDelay;
					} else {
						if (!mReverse) {
							if (mCurrentAnimation.mAnimationData.mIsLooping) {
								mFrameIndex = ((mFrameIndex + 1) % mCurrentAnimation.GetKeyFrameCount());
							} else {
								++mFrameIndex;
								if (mFrameIndex >= mCurrentAnimation.GetKeyFrameCount()) {
									// At the end of a non-looping animation, a queued animation
									// takes over, starting at its queued frame capped to its
									// length. With no queue the sprite is marked finished and
									// holds its last frame.
									if (mQueuedAnimationName != null) {
										PlayAnimation(mQueuedAnimationName, true);
										// The queued frame is capped at the last key frame.
										mFrameIndex = Math.Min(mQueuedAnimationFrame, mCurrentAnimation.GetKeyFrameCount() - 1);
									} else {
										mIsFinished = true;
										mFrameIndex = mCurrentAnimation.GetKeyFrameCount() - 1;
									}
								}
							}
						} else {
							if (mCurrentAnimation.mAnimationData.mIsLooping) {
								--mFrameIndex;
								if (mFrameIndex < 0) {
									mFrameIndex = mCurrentAnimation.GetKeyFrameCount() - 1;
								}
							} else {
								--mFrameIndex;
								if (mFrameIndex < 0) {
									if (mQueuedAnimationName != null) {
										// Forward direction is set before replaying, so
										// RestartAnimation starts the queued animation at frame 0,
										// not at its end.
										mReverse = false;
										PlayAnimation(mQueuedAnimationName, true);
										mFrameIndex = Math.Min(mQueuedAnimationFrame, mCurrentAnimation.GetKeyFrameCount() - 1);

									} else {
										mIsFinished = true;
										mFrameIndex = 0;
									}
								}
							}
						}
						// Loads the new frame's delay for the next step.
						THFrameData frameData = mCurrentAnimation.GetKeyFrame(mFrameIndex);
						mFrameDelay = frameData.mDelay;
					}
				}
			}

			// Attached sprites are moved after this sprite's frame advances, so they follow the
			// new frame's attachment points, and then they get the same elapsed time.
			if (mAttachedSprites != null) {
				foreach (THAttachedSprite attachedSprite in mAttachedSprites) {
					Vector2 v = GetAttachmentPoint(attachedSprite.mIndex);
					attachedSprite.mSprite.SetPosition(v);
					attachedSprite.mSprite.Update(elapsedFrames);
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!mVisible) {
				return;
			}
			if (mCurrentAnimation == null) {
				return;
			}
			// Attached sprites are drawn first. With a sort mode that keeps call order, they
			// appear underneath this sprite.
			if (mAttachedSprites != null) {
				foreach (THAttachedSprite attachedSprite in mAttachedSprites) {
					attachedSprite.mSprite.Draw(spriteBatch);
				}
			}

			THFrameData frameData = mCurrentAnimation.GetKeyFrame(GetFrameIndex());
			RectangleF rect = (RectangleF)frameData.GetSourceRect();
			Vector2 origin = GetOrigin();
			Vector2 position = mPosition + mVisualOffset;
			// The cast truncates toward zero, so 10.7 becomes 10 and -2.5 becomes -2, which snaps
			// drawing to whole pixels.
			position.X = (int)position.X;
			position.Y = (int)position.Y;
			spriteBatch.Draw(mTexture,
				position,
				(Rectangle)rect,
				mTint,
				mAngle,
				origin,
				mScale,
				mFlip,
				0f);
		}

		private static String[] mAimingStrings = { "NONE", "H", "UH", "U", "DH", "D" };
	}

	internal class THAimingSprite : THSprite
	{
		public THAimingDirs mCurrentAiming;

		/// <summary>
		/// Built once from the enum names and shared by all instances.
		/// </summary>
		private static String[] mAimingStrings = null;
		/// <summary>
		/// Maps an animation-name suffix to its aiming direction. A suffix missing from this table
		/// makes the constructor's lookup throw.
		/// </summary>
		private static readonly Dictionary<string, THAimingDirs> mAimingDirLookup = new Dictionary<string, THAimingDirs>() { 
			{"NONE", THAimingDirs.NONE},
			{"H", THAimingDirs.H},
			{"UH", THAimingDirs.UH},
			{"U", THAimingDirs.U},
			{"DH", THAimingDirs.DH},
			{"D", THAimingDirs.D},
		};

		/// <summary>
		/// Root animation name, then aiming direction, then animation.
		/// </summary>
		private Dictionary<string, Dictionary<THAimingDirs, THSpriteAnimation>> mAimingDictionary;

		public THAimingSprite(ContentManager content, string xmlFile)
			: this(content, xmlFile, null)
		{
		}
		THAimingDirs mEffectiveAimingDir = THAimingDirs.H;

		public THAimingSprite(ContentManager content, string xmlFile, string colorScheme)
			: base(content, xmlFile, colorScheme)
		{

			if (mAimingStrings == null) {
				mAimingStrings = new string[6];
				int i;
				for (i = 0; i < mAimingStrings.Length; ++i) {
					THAimingDirs aiming = (THAimingDirs)i;
					mAimingStrings[i] = aiming.ToString();
				}
			}
			// Starts with no aiming, so the first PlayAnimation picks through FindBestMatch.
			mCurrentAiming = THAimingDirs.NONE;
			mEffectiveAimingDir = THAimingDirs.NONE;

			mAimingDictionary = new Dictionary<string, Dictionary<THAimingDirs, THSpriteAnimation>>();

			foreach (THSpriteAnimationData animationData in mSpriteData.mAnimations) {
				THSpriteAnimation animation = new THSpriteAnimation(animationData);
				string name, aimingString;
				// "run_UH" gives root "run" and direction UH, and "idle" gives root "idle" and
				// NONE. Only the first two underscore-separated parts are used.
				if (animationData.mName.IndexOf('_') != -1) {
					string[] tokens = animationData.mName.Split('_');
					name = tokens[0];
					aimingString = tokens[1];
				} else {
					name = animationData.mName;
					aimingString = "NONE";
				}
				if (!mAimingDictionary.ContainsKey(name)) {
					mAimingDictionary[name] = new Dictionary<THAimingDirs, THSpriteAnimation>();
				}
				THAimingDirs aiming = mAimingDirLookup[aimingString];
				mAimingDictionary[name][aiming] = animation;
			}
		}

		/// <summary>
		/// Replays the current root without restart, so the frame position carries over into the
		/// animation for the new direction. The queued name is saved and restored because the inner
		/// PlayAnimation clears it.
		/// </summary>
		internal void SetAiming(THAimingDirs aiming)
		{
			if (aiming != mCurrentAiming) {
				mCurrentAiming = aiming;
				// If we have a valid animation selected, replay it for the new aiming.
				if (mCurrentAnimationName != null) {
					String queuedAnimationName = mQueuedAnimationName;
					PlayAnimation(mCurrentAnimationName, false);
					mQueuedAnimationName = queuedAnimationName;
				}
			}
		}

		public THAimingDirs GetAiming()
		{
			return mCurrentAiming;
		}

		public override THAimingDirs GetEffectiveAimingDir()
		{
			return mEffectiveAimingDir;
		}

		/// <summary>
		/// Uses the exact direction if it exists. Otherwise it falls back to H, and for U it
		/// prefers UH. Example: root with H and UH, aiming U, gives UH. A root with only NONE gives
		/// NONE.
		/// </summary>
		private THAimingDirs FindBestMatch(String root, THAimingDirs aiming)
		{
			if (mAimingDictionary.ContainsKey(root)) {
				if (mAimingDictionary[root].ContainsKey(aiming)) {
					return aiming;
				} else {
					THAimingDirs mapping = THAimingDirs.NONE;
					if (mAimingDictionary[root].ContainsKey(THAimingDirs.H)) {
						mapping = THAimingDirs.H;
					}
					// Aiming straight up prefers the diagonal up animation when there is one
					if (aiming == THAimingDirs.U) {
						if (mAimingDictionary[root].ContainsKey(THAimingDirs.UH)) {
							mapping = THAimingDirs.UH;
						}
					}
					if (mAimingDictionary[root].ContainsKey(mapping)) {
						return mapping;
					}
				}
			}
			return THAimingDirs.NONE;
		}

		public override void PlayAnimation(String rootName, bool restart)
		{
			if (mAimingDictionary.ContainsKey(rootName)) {
				mCurrentAnimationName = rootName;

				THAimingDirs best = FindBestMatch(rootName, mCurrentAiming);
				mEffectiveAimingDir = best;
				// Expects the root to have an animation for the chosen direction; if it has none,
				// the indexer throws.
				THSpriteAnimation animation = mAimingDictionary[rootName][mEffectiveAimingDir];

				PlayAnimation(animation, restart);
			} else {
				throw new Exception(String.Format("The animation {0} is not found.", rootName));
			}
		}

		/// <summary>
		/// Same lookup as PlayAnimation, but it only returns the animation and changes no playback
		/// state.
		/// </summary>
		public override THSpriteAnimation GetAnimation(String rootName)
		{
			if (mAimingDictionary.ContainsKey(rootName)) {
				THAimingDirs best = FindBestMatch(rootName, mCurrentAiming);
				return mAimingDictionary[rootName][best];
			} else {
				return null;
			}
		}
	}

	public class THAnimationChannel
	{
		public THAnimationChannel()
		{
		}
	}

	public class THFloatChannel : THAnimationChannel
	{
		[XmlElement("TFloatKey")]
		public List<THFloatKey> mKeys;

		public THFloatChannel()
		{
		}

		public float Evaluate(float frame)
		{
			return Evaluate(frame, mKeys);
		}

		/// <summary>
		/// Keys must be in ascending order of mT. Before the first key the result is the first
		/// value, after the last key it is the last value, and with no keys it is 0. Example: keys
		/// (0,10) and (10,30) at frame 5 give t=0.5 and 20.
		/// </summary>
		public static float Evaluate(float frame, List<THFloatKey> keys)
		{
			if (keys.Count == 1) {
				return keys[0].mVal;
			} else if (keys.Count > 1) {
				int k = 0;
				int l = 1;
				while (k < keys.Count) {
					if (l >= keys.Count) {
						return keys[k].mVal;
					}
					if (frame >= keys[k].mT && frame <= keys[l].mT) {
						float t = (frame - keys[k].mT) / (keys[l].mT - keys[k].mT);
						return MathHelper.Lerp(keys[k].mVal, keys[l].mVal, t);
					} else if (frame < keys[0].mT) {
						return keys[0].mVal;
					}
					k++;
					l++;
				}
			}
			return 0f;
		}
	}

	public class THVector2Channel : THAnimationChannel
	{
		[XmlElement("THVector2Key")]
		public List<THVector2Key> mKeys;

		public THVector2Channel()
		{
		}

		public Vector2 Evaluate(float frame)
		{
			return Evaluate(frame, mKeys);
		}

		/// <summary>
		/// Same segment search as the float channel, with Vector2.Lerp; with no keys it returns
		/// Vector2.Zero.
		/// </summary>
		public static Vector2 Evaluate(float frame, List<THVector2Key> keys)
		{
			if (keys.Count == 1) {
				return keys[0].mVal;
			} else if (keys.Count > 1) {
				int k = 0;
				int l = 1;
				while (k < keys.Count) {
					if (l >= keys.Count) {
						return keys[k].mVal;
					}
					if (frame >= keys[k].mT && frame <= keys[l].mT) {
						float t = (frame - keys[k].mT) / (keys[l].mT - keys[k].mT);
						return Vector2.Lerp(keys[k].mVal, keys[l].mVal, t);
					} else if (frame < keys[0].mT) {
						return keys[0].mVal;
					}
					k++;
					l++;
				}
			}
			return Vector2.Zero;
		}
	}

	public class THBoolChannel : THAnimationChannel
	{
		[XmlElement("THBoolKey")]
		public List<THBoolKey> mKeys;

		public THBoolChannel()
		{
		}

		public bool Evaluate(float frame)
		{
			return Evaluate(frame, mKeys);
		}

		/// <summary>
		/// Steps instead of interpolating: each segment holds its first key's value. At a shared
		/// boundary the earlier segment wins, so at exactly keys[1].mT the result is keys[0].mVal.
		/// </summary>
		public static bool Evaluate(float frame, List<THBoolKey> keys)
		{
			if (keys.Count == 1) {
				return keys[0].mVal;
			} else if (keys.Count > 1) {
				int k = 0;
				int l = 1;
				while (k < keys.Count) {
					if (l >= keys.Count) {
						return keys[k].mVal;
					}
					if (frame >= keys[k].mT && frame <= keys[l].mT) {
						return keys[k].mVal;
					} else if (frame < keys[0].mT) {
						return keys[0].mVal;
					}
					k++;
					l++;
				}
			}
			return false;
		}
	}

	public class THMSCollisionData
	{
		[XmlAttribute("mCollisionIndex")]
		public int mCollisionIndex;

		[XmlAttribute("mName")]
		public string mName;

		[XmlAttribute("mCenterX")]
		public float mCenterX;

		[XmlAttribute("mCenterY")]
		public float mCenterY;

		[XmlAttribute("mWidth")]
		public float mWidth;

		[XmlAttribute("mHeight")]
		public float mHeight;

		[XmlAttribute("mRadius")]
		public int mRadius;

		[XmlAttribute("mColFlags")]
		public uint mCollisionFlags;

		/// <summary>
		/// XmlSerializer leaves this initial value when the attribute is absent, so shapes default
		/// to rectangles.
		/// </summary>
		[XmlAttribute("mType")]
		public THCollidableType mType = THCollidableType.RECTANGLE;
	}

	public class THMSMuzzleData
	{
		[XmlAttribute("mName")]
		public string mName;

		[XmlAttribute("mMuzzleIndex")]
		public int mMuzzleIndex;

		[XmlAttribute("mX")]
		public float mX;

		[XmlAttribute("mY")]
		public float mY;

		[XmlAttribute("mAngle")]
		public float mAngle;
	}

	public class THMultiSpriteData
	{
		public float mVersion;
		public int mWidth;
		public int mHeight;
		public float mFPS;
		public THMSHierarchyData mHierarchyData;
		public THMSDrawOrderData mDrawOrderData;

		/// <summary>
		/// XmlElement puts each item as a repeated child element with no wrapping list element.
		/// </summary>
		[XmlElement("AnimationData")]
		public List<THMSAnimationData> mAnimationData;
		[XmlElement("Collision")]
		public List<THMSCollisionData> mCollisionData;
		[XmlElement("Muzzle")]
		public List<THMSMuzzleData> mMuzzleData;
	}

	/// <summary>
	/// A struct, so updating a copy leaves the stored state unchanged.
	/// </summary>
	struct THMultiSpriteAnimationState
	{


		public THMultiSpriteAnimation mAnimation;
		public float mFrameCount;
		public float mPreviousFrameCount;
		public bool mIsFinished;

		/// <summary>
		/// The counter is in frames. Looping wraps it, and non-looping clamps it to the range from
		/// 0 to the duration and sets mIsFinished, which nothing here clears. Example, duration 30:
		/// forward 28+5 wraps to 3, and reverse 2-5 is -3, which becomes 30-3=27.
		/// </summary>
		internal void Update(float elapsedFrames, bool reverse)
		{
			mPreviousFrameCount = mFrameCount;
			if (!reverse) {
				mFrameCount += elapsedFrames;
				if (mAnimation.GetLooping()) {
					mFrameCount %= mAnimation.GetDuration();
				} else {
					if (mFrameCount >= mAnimation.GetDuration()) {
						mFrameCount = mAnimation.GetDuration();
						mIsFinished = true;
					}
				}

			} else {
				mFrameCount -= elapsedFrames;
				if (mAnimation.GetLooping()) {
					if (mFrameCount < 0.0f) {
						mFrameCount = mAnimation.GetDuration() - (Math.Abs(mFrameCount) % mAnimation.GetDuration());
					}
				} else {
					if (mFrameCount < 0.0f) {
						mFrameCount = 0f;
						mIsFinished = true;
					}
				}
			}
		}
	}




}
