namespace WelveRex
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using SDL2;

    internal class THGraphics
    {
        private const int DEFAULT_DRAW_BUFFER_WIDTH = 480;
        private const int DEFAULT_DRAW_BUFFER_HEIGHT = 270;
        public const int NATIVE_WIDTH = DEFAULT_DRAW_BUFFER_WIDTH;
        private const int mCellularAutomataWidth = 128;
        private const int mCellularAutomataHeight = 128;

        private const float GAMMA = 1.0f;
        private const float BLOOM_CONTRAST = 1.1f;
        private const float BLOOM_SATURATION = 1.0f;
        private const float BLOOM_SCALE = 0.5f;

        // The number of beats of syncing the scanlines do, over the entire game
        // How many times we should be synced from top to bottom of screen
        private const float SCANLINE_BEATS_PER_SCREEN = 3.0f;
        // How many times scanlines repeat over the screen
        private const float SCANLINE_SCREENS_PER_PERIOD = 2.0f;

        private GraphicsDeviceManager mDeviceManager;
        private ContentManager mContent;
        private List<Texture2D> mRandomGlitchTextures = new List<Texture2D>();

        // Our intermediate render targets
        private RenderTarget2D mPostBuffer1;
        private RenderTarget2D mPostBuffer2;
        private RenderTarget2D mPostBuffer3;
        private RenderTarget2D mPostBuffer4;

        // The render target all world rendering is funneled into before being postprocessed
        private RenderTarget2D mFinalCompositeBuffer;

        // The render target that all UI is rendered to
        private RenderTarget2D mUIBuffer;

        // A sprite batch used for rendering
        private SpriteBatch mSpriteBatch;

        // Black texture for fades
        private Texture2D mBlankTexture;

        // Gray texture
        private Texture2D mGrayTexture;

        // Static texture
        private Texture2D mStaticTexture;
        // Static texture bytes
        private byte[] mStaticTextureBytes;
        // Static texture color array
        public Color[] mStaticTextureColors;
        // Static texture offset
        private Vector2 mStaticTextureOffset;

        // Scanline glitch texture
        private Texture2D mHSyncGlitchTexture;

        // The screens fading color
        private Color mFadeColor = Color.Black;

        // The screens brightness. 0.0 is completely blacked out.
        private float mScreenBrightness;
        // The screens bloom. 0.0 is no bloom.
        private float mBloomBrightness = 0.0f;

        // The subtract blend mode.
        private BlendState mSubtractBlendState;
        // The lighten blend mode.
        private BlendState mLightenBlendState;
        // The darken blend mode.
        private BlendState mDarkenBlendState;
        // The UI blend mode.
        private BlendState mUIBlendState;
        // The opaque blend mode.
        private BlendState mOpaqueBlendState;

        // Render target scaling
        private float mRenderTargetScale = 1.0f;

        // Render target width
        private int mDrawBufferWidth = DEFAULT_DRAW_BUFFER_WIDTH;
        // Render target height
        private int mDrawBufferHeight = DEFAULT_DRAW_BUFFER_HEIGHT;

        // Static texture width
        private int mStaticTextureWidth = 256;
        // Static texture height
        private int mStaticTextureHeight = 256;

        // The current render target
        private RenderTarget2D mCurrentRenderTarget;
        // The blur effect
        private Effect mBlurEffect;
        // The color correction effect
        private Effect mColorCorrectionEffect;
        // The scanline effect
        private Effect mScanlineEffect;
        // The hallucination effect
        private Effect mHallucinationEffect;

        // The current strength of the CRT effect
        private float mCRTEffectStrength;
        // Start strength when lerping between values
        private float mCRTEffectLerpStart;
        // Target strength when lerping between values
        private float mCRTEffectLerpTarget;
        // How many frames over which to fade
        private float mCRTEffectFadeDuration;
        // How many frames we have faded over
        private float mCRTEffectFadeFrames;
        // The VSync error
        private float mCRTSyncError;
        // The CRT effect visible amount
        private float mCRTEffectAdder;

        // The current strength of the Hallucination effect
        private float mHallucinationEffectStrength;
        // Start strength when lerping between values
        private float mHallucinationEffectLerpStart;
        // Target strength when lerping between values
        private float mHallucinationEffectLerpTarget;
        // How many frames over which to fade
        private float mHallucinationEffectFadeDuration;
        // How many frames we have faded over
        private float mHallucinationEffectFadeFrames;

        // Constructor
        public THGraphics(THGame game)
        {
            // Say what we're doing
            THDebug.Print(THLogPriority.INFO, "Creating Graphics Device Manager.");

            // Create our device manager
            mDeviceManager = new GraphicsDeviceManager(game);

            // Apply settings
            ApplySettings();

            // Create the subtract blend state
            mSubtractBlendState = new BlendState()
            {
                // Color: Source + Destination
                ColorSourceBlend = Blend.One,
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.ReverseSubtract,
                // Alpha: Source
                AlphaSourceBlend = Blend.One,
                AlphaDestinationBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.ReverseSubtract
            };

            // Create the lighten blend state
            mLightenBlendState = new BlendState()
            {
                // Color: Source + Destination
                ColorSourceBlend = Blend.One,
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Max,
                // Alpha: Source
                AlphaSourceBlend = Blend.One,
                AlphaDestinationBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Max
            };

            // Create the darken blend state
            mDarkenBlendState = new BlendState()
            {
                // Color: Source + Destination
                ColorSourceBlend = Blend.One,
                ColorDestinationBlend = Blend.One,
                ColorBlendFunction = BlendFunction.Min,
                // Alpha: Source
                AlphaSourceBlend = Blend.One,
                AlphaDestinationBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Min
            };

            // Create the UI blend state
            mUIBlendState = new BlendState()
            {
                // Color: Source + Destination
                ColorSourceBlend = Blend.SourceAlpha,
                ColorDestinationBlend = Blend.InverseSourceAlpha,
                ColorBlendFunction = BlendFunction.Add,
                // Alpha: Source
                AlphaSourceBlend = Blend.One,
                AlphaDestinationBlend = Blend.One,
                AlphaBlendFunction = BlendFunction.Max
            };

            // Create the opaque blend state
            mOpaqueBlendState = new BlendState()
            {
                // Color: Source + Destination
                ColorSourceBlend = Blend.One,
                ColorDestinationBlend = Blend.Zero,
                ColorBlendFunction = BlendFunction.Add,
                // Alpha: Source
                AlphaSourceBlend = Blend.One,
                AlphaDestinationBlend = Blend.Zero,
                AlphaBlendFunction = BlendFunction.Add
            };
        }

        /// <summary>
        /// Pushes VSync, fullscreen state and back-buffer size from the settings to the device.
        /// This is called from the constructor, from LoadContent, and whenever fullscreen or the
        /// window scale changes.
        /// </summary>
        internal void ApplySettings()
        {
            // If we have any settings at all...
            if (THGame.mGame.GetSettingsData() != null)
            {
                // Push VSync to the device manager
                mDeviceManager.SynchronizeWithVerticalRetrace = THGame.mGame.GetSettingsData().mVSync;
            }
            else
            {
                // Really, I don't care if we draw faster than 60fps.
                mDeviceManager.SynchronizeWithVerticalRetrace = true;
            }

            // Get the display mode width and height
            int displayModeWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            // The display mode is read before ApplyChanges, so fullscreen asks for the desktop
            // resolution.
            int displayModeHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

            // Get ours
            int windowWidth = DEFAULT_DRAW_BUFFER_WIDTH * THGame.mGame.GetSettingsData().mWindowScale;
            // The window size is always an integer multiple of 480 x 270. Settings data is
            // dereferenced here without the null check used above.
            int windowHeight = DEFAULT_DRAW_BUFFER_HEIGHT * THGame.mGame.GetSettingsData().mWindowScale;

            // Apply fullscreen settings
            if (THGame.mGame.GetSettingsData().mFullscreen == true)
            {
                // Tell the device manager to apply fullscreen settings
                mDeviceManager.IsFullScreen = true;

                // Push our values
                mDeviceManager.PreferredBackBufferWidth = displayModeWidth;
                mDeviceManager.PreferredBackBufferHeight = displayModeHeight;

                // Say what we're doing
                THDebug.Print(THLogPriority.INFO, "Requesting fullscreen: " + displayModeWidth + " x " + displayModeHeight);
            }
            // Apply windowed settings
            else
            {
                // Tell the device manager to apply windowed settings
                mDeviceManager.IsFullScreen = false;

                // Push our values
                mDeviceManager.PreferredBackBufferWidth = windowWidth;
                mDeviceManager.PreferredBackBufferHeight = windowHeight;

                // Log
                THDebug.Print(THLogPriority.INFO, "Requesting windowed: " + windowWidth + " x " + windowHeight);
            }

            // Set some graphics settings
            mDeviceManager.PreferredDepthStencilFormat = DepthFormat.None;
            // Depth is disabled because every render target is created with DepthFormat.None and
            // all drawing is 2D sprite batches.
            mDeviceManager.ApplyChanges();

            // Get back presentation parameters
            PresentationParameters presParams = mDeviceManager.GraphicsDevice.PresentationParameters;

            // Say what we're doing
            THDebug.Print(THLogPriority.INFO, "Device Status: " + mDeviceManager.GraphicsDevice.GraphicsDeviceStatus);
            THDebug.Print(THLogPriority.INFO, "Presentation parameters: " + presParams.BackBufferWidth + " x " + presParams.BackBufferHeight);
            THDebug.Print(THLogPriority.INFO, "\tSurfaceFormat: " + presParams.BackBufferFormat + ",  DepthStencilFormat: " + presParams.DepthStencilFormat);
            THDebug.Print(THLogPriority.INFO, "\tPresentation Interval: " + presParams.PresentationInterval + ",  RenderTargetUsage: " + presParams.RenderTargetUsage);
            THDebug.Print(THLogPriority.INFO, "\tVSync: " + mDeviceManager.SynchronizeWithVerticalRetrace);

            // Make sure the screen is in the right place
            if (THGame.mGame.GetSettingsData().mFullscreen == false)
            {
                // SDL2 SetWindowPosition workaround to prevent a 1 pixel off
                // buffer on the first use of fullscreen windowed mode
                // (Not that it helps, apparently...)
                SDL.SDL_SetWindowPosition(THGame.mGame.Window.Handle, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED);
            }
        }

        // Load resources
        internal void LoadContent(ContentManager content)
        {
            // Say what we're doing
            THDebug.Print(THLogPriority.INFO, "LoadContent: Reapplying Graphics Settings.");

            // Reapply settings
            ApplySettings();

            // Store our content manager
            mContent = content;

            // Create the sprite batch
            THDebug.Print(THLogPriority.INFO, "Creating sprite batch");
            // The sprite batch is created after ApplySettings so it binds to the device in its
            // final configuration.
            mSpriteBatch = new SpriteBatch(mDeviceManager.GraphicsDevice);

            // Load textures
            mRandomGlitchTextures.Add(content.Load<Texture2D>("Art/Textures/Glitches/RandomGlitchTexture1"));
            mRandomGlitchTextures.Add(content.Load<Texture2D>("Art/Textures/Glitches/RandomGlitchTexture2"));
            mHSyncGlitchTexture = content.Load<Texture2D>("Art/Textures/Glitches/HSyncGlitch1");

            // Create the screen fade surface
            mBlankTexture = new Texture2D(mDeviceManager.GraphicsDevice, 8, 8, false, SurfaceFormat.Color);
            // One 8x8 white buffer is reused for the gray texture. The fade tints the white
            // texture with a color, so it can serve any fade color.
            Color[] colors1 = new Color[8 * 8];
            for (int i = 0; i < colors1.Length; i++)
            {
                colors1[i] = Color.White;
            }
            mBlankTexture.SetData(colors1);

            // Create the gray surface
            mGrayTexture = new Texture2D(mDeviceManager.GraphicsDevice, 8, 8, false, SurfaceFormat.Color);
            for (int i = 0; i < colors1.Length; i++)
            {
                colors1[i] = Color.Gray;
            }
            mGrayTexture.SetData(colors1);

            // Create the static surface
            mStaticTexture = new Texture2D(mDeviceManager.GraphicsDevice, mStaticTextureWidth, mStaticTextureHeight, false, SurfaceFormat.Color);
            mStaticTextureColors = new Color[mStaticTextureWidth * mStaticTextureHeight];
            mStaticTextureBytes = new byte[mStaticTextureWidth * mStaticTextureHeight * 4];
            // Static is filled once with random bytes; four bytes make one RGBA texel, which is
            // why the byte array is four times the texel count.
            THGame.mGame.GetDateTimeRandom().NextBytes(mStaticTextureBytes);
            for (int i = 0; i < mStaticTextureColors.Length; i++)
            {
                mStaticTextureColors[i].R = mStaticTextureBytes[i * 4 + 0];
                mStaticTextureColors[i].G = mStaticTextureBytes[i * 4 + 1];
                mStaticTextureColors[i].B = mStaticTextureBytes[i * 4 + 2];
                mStaticTextureColors[i].A = mStaticTextureBytes[i * 4 + 3];
            }

            // Set the static texture colors
            THDebug.Print(THLogPriority.INFO, "Setting static data colors.");
            mStaticTexture.SetData(mStaticTextureColors);
            THDebug.Print(THLogPriority.INFO, "Done setting static data colors.");

            // Build our render targets
            RebuildRenderTargets();
            // CreateRenderTarget is called through THGame.mGraphics rather than this, so that
            // reference must already be set when LoadContent runs.
            mUIBuffer = THGame.mGraphics.CreateRenderTarget(DEFAULT_DRAW_BUFFER_WIDTH, DEFAULT_DRAW_BUFFER_HEIGHT, "UIBuffer");

            // Get our shaders
            mBlurEffect = CreateShader("Shaders/THBlurShader");
            mColorCorrectionEffect = CreateShader("Shaders/THColorCorrectionShader");
            mScanlineEffect = CreateShader("Shaders/THScanlineShader");
            mHallucinationEffect = CreateShader("Shaders/THHallucinationShader");

            // Apply all the colors
            Vector4 offsetMultiplierGamma = new Vector4(0, 1, 1, 0);
            offsetMultiplierGamma.Z = GAMMA;
            SetEffectParameter(mColorCorrectionEffect, "gOffset_Multiplier_Gamma_null", offsetMultiplierGamma);
        }

        /// <summary>
        /// Disposes and recreates the post buffers at the current draw size. Buffers 3 and 4 and
        /// the final composite are always twice the default size (960 x 540), whatever the scale.
        /// </summary>
        internal void RebuildRenderTargets()
        {
            if (mPostBuffer1 != null)
            {
                // Dispose it
                mPostBuffer1.Dispose();
            }

            if (mPostBuffer2 != null)
            {
                // Dispose it
                mPostBuffer2.Dispose();
            }

            if (mPostBuffer3 != null)
            {
                // Dispose it
                mPostBuffer3.Dispose();
            }

            if (mPostBuffer4 != null)
            {
                // Dispose it
                mPostBuffer4.Dispose();
            }

            // Create new render targets
            mPostBuffer1 = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "PostBuffer1");
            mPostBuffer2 = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDrawWidth(), THGame.mGraphics.GetDrawHeight(), "PostBuffer2");
            // The CRT pass draws into these buffers at twice the default resolution, so each
            // source pixel spans two scanline rows.
            mPostBuffer3 = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDefaultWidth() * 2, THGame.mGraphics.GetDefaultHeight() * 2, "PostBuffer3");
            mPostBuffer4 = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDefaultWidth() * 2, THGame.mGraphics.GetDefaultHeight() * 2, "PostBuffer4");
            // mFinalCompositeBuffer is replaced without being disposed first.
            mFinalCompositeBuffer = THGame.mGraphics.CreateRenderTarget(THGame.mGraphics.GetDefaultWidth() * 2, THGame.mGraphics.GetDefaultHeight() * 2, "FinalCompositeBuffer");
        }

        public Effect CreateShader(string name)
        {
            // Say what we're doing
            THDebug.Print(THLogPriority.INFO, "Creating shader " + name);

            // Load the shader
            Effect shader = mContent.Load<Effect>(name);

            // Pass this back
            return shader;
        }

        // Sets the viewport parameters for the specified effect
        internal void SetEffectViewport(Effect effect, THCamera camera)
        {
            // Apply parameters
            SetEffectParameter(effect, "RenderTargetSize", THGame.mGraphics.GetDrawDimensions());
            SetEffectParameter(effect, "ViewportSize", camera.GetSize());
            SetEffectParameter(effect, "ViewportPos", camera.GetTopLeft());
        }

        // Sets the proper viewport parameters for the UI for the specified effect
        internal void SetUIViewport(Effect effect)
        {
            // Get our default dimensions
            Vector2 dimensions = GetDefaultDimensions();

            // Point viewport at ourselves
            SetEffectParameter(effect, "RenderTargetSize", dimensions);
            SetEffectParameter(effect, "ViewportSize", dimensions);
        }

        // Sets a single floating point value on the specified effect
        public static void SetEffectParameter(Effect effect, string parameterName, float value)
        {
            // Locate the parameter
            EffectParameter effectParameter = effect.Parameters[parameterName];

            // If it's not null...
            if (effectParameter != null)
            {
                // Set it
                effectParameter.SetValue(value);
            }
        }

        // Sets a single floating point 2D vector on the specified effect
        public static void SetEffectParameter(Effect effect, string parameterName, Vector2 value)
        {
            // Locate the parameter
            EffectParameter effectParameter = effect.Parameters[parameterName];

            // If it's not null...
            if (effectParameter != null)
            {
                // Set it
                effectParameter.SetValue(value);
            }
            else
            {
                // Error message
                THDebug.PrintVerbose(THLogPriority.ERROR, "Parameter " + parameterName + " not found in effect " + effect.Name + ", technique " + effect.CurrentTechnique.Name);
            }
        }

        // Sets a single floating point 3D vector on the specified effect
        public static void SetEffectParameter(Effect effect, string parameterName, Vector3 value)
        {
            // Locate the parameter
            EffectParameter effectParameter = effect.Parameters[parameterName];

            // If it's not null...
            if (effectParameter != null)
            {
                // Set it
                effectParameter.SetValue(value);
            }
            else
            {
                // Error message
                THDebug.PrintVerbose(THLogPriority.ERROR, "Parameter " + parameterName + " not found in effect " + effect.Name + ", technique " + effect.CurrentTechnique.Name);
            }
        }

        // Sets a single floating point 4D vector on the specified effect
        public static void SetEffectParameter(Effect effect, string parameterName, Vector4 value)
        {
            // Locate the parameter
            EffectParameter effectParameter = effect.Parameters[parameterName];

            // If it's not null...
            if (effectParameter != null)
            {
                // Set it
                effectParameter.SetValue(value);
            }
            else
            {
                // Error message
                THDebug.PrintVerbose(THLogPriority.ERROR, "Parameter " + parameterName + " not found in effect " + effect.Name + ", technique " + effect.CurrentTechnique.Name);
            }
        }

        // Sets a single texture on the specified effect
        public static void SetEffectParameter(Effect effect, string parameterName, Texture2D value)
        {
            // Locate the parameter
            EffectParameter effectParameter = effect.Parameters[parameterName];

            // If it's not null...
            if (effectParameter != null)
            {
                // Set it
                effectParameter.SetValue(value);
            }
            else
            {
                // Error message
                THDebug.PrintVerbose(THLogPriority.ERROR, "Parameter " + parameterName + " not found in effect " + effect.Name + ", technique " + effect.CurrentTechnique.Name);
            }
        }

        // Sets the scale we draw our final image at.
        internal void SetRenderTargetScale(float scale)
        {
            // If different...
            if (scale != mRenderTargetScale)
            {
                // Set
                mRenderTargetScale = scale;
                // The int cast truncates, so a fractional scale can lose a pixel. For example, a
                // scale of 1.5 gives 720 x 405.
                mDrawBufferWidth = (int)(DEFAULT_DRAW_BUFFER_WIDTH * scale);
                mDrawBufferHeight = (int)(DEFAULT_DRAW_BUFFER_HEIGHT * scale);

                // Rebuild our render targets
                RebuildRenderTargets();

                // Rebuild game renderer targets
                THGame.mGame.RebuildRenderTargets();
            }
        }

        // Gets the scale we draw our final image at.
        public float GetRenderTargetScale()
        {
            return mRenderTargetScale;
        }

        // Gets our device manager
        public GraphicsDeviceManager GetDeviceManager()
        {
            return mDeviceManager;
        }

        // Gets our sprite batch
        public SpriteBatch GetSpriteBatch()
        {
            return mSpriteBatch;
        }

        // Returns our UI buffer
        public RenderTarget2D GetUIBuffer()
        {
            return mUIBuffer;
        }

        // Returns our subtract blend mode.
        public BlendState GetSubtractBlendState()
        {
            return mSubtractBlendState;
        }

        // Returns our lighten blend mode.
        public BlendState GetLightenBlendState()
        {
            return mLightenBlendState;
        }

        // Returns our darken blend mode.
        public BlendState GetDarkenBlendState()
        {
            return mDarkenBlendState;
        }

        // Returns our UI blend state.
        public BlendState GetUIBlendState()
        {
            return mUIBlendState;
        }

        // Returns our opaque blend state.
        public BlendState GetOpaqueBlendState()
        {
            return mOpaqueBlendState;
        }

        // Returns our blur shader
        public Effect GetBlurEffect()
        {
            return mBlurEffect;
        }

        // Returns the screens brightness. 0.0 is completely blacked out.
        public float GetScreenBrightness()
        {
            return mScreenBrightness;
        }

        // Sets the screens brightness. 0.0 is completely blacked out.
        internal void SetScreenBrightness(float fade)
        {
            mScreenBrightness = fade;
        }

        // Sets the screens fade color
        internal void SetFadeColor(Color color)
        {
            mFadeColor = color;
        }

        // Sets the screens bloom. 0.0 means no bloom.
        internal void SetBloomBrightness(float fade)
        {
            mBloomBrightness = fade;
        }

        // Gets our blank texture
        public Texture2D GetBlankTexture()
        {
            return mBlankTexture;
        }

        // Gets our gray texture
        public Texture2D GetGrayTexture()
        {
            return mGrayTexture;
        }

        // Gets our static texture
        public Texture2D GetStaticTexture()
        {
            return mStaticTexture;
        }

        // Gets our random glitch texture
        public Texture2D GetRandomGlitchTexture(int index)
        {
            return mRandomGlitchTextures[index];
        }

        // Gets our random glitch texture count
        public int GetRandomGlitchTextureCount()
        {
            return mRandomGlitchTextures.Count;
        }

        // Gets our static texture colors
        public Color[] GetStaticTextureColors()
        {
            return mStaticTextureColors;
        }

        // Gets our static texture dimensions
        public Point GetStaticTextureDimensions()
        {
            return new Point(mStaticTextureWidth, mStaticTextureHeight);
        }

        // Gets our static texture offset
        public Vector2 GetStaticTextureOffset()
        {
            return mStaticTextureOffset;
        }

        // Creates a render target with the specified dimensions
        public RenderTarget2D CreateRenderTarget(int width, int height, string name)
        {
            // Say what we're doing and where we're doing it
            THDebug.Print(THLogPriority.INFO, "Creating render target " + name + ", " + width + " x " + height);

            // Create the render target
            RenderTarget2D renderTarget = new RenderTarget2D(mDeviceManager.GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);

            // Name it
            renderTarget.Name = name;

            // Pass this back
            return renderTarget;
        }

        // Sets the current render target and viewport
        internal void SetRenderTarget(RenderTarget2D target)
        {
            // Store our current render target
            mCurrentRenderTarget = target;
            GraphicsDevice g = THGame.mGame.GraphicsDevice;
            g.SetRenderTarget(target);
        }

        // Toggles fullscreen state
        internal void ToggleFullScreen()
        {
            // Set it
            SetFullScreen(!THGame.mGame.GetSettingsData().mFullscreen);
        }

        // Sets fullscreen state
        internal void SetFullScreen(bool onoff)
        {
            // If it's different...
            if (THGame.mGame.GetSettingsData().mFullscreen != onoff)
            {
                // Toggle the setting
                THGame.mGame.GetSettingsData().mFullscreen = onoff;

                // Reapply settings
                ApplySettings();

                // Save
                THGame.mGame.GetSaveManager().SaveObject(THGame.mGame.GetSettingsData(), "Settings.xml");
            }
        }

        internal void SetWindowScale(int windowScale)
        {
            // If different...
            if (THGame.mGame.GetSettingsData().mWindowScale != windowScale)
            {
                // Set
                THGame.mGame.GetSettingsData().mWindowScale = windowScale;

                // If we're not fullscreen...
                if (THGame.mGame.GetSettingsData().mFullscreen == false)
                {
                    // Reapply settings
                    ApplySettings();
                }
            }
        }

        // Gets the current render target
        public RenderTarget2D GetCurrentRenderTarget()
        {
            return mCurrentRenderTarget;
        }

        // Returns the width of the render target being drawn to.
        public int GetDrawWidth()
        {
            return mDrawBufferWidth;
        }

        // Returns the height of the render target being drawn to.
        public int GetDrawHeight()
        {
            return mDrawBufferHeight;
        }

        // Gets the size of the render target being drawn to.
        public Vector2 GetDrawDimensions()
        {
            return new Vector2(mDrawBufferWidth, mDrawBufferHeight);
        }

        // Gets the size of what we will render everything to.
        public Rectangle GetDrawBounds()
        {
            return new Rectangle(0, 0, mDrawBufferWidth, mDrawBufferHeight);
        }

        // Gets the default width
        public int GetDefaultWidth()
        {
            return DEFAULT_DRAW_BUFFER_WIDTH;
        }

        // Gets the default height
        public int GetDefaultHeight()
        {
            return DEFAULT_DRAW_BUFFER_HEIGHT;
        }

        // Gets the default dimensions
        public Vector2 GetDefaultDimensions()
        {
            return new Vector2(DEFAULT_DRAW_BUFFER_WIDTH, DEFAULT_DRAW_BUFFER_HEIGHT);
        }

        // Gets the default bounds
        public Rectangle GetDefaultBounds()
        {
            return new Rectangle(0, 0, DEFAULT_DRAW_BUFFER_WIDTH, DEFAULT_DRAW_BUFFER_HEIGHT);
        }

        // Gets the size of the cellular automata buffer
        public Point GetCellularAutomataDimensions()
        {
            return new Point(mCellularAutomataWidth, mCellularAutomataHeight);
        }

        // Sets the amount of the CRT effect to apply
        internal void SetCRTEffectAmount(float amount, float frames)
        {
            // Set our frames
            mCRTEffectLerpStart = mCRTEffectStrength;
            mCRTEffectLerpTarget = amount;
            mCRTEffectFadeFrames = 0;
            mCRTEffectFadeDuration = frames;

            // If zero...
            if (frames == 0)
            {
                // Go
                mCRTEffectLerpStart = amount;
                mCRTEffectStrength = amount;
            }
        }

        // Gets the current CRT effect amount
        public float GetCRTEffectAmount()
        {
            return mCRTEffectStrength + mCRTEffectAdder;
        }

        // Sets the effect adder
        internal void SetCRTEffectAdder(float amount)
        {
            mCRTEffectAdder = amount;
        }

        // Sets the amount of CRT VSync error
        internal void SetCRTVSyncError(float amount)
        {
            mCRTSyncError = amount;
        }

        // Sets the amount of the Hallucination effect to apply
        internal void SetHallucinationEffectAmount(float amount, float frames)
        {
            // Set our frames
            mHallucinationEffectLerpStart = mHallucinationEffectStrength;
            mHallucinationEffectLerpTarget = amount;
            mHallucinationEffectFadeFrames = 0;
            mHallucinationEffectFadeDuration = frames;

            // If zero...
            if (frames == 0)
            {
                // Go
                mHallucinationEffectLerpStart = amount;
                mHallucinationEffectStrength = amount;
            }
        }

        // Gets the current Hallucination effect amount
        public float GetHallucinationEffectAmount()
        {
            return mHallucinationEffectStrength;
        }

        // Update our CRT effect strength
        internal void Update(float elapsedFrames, float elapsedMusicFrames)
        {
            // If we have a target...
            if (mCRTEffectLerpTarget != mCRTEffectStrength)
            {
                // Increment the frames
                mCRTEffectFadeFrames += elapsedFrames;

                // Compute the lerp value
                float lerp = mCRTEffectFadeFrames / mCRTEffectFadeDuration;
                // The clamp stops the fade from overshooting the target when frames overrun the
                // duration.
                lerp = MathHelper.Clamp(lerp, 0, 1);

                // Lerp
                mCRTEffectStrength = MathHelper.Lerp(mCRTEffectLerpStart, mCRTEffectLerpTarget, lerp);
            }

            // If we have a target...
            if (mHallucinationEffectLerpTarget != mHallucinationEffectStrength)
            {
                // Increment the frames
                mHallucinationEffectFadeFrames += elapsedFrames;

                // Compute the lerp value
                float lerp = mHallucinationEffectFadeFrames / mHallucinationEffectFadeDuration;
                lerp = MathHelper.Clamp(lerp, 0, 1);

                // Lerp
                mHallucinationEffectStrength = MathHelper.Lerp(mHallucinationEffectLerpStart, mHallucinationEffectLerpTarget, lerp);
            }
        }

        // Apply a post processing pass
        internal void DrawPost(RenderTarget2D renderTarget, Rectangle destinationRectangle, Texture2D sourceTexture, Effect effect, string technique, SamplerState samplerState)
        {
            // Any processing goes into the output buffer
            THGame.mGraphics.SetRenderTarget(renderTarget);

            // If we have an effect...
            if (effect != null)
            {
                // If we have a technique...
                if (technique != null)
                {
                    // Set the technique
                    effect.CurrentTechnique = effect.Techniques[technique];
                }

                // Apply parameters
                SetEffectParameter(effect, "RenderTargetSize", new Vector2(renderTarget.Width, renderTarget.Height));
                SetEffectParameter(effect, "ViewportSize", new Vector2(destinationRectangle.Width, destinationRectangle.Height));
            }

            // Begin drawing
            // Takes the source texture and applies the current shader on it, drawn to the current render target.
            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, samplerState, DepthStencilState.None, RasterizerState.CullNone, effect);

            // Draw the image
            mSpriteBatch.Draw(sourceTexture, destinationRectangle, Color.White);

            // End drawing
            mSpriteBatch.End();
        }

        // Draws the composite render target to the backbuffer
        internal void DrawComposite(RenderTarget2D input)
        {
            // Get the destination bounds
            Rectangle destinationRectangle = GetDrawBounds();

            // Set the offset
            mStaticTextureOffset.X = (float)(THGame.mGame.GetDateTimeRandom().NextDouble());
            mStaticTextureOffset.Y = (float)(THGame.mGame.GetDateTimeRandom().NextDouble());

            // If high graphics detail...
            if (THGame.mGame.GetSettingsData().mGraphicsDetail > 0)
            {
                // Blur the composite
                DrawPost(mPostBuffer1, destinationRectangle, input, mBlurEffect, "GaussianBlurHorizontalTechnique", SamplerState.PointClamp);
                DrawPost(mPostBuffer2, destinationRectangle, mPostBuffer1, mBlurEffect, "GaussianBlurVerticalTechnique", SamplerState.PointClamp);

                // Do the bloom effect
                THGame.mGraphics.SetRenderTarget(mPostBuffer1);
                // BlurredTexture is the blurred result in PostBuffer2. It has to be set before the
                // bloom pass, whose source is the unblurred input.
                SetEffectParameter(mBlurEffect, "BlurredTexture", mPostBuffer2);
                Vector4 tint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                // Bloom alpha scales with brightness times BLOOM_SCALE. For example, a brightness
                // of 1 gives 0.5, and 0 turns bloom off.
                tint.W *= mBloomBrightness * BLOOM_SCALE;
                SetEffectParameter(mBlurEffect, "gBloomTint", tint);
                Vector4 beasc = new Vector4();
                beasc.X = BLOOM_CONTRAST;
                beasc.Y = BLOOM_SATURATION;
                SetEffectParameter(mBlurEffect, "gBloomContrast_Saturation_null_null", beasc);
                // The bloom pass writes the input combined with the blur into PostBuffer1,
                // overwriting the horizontal blur that is no longer needed.
                DrawPost(mPostBuffer1, destinationRectangle, input, mBlurEffect, "BloomTechnique", SamplerState.PointClamp);

                // If we are warped...
                if (mHallucinationEffectStrength > 0)
                {
                    // Apply hallucination effect
                    Effect effect = mHallucinationEffect;
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];

                    // If playing...
                    if (THGame.IsGameplay())
                    {
                        // Set the camera offset
                        Vector2 viewportPosition = THGame.GetGameplay().GetCamera().GetTopLeft();
                        // ViewportPos is set only during gameplay; at other times it keeps its
                        // last value.
                        SetEffectParameter(effect, "ViewportPos", viewportPosition);
                    }

                    // Set each parameter
                    SetEffectParameter(effect, "Beats", THGame.mGame.mAudio.GetNonSyncedBeatCount());
                    SetEffectParameter(effect, "Strength", mHallucinationEffectStrength);
                    SetEffectParameter(effect, "OriginalSize", GetDefaultDimensions());

                    // Draw it!
                    DrawPost(mPostBuffer2, destinationRectangle, mPostBuffer1, mHallucinationEffect, "DefaultTechnique", SamplerState.PointClamp);
                    // Copies the result back into PostBuffer1 without an effect, so the later UI
                    // and color steps always read from PostBuffer1.
                    DrawPost(mPostBuffer1, destinationRectangle, mPostBuffer2, null, null, SamplerState.PointClamp);
                }

                // Composite UI on top
                mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                mSpriteBatch.Draw(mUIBuffer, destinationRectangle, mUIBuffer.Bounds, Color.White);
                mSpriteBatch.End();

                // Color Correction
                DrawPost(mPostBuffer2, GetDrawBounds(), mPostBuffer1, mColorCorrectionEffect, "ColorCorrectionTechnique", SamplerState.PointClamp);
            }
            // Lower graphics detail...
            else
            {
                // If we are warped...
                if (mHallucinationEffectStrength > 0)
                {
                    // Apply hallucination effect
                    Effect effect = mHallucinationEffect;
                    effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];

                    // If playing...
                    if (THGame.IsGameplay())
                    {
                        // Set the camera offset
                        Vector2 viewportPosition = THGame.GetGameplay().GetCamera().GetTopLeft();
                        SetEffectParameter(effect, "ViewportPos", viewportPosition);
                    }

                    // Set each parameter
                    SetEffectParameter(effect, "Beats", THGame.mGame.mAudio.GetNonSyncedBeatCount());
                    SetEffectParameter(effect, "Strength", mHallucinationEffectStrength);
                    SetEffectParameter(effect, "OriginalSize", GetDefaultDimensions());

                    // Draw it!
                    DrawPost(mPostBuffer2, GetDrawBounds(), input, mHallucinationEffect, "DefaultTechnique", SamplerState.PointClamp);
                }
                // Just draw
                else
                {
                    // Draw to our final buffer
                    DrawPost(mPostBuffer2, destinationRectangle, input, null, null, SamplerState.PointClamp);
                }

                // Composite UI on top
                mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                mSpriteBatch.Draw(mUIBuffer, destinationRectangle, mUIBuffer.Bounds, Color.White);
                mSpriteBatch.End();
            }

            // Apply fade
            if (mScreenBrightness < 1.0f)
            {
                // Do alpha composite
                mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                // Lerping toward Transparent fades alpha along with color, so NonPremultiplied
                // blending gives a partial overlay.
                Color fade = Color.Lerp(mFadeColor, Color.Transparent, mScreenBrightness);
                mSpriteBatch.Draw(GetBlankTexture(), GetDrawBounds(), fade);
                mSpriteBatch.End();
            }

            // Post CRT scanline effect
            if (GetCRTEffectAmount() > 0)
            {
                // Grab our effect
                Effect effect = mScanlineEffect;
                effect.CurrentTechnique = effect.Techniques["DefaultTechnique"];

                // Apply parameters
                SetEffectParameter(effect, "Strength", GetCRTEffectAmount());
                SetEffectParameter(effect, "SyncError", mCRTSyncError);
                SetEffectParameter(effect, "StaticTexture", mStaticTexture);
                SetEffectParameter(effect, "HSyncGlitchTexture", mHSyncGlitchTexture);
                SetEffectParameter(effect, "StaticSize", new Vector2(mStaticTextureWidth, mStaticTextureHeight));
                SetEffectParameter(effect, "StaticOffset", mStaticTextureOffset);
                SetEffectParameter(effect, "OriginalSize", GetDefaultDimensions());

                // Set our scroll
                float beatsPerCycle = SCANLINE_BEATS_PER_SCREEN * SCANLINE_SCREENS_PER_PERIOD;
                // The scanline edge cycles once every 6 beats (3 beats per screen times 2
                // screens); the remainder keeps the scroll periodic however long the music has
                // been playing.
                float sync = THGame.mGame.mAudio.GetNonSyncedBeatCount() % beatsPerCycle;
                // Beat position converted to rows: each SCANLINE_BEATS_PER_SCREEN beats covers one
                // full buffer height, so with a 540-row composite buffer, 4.5 beats into the cycle
                // gives 4.5 * 540 / 3 = 810 rows.
                sync *= mFinalCompositeBuffer.Height;
                sync /= SCANLINE_BEATS_PER_SCREEN;
                // Shifted up by half a buffer height, so the edge starts half a screen above the
                // top; in the example 810 becomes 540. Over one cycle EdgeY runs from -270 to just
                // under 810.
                sync -= mFinalCompositeBuffer.Height * 0.5f;
                SetEffectParameter(effect, "EdgeY", sync);

                // Compute the destination rectangle
                Rectangle destinationRectangle2 = new Rectangle(0, 0, GetDefaultWidth() * 2, GetDefaultHeight() * 2);

                // Draw the CRT effect
                DrawPost(mFinalCompositeBuffer, destinationRectangle2, mPostBuffer2, effect, "DefaultTechnique", SamplerState.PointWrap);

                // Blur
                DrawPost(mPostBuffer3, destinationRectangle2, mFinalCompositeBuffer, mBlurEffect, "GaussianBlurHorizontalTechnique", SamplerState.PointClamp);
                DrawPost(mPostBuffer4, destinationRectangle2, mPostBuffer3, mBlurEffect, "GaussianBlurVerticalTechnique", SamplerState.PointClamp);

                // Do the bloom effect
                THGame.mGraphics.SetRenderTarget(mPostBuffer3);
                SetEffectParameter(mBlurEffect, "BlurredTexture", mPostBuffer4);
                // The CRT bloom uses only the faded strength, not the adder, at 30% with a boosted
                // saturation of 1.6.
                Vector4 tint = new Vector4(1.0f, 1.0f, 1.0f, mCRTEffectStrength);
                tint.W *= 0.3f;
                SetEffectParameter(mBlurEffect, "gBloomTint", tint);
                Vector4 beasc = new Vector4();
                beasc.X = BLOOM_CONTRAST;
                beasc.Y = 1.6f;
                SetEffectParameter(mBlurEffect, "gBloomContrast_Saturation_null_null", beasc);
                DrawPost(mPostBuffer3, destinationRectangle2, mFinalCompositeBuffer, mBlurEffect, "BloomTechnique", SamplerState.PointClamp);

                // Blit it
                BlitRenderTargetToBackBuffer(mPostBuffer3);
            }
            // Blit to screen if no CRT effect.
            else
            {
                // Blit to presentation parameters window
                BlitRenderTargetToBackBuffer(mPostBuffer2);
            }
        }

        // Draws the specified render target to the backbuffer
        internal void BlitRenderTargetToBackBuffer(RenderTarget2D sourceRenderTarget)
        {
            // Get back presentation parameters
            PresentationParameters presParams = mDeviceManager.GraphicsDevice.PresentationParameters;

            // Use the backbuffer as output
            THGame.mGraphics.SetRenderTarget(null);

            // Compute how much we need to resize to fit screen aspect ratio
            float displayAspect = (float)presParams.BackBufferWidth / (float)presParams.BackBufferHeight;
            float scaleAspect = (float)sourceRenderTarget.Width / (float)sourceRenderTarget.Height;

            // If the display is narrower than the source (or the same)...
            Rectangle scaleRectangle;
            // Letterbox or pillarbox so the source keeps its aspect ratio. With equal aspects this
            // branch fills the whole back buffer and yBorder is 0.
            if (displayAspect <= scaleAspect)
            {
                // Width will be perfect; height will be less
                int height = (int)((float)presParams.BackBufferWidth / scaleAspect + 0.5f);
                // Integer division centres the image; an odd leftover pixel goes to the bottom
                // border.
                int yBorder = (presParams.BackBufferHeight - height) / 2;
                scaleRectangle = new Rectangle(0, yBorder, presParams.BackBufferWidth, height);
            }
            // If the display is wider...
            else
            {
                // Height will be perfect; width will be less
                int width = (int)((float)presParams.BackBufferHeight * scaleAspect + 0.5f);
                int xBorder = (presParams.BackBufferWidth - width) / 2;
                scaleRectangle = new Rectangle(xBorder, 0, width, presParams.BackBufferHeight);
            }

            // Clear
            mDeviceManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);

            // Begin drawing
            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            // Draw output to screen
            mSpriteBatch.Draw(sourceRenderTarget, scaleRectangle, Color.White);

            // End drawing
            mSpriteBatch.End();
        }
    }
}
