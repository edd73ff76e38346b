/*
 * Runs a creature's beam weapon, registered with the weapon factory under one name, built from two
 * sprites: an end cap at the muzzle and a body stretched out beyond it. Update watches canFire for
 * changes. When it turns on, the fire sound plays and both sprites appear. When it turns off, a
 * 60-frame taper starts, during which the beam narrows in steps before it is hidden. While the
 * beam is on screen, UpdateBeam positions both sprites each frame and applies area damage to
 * characters and tiles. DrawFront draws them only during firing or taper.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WelveRex
{
	[THFactory(typeof(THCreatureFatBeam))]
	internal class THCreatureFatBeam : THWeapon
	{
		private const float COOLDOWN_DURATION = 60f;

		private const float SPUTTER_INCREMENT = 0.15f;

		public THSprite mBeamEndCapSprite;

		public THSprite mBeamBodySprite;

		/// <summary>
		/// Frames left in the taper after firing stops; DrawFront and Update treat any value above
		/// zero as "beam still shown".
		/// </summary>
		private float mTaperOffFrames;

		public static void AddToFactory()
		{
			THWeaponFactory.AddDelegate("ElsenovaFatBeam", THCreatureFatBeam.Create);
		}

		public static THWeapon Create(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture)
		{
			return new THCreatureFatBeam(content, weaponData, spriteData, texture);
		}

		public THCreatureFatBeam(ContentManager content, THWeaponData weaponData, THSpriteData spriteData, Texture2D texture) : base(content, weaponData, spriteData, texture)
		{
			this.mBeamEndCapSprite = new THSprite(spriteData, texture);
			this.mBeamEndCapSprite.PlayAnimation("FatBeamEndCap", true);
			this.mBeamEndCapSprite.SetVisible(false);
			this.mBeamBodySprite = new THSprite(spriteData, texture);
			this.mBeamBodySprite.PlayAnimation("FatBeamBody", true);
			this.mBeamBodySprite.SetVisible(false);
		}

		public override void Fire(THCharacter character, string muzzleName, THAllegiance allegiance, float angle)
		{
		}

		public override bool Update(float elapsedFrames, bool canFire, THCharacter character, Vector2 position, Vector2 smoothedPosition, Vector2 velocity, float angle, float smoothedAngle, SpriteEffects flip)
		{
			base.Update(elapsedFrames, canFire, character, position, smoothedPosition, velocity, angle, smoothedAngle, flip);
			// Acts only on a change of canFire, so the fire sound plays once per burst rather than
			// every frame.
			if (canFire != this.mIsFiring)
			{
				this.mIsFiring = canFire;
				if (this.mIsFiring)
				{
					THGame.mGame.mAudio.mFatBeamFireSound.Play();
					this.mBeamBodySprite.SetVisible(true);
					this.mBeamEndCapSprite.SetVisible(true);
				}
				else
				{
					// Starting the countdown here lets the beam shrink over the next 60 frames
					// instead of vanishing at once.
					this.mTaperOffFrames = COOLDOWN_DURATION;
				}
			}
			if (this.mIsFiring)
			{
				this.UpdateBeam(elapsedFrames, character, position, angle, this.GetWidth());
			}
			else if (this.mTaperOffFrames > 0f)
			{
				this.mTaperOffFrames -= elapsedFrames;
				if (this.mTaperOffFrames <= 0f)
				{
					// Clamped to exactly zero so the checks against zero in Update and DrawFront
					// stop the beam.
					this.mTaperOffFrames = 0f;
					this.mBeamBodySprite.SetVisible(false);
					this.mBeamEndCapSprite.SetVisible(false);
				}
				else
				{
					float taperFraction = this.mTaperOffFrames / COOLDOWN_DURATION;
					// Above 0.15 the width fraction is rounded down to a multiple of 0.15, giving
					// a stepped sputter. For example, 50 frames left gives 50/60 = 0.833, minus
					// 0.833 % 0.15 = 0.083, so 0.75. Below 9 frames left the width shrinks
					// smoothly.
					if (taperFraction > SPUTTER_INCREMENT)
					{
						float remainder = taperFraction % SPUTTER_INCREMENT;
						taperFraction -= remainder;
					}
					this.UpdateBeam(elapsedFrames, character, position, angle, this.GetWidth() * taperFraction);
				}
			}
			return this.mIsFiring;
		}

		/// <summary>
		/// Sizes the body so its unscaled visual bounds stretch to GetLength() by the given width.
		/// The end cap keeps its own length and takes only the body's height scale. It then rotates
		/// and places both sprites, advances their animations and deals damage within their world
		/// collision bounds.
		/// </summary>
		internal void UpdateBeam(float elapsedFrames, THCharacter character, Vector2 position, float angle, float width)
		{
			RectangleF visualBounds = this.mBeamBodySprite.GetVisualBounds();
			float length = this.GetLength();
			Vector2 scale = new Vector2(length / visualBounds.Width, width / visualBounds.Height);
			this.mBeamBodySprite.SetScale(scale);
			scale.X = 1f;
			this.mBeamEndCapSprite.SetScale(scale);
			this.mBeamEndCapSprite.SetAngle(angle);
			this.mBeamBodySprite.SetAngle(angle);
			this.mBeamEndCapSprite.SetPosition(position);
			// The body starts two units short of the end cap's width along the beam direction, so
			// the pieces overlap slightly and leave no gap. For example, a 16-wide cap puts the
			// body 14 units out, rotated by angle.
			Vector2 bodyDist = new Vector2(this.mBeamEndCapSprite.GetVisualBounds().Width - 2f, 0f);
			Matrix rotation = Matrix.CreateRotationZ(angle);
			bodyDist = Vector2.Transform(bodyDist, rotation);
			this.mBeamBodySprite.SetPosition(position + bodyDist);
			this.mBeamBodySprite.Update(elapsedFrames);
			this.mBeamEndCapSprite.Update(elapsedFrames);
			this.ComputeAOECharacterCollisionAndDamage(character, character.GetAllegiance(), this.mBeamEndCapSprite.GetWorldCollisionBounds());
			this.ComputeAOECharacterCollisionAndDamage(character, character.GetAllegiance(), this.mBeamBodySprite.GetWorldCollisionBounds());
			this.DamageTilesInBounds(this.mBeamEndCapSprite.GetWorldCollisionBounds());
			this.DamageTilesInBounds(this.mBeamBodySprite.GetWorldCollisionBounds());
		}

		public override void DrawFront(SpriteBatch spriteBatch, THCamera camera)
		{
			// Both sprites are hidden again once the taper ends, so drawing is skipped outside
			// firing and taper.
			if (this.mIsFiring || this.mTaperOffFrames > 0f)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, THGame.mGame.GetSpriteEffect());
				this.mBeamEndCapSprite.Draw(spriteBatch);
				this.mBeamBodySprite.Draw(spriteBatch);
				spriteBatch.End();
			}
		}
	}
}
