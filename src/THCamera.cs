/*
 * Tracks a 2D view center and zoom scale. The view moves each frame toward a target that is either
 * set directly or taken from a followed sprite's visual position plus its follow offset. Update
 * drives each frame in order: it eases the scale, records the previous center, refreshes the
 * target, then either eases the center toward a room-clamped target or snaps it to a pixel-clamped
 * one, and finally derives velocity. The visible size is the base bounds times the current scale,
 * so every bounds, top-left and tile query uses the scale from the last Update. Free_Cam_Cheat is
 * static, so it is shared by every camera, and it switches off room clamping.
 */
using System;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THCamera
    {
        /// <summary>
        /// Static, so it is shared by all cameras; while true, Update skips both room clamps and,
        /// when smoothing, snaps to the target whenever the center falls more than one screen away.
        /// </summary>
        internal static bool Free_Cam_Cheat = false;

        private Vector2 mCurrentCenter;
        private Vector2 mTargetCenter; // only used if smoothing
        private Vector2 mLastCenter;
        private Vector2 mCurrentVelocity;
        private Vector2 mSize; // the size it would be if scale was 1

        private float mScaleSmoothFrames;
        private float mPositionSmoothFrames; // 0 if not smoothing
        private float mTargetScale = 1.0f;
        private float mCurrentScale = 1.0f;
        private bool mGradualDisablePositionSmooth = false;
        private const float GRADUAL_DISABLE_SMOOTH_RATE = 2.0f;

        private bool mClampToCurrentRoom = true;

        // the current point attached to the camera
        private THBaseSprite mFollowSprite;

        // methods

        internal void SetPosition(float centerX, float centerY) { 
            // Sets only the current center and leaves the target alone, so the next Update moves
            // back toward the old target (at once if position smoothing is 0) unless a follow
            // sprite replaces it.
            mCurrentCenter.X = centerX;
            mCurrentCenter.Y = centerY;
        }

        internal void SetPosition(Vector2 center) {
            // With smoothing off the center jumps at once; the target is always stored so Update
            // can clamp or ease toward it.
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

        private Vector2 GetTopLeft(Vector2 center) {
            Vector2 size = GetSize();
            Vector2 topLeft = center - new Vector2(size.X/2.0f, size.Y/2.0f);

            // The casts truncate toward zero, e.g. center (100.6, 50) with size (32, 18) gives
            // (84.6, 41) and then (84, 41); a negative value such as -3.7 becomes -3.
            return new Vector2((int)topLeft.X, (int)topLeft.Y);
        }

        // This sets the area that the camera can see in game units, not pixels
        // So a 512x288 bounds would just show a room if the screen resolution is 1024x576.
        internal void SetBounds(float width, float height) {
            mSize.X = width;
            mSize.Y = height;
        }

        // Zero smoothing applies the scale instantly.
        internal void SetScreenScale(float scale, float smoothing) {
            SetScaleSmoothing(smoothing);
            // A nonzero smoothing leaves the current scale as it is until Update eases it toward
            // the target.
            if (smoothing == 0) {
                mCurrentScale = scale;
            }
            mTargetScale = scale;
        }

        // instant scaling
        internal void SetScreenScale(float scale) {
            SetScreenScale(scale, 0);
        }

        private void SetScaleSmoothing(float smoothFrames) {
            mScaleSmoothFrames = smoothFrames;
        }

        internal void SetPositionSmoothing(float smoothFrames) {
            // Turning smoothing on cancels any pending gradual disable so the new value is not run
            // down; setting 0 leaves the flag, but Update reads it only while smoothing is above
            // 0.
            if (smoothFrames > 0) {
                mGradualDisablePositionSmooth = false;
            }
            mPositionSmoothFrames = smoothFrames;
        }

        public float GetPositionSmoothing() {
            return mPositionSmoothFrames;
        }
        internal void SetGradualDisablePositionSmooth(bool onoff) {
            mGradualDisablePositionSmooth = onoff;
        }

        public float GetScreenScale() {
            return mCurrentScale;
        }

        public Vector2 GetSize() {
            // E.g. base bounds 512x288 at scale 0.5 give a visible area of 256x144.
            return mSize * mCurrentScale;
        }

        public Rectangle GetPixelBounds() {
            return GetPixelBounds(mCurrentCenter);
        }

        private Rectangle GetPixelBounds(Vector2 center) {
            // Origin is at the center of the visible area.
            Vector2 size = GetSize();

            Vector2 topLeft = GetTopLeft(center);

            // Position comes from the truncated top-left and the size is truncated separately, so
            // the right and bottom edges can differ by a unit from the float bounds.
            return new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)size.X, (int)size.Y);
        }

        private RectangleF GetBounds(Vector2 center) {
            // Origin is at the center of the visible area.
            Vector2 size = GetSize();

            // Float counterpart of GetPixelBounds with no truncation; ClampToRoom uses it on the
            // smoothing path.
            Vector2 topLeft = center - new Vector2(size.X / 2.0f, size.Y / 2.0f);

            return new RectangleF(topLeft.X, topLeft.Y, size.X, size.Y);
        }

        public Rectangle GetTileBounds() {
            Vector2 size = GetSize();
            Vector2 topLeft = GetTopLeft();

            // Converts to 16-unit tiles with truncation, e.g. top-left (40, 20) and size (512,
            // 288) give (2, 1, 32, 18).
            Rectangle bounds = new Rectangle((int)(topLeft.X / 16f), (int)(topLeft.Y / 16f), (int)(size.X / 16f), (int)(size.Y / 16f));
            if (THGame.IsGameplay() && THGame.GetGameplay().GetSecretAreaActive()) {
                // Inflate(-1, -1) moves the origin in by one tile and shrinks each side by two, so
                // (2, 1, 32, 18) becomes (3, 2, 31, 18) after the additions.
                bounds.Inflate(-1, -1);
                bounds.Width += 1;
                bounds.Height += 2;
            } else {
                // Widening by two tiles covers partial tiles left out by truncating the top-left
                // and the size, so (2, 1, 32, 18) becomes (2, 1, 34, 20).
                bounds.Width += 2;
                bounds.Height += 2;
            }
            return bounds;
        }

        internal void Follow(THBaseSprite followSprite) {
            Follow(followSprite, true);
        }

        // caller should probably insure that if the camera in question
        // is not the current camera, we Follow with doUpdate = false
        internal void Follow(THBaseSprite followSprite, bool doUpdate) {
            mFollowSprite = followSprite;
            // Update(0) gives a blend factor of 0, so smoothing does not move the center and
            // velocity keeps its old value; with position smoothing off the center snaps straight
            // to the clamped sprite position.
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

        public Vector2 ClampToRoomPixels(Vector2 center, THRoom room) {
            Rectangle myBounds = GetPixelBounds(center);
            Rectangle roomBounds = room.GetCameraBounds();

            // Only the vertical limits are pulled in by one unit at the top and bottom; the
            // horizontal limits use the room edges as they are.
            int extraTop = roomBounds.Top + 1;
            int roomHeightLimit = roomBounds.Bottom - 1;

            // Only one edge is corrected per axis: when the view is wider than the room, it ends
            // up aligned to the left edge if it started past it, and otherwise to the right edge,
            // with the other side overhanging.
            if (myBounds.X < roomBounds.X) {
                myBounds.X = roomBounds.X;
            } else if (myBounds.Right > roomBounds.Right) {
                myBounds.X -= (myBounds.Right - roomBounds.Right);
            }
            if (myBounds.Y < extraTop) {
                myBounds.Y = extraTop;
            } else if (myBounds.Bottom > roomHeightLimit) {
                myBounds.Y -= (myBounds.Bottom - roomHeightLimit);
            }

            // Rectangle.Center uses integer division, so the result is whole-numbered, e.g. X 10
            // with width 33 gives 26.
            return new Vector2(myBounds.Center.X, myBounds.Center.Y);
        }

        public Vector2 ClampToRoom(Vector2 center, THRoom room) {
            // Applies the same edge rules as ClampToRoomPixels in floats, so no rounding is added
            // to the bounds before easing.
            RectangleF myBounds = GetBounds(center);
            RectangleF roomBounds = (RectangleF)room.GetCameraBounds();

            float extraTop = roomBounds.Top + 1f;
            float roomHeightLimit = roomBounds.Bottom - 1f;

            if (myBounds.X < roomBounds.X) {
                myBounds.X = roomBounds.X;
            } else if (myBounds.Right > roomBounds.Right) {
                myBounds.X -= (myBounds.Right - roomBounds.Right);
            }
            if (myBounds.Y < extraTop) {
                myBounds.Y = extraTop;
            } else if (myBounds.Bottom > roomHeightLimit) {
                myBounds.Y -= (myBounds.Bottom - roomHeightLimit);
            }

            return new Vector2(myBounds.Center.X, myBounds.Center.Y);
        }

        internal void Update(float elapsedFrames) {
            // Do scaling smoothing
            if (mScaleSmoothFrames > 0) {
                // Each call closes elapsed/smoothFrames of the remaining gap, e.g. smoothFrames 4,
                // elapsed 1 and scale 1 toward 2 give 1.25 and then 1.4375; the scale has no snap,
                // so it only approaches the target.
                float alpha = elapsedFrames / mScaleSmoothFrames;
                float beta = (mScaleSmoothFrames - elapsedFrames) / mScaleSmoothFrames;
                mCurrentScale = alpha * mTargetScale + beta * mCurrentScale;
            } else {
                mCurrentScale = mTargetScale;
            }

            // Saved before the target is refreshed so the velocity below covers this call's whole
            // movement.
            mLastCenter = mCurrentCenter;

            // do we have a new target?
            if (mFollowSprite != null) {
                // Goes through SetPosition, so with smoothing off the current center jumps here
                // before the clamp below reassigns it.
                SetPosition(mFollowSprite.GetVisualPosition() + mFollowSprite.GetCameraFollowOffset());
            }

            // do position smoothing
            if (mPositionSmoothFrames > 0) {
                // Clamp our target to the room.
                if (mClampToCurrentRoom && !Free_Cam_Cheat && (THGame.GetGameplay().GetCurrentRoom() != null)) {
                    // The target is clamped in floats before blending, so the eased center heads
                    // for a point that lies inside the room.
                    mTargetCenter = ClampToRoom(mTargetCenter, THGame.GetGameplay().GetCurrentRoom());
                }

                // Now smooth to the target.
                float alpha = elapsedFrames / mPositionSmoothFrames;
                float beta = (mPositionSmoothFrames - elapsedFrames) / mPositionSmoothFrames;
                // E.g. smoothFrames 4, elapsed 1, current X 0 and target X 100 give 25 and then
                // 43.75 on the next call.
                mCurrentCenter = alpha * mTargetCenter + beta * mCurrentCenter;

                // Snaps once THUtil.IsEqualVector2 accepts the pair within 0.01, which ends the
                // run of ever smaller steps.
                if (THUtil.IsEqualVector2(mCurrentCenter, mTargetCenter, 0.01f)) {
                    mCurrentCenter = mTargetCenter;
                }

                // gradually disable position smooth if so configured
                if (mGradualDisablePositionSmooth) {
                    // At rate 2 the smoothing frames drop by half the elapsed frames, e.g. 8
                    // reaches 0 after 16 elapsed frames, and the blend grows stiffer as they
                    // shrink.
                    mPositionSmoothFrames -= elapsedFrames / GRADUAL_DISABLE_SMOOTH_RATE;
                    if (mPositionSmoothFrames <= 0 || THUtil.IsEqualVector2(mCurrentCenter, mTargetCenter, 0.25f)) {
                        mCurrentCenter = mTargetCenter;
                        mPositionSmoothFrames = 0;
                        mGradualDisablePositionSmooth = false;
                    }
                }    
            
                if ((THCamera.Free_Cam_Cheat)) {
                    //if the camera gets too far out of sync reset it to the target - can happen when Free Cam is triggered upon entering a new room that does not fit within the current room.
                    Vector2 ScreenSize = mSize * mCurrentScale;
                    Vector2 DistanceAwayFromTarget = mTargetCenter - mCurrentCenter;
                    if ((Math.Abs(DistanceAwayFromTarget.X) > ScreenSize.X || Math.Abs(DistanceAwayFromTarget.Y) > ScreenSize.Y)) {
                        mCurrentCenter = mTargetCenter;
                        // Zeroing elapsedFrames skips the velocity step below, so the jump does
                        // not show up as a velocity spike and the previous velocity is kept.
                        elapsedFrames = 0;
                    }
                }


            } else {
                // Clamp to current room.
                if (mClampToCurrentRoom && !Free_Cam_Cheat && (THGame.GetGameplay().GetCurrentRoom() != null)) {
                    // The snapping path clamps with integer pixel bounds, so the center lands on
                    // whole units.
                    mTargetCenter = ClampToRoomPixels(mTargetCenter, THGame.GetGameplay().GetCurrentRoom());
                }
                mCurrentCenter = mTargetCenter;
            }
            
            // compute velocity
            if (elapsedFrames > 0) {
                // Units per frame; when elapsedFrames is 0 (e.g. Follow's Update(0)) this is
                // skipped and the previous velocity stays.
                mCurrentVelocity = (mCurrentCenter - mLastCenter) / elapsedFrames;
            }
        }
    }
}
