/*
 * Keeps a 2D view center and zoom scale that either snap or ease toward their targets, and keeps
 * the view inside the current room's camera bounds. Callers set a target with SetPosition or
 * attach a sprite with Follow. Update then reads the sprite, clamps, blends and records a
 * per-frame velocity. View size is mSize times the current scale, and the pixel and tile bounds
 * are derived from that size and the current center.
 */
using Microsoft.Xna.Framework;

namespace WelveRex {
	class THCamera {
		Vector2 mCurrentCenter;
		Vector2 mTargetCenter;
		Vector2 mLastCenter;
		Vector2 mCurrentVelocity;
		Vector2 mSize;
		float mTargetScale = 1.0f;
		float mCurrentScale = 1.0f;
		float mScaleSmoothFrames = 0f;
		float mPositionSmoothFrames;
		bool mGradualDisablePositionSmooth;
		const float GRADUAL_DISABLE_SMOOTH_RATE = 2f;
		bool mClampToCurrentRoom = true;

		THBaseSprite mFollowSprite;

		public THCamera() {
		}

		/// <summary>
		/// Moves only the current center; the next Update blends or snaps it back toward
		/// mTargetCenter.
		/// </summary>
		internal void SetPosition(float centerX, float centerY) {
			mCurrentCenter.X = centerX;
			mCurrentCenter.Y = centerY;
		}

		/// <summary>
		/// Jumps at once only when position smoothing is off; otherwise Update eases toward the new
		/// target.
		/// </summary>
		internal void SetPosition(Vector2 center) {
			if (mPositionSmoothFrames == 0) {
				mCurrentCenter = center;
			}
			mTargetCenter = center;
		}

		public Vector2 GetPosition() {
			return mCurrentCenter;
		}

		public Vector2 GetLastPosition() {
			return mLastCenter;
		}

		public Vector2 GetCurrentVelocity() {
			return mCurrentVelocity;
		}

		public Vector2 GetTopLeft() {
			return GetTopLeft(mCurrentCenter);
		}

		// Apply snapping to pixel coordinates
		private Vector2 GetTopLeft(Vector2 center) {
			Vector2 scaledSize = GetSize();
			// Camera coordinates are in left-top order.
			Vector2 topLeft = center - new Vector2(scaledSize.X / 2f, scaledSize.Y / 2f);

			// The int cast truncates toward zero, so -3.7 becomes -3 but 3.7 becomes 3.
			Vector2 retVec = new Vector2((int)topLeft.X, (int)topLeft.Y);
			return retVec;
		}

		internal void SetBounds(float width, float height) {
			mSize.X = width;
			mSize.Y = height;
		}

		internal void SetScreenScale(float scale, float smoothing) {
			SetScaleSmoothing(smoothing);
			if (smoothing == 0) {
				mCurrentScale = scale;
			}
			mTargetScale = scale;
		}

		internal void SetScreenScale(float scale) {
			SetScreenScale(scale, 0);
		}

		private void SetScaleSmoothing(float smoothFrames) { mScaleSmoothFrames = smoothFrames; }

		internal void SetPositionSmoothing(float smoothFrames) {
			if (smoothFrames > 0) {
				mGradualDisablePositionSmooth = false;
			}
			mPositionSmoothFrames = smoothFrames;
		}
		public float GetPositionSmoothing() { return mPositionSmoothFrames; }

		internal void SetGradualDisablePositionSmooth(bool onoff) {
			mGradualDisablePositionSmooth = onoff;
		}

		public float GetScreenScale() {
			return mCurrentScale;
		}

		public Vector2 GetSize() {
			return mSize * mCurrentScale;
		}

		// Computes the pixel area the camera can view
		public Rectangle GetPixelBounds() {
			return GetPixelBounds(mCurrentCenter);
		}

