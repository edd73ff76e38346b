using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using WelveRex;

namespace WelveRex
{
	class THRingItemSelectUI : THItemSelectUI
	{
		
		Texture2D[] mQuickSelect;
		Texture2D mRingDial;

		public const int ITEM_SELECT_HEIGHT = 16;
		public const int ITEM_ICON_WIDTH = 16;
		public const int PADDING = 8;
		const float OPEN_CLOSE_TICKS = 12;
		const float REMAIN_OPEN_TICKS = 180;
		const float STARTING_ANGLE = 3f * (float)Math.PI / 2f;
		const float RING_SELECT_DEAD_ZONE = 0.55f;
		const float RING_SELECT_STICK_RETURN_TOLERANCE = .1f;
		const float ANGLE_FRAME_LERP = 5;

		public THRingItemSelectUI(ContentManager content, int x, int y, List<THItemData> items, int selectedIndex)
			: base(content, x, y, items)
		{
			mContent = content;
			mX = x;
			mY = y;
			mSelectedIndex = selectedIndex;
			mItemSelectSprites = new List<THSprite>();
			mItems = items;
			
			mOpenCloseTicks = OPEN_CLOSE_TICKS;
			mState = THRingSelectState.ITEM_SELECT_OPENING;
			mCurrentRadius = mMinimumRadius = mMaximumRadius = 0;

			if(items != null)
			{
				if (items.Count == 0)
				{
					mCurrentRadius = mMinimumRadius = mMaximumRadius = 0;
					return;
				}
				else if (items.Count == 1)
				{
					// One item needs its own case, because theta would be 2π and sin(π) ≈ 0 would
					// blow up the radius division below.
					mCurrentRadius = mMinimumRadius = mMaximumRadius = 0;
				}
				else if (items.Count > 1)
				{
					//find the radius needed to fit the items
					mIconDiameter = (float)Math.Sqrt(512.0);

					//we know the chord length, now find the radius
					float theta = (2.0f * (float)Math.PI) / items.Count;
					float halfChord = mIconDiameter * 0.5f;
					float sine = (float)Math.Sin(theta * 0.5f);
					float radius = halfChord / sine;
					mCurrentRadius = mMinimumRadius =  0;
					mMaximumRadius = radius;

					// The angle starts on the selected item's direction, so the ring does not
					// sweep toward it once it opens.
					mCurrentAngle = mSelectedIndex * theta;

				}
				//if the sprites exist, clear them
				mItemSelectSprites.Clear();
				for (int i = 0; i < items.Count; i++)
				{
					THItemData item = items[i];
					THSprite sprite = new THSprite(THGame.mGame.GetItemFactory().GetDefaultSpriteData(),
						THGame.mGame.GetItemFactory().GetDefaultTexture());
					sprite.PlayAnimation(item.mIconAnimation, true);
					mItemSelectSprites.Add(sprite);
				}
				// Slots 0 to 9 use the textures QuickSelect1 to QuickSelect10. When there are no
				// items these are never loaded, but Update and Draw return early on an empty
				// sprite list.
				mQuickSelect = new Texture2D[10];
				for (int i = 0; i < 10; i++)
				{
					mQuickSelect[i] = content.Load<Texture2D>("Art/Textures/UI/Input/QuickSelect"+(i+1));
				}
				mRingDial = content.Load<Texture2D>("Art/Textures/UI/Input/RingDial");
			}
		}

		public float GetMaxRadius()
		{
			return mMaximumRadius;
		}

		internal void SetPosition(Vector2 position)
		{
			mX= (int)position.X;
			mY= (int)position.Y;
		}

		public override Vector2 GetCursorPos()
		{
			return mCursorPos;
		}

		public override void Shutdown()
		{

		}

		public override RectangleF GetBounds()
		{
			// The bounds use the full radius, so they already cover the ring while it is still
			// opening.
			return new RectangleF((float)mX-mMaximumRadius,(float)mY-mMaximumRadius, mMaximumRadius*2f, mMaximumRadius*2f);
		}

		private enum THRingSelectState
		{
			ITEM_SELECT_OPENING,
			ITEM_SELECT_OPEN,
		}

