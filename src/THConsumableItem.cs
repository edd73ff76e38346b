/*
 * Moves a dropped pickup: a spawn push that fades each update, then homing toward the hero's
 * collision center once it comes within 48 units. Homing adds a capped accelerating velocity and a
 * separate rubber-band speed along the same direction, so the pickup keeps closing in. After
 * moving, it offers itself to the hero's weapon and tool every update, and subclasses supply what
 * acquiring does.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WelveRex
{
	internal class THConsumableItem : THItem
	{
		private const float ATTRACTION_RADIUS = 48f;

		private const float GRAVITATIONAL_ACCELERATION = 0.1f;

		private const float RUBBER_BAND_ACCELERATION = 0.05f;

		private const float MAX_SPEED = 5f;

		private const float SPAWN_DRAG = 0.2f;

		/// <summary>
		/// Latches true on first approach and nothing in this class clears it, so a pickup keeps
		/// homing even if the hero walks away.
		/// </summary>
		private bool mAttracted;

		private float mRubberBandSpeed;

		private Vector2 mSpawnVelocity = Vector2.Zero;

		public THConsumableItem(THItemData itemData, THSpriteData spriteData, Texture2D texture, Vector2 position) : base(itemData, spriteData, texture, position)
		{
			this.mSprite.SetLockToBeat(false);
			((THSprite)this.mSprite).SetFrameIndex(THGame.mGame.GetDateTimeRandom().Next(0, this.mSprite.GetKeyFrameCount()));
			float framesPerBeat = (float)THGame.mGame.mAudio.GetCurrentTrack().GetFramesPerBeat() / ((THSprite)this.mSprite).GetCurrentAnimation().GetDuration();
			this.mSprite.SetTimeStretch(framesPerBeat);
		}

		internal void SetSpawnVelocity(Vector2 velocity)
		{
			this.mSpawnVelocity = velocity;
		}

		public bool IsAttracted()
		{
			return this.mAttracted;
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			if (this.mIsAlive)
			{
				// With one elapsed frame the spawn push keeps 80% of its speed per update,
				// independent of the homing velocity.
				float spawnDecay = 1f - THConsumableItem.SPAWN_DRAG * elapsedFrames;
				this.mSpawnVelocity = this.mSpawnVelocity * spawnDecay;
				this.mPosition = this.mPosition + this.mSpawnVelocity * elapsedFrames;
				float distance = float.MaxValue;
				THHero hero = THGame.GetGameplay().GetHero();
				Vector2 direction = Vector2.Zero;
				Vector2 toHero = hero.GetWorldCollisionBounds().GetCenter() - this.mPosition;
				if (toHero.Length() < distance)
				{
					distance = toHero.Length();
					direction = toHero;
				}
				// Zero distance is excluded because the direction is divided by it below.
				if (distance <= THConsumableItem.ATTRACTION_RADIUS && distance != 0f)
				{
					this.mAttracted = true;
				}
				if (this.mAttracted && distance != 0f)
				{
					direction = direction / distance;
					this.mVelocity = this.mVelocity + direction * THConsumableItem.GRAVITATIONAL_ACCELERATION * elapsedFrames;
					float speed = this.mVelocity.Length();
					if (speed > THConsumableItem.MAX_SPEED)
					{
						this.mVelocity = this.mVelocity / speed;
						this.mVelocity = this.mVelocity * THConsumableItem.MAX_SPEED;
					}
					this.mPosition = this.mPosition + this.mVelocity * elapsedFrames;
					// The rubber-band speed rises 0.05 per frame and reaches MAX_SPEED after 100
					// frames, adding up to 5 units per frame on top of the capped velocity.
					this.mRubberBandSpeed = this.mRubberBandSpeed + THConsumableItem.RUBBER_BAND_ACCELERATION * elapsedFrames;
					this.mRubberBandSpeed = Math.Min(this.mRubberBandSpeed, THConsumableItem.MAX_SPEED);
					Vector2 rubberBandVelocity = direction * this.mRubberBandSpeed;
					this.mPosition = this.mPosition + rubberBandVelocity * elapsedFrames;
				}
				// Offered every update whether or not attracted; whether it is taken is decided by
				// the weapon or tool.
				THWeapon weapon = hero.GetCurrentWeapon();
				if (weapon != null)
				{
					weapon.TryToAcquireConsumable(this);
				}
				weapon = hero.GetCurrentTool();
				if (weapon != null)
				{
					weapon.TryToAcquireConsumable(this);
				}
			}
			base.UpdateInternal(elapsedFrames);
		}

		public override void Draw(SpriteBatch spriteBatch, THCamera camera, Effect effect)
		{
			this.mSprite.Draw(spriteBatch);
		}
	}
}
