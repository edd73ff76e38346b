/*
 * A stationary shooter whose idle animation is locked to the beat at half speed. It fires a
 * projectile at the hero's collision centre at most once every 90 frames, and only while the hero
 * is within 224 units. The tick counter holds at 90 while the hero is out of range, so the shot
 * comes on the first frame the hero steps in. Death releases the beat lock and lasts as long as
 * the death animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;

namespace WelveRex
{
	internal class THGoolumn : THCreature
	{
		private const float FIRING_RANGE = 224f;

		private const float FIRE_TICKS = 90f;

		private float mTicks;

		private THWeapon mWeapon;

		public THGoolumn(ContentManager content, THCreatureData creatureData, Vector2 position) : base(content, creatureData, position)
		{
			this.mSprite.PlayAnimation("GoolumnIdle", true);
			this.mSprite.SetLockToBeat(true);
			this.mSprite.SetTimeStretch(0.5f);
			this.mPosition = position;
			this.mSprite.SetPosition(position);
			this.mWeapon = THGame.GetGameplay().GetWeaponFactory().GetWeapon("GoolumnProj");
		}

		public override void BeginDeath()
		{
			this.mIsDying = true;
			this.mSprite.SetLockToBeat(false);
			this.mSprite.SetTimeStretch(1f);
			this.GetAdditionalSound("Roar1").Play();
			this.mSprite.PlayAnimation("GoolumnDeath", true);
			// The death timer is set to the death animation's duration.
			this.mDeathTicks = (float)this.mSprite.GetDuration();
		}

		protected override void UpdateInternal(float elapsedFrames)
		{
			// Unlike its siblings, this check skips dying creatures but not damage stun.
			if (this.mIsAlive && !this.mIsDying && !this.mPaused)
			{
				this.mTicks += elapsedFrames;
				if (this.mTicks >= THGoolumn.FIRE_TICKS)
				{
					this.mTicks = THGoolumn.FIRE_TICKS;
					// The range is measured from the hero's position, while the aim uses the
					// hero's collision centre relative to the sprite's attachment point.
					if ((THGame.GetGameplay().GetHero().mPosition - this.mPosition).Length() <= THGoolumn.FIRING_RANGE)
					{
						string soundName = "Muzzle0";
						Vector2 attachmentPoint = this.mSprite.GetAttachmentPoint(0);
						Vector2 aimDirection = THGame.GetGameplay().GetHero().GetWorldCollisionBounds().GetCenter() - attachmentPoint;
						aimDirection.Normalize();
						float angleFromVector = THUtil.GetAngleFromVector(aimDirection);
						this.mWeapon.Fire(this, soundName, this.mAllegiance, angleFromVector);
						// The counter resets only after a shot; out of range, it stays at 90.
						this.mTicks = 0f;
					}
				}
			}
			base.UpdateInternal(elapsedFrames);
		}
	}
}
