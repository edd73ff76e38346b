/*
 * Groups UI components inside an animated frame that opens and closes, passing enabled and alpha
 * changes on to every child and updating the frame and children each frame. Drawing takes three
 * passes: the frame in its own batch, then ordinary components in a batch whose scissor rectangle
 * clips them to the frame interior, then components that need their own batch through CustomDraw.
 * Children draw at their bounds plus the window's location, which Update also copies to the frame
 * before advancing it. Open and Close requests are ignored while the frame is hidden.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
    internal class THWindow : THUIComponent
    {
        protected THWindowFrame mWindowFrame;
        private String mTitle;
        private List<THUIComponent> mComponents;

        /// <summary>
        /// Holds the components that reported UsesCustomDraw when added; membership is fixed then,
        /// so a later change in that answer does not move a component between passes.
        /// </summary>
        private List<THUIComponent> mCustomDrawComponents;
        /// <summary>
        /// Scissor testing is on so the content batch is clipped to the rectangle Draw computes;
        /// this state is also handed to custom-draw components.
        /// </summary>
        private RasterizerState mRasterizerState;

        private Boolean mPlayOpenSound = true;
        private Boolean mPlayCloseSound = true;

        public THWindow(ContentManager content, String frameSet, RectangleF bounds,
            Boolean startOpen) : base(bounds)
        {
            // The frame keeps its own bounds: SetBounds passes new ones on through SetFinalBounds,
            // and Update keeps its position in step with the window.
            mWindowFrame = new THWindowFrame(content, frameSet, (Rectangle)bounds, startOpen);
            mComponents = new List<THUIComponent>();
            mCustomDrawComponents = new List<THUIComponent>();

            mRasterizerState = new RasterizerState();
            mRasterizerState.CullMode = CullMode.None;
            mRasterizerState.ScissorTestEnable = true;
        }

        public override void SetBounds(RectangleF bounds)
        {
            base.SetBounds(bounds);
            mWindowFrame.SetFinalBounds(bounds);
        }

        public override void SetText(String text)
        {
            mTitle = text;
        }

        public override String GetText()
        {
            return mTitle;
        }

        internal void AddComponent(THUIComponent component)
        {
            mComponents.Add(component);
            // The parent link lets the child offset its drawing by this window's location.
            component.SetParent(this);

            if (component.UsesCustomDraw())
            {
                mCustomDrawComponents.Add(component);
            }
        }

        public override void SetEnabled(Boolean onoff)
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

        public Boolean IsOpen()
        {
            return mWindowFrame.IsOpen();
        }

        public virtual Boolean IsFinished()
        {
            return mWindowFrame.IsFinished();
        }

        internal void Open()
        {
            Open(mPlayOpenSound);
        }

        internal void Open(Boolean playSound)
        {
            // With the frame hidden, opening does nothing and the frame state is left unchanged.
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

        internal void Close(Boolean playSound)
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

        internal void SetWindowFrameVisible(Boolean onoff)
        {
            mWindowFrame.SetVisible(onoff);
        }

        public override void Update(float elapsedFrames)
        {
            if (mWindowFrame.GetVisible())
            {
                // Position is pushed to the frame before its update so a moved window carries its
                // frame along.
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
                // Custom draw components have to be handled separately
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
            
            // Contents draw when the frame is hidden or in any state but CLOSED, so they stay
            // visible while it opens and closes.
            if (mWindowFrame.GetVisible() == false || mWindowFrame.GetState() != THWindowFrameState.CLOSED)
            {
                // The shared UI effect's technique is chosen per window, so a disabled window's
                // frame and ordinary content use the disabled technique.
                Effect effect = THGame.mGame.GetUIEffect();
                if (mEnabled)
                {
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];
                }
                else
                {
                    effect.CurrentTechnique = effect.Techniques["DisabledTechnique"];
                }

                

                THGame.mGraphics.SetUIViewport(effect);
                Rectangle viewportBounds;

                if (mWindowFrame.GetVisible())
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(),
                        SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect);
                    mWindowFrame.Draw(spriteBatch);
                    spriteBatch.End();

                    // The clip area is the frame bounds with the top border width cut from top and
                    // bottom: a frame at y 100, 80 high, with border 8 gives y 108 and height 64,
                    // then it is intersected with the default bounds.
                    viewportBounds = (Rectangle)mWindowFrame.GetBounds();
                    viewportBounds.Y += mWindowFrame.GetTopBorderWidth();
                    viewportBounds.Height -= mWindowFrame.GetTopBorderWidth() * 2;
                    viewportBounds = Rectangle.Intersect(THGame.mGraphics.GetDefaultBounds(), viewportBounds);
                }
                else
                {
                    viewportBounds = THGame.mGraphics.GetDefaultBounds();
                }


                // An empty or off-screen clip area skips both content passes.
                if (viewportBounds.Height > 0 && viewportBounds.Intersects(THGame.mGraphics.GetDefaultBounds()))
                {
                    GraphicsDevice device = THGame.mGame.GraphicsDevice;
                    device.ScissorRectangle = viewportBounds;

                    spriteBatch.Begin(SpriteSortMode.Deferred, THGame.mGraphics.GetUIBlendState(),
                        SamplerState.PointWrap, DepthStencilState.None, mRasterizerState, effect);

                    DrawContent(spriteBatch);
                    spriteBatch.End();

                    // Custom-draw components run after the content batch has ended, because each
                    // begins its own batch.
                    DrawCustomDrawContent(spriteBatch);


                    // Restores a rasterizer state without scissor testing so later drawing outside
                    // this window is not clipped.
                    device.RasterizerState = RasterizerState.CullNone;
                }
            }
        }
    }
}
