/*
 * Places a particle spawner from a map object and makes its particles deal damage as a foe weapon.
 * The constructor allocates the spawner, offsets and rotates it from the map rotation, and starts
 * it silent. UpdateInternal turns emission on either always or only during this object's own
 * period, in a cycle set by the map's NumPeriods and Period. OnRoomDeactivate hands the spawner
 * and its buffer back to the particle manager.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using WelveRex;
using System.Xml.Serialization;

namespace WelveRex
{
	public class THParticleObjectData
	{
		[XmlAttribute( "mName" )]
		public string mName;

		public string mParticleSpawner;
		public string mWeapon;
		public string mSoundEffect;
		/// <summary>
		/// Measured in frames, matching the elapsedFrames that UpdateInternal adds.
		/// </summary>
		public float mPeriodLength = 120;
	}

	class THParticleObject : THGameObject
	{
		THParticleObjectData mParticleObjectData;
		THParticleSpawner mSpawner;
		THWeapon mWeapon;

		int mMyPeriod;
		/// <summary>
		/// -1 means no cycle, so the spawner emits on every update.
		/// </summary>
		int mNumPeriods = -1;
		int mCurrentPeriod = -1;
		float mPeriodTicks;

		THSoundEffect mSoundEffect;

		public THParticleObject( ContentManager content, THParticleObjectData objectData, THMapObject mapObject )
		{
			mParticleObjectData = objectData;

			THParticleManager particleManager = THGame.GetGameplay().GetEffectsManager().GetParticleManager();
			mSpawner = particleManager.AllocateSpawner( content, particleManager.GetSpawnerData( objectData.mParticleSpawner ), THGame.mGame.GetSpriteEffect() );

			float myRotation = THUtil.DegreesToRadians( mapObject.mObjectData.mRotation );

			Vector2 position = new Vector2( mapObject.mObjectData.mXPixels, mapObject.mObjectData.mYPixels );
			// The emission point sits 8 pixels along the map rotation: at 90 degrees, (8, 0)
			// becomes (0, 8).
			Vector2 emitPosition = new Vector2( 8, 0 );
			Matrix mat = Matrix.CreateRotationZ( myRotation );
			emitPosition = Vector2.Transform( emitPosition, mat );

			position += emitPosition;
			mPosition = position;

			mSpawner.SetPosition( position );
			mSpawner.SetRotation( myRotation - (float)System.Math.PI / 2.0f );
			mSpawner.SetEmissionScale( 0 );

			mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon( objectData.mWeapon );

			string numPeriods = mapObject.GetProperty( "NumPeriods" );
			string thisPeriod = mapObject.GetProperty( "Period" );

			if( numPeriods != null )
			{
				mNumPeriods = int.Parse( numPeriods );
			}
			if( thisPeriod != null )
			{
				mMyPeriod = int.Parse( thisPeriod );
			}
			// Starting at a full period makes the first update advance mCurrentPeriod from -1 to
			// 0.
			mPeriodTicks = mParticleObjectData.mPeriodLength;

			if( string.IsNullOrEmpty( objectData.mSoundEffect ) == false )
			{
				mSoundEffect = THGame.mGame.mAudio.CreateSoundEffect( objectData.mSoundEffect, 4 );
			}
		}

		public override void OnRoomDeactivate()
		{
			base.OnRoomDeactivate();

			THGame.GetGameplay().GetEffectsManager().GetParticleManager().RemoveBuffer( mSpawner.GetBuffer() );
			THGame.GetGameplay().GetEffectsManager().GetParticleManager().RemoveSpawner( mSpawner );
		}

		protected override void UpdateInternal( float elapsedFrames )
		{
			if( mNumPeriods == -1 )
			{
				mSpawner.SetEmissionScale( 1.0f );
			}
			else
			{
				mPeriodTicks += elapsedFrames;
				int prevPeriod = mCurrentPeriod;

				if( mPeriodTicks >= mParticleObjectData.mPeriodLength )
				{
					mPeriodTicks -= mParticleObjectData.mPeriodLength;
					// Example with NumPeriods 3 and period length 120: periods run 0, 1, 2, 0 and
					// so on. An object with Period 1 emits for one 120-frame stretch of every 360
					// frames and plays its sound only on the update that enters that stretch.
					mCurrentPeriod = ( mCurrentPeriod + 1 ) % mNumPeriods;
				}
				if( mCurrentPeriod == mMyPeriod )
				{
					mSpawner.SetEmissionScale( 1.0f );
					if( prevPeriod != mCurrentPeriod && mSoundEffect != null )
					{
						mSoundEffect.Play();
					}
				}
				else
				{
					mSpawner.SetEmissionScale( 0f );
				}
			}

			// Damage is computed on every update, even while emission is off, with no owning
			// character.
			mSpawner.GetBuffer().ComputeDamage( (THCharacter)null, THAllegiance.FOE, mWeapon, 0.85f );

			base.UpdateInternal( elapsedFrames );
		}

		public override void Draw( SpriteBatch spriteBatch, THCamera camera, Effect effect )
		{
		}
	}
}
