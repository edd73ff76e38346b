/*
 * Spinning beam weapon: while fire is held, four lasers fan out from the muzzle as a rotating
 * cone, and releasing fire sends shard shots from each laser tip. mTriggerLerp rises while fire is
 * held and falls otherwise; it sets how far the lasers reach and how bright they are. mCurrentRPM
 * is pushed up by held fire and decays toward START_RPM. It yields mTriConeLerp, which drives
 * spin, sound, damage and damage period. UpdateLasers places each laser on the cone, and DrawBack
 * draws the lasers and then the additive tip sprites.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace WelveRex
{
    class THTriCone : THWeapon
    {
        static float START_RPM = 60; // Revolutions per minute
        static float END_RPM = START_RPM * 2; // Revolutions per minute

        static float FRAME_DECELERATION = 2; // RPM a frame will lose

        static float LASER_START_SCROLL_RATE = 3;
        static float LASER_END_SCROLL_RATE = 3;
        
        static float LASER_START_TIP_SCALE = 0.1f;
        static float LASER_END_TIP_SCALE = 1;

        static float LASER_LERP_POWER = 2;
        private const int mNumLasers = 4;

        private const float ACCELERATION = 0.075f;
        private const float DECELERATION = 0.075f;

        public THTriConeLaser [] mLasers = new THTriConeLaser[mNumLasers];
        public THSprite [] mTipSprites = new THSprite[mNumLasers];

        private THWeapon mShardWeapon;
        private THSpriteExplosionData mMuzzleFlashData;

        /// <summary>
        /// The constructor replaces this 15 with START_RPM, so the spin starts at 60 RPM.
        /// </summary>
        float mCurrentRPM = 15; // Revolutions per minute
        float mTriConeLerp;
        float mTriggerLerp;
        float mTriConeRadians;

        THSoundEffect mTriConeSound;
        THSoundEffect mBurstSound;
        bool mSoundPlaying;

        /// <summary>
        /// Counts down only while equipped and able to fire, and is clamped at 0. A burst is
        /// allowed only at 0 or below.
        /// </summary>
        float mShardCoolDownTicks;

        public THTriCone( ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture )
            : base( content, weaponData, spriteData, texture )
        {
            mTriConeSound = THGame.mGame.mAudio.mTriConeSound;

            mMuzzleFlashData = THGame.GetGameplay().GetEffectsManager().GetSpriteExplosionData(GetMuzzleFlashName());

            mBurstSound = THGame.mGame.mAudio.CreateSoundEffect("NovaBurst", 4);

            Texture2D laserTexture = content.Load<Texture2D>( "Art/Textures/Effects/" + this.GetLaserTexture() );
            for ( int i = 0; i < mNumLasers; ++i )
            {
                mLasers[i].mLaser = new THLaser( this, content, laserTexture, 5 /* Width */, spriteData, texture, this.GetImpactName() );
                mLasers[i].mLaser.SetVisible( false ); 
                mLasers[i].mLaser.ShowImpact( false );
                mLasers[i].mLaser.SetRenderType( THRenderType.Alpha );
                mTipSprites[i] = new THSprite( spriteData, texture );
                mTipSprites[i].PlayAnimation( "TriConeTip", true );
                mTipSprites[i].SetTint( Color.Lime );
                mTipSprites[i].SetVisible( false );
            }

            mCurrentRPM = START_RPM;
        }

        public override void Shutdown()
        {
            for ( int i = 0; i < mLasers.Length; ++i )
            {
                mLasers[i].mLaser.Shutdown();
            }

            base.Shutdown();
        }

        public override int GetDamage()
        {
            float dmg = base.GetDamage();
            // Damage rises by up to 25% with the square of the spin value. At mTriConeLerp 0.5, a
            // base of 8 becomes 8 × (1 + 0.25 × 0.25) = 8.5, truncated to 8.
            return (int)( MathHelper.Lerp( dmg, dmg * 1.25f, (float)Math.Pow( mTriConeLerp, LASER_LERP_POWER ) ) );
        }

        public override float GetDamagePeriod()
        {
            // The period shortens from 1.25 times the data value at rest to the data value itself
            // at full spin.
            return MathHelper.Lerp( mWeaponData.mDamagePeriod * 1.25f, mWeaponData.mDamagePeriod, mTriConeLerp );
        }

        public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
        {
            // Don't call base, it does things we don't want to do
            // Intentionally doesn't fire
        }

        /// <summary>
        /// Fires the shard weapon once from each of the four laser ends along the muzzle angle and
        /// attaches a muzzle flash to each tip sprite. It then sets the cooldown from the shard
        /// weapon's own cooldown, so one call gives either four shots or none.
        /// </summary>
        internal void Burst(THAllegiance allegiance, float angle )
        {
            if (mShardCoolDownTicks <= 0)
            {
                mBurstSound.Play();

                // The shard weapon is fetched from the factory on the first burst and kept
                // afterwards.
                if (mShardWeapon == null)
                {
                    mShardWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("TriConeShard");
                }

                for (int i = 0; i < mNumLasers; ++i)
                {
                    mShardWeapon.Fire(null, mLasers[i].mLaser.GetEndPos(), null, allegiance, angle);

                    THSpriteExplosion mex = new THSpriteExplosion(
                        mMuzzleFlashData, this, null, mTipSprites[i] /* attachSprite */, null /* muzzleName */, THAllegiance.NONE);

                    mex.SetOverallScale(GetMuzzleFlashScale());
                
                    THGame.GetGameplay().GetEffectsManager().AddSpriteExplosion(mex);
                }
                mShardCoolDownTicks = mShardWeapon.GetCoolDown();

            }
        }

        public override bool RequiresUpdate()
        {
            return IsEquipped() || mTriConeLerp > 0;
        }

        public override void Unequip()
        {
            base.Unequip();
            for ( int i = 0; i < mNumLasers; ++i )
            {
                mLasers[i].mLaser.SetVisible(false);
                mTipSprites[i].SetVisible(false);
            }

            mTriConeSound.Pause();
            mSoundPlaying = false;
        }

        public override bool Update(
            float elapsedFrames, 
            bool canFire, 
            THCharacter character, 
            Vector2 position,
            Vector2 smoothedPosition,
            Vector2 velocity, 
            float angle, 
            float smoothedAngle, 
            SpriteEffects flip)
        {
            base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

            THTrace trace = character as THTrace;
            // Reset each frame, so firing is true only on frames where fire is held while equipped
            // and able to fire.
            mIsFiring = false;

            if (mEquipped)
            {
                if (canFire)
                {

                    mShardCoolDownTicks -= elapsedFrames;
                    if (mShardCoolDownTicks < 0)
                    {
                        mShardCoolDownTicks = 0;
                    }

                    mIsFiring = trace.mInput.ActionDown(THInputActions.Fire);

                    // Releasing fire triggers a burst even after a short tap, subject to the shard
                    // cooldown.
                    if (trace.mInput.ActionReleased(THInputActions.Fire))
                    {
                        Burst(character.GetAllegiance(), angle);
                    }
                }
            }

            if (mIsFiring)
            {
                mTriggerLerp += elapsedFrames * ACCELERATION;
                mTriggerLerp = MathHelper.Clamp( mTriggerLerp, 0.0f, 1.0f );
                // Held fire sets a floor on the spin that climbs with the trigger. At 0.075 per
                // frame, mTriggerLerp reaches 1 after about 13.3 frames; at 0.5 the floor is 90
                // RPM.
                float minRPM = MathHelper.Lerp( START_RPM, END_RPM, mTriggerLerp );
                mCurrentRPM = Math.Max( mCurrentRPM, minRPM );
            }
            else
            {
                mTriggerLerp -= elapsedFrames * DECELERATION;
                mTriggerLerp = MathHelper.Clamp( mTriggerLerp, 0.0f, 1.0f );
            }

            if ( mCurrentRPM > START_RPM )
            {
                // The spin value is measured before this frame's decay. At 90 RPM it is (90 - 60)
                // / 60 = 0.5, and the RPM then drops by 2 per frame until held fire raises it
                // again.
                mTriConeLerp = ( mCurrentRPM - START_RPM ) / ( END_RPM - START_RPM );
                mCurrentRPM -= FRAME_DECELERATION * elapsedFrames;
            }
            else
            {
                mTriConeLerp = 0;
                // At or below START_RPM the loop sound is paused. It resumes below as soon as the
                // spin rises above that value.
                if ( mSoundPlaying )
                {
                    mTriConeSound.Pause();
                    mSoundPlaying = false;
                }
            }

            if( mTriConeLerp > 0 )
            {
                if ( !mSoundPlaying )
                {
                    mTriConeSound.Resume();
                    mSoundPlaying = true;
                }

                float pitch = MathHelper.Lerp( -1, 1, mTriConeLerp );
                float volume = MathHelper.Lerp( 0.125f, 1, mTriConeLerp );
                mTriConeSound.SetPitch( pitch );
                mTriConeSound.SetVolume( volume );

                // Turns RPM into radians per elapsed frame by dividing by 3600. At 60 RPM this is
                // 60 × 2π / 3600 ≈ 0.105, one full turn every 60 frames. The cone advances only
                // while above START_RPM.
                float radians = (float)(Math.PI * 2);
                float radPerSecond = mCurrentRPM * radians;
                float secondsPerFame = radPerSecond / 3600;
                float radiansPerFrame = elapsedFrames * secondsPerFame;

                mTriConeRadians += radiansPerFrame;
            }

            // The lasers follow mTriggerLerp, not the spin, so they shrink away after release
            // while the spin may still be winding down. They use the raw position and angle, not
            // the smoothed ones.
            if ( mTriggerLerp > 0 && canFire != false )
            {
                for ( int i = 0; i < mNumLasers; ++i )
                {
                    mLasers[i].mLaser.SetVisible(true);
                    mTipSprites[i].SetVisible(true);
                }
                UpdateLasers( elapsedFrames, position, angle, character );
            }
            else
            {
                for (int i = 0; i < mNumLasers; ++i)
                {
                    mLasers[i].mLaser.SetVisible(false);
                    mTipSprites[i].SetVisible(false);
                }
            }

            return mIsFiring;
        }

        internal void UpdateLasers( float elapsedFrames, Vector2 muzzlePos, float muzzleAngle, THCharacter character )
        {
            Matrix angleMat = Matrix.CreateRotationZ( muzzleAngle );

            // Tip width and tip scale follow the square of the trigger value, so they stay small
            // for most of the ramp. Length and colors follow it linearly.
            float t = (float)( Math.Pow( mTriggerLerp, LASER_LERP_POWER ) );
            Color laserColor = Color.Lerp( Color.Black, new Color( 0.8f, 0.8f, 0.8f ), mTriggerLerp );
            Color tipColor = Color.Lerp( Color.Black, new Color( 0f, 0.8f, 0f ), mTriggerLerp );
            float scrollRate = MathHelper.Lerp( LASER_START_SCROLL_RATE, LASER_END_SCROLL_RATE, mTriggerLerp );
            
            float width = this.GetWidth();
            float tipWidth = width * MathHelper.Lerp(LASER_START_TIP_SCALE, LASER_END_TIP_SCALE, t);
            Vector2 tipScale = Vector2.Lerp(new Vector2(0.5f, 0.5f), new Vector2(1, 1), t);

            float minLength = 0.01f;
            float length = MathHelper.Lerp( minLength, this.GetLength(), mTriggerLerp );
            float push = 0;
            
            float angle = tipWidth / length;
            angle = MathHelper.Clamp(angle, -1, 1);
            angle = (float)Math.Atan(angle);

            Vector2 startPoint = Vector2.Zero;
            // Before each laser's Y is scaled, every laser ends at (length, -tipWidth) in muzzle
            // space.
            Vector2 endPoint = new Vector2( length, -tipWidth );

            endPoint += startPoint;

            for ( int i = 0; i < mLasers.Length; ++i )
            {
                float tetha = 3.1415926f / 10f;
                // The four lasers are spaced π/2 apart around the cone. They share an offset of
                // π/10 on top of the running spin angle.
                float twistRadians = 2 * (float)( Math.PI) / mLasers.Length;
                float t2 = mTriConeRadians + i * twistRadians - tetha;

                Vector2 testS = startPoint;
                testS.Y = startPoint.Y * (float)( Math.Cos( t2 ) );

                mLasers[i].mLaser.SetStartPos( muzzlePos + Vector2.Transform( testS, angleMat ) );

                Vector2 visEndPoint = endPoint;

                // Scaling Y by cos(t2) moves each tip between -tipWidth and +tipWidth across the
                // beam axis as the cone turns.
                visEndPoint.Y = endPoint.Y * (float)( Math.Cos( t2 ) );
                Vector2 visEnd = muzzlePos + Vector2.Transform( visEndPoint, angleMat );
                mLasers[i].mLaser.SetEndPos( visEnd );

                mTipSprites[i].SetScale( tipScale );
                float sinTerm = (float)( -Math.Sin( t2 ) );
                // Maps -sin(t2) from [-1, 1] to [0, 1] and darkens each laser by it. Lasers at
                // sin(t2) = 1 turn fully black, and those at -1 get the full laser color, so
                // brightness cycles as the cone turns.
                float p = ( sinTerm + 1 ) * 0.5f;
                mLasers[i].mLaser.SetColor( Color.Lerp( Color.Black, laserColor, p ) );
                mLasers[i].mLaser.SetScrollRate( scrollRate );
                mLasers[i].mLaser.Update( elapsedFrames, character );
                mTipSprites[i].SetTint( tipColor );
                mTipSprites[i].Update( elapsedFrames );
                // Tips are positioned after the laser's Update, at the end point the laser
                // reports.
                mTipSprites[i].SetPosition( mLasers[i].mLaser.GetEndPos() );
            }
        }

        public override void DrawBack( SpriteBatch spriteBatch, THCamera camera )
        {
            for ( int i = 0; i < mLasers.Length; ++i )
            {
                mLasers[i].mLaser.Draw( 
                    spriteBatch, 
                    THGame.mGame.GraphicsDevice,
                    camera );
            }

            // The lasers draw themselves; the tip sprites then share one additive batch.
            spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect() );
            for ( int i = 0; i < mLasers.Length; ++i )
            {
                mTipSprites[i].Draw( spriteBatch );
            }
            spriteBatch.End();
        }
    }
}
