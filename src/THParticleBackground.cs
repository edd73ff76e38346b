/*
 * Runs a particle spawner as a background layer. The constructor builds the spawner from the data
 * named in the background's particle settings and attaches a wrap plugin to its buffer. Update
 * advances the spawner, refreshes the wrap bounds, then updates the buffer. Draw sets the device
 * states itself and draws the live particles at a parallax-scaled camera position.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    class THParticleBackground : THBackground
    {
        private THParticleBuffer mParticleBuffer;
        private THParticleSpawner mParticleSpawner;
        private THWrapParticlePlugin mWrapParticlePlugin;

        public THParticleBackground(ContentManager content, THBackgroundData backgroundData) : base(backgroundData)
        {
            THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
            THParticleSpawnerData particleSpawnerData = particleManager.GetSpawnerData(backgroundData.mParticleData.mSpawnerName);

            mParticleSpawner = new THParticleSpawner(content, particleSpawnerData, THGame.mGame.GetSpriteEffect());
            mParticleBuffer = mParticleSpawner.GetBuffer();
            mParticleSpawner.SetEmissionScale(1f);
            mParticleSpawner.SetPosition(Vector2.Zero);

            // These starting bounds come from the camera's pixel bounds or from the fixed bounds;
            // Update replaces them every frame.
            if (mBackgroundData.mParticleData.mUseCameraBounds)
            {
                mWrapParticlePlugin = new THWrapParticlePlugin((RectangleF)THGame.GetGameplay().GetCamera().GetPixelBounds());
            }
            else
            {
                mWrapParticlePlugin = new THWrapParticlePlugin(mBackgroundData.mParticleData.mBounds);
            }
            mParticleBuffer.AddPostUpdatePlugin(mWrapParticlePlugin);
        }

        public override void Update(float elapsedFrames, THCamera camera)
        {
            base.Update(elapsedFrames, camera);

            mParticleSpawner.Update(elapsedFrames);

            // The bounds are set before the buffer update below, so the wrap plugin uses this
            // frame's camera. E.g. camera top-left (200, 80), parallax 0.25 and a 320x180 view
            // give a 320x180 box at (50, 20), which Inflate(16, 16) then enlarges.
            if (mBackgroundData.mParticleData.mUseCameraBounds)
            {
                RectangleF bounds = new RectangleF();
                bounds.Location = camera.GetTopLeft() * mBackgroundData.mParallax;
                bounds.Location = new Vector2((int)bounds.Location.X, (int)bounds.Location.Y);
                bounds.Width = camera.GetSize().X;
                bounds.Height = camera.GetSize().Y;
                bounds.Inflate(16, 16);

                mWrapParticlePlugin.SetBounds(bounds);
              
            }
            else
            {
                mWrapParticlePlugin.SetBounds(mBackgroundData.mParticleData.mBounds);
            }

            mParticleBuffer.Update(elapsedFrames);
        }

        public override void Draw(SpriteBatch spriteBatch, THCamera camera, Vector2 roomPos, float brightness)
        {
            Effect defaultEffect = THGame.mGame.GetSpriteEffect();

            // This is the same parallax-scaled, truncated camera position as the wrap bounds in
            // Update, with no room or layer offset subtracted.
            Vector2 viewportPos = camera.GetTopLeft();
            viewportPos *= mBackgroundData.mParallax;
            viewportPos.X = (int)viewportPos.X;
            viewportPos.Y = (int)viewportPos.Y;

            Vector4 colorMultiply = mBackgroundData.mColorMultiply * brightness;

            GraphicsDevice graphicsDevice = THGame.mGame.GraphicsDevice;

            // The buffer draws through the graphics device rather than a sprite batch, so these
            // states have to be set here.
            graphicsDevice.DepthStencilState = DepthStencilState.None;
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            graphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            graphicsDevice.BlendState = mBlendState;

            // The layer's fade alpha is folded into brightness.
            mParticleBuffer.SetBrightness(brightness * mAlpha);
            
            if (mParticleBuffer.GetAliveCount() > 0)
            {
                mParticleBuffer.Draw(graphicsDevice, viewportPos, camera.GetSize());
            }
        }
    }
}