		private Rectangle GetPixelBounds(Vector2 center) {
			Vector2 scaledSize = GetSize();
            Vector2 topLeft = GetTopLeft(center);
            Rectangle retBounds = new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)scaledSize.X, (int)scaledSize.Y);
			return retBounds;
		}

		private RectangleF GetBounds(Vector2 center) {
			Vector2 scaledSize = GetSize();
			// Camera coordinates are in left-top order.
			Vector2 topLeft = center - new Vector2(scaledSize.X / 2f, scaledSize.Y / 2f);

			RectangleF retBounds = new RectangleF(topLeft.X, topLeft.Y, scaledSize.X, scaledSize.Y);
			return retBounds;
		}

		// Computes how many map tiles the camera can view
		public Rectangle GetTileBounds() {
			Vector2 scaledSize = GetSize();
			Vector2 topLeft = GetTopLeft();
			// Tiles are 16 pixels: top-left (40, 20) and size 320×180 give (2, 1, 20, 11), which
			// the general branch pads to 22×13.
			Rectangle tileBounds = new Rectangle((int)(topLeft.X / 16f), (int)(topLeft.Y / 16f),
												(int)(scaledSize.X / 16f), (int)(scaledSize.Y / 16f));

			// Here the net change is one tile in from the left and top and one tile narrower, so
			// (2, 1, 20, 11) becomes (3, 2, 19, 11).
			if (THGame.IsGameplay() && THGame.GetGameplay().GetSecretAreaActive()) {
				tileBounds.Inflate(-1, -1);
				tileBounds.Width += 1;
				tileBounds.Height += 2;
			} else {
				tileBounds.Width += 2;
				tileBounds.Height += 2;
			}


			return tileBounds;
		}

		internal void Follow(THBaseSprite followSprite) {
			Follow(followSprite, true);
		}

		/// <summary>
		/// Update(0) snaps onto the sprite only when position smoothing is off; with smoothing, the
		/// zero weight just sets the target and leaves center and velocity as they were.
		/// </summary>
		internal void Follow(THBaseSprite followSprite, bool doUpdate) {
			mFollowSprite = followSprite;
			if (doUpdate) {
				Update(0);
			}
		}

		public THBaseSprite GetFollowSprite() {
			return mFollowSprite;
		}

		internal void Detach() {
			mFollowSprite = null;
		}

		internal void SetClampToCurrentRoom(bool onoff) {
			mClampToCurrentRoom = onoff;
		}

		public bool GetClampToCurrentRoom() {
			return mClampToCurrentRoom;
		}

		/// <summary>
		/// Shifts the view rectangle back inside the room and returns its center. On each axis the
		/// low edge is checked first, and one pixel is kept clear at top and bottom. A room
		/// starting at X 0 and a 320-wide view centered at X 100 give a left edge of -60, which is
		/// moved to 0, so the center becomes 160.
		/// </summary>
		public Vector2 ClampToRoomPixels(Vector2 center, THRoom room) {
			Rectangle bounds = GetPixelBounds(center);

			Rectangle roomBounds = room.GetCameraBounds();
			int minTop = roomBounds.Top + 1;
			int maxBottom = roomBounds.Bottom - 1;
			if (bounds.X < roomBounds.X) {
				bounds.X = roomBounds.X;
			} else if (bounds.Right > roomBounds.Right) {
				bounds.X -= bounds.Right - roomBounds.Right;
			}

			if (bounds.Y < minTop) {
				bounds.Y = minTop;
			} else if (bounds.Bottom > maxBottom) {
				bounds.Y -= bounds.Bottom - maxBottom;
			}
			Vector2 retVal = new Vector2(bounds.Center.X, bounds.Center.Y);
			return retVal;
		}

		/// <summary>
		/// Float version of the clamp above; Update uses it while smoothing and the pixel version
		/// otherwise.
		/// </summary>
		public Vector2 ClampToRoom(Vector2 center, THRoom room) {
			RectangleF bounds = GetBounds(center);

			RectangleF roomBounds = (RectangleF)room.GetCameraBounds();
			float minTop = roomBounds.Top + 1;
			float maxBottom = roomBounds.Bottom - 1;
			if (bounds.X < roomBounds.X) {
				bounds.X = roomBounds.X;
			} else if (bounds.Right > roomBounds.Right) {
				bounds.X -= bounds.Right - roomBounds.Right;
			}

			if (bounds.Y < minTop) {
				bounds.Y = minTop;
			} else if (bounds.Bottom > maxBottom) {
				bounds.Y -= bounds.Bottom - maxBottom;
			}
			Vector2 retVal = new Vector2(bounds.Center.X, bounds.Center.Y);
			return retVal;
		}

		/// <summary>
		/// Smoothing moves elapsed/smoothFrames of the remaining gap on each call: with 10
		/// smoothing frames and 1 elapsed frame, a center at 0 heading for 100 goes to 10, then 19.
		/// </summary>
		internal void Update(float elapsedFrames) {
			if (mScaleSmoothFrames > 0) {
				float lf = elapsedFrames / mScaleSmoothFrames;
				float sf = (mScaleSmoothFrames - elapsedFrames) / mScaleSmoothFrames;
				mCurrentScale = lf * mTargetScale + sf * mCurrentScale;
			} else {
				mCurrentScale = mTargetScale;
			}

			mLastCenter = mCurrentCenter;
			if (mFollowSprite != null) {
				SetPosition(mFollowSprite.GetVisualPosition() + mFollowSprite.GetCameraFollowOffset());
			}
			if (mPositionSmoothFrames > 0) {
				// Clamping here and below calls THGame.GetGameplay(), so it must return a gameplay
				// object while mClampToCurrentRoom is on.
				if (mClampToCurrentRoom && THGame.GetGameplay().GetCurrentRoom() != null) {
					mTargetCenter = ClampToRoom(mTargetCenter, THGame.GetGameplay().GetCurrentRoom());
				}

				float lf = elapsedFrames / mPositionSmoothFrames;
				float sf = (mPositionSmoothFrames - elapsedFrames) / mPositionSmoothFrames;
				mCurrentCenter = lf * mTargetCenter + sf * mCurrentCenter;
				// The blend only ever closes a fraction of the gap, so this snap lets it finish.
				if (THUtil.IsEqualVector2(mCurrentCenter, mTargetCenter, 0.01f)) {
					mCurrentCenter = mTargetCenter;
				}

				// Smoothing frames drop by half the elapsed frames, so 20 run out after 40 frames
				// unless the center gets within 0.25 of the target first; either way it snaps and
				// smoothing ends.
				if (mGradualDisablePositionSmooth) {
					mPositionSmoothFrames -= elapsedFrames / GRADUAL_DISABLE_SMOOTH_RATE;
					if (mPositionSmoothFrames <= 0 || THUtil.IsEqualVector2(mCurrentCenter, mTargetCenter, 0.25f)) {
						mCurrentCenter = mTargetCenter;
						mPositionSmoothFrames = 0;
						mGradualDisablePositionSmooth = false;
					}
				}
			} else {
				if (mClampToCurrentRoom && THGame.GetGameplay().GetCurrentRoom() != null) {
					mTargetCenter = ClampToRoomPixels(mTargetCenter, THGame.GetGameplay().GetCurrentRoom());
				}

				mCurrentCenter = mTargetCenter;
			}

			// Measured in units per frame; Update(0) keeps the previous velocity.
			if (elapsedFrames > 0) {
				mCurrentVelocity = (mCurrentCenter - mLastCenter) / elapsedFrames;
			}
		}
	}
}
