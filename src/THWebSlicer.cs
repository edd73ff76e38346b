/*
 * Implements a weapon that shoots a web. Two damaging cables leave the muzzle 45 degrees either
 * side of the aim, lengthen, and swing inward, with twelve non-damaging strands stretched between
 * them. THWebSlicer forwards Fire, Update and drawing to one THSlicerWeb, which owns the two
 * THSlicerCable objects and the strand lasers. The web's age counts down from MAX_AGE after Fire,
 * while each cable's age counts up over the same span, so the cables grow as the spread closes.
 * The weapon reports itself firing while the web is active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WelveRex
{
	class THWebSlicer : THWeapon
	{
		private const float CABLE_SCROLL_RATE = -4.0f;
		private const float STRAND_SCROLL_RATE = 6.0f;

		/// <summary>
		/// Mirrors THSlicerWeb.IsActive after each Fire and Update; Update only advances the web
		/// while this is true.
		/// </summary>
		public bool mIsActive = false;

		/// <summary>
		/// Frame span over which the web closes and the cables grow; both nested classes use it.
		/// </summary>
		private const float MAX_AGE = 15.0f;
		private float mWidth;
		private THSlicerWeb mWeb;

		public THWebSlicer(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) :  base(content, weaponData, spriteData, texture)
		{	
			// The width from the base weapon is passed to every cable and strand laser.
			mWidth = GetWidth();

			mWeb = new THSlicerWeb(this, content, mWidth, spriteData, texture);
		}

		public override void Shutdown()
		{
			mWeb.Shutdown();
			base.Shutdown();
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
			base.Fire(character, muzzleName, allegiance, angle);

			// Get Muzzle Pos
			Vector2 muzzlePos = character.GetSprite().GetAttachmentPoint(muzzleName);

			mWeb.Fire(muzzlePos, angle, character);

            mIsActive = mWeb.IsActive();
		}

		public override bool RequiresUpdate()
		{
			// Returns true whenever the weapon is equipped, regardless of whether the web is
			// active.
			return IsEquipped();
		}

		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);

			if (mIsActive)
			{
				mWeb.Update(elapsedFrames, position, angle, character);
				mIsActive = mWeb.IsActive();
			}

			// Fake that it is still firing for the affects of siding
			mIsFiring = mIsActive;
			return mIsActive;
		}

		public override void DrawBack(SpriteBatch spriteBatch, THCamera camera)
		{
			mWeb.Draw(spriteBatch, camera);
		}

		/// <summary>
		/// One damaging cable: a laser from the muzzle plus a tinted head sprite at its far end,
		/// both hidden until the web shows them.
		/// </summary>
		private class THSlicerCable
		{
			private THWeapon mWeapon;
			private THSprite mSprite;
			private THLaser mLaser;
			private float mLength;
			private float mAge;

			public THSlicerCable(THWeapon weapon, ContentManager content, float width, THSpriteData spriteData, Texture2D spriteTexture)
			{
				mWeapon = weapon;

				Texture2D texture = content.Load<Texture2D>("Art/Textures/Effects/WebSlicer1");
				mLaser = new THLaser(weapon, content, texture, width, null, null, null);
				mLaser.SetVisible(false);
				mLaser.ShowImpact(false);
				// Cables are the damaging part, while THSlicerWeb turns damage off for its
				// strands. Collision is off, so the laser's end comes only from Update.
				mLaser.ToggleDamage(true);
				mLaser.SetScrollRate(CABLE_SCROLL_RATE);
				mLaser.EnableCollision(false);
				mLaser.SetRenderType(THRenderType.Alpha);

				// Create the head projectile

				mSprite = new THSprite(spriteData, spriteTexture);
				mSprite.PlayAnimation("WebSlicerHead", true);
				mSprite.SetTint(new Color(243, 255, 77));
				mSprite.SetVisible(false);
			}

			internal void Shutdown()
			{
				mLaser.Shutdown();
			}

			internal void SetVisible(bool onoff)
			{
				mLaser.SetVisible(onoff);
				mSprite.SetVisible(onoff);
			}

			internal void Fire(Vector2 muzzlePos, float muzzleAngle, THCharacter character)
			{
				// Fire only resets length and age and places the head; the laser itself is
				// positioned on the first Update.
				mLength = 0.0f;
				mSprite.SetPosition(muzzlePos);
				mSprite.SetAngle(muzzleAngle);

				mAge = 0.0f;
			}

			public Vector2 GetStartPos()
			{
				return mLaser.GetStartPos();
			}

			public Vector2 GetEndPos()
			{
				return mLaser.GetEndPos();
			}

			public float GetLength()
			{
				return mLaser.GetLength();
			}

			public Vector2 GetDirection()
			{
				return mLaser.GetDirection();
			}

			internal void Update(float elapsedFrames, Vector2 muzzlePos, float angle, THCharacter character)
			{
				// Update the age and keep it clamps
				if (mAge < MAX_AGE)
				{
					// Update the age
					mAge += elapsedFrames;
					// Age stops at MAX_AGE, so the cable grows to the full weapon length and then
					// holds. After 5 frames, the length is 5/15, or a third, of GetLength.
					if (mAge >= MAX_AGE)
						mAge = MAX_AGE;
				}

				// Compute the age percentage
				float agePercent = mAge / MAX_AGE;

				// Compute the length
				mLength = mWeapon.GetLength() * agePercent;

				// Get the angle from the direction
				Vector2 velocity = THUtil.GetVectorFromAngle(angle);

				// Compute the end of the laser
				Vector2 endPos = muzzlePos + (velocity * mLength);

				// Update the laser
				mLaser.SetStartPos(muzzlePos);
				mLaser.SetEndPos(endPos);
				mLaser.Update(elapsedFrames, character);

				// The head sprite sits at the cable end and faces along it.
				mSprite.SetAngle(angle);
				mSprite.SetPosition(endPos);
				mSprite.Update(elapsedFrames);
			}

			internal void Draw(SpriteBatch spriteBatch, THCamera camera)
			{
				// Draw the web cable
				mLaser.Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);

				// Start the batch
				THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["TintedAdditiveTechnique"];
				// The head is drawn additively in its own batch with the tinted technique, and the
				// default technique is restored right after End.
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());

				// Draw the head
				mSprite.Draw(spriteBatch);

				// Finish the batch
				spriteBatch.End();
				THGame.mGame.GetSpriteEffect().CurrentTechnique = THGame.mGame.GetSpriteEffect().Techniques["DefaultTechnique"];
			}
		}

		/// <summary>
		/// Owns both cables and the strands and drives their shared lifetime.
		/// </summary>
		private class THSlicerWeb
		{
			private const int NUM_STRANDS = 12;

			/// <summary>
			/// Full opening spread of pi/2, which is pi/4 either side of the aim angle.
			/// </summary>
			private const float MAX_SPREAD_ANGLE = (float)(Math.PI / 2.0f);

			private THWeapon mWeapon;

			private bool mActive = false;
			private float mAge = 0.0f;

			private THSlicerCable[] mCables = new THSlicerCable[2];
			
			private THLaser[] mLasers = new THLaser[NUM_STRANDS];

			public THSlicerWeb(THWeapon weapon, ContentManager content, float width, THSpriteData spriteData, Texture2D spriteTexture)
			{
				mWeapon = weapon;

				// Create the texture	
				Texture2D texture = content.Load<Texture2D>("Art/Textures/Effects/WebSlicer2");

				// Create the two cables with heads
				for (int i = 0; i < mCables.Length; i++)
				{
					mCables[i] = new THSlicerCable(weapon, content, width, spriteData, spriteTexture);
				}

				// Create the web strands
				for (int i = 0; i < mLasers.Length; i++)
				{
					mLasers[i] = new THLaser(weapon, content, texture, width, null, null, null);
					mLasers[i].SetVisible(false);
					mLasers[i].ShowImpact(false);
					mLasers[i].ToggleDamage(false);
					mLasers[i].SetScrollRate(STRAND_SCROLL_RATE);
					mLasers[i].EnableCollision(false);
					mLasers[i].SetRenderType(THRenderType.Alpha);
				}
			}

			internal void Shutdown()
			{
				for (int i = 0; i < mCables.Length; i++)
				{
					mCables[i].Shutdown();
				}

				for (int i = 0; i < mLasers.Length; i++)
				{
					mLasers[i].Shutdown();
				}
			}

			internal void Fire(Vector2 position, float angle, THCharacter character)
			{
				mActive = true;
				// The web's age starts full and counts down, unlike the cable ages, which start at
				// zero.
				mAge = MAX_AGE;

				// Fire two cables angled apart
				mCables[0].Fire(position, (float)(angle - (Math.PI / 4.0f)), character);
				// The opening offsets of plus and minus pi/4 match the spread Update uses when
				// agePercent is 1.
				mCables[1].Fire(position, (float)(angle + (Math.PI / 4.0f)), character);

				// Enable the visibility
				SetVisible(true);
			}

			public bool IsActive()
			{
				return mActive;
			}

			internal void SetVisible(bool onoff)
			{
				for (int i = 0; i < mCables.Length; i++)
				{
					mCables[i].SetVisible(onoff);
				}

				for (int i = 0; i < mLasers.Length; i++)
				{
					mLasers[i].SetVisible(onoff);
				}
			}

			internal void Update(float elapsedFrames, Vector2 position, float angle, THCharacter character)
			{
				if (!mActive)
					return;

				// Update the age and deactivate if necessary
				mAge -= elapsedFrames;
				// Deactivates without hiding the lasers; Draw checks mActive instead, and the
				// weapon picks up the change through IsActive.
				if (mAge <= 0.0f)
				{
					mAge = 0.0f;
					mActive = false;
					return;
				}

				// Compute the age percentage
				float agePercent = mAge / MAX_AGE;

				// Define a steady spread angle strand ends closer together as they fade
				mCables[0].Update(elapsedFrames, position, angle - ((agePercent * MAX_SPREAD_ANGLE) / 2.0f), character);
				// The spread shrinks linearly with remaining age. At agePercent 0.5, each cable is
				// pi/8 from the aim angle, and both close onto the aim as the web ends.
				mCables[1].Update(elapsedFrames, position, angle + ((agePercent * MAX_SPREAD_ANGLE) / 2.0f), character);

				// The step is 1/13, so the twelve strands sit at 1/13 through 12/13 of each
				// cable's length and never touch the muzzle or the heads.
				float step = (1.0f / (NUM_STRANDS + 1));
				float percent = step;

				// Update the strands
				for (int i = 0; i < mLasers.Length; i++)
				{
					// Each strand joins the points at the same fraction along both cables, using
					// the laser positions set by the cable updates just above, so the cables must
					// be updated first.
					Vector2 start = mCables[0].GetStartPos() + (mCables[0].GetDirection() * (mCables[0].GetLength() * percent));
					Vector2 end = mCables[1].GetStartPos() + (mCables[1].GetDirection() * (mCables[1].GetLength() * percent));

					mLasers[i].SetStartPos(start);
					mLasers[i].SetEndPos(end);
					mLasers[i].Update(elapsedFrames, character);

					percent += step;
				}
			}

			internal void Draw(SpriteBatch spriteBatch, THCamera camera)
			{
				if (!mActive)
					return;

				// The cables, with their heads, are drawn before the strands.
				for (int i = 0; i < mCables.Length; i++)
				{
					mCables[i].Draw(spriteBatch, camera);
				}

				for (int i = 0; i < mLasers.Length; i++)
				{
					mLasers[i].Draw(spriteBatch, THGame.mGame.GraphicsDevice, camera);
				}
			}
		}
	}
}