		private void UpdateOpenClose(float elapsedFrames)
		{
			//if we don't have room to open and close,
			//don't even bother
			if (mMinimumRadius == mMaximumRadius)
			{
				return;
			}
			if (mState == THRingSelectState.ITEM_SELECT_OPENING)
			{
				mOpenCloseTicks -= elapsedFrames;
				if (mOpenCloseTicks <= 0)
				{
					mCurrentRadius = mMaximumRadius;
					mState = THRingSelectState.ITEM_SELECT_OPEN;
					mOpenCloseTicks = REMAIN_OPEN_TICKS;
					return;
				}

				// pct runs from 0 to 1 as the ticks count down. With 6 of 12 ticks left, the
				// radius is halfway between the minimum and maximum.
				float pct = 1.0f - mOpenCloseTicks / OPEN_CLOSE_TICKS;
				mCurrentRadius = MathHelper.Lerp(mMinimumRadius, mMaximumRadius, pct);
				return;
			}
		}

		private bool mActive;
		private int mSelectedIndex;

		float mCurrentAngle;
		float mPreviousInputLength;

		float mIconDiameter = ITEM_ICON_WIDTH;
		static readonly Color RING_DIAL_COLOR = new Color(255, 255, 255, 192);
		public override int Update(float elapsedFrames, int currentIndex)
		{

			if (mItemSelectSprites.Count == 0)
			{
				return currentIndex;
			}
			UpdateOpenClose(elapsedFrames);
			// The open animation still advances without a gamepad, but the sprite positions and
			// the selection stay as they were.
			if (!THInput.GamePadConnected())
			{
				return currentIndex;
			}
			if (mItemSelectSprites.Count == 1)
			{
				//position it in the center
				//the height is half the height of each item, so 
				//mX and mY specify the center, not the top of the list.
				mItemSelectSprites[0].SetPosition(new Vector2((float)mX, (float)(mY - ITEM_SELECT_HEIGHT / 2)));
				mCursorPos = mItemSelectSprites[0].GetPosition();
				// Setting the minimum and maximum radius equal makes UpdateOpenClose skip the
				// animation for a single item.
				mCurrentRadius = mMinimumRadius = mMaximumRadius = ITEM_SELECT_HEIGHT;
			}
			else if (mItemSelectSprites.Count > 1)
			{
				float theta = (2.0f * (float)Math.PI) / mItemSelectSprites.Count;

				//add in all the horizontal motion between left and right
				//the higher the number, the more it's pulled that way
				//make 'up' positive
				Vector2 commandedVector = Vector2.Zero;
				commandedVector.X = -THGame.mGame.mInput.GetAnalogValue(THInputActions.WeaponSelectLeft)
					+ THGame.mGame.mInput.GetAnalogValue(THInputActions.WeaponSelectRight);
				commandedVector.Y = -THGame.mGame.mInput.GetAnalogValue(THInputActions.WeaponSelectUp)
					+ THGame.mGame.mInput.GetAnalogValue(THInputActions.WeaponSelectDown);
				float commandLength = commandedVector.Length();
				// Input counts only past the dead zone and while it has not dropped more than 0.1
				// below the last accepted length. This keeps the stick springing back to center
				// from changing the choice. mPreviousInputLength is set here and cleared once the
				// stick is back inside the dead zone.
				if (commandLength >= RING_SELECT_DEAD_ZONE
					&& commandLength > mPreviousInputLength - RING_SELECT_STICK_RETURN_TOLERANCE
					)
				{
					commandedVector.Normalize();
					float angle = THUtil.GetAngleFromVector(commandedVector);

					//bring it all into standard coordinates
					angle += MathHelper.PiOver2;

					if (angle < 0)
					{
						angle += MathHelper.TwoPi;
					}
					else if (angle >= MathHelper.TwoPi)
					{
						angle -= MathHelper.TwoPi;
					}

					// This takes the shorter way round. With an angle of 0.1 and mCurrentAngle at
					// 6.2, diff is -6.1, which wraps to about +0.18.
					float diff = angle - mCurrentAngle;

					if (diff > Math.PI)
					{
						diff -= MathHelper.TwoPi;
					}
					else if (diff < -Math.PI)
					{
						diff += MathHelper.TwoPi;
					}
					// This eases a fifth of the remaining gap per Update call, whatever the
					// elapsed frames.
					mCurrentAngle += diff / ANGLE_FRAME_LERP;

					if (mCurrentAngle < 0)
					{
						mCurrentAngle += MathHelper.TwoPi;
					}
					else if (mCurrentAngle >= MathHelper.TwoPi)
					{
						mCurrentAngle -= MathHelper.TwoPi;
					}
					//now figure out how close the current angle is to one of the item directions
					float step = mCurrentAngle / (theta);
					// A step this close to Count would round up to Count. With 8 items, a step of
					// 7.6 wraps to index 0 instead of an index past the end.
					if (step >= (mItemSelectSprites.Count - 0.5f))
					{
						step = 0;
					}
					else
					{
						//this will round to the nearest integer
						//tempting to just round down, but the whole 'sticky' feature of mouse works
						//better this way
						step = THUtil.Round(step, 1f);
					}
					int newIndex = (int)step;
					if (newIndex != mSelectedIndex)
					{
						mSelectedIndex = newIndex;
						THGame.mGame.mAudio.mGenericSelectSound.Play();
					}
					mPreviousInputLength = commandLength;

				}
				else
				{
					if (commandLength < RING_SELECT_DEAD_ZONE)
					{
						mPreviousInputLength = 0;
					}

					// With no accepted input, the angle eases back to the selected item's
					// direction.
					float diff = mSelectedIndex * theta - mCurrentAngle;


					if (diff > Math.PI)
					{
						diff -= MathHelper.TwoPi;
					}
					else if (diff < -Math.PI)
					{
						diff += MathHelper.TwoPi;
					}
					mCurrentAngle += diff/ANGLE_FRAME_LERP;

					if (mCurrentAngle < 0)
					{
						mCurrentAngle += MathHelper.TwoPi;
					}
					else if (mCurrentAngle >= MathHelper.TwoPi)
					{
						mCurrentAngle -= MathHelper.TwoPi;
					}
				}


				float currentAngle = STARTING_ANGLE;
				for (int i = 0; i < mItemSelectSprites.Count; i++)
				{
					Vector2 pos = THUtil.GetVectorFromAngle(currentAngle) * mCurrentRadius;
					pos += new Vector2(mX, mY+8);
					
					mItemSelectSprites[i].SetPosition(pos);
					currentAngle += theta;
					if (i == mSelectedIndex)
					{
						mItemSelectSprites[i].SetTint(Color.White);
						mCursorPos = pos;
					}
					else
					{
						mItemSelectSprites[i].SetTint(Color.Gray);
					}
				}
			}
		
			return mSelectedIndex;
		}

