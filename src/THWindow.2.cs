/*
 * A container UI component that owns a window frame and a list of child components. Update keeps
 * the frame at the window's position and updates every child. Draw renders the frame, then clips
 * the children to the frame's inner area with a scissor test: ordinary children are drawn in one
 * sprite batch, and custom-draw children afterwards. Open and close calls reach the frame only
 * when it is visible.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	class THWindow : THUIComponent
	{
		protected THWindowFrame mWindowFrame;
		private string mTitle;
		private List<THUIComponent> mComponents;
		/// <summary>
		/// Subset of mComponents whose UsesCustomDraw was true when added; a later change in that
		/// answer is not picked up.
		/// </summary>
		private List<THUIComponent> mCustomDrawComponents;
		private bool mPlayOpenSound = true;
		private bool mPlayCloseSound = true;
		private RasterizerState mRasterizerState;

		public THWindow(ContentManager content, string frameSet, RectangleF bounds, bool startOpen)
			: base(bounds)
		{
			mWindowFrame = new THWindowFrame(
				content,
				frameSet,
				(Rectangle)bounds,
				startOpen);
			mComponents = new List<THUIComponent>();
			mCustomDrawComponents = new List<THUIComponent>();
			// Scissor-enabled state used for clipped content; the built-in
			// RasterizerState.CullNone used for the frame does not clip.
			mRasterizerState = new RasterizerState();
			mRasterizerState.CullMode = CullMode.None;
			mRasterizerState.ScissorTestEnable = true;
		}

		public override void SetBounds(RectangleF bounds)
		{
			base.SetBounds(bounds);
			// Passes the new bounds on so the frame matches the window.
			mWindowFrame.SetFinalBounds(bounds);
		}

		public override void SetText(string text)
		{
			mTitle = text;
		}

		public override string GetText()
		{
			return mTitle;
		}
		
		internal void AddComponent(THUIComponent component)
		{
			mComponents.Add(component);
			component.SetParent(this);

			if (component.UsesCustomDraw())
			{
				mCustomDrawComponents.Add(component);
			}
		}

		public override void SetEnabled(bool onoff)
		{
			base.SetEnabled(onoff);
			foreach (THUIComponent component in mComponents)
			{
				component.SetEnabled(onoff);
			}
		}

		public override void SetAlpha(float alpha)
		{
			base.SetAlpha(alpha);
			mWindowFrame.SetAlpha(alpha);

			foreach (THUIComponent component in mComponents)
			{
				component.SetAlpha(alpha);
			}
		}

		internal void SetPlayOpenSound(bool onoff)
		{
			mPlayOpenSound = onoff;
		}

		internal void SetPlayCloseSound(bool onoff)
		{
			mPlayCloseSound = onoff;
		}

		public bool IsOpen()
		{
			return mWindowFrame.IsOpen();
		}

		public virtual bool IsFinished()
		{
			return mWindowFrame.IsFinished();
		}

		internal void Open()
		{
			Open(mPlayOpenSound);
		}

		internal void Open(bool playSound)
		{
			// A hidden frame ignores open and close requests, so its state stays as it was.
			if (mWindowFrame.GetVisible())
			{
				mWindowFrame.Open(playSound);
			}
		}

		internal void OpenImmediate()
		{
			if (mWindowFrame.GetVisible())
			{
				mWindowFrame.OpenImmediate();
			}
		}

		internal void Close()
		{
			Close(mPlayCloseSound);
		}

		internal void Close(bool playSound)
		{
			if (mWindowFrame.GetVisible())
			{
				mWindowFrame.Close(playSound);
			}
		}

		internal void CloseImmediate()
		{
			if (mWindowFrame.GetVisible())
			{
				mWindowFrame.CloseImmediate();
			}
		}

		public THWindowFrame GetWindowFrame()
		{
			return mWindowFrame;
		}

		public THWindowFrameState GetWindowFrameState()
		{
			return mWindowFrame.GetState();
		}

		internal void SetWindowFrameVisible(bool onoff)
		{
			mWindowFrame.SetVisible(onoff);
		}

		public override void Update(float elapsedFrames)
		{
			if (mWindowFrame.GetVisible())
			{
				// The frame follows the window's position on every update, so moving the window
				// moves the frame at the next update.
				mWindowFrame.SetPosition(GetPosition());
				mWindowFrame.Update(elapsedFrames);
			}

			foreach (THUIComponent component in mComponents)
			{
				component.Update(elapsedFrames);
			}
		}

		public virtual void DrawContent(SpriteBatch spriteBatch)
		{
			foreach (THUIComponent component in mComponents)
			{
				if (!component.UsesCustomDraw() && component.GetVisible())
				{
					component.Draw(spriteBatch);
				}
			}
		}

		public virtual void DrawCustomDrawContent(SpriteBatch spriteBatch)
		{
			foreach (THUIComponent component in mCustomDrawComponents)
			{
				if (component.GetVisible())
				{
					component.CustomDraw(spriteBatch, mRasterizerState);
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!mVisible)
			{
				return;
			}

			// Draws when there is no visible frame to gate it, or when the frame is in any state
			// but CLOSED.
			if (!mWindowFrame.GetVisible() ||
				mWindowFrame.GetState() != THWindowFrameState.CLOSED)
			{
				Effect uiEffect = THGame.mGame.GetUIEffect();

				if (mEnabled)
				{
					uiEffect.CurrentTechnique = uiEffect.Techniques["DefaultTechnique"];
				}
				else
				{
					uiEffect.CurrentTechnique = uiEffect.Techniques["DisabledTechnique"];
				}

				THGame.mGraphics.SetUIViewport(uiEffect);

				Rectangle scissorRectangle;

				if (mWindowFrame.GetVisible())
				{
					spriteBatch.Begin(
						SpriteSortMode.Deferred,
						THGame.mGraphics.GetUIBlendState(),
						SamplerState.PointWrap,
						DepthStencilState.None,
						RasterizerState.CullNone,
						uiEffect);

					mWindowFrame.Draw(spriteBatch);

					spriteBatch.End();

					// Insets by the top border at both top and bottom. A frame at y 100, 80 tall
					// with an 8-pixel border clips to y 108, 64 tall, and is then trimmed to the
					// screen bounds.
					scissorRectangle = (Rectangle)mWindowFrame.GetBounds();
					scissorRectangle.Y += mWindowFrame.GetTopBorderWidth();
					scissorRectangle.Height -= mWindowFrame.GetTopBorderWidth() * 2;
					scissorRectangle = Rectangle.Intersect(
						THGame.mGraphics.GetDefaultBounds(),
						scissorRectangle);
				}
				else
				{
					scissorRectangle = THGame.mGraphics.GetDefaultBounds();
				}

				// A frame too short for its two borders gives zero or negative height (12 tall
				// with 8-pixel borders gives -4), and then no content is drawn.
				if (scissorRectangle.Height > 0 &&
					scissorRectangle.Intersects(THGame.mGraphics.GetDefaultBounds()))
				{
					GraphicsDevice graphicsDevice = THGame.mGame.GraphicsDevice;
					graphicsDevice.ScissorRectangle = scissorRectangle;

					spriteBatch.Begin(
						SpriteSortMode.Deferred,
						THGame.mGraphics.GetUIBlendState(),
						SamplerState.PointWrap,
						DepthStencilState.None,
						mRasterizerState,
						uiEffect);

					DrawContent(spriteBatch);

					spriteBatch.End();

					// Custom-draw children run after the batch ends and do their own drawing with
					// the scissor rasterizer state; the device rasterizer state is reset to
					// CullNone afterwards.
					DrawCustomDrawContent(spriteBatch);

					graphicsDevice.RasterizerState = RasterizerState.CullNone;
				}
			}
		}
	}
}