		public override void DrawItemSelectTexture(SpriteBatch spriteBatch, Effect effect)
		{

		}

		private THRingSelectState mState;
		private float mMinimumRadius;
		private float mMaximumRadius;
		private float mCurrentRadius;
		private float mOpenCloseTicks;
		List<THSprite> mItemSelectSprites;
		Vector2 mCursorPos;

		public override void Draw(SpriteBatch spriteBatch, Effect effect)
		{
			if (mItemSelectSprites.Count == 0)
			{
				return;
			}

			effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
			THGame.mGraphics.SetUIViewport(effect);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);

			//if there's enough room, draw the current selection dial
			if (mItemSelectSprites.Count >= 15)
			{
				RectangleF source = new RectangleF(0, 0, mRingDial.Width, mRingDial.Height);
				// The dial sits inside the icons, inset by half an icon and half the dial's width.
				// It is skipped when that leaves no radius.
				float radius = (mCurrentRadius-mIconDiameter*.5f-(mRingDial.Width*.5f));
				if (radius > 0)
				{
					Vector2 originPoint = new Vector2(mRingDial.Width * .5f, mRingDial.Height * .5f);
					Vector2 drawPos = THUtil.GetVectorFromAngle(mCurrentAngle + STARTING_ANGLE);
					drawPos *= radius;
					drawPos += new Vector2(mX, mY);
					spriteBatch.Draw(mRingDial, drawPos, (Rectangle)source, RING_DIAL_COLOR, 0, originPoint, 1.0f, SpriteEffects.None, 0.0f);
				}
			}

			for (int i = 0; i < mItemSelectSprites.Count; i++)
			{
				THSprite sprite = mItemSelectSprites[i];
				sprite.Draw(spriteBatch);
				Vector2 quickSelectPos = sprite.GetPosition();
				quickSelectPos.X += 4;
				quickSelectPos.Y -= 6;
				for (int j = 0; j < 10; j++)
				{
					// An item bound to several slots draws each of those badges at the same spot.
					if (mItems[i].mItemRecord.mName == THGame.mGame.GetCurrentSave().GetWeaponQuickSelect(j))
					{
						spriteBatch.Draw(mQuickSelect[j], quickSelectPos, Color.White);
					}
				}
			}
			spriteBatch.End();
		}
	}
}
